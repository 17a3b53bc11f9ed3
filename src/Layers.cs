/*
 * Builds and drives an avatar editor. Start reads part definitions from an XML resource and
 * creates a Layer for each part and for each child variant. It loads numbered preview sprites into
 * grid tabs and palette tabs, sorts the drawable layers by z, gives each childless one its own
 * container, and restores the auto-saved avatar. Tab clicks arrive through ChangePart and
 * changeColor, which act on the layer picked by changeLayer. SaveAvatar and LoadAvatar keep a JSON
 * file of visible part indices and per-tag colours in the persistent data path. The class also
 * places banner and interstitial ads and re-lays out the tab view whenever the screen size
 * changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;
using GoogleMobileAds.Api;

public class Layers : MonoBehaviour {
	/// <summary>
	/// Starting at zero means the first LateUpdate sees a changed resolution and runs the initial
	/// layout and banner request.
	/// </summary>
	private Vector2 oldResolution = Vector2.zero;

	/// <summary>
	/// Filled by Awake from the "images/sizes" text resource, keyed by the first word of a line.
	/// Being static, it is shared by every instance, and Add throws if the same key arrives twice.
	/// </summary>
	[HideInInspector]
	public static Dictionary<string, int[]> paddings = new Dictionary<string, int[]> ();

	public Canvas canvas;

	private Layer currentLayer;

	public GameObject partsContainer;
	public GameObject menuPanel;
	public GameObject menuButton;
	public Image spriteTemplate;
	public GameObject containerTemplate;

	/// <summary>
	/// Keyed by layer title and holding only top-level parts; child variants are reachable only
	/// through their parent or loadedParts.
	/// </summary>
	[HideInInspector]
	public Dictionary<string,Layer> layersDictionary = new Dictionary<string, Layer> ();

	/// <summary>
	/// Keys are "&lt;title&gt;_&lt;index&gt;", matching the resource names the previews were loaded
	/// from.
	/// </summary>
	[HideInInspector]
	public Dictionary<string, Sprite> previewsDictonary = new Dictionary<string, Sprite> ();

	/// <summary>
	/// The drawable layers: each child variant, or the top-level layer itself when it has none.
	/// Start sorts them by z, SaveAvatar reads their colours, and export and share receive them.
	/// </summary>
	[HideInInspector]
	List<Layer> loadedParts;

	private RectTransform tabViewTransform;

	private string ANDROIDbannerId = "YOUR_ANDROID_BANNER_AD_UNIT_ID";
	private string ANDROIDinterstitialId = "YOUR_ANDROID_INTERSTITIAL_AD_UNIT_ID";
	private string IOSbannerId = "YOUR_IOS_BANNER_AD_UNIT_ID";
	private string IOSinterstitialId = "YOUR_IOS_INTERSTITIAL_AD_UNIT_ID";

	public TabViewController tabViewController;
	public uCPf.ColorPicker colorPicker;

	public GameObject exporter;

	public OfflineAds offlineAds;

	public Sprite MediaIcon;

	private InterstitialAd interstitial;

	private BannerView bannerView;

	private bool useOfflineAds;

	private string progress = string.Empty;
	private bool loadPreview = true;

	public GameObject loadScreen;
	public Text loadProgress;
	private int currentLoadedLayer;
	private int currentLoadedPart;

	public GameObject ProgressBar;
	private RectTransform TransformProgressBar;

	/// <summary>
	/// Each line with more than one character is split on spaces, so a line such as "hair 2 4 6"
	/// maps "hair" to {2, 4, 6}.
	/// </summary>
	void Awake () {
		Debug.Log (Screen.dpi + "  " + canvas.referencePixelsPerUnit + " " + canvas.scaleFactor + " ");

		TextAsset sizes = (TextAsset)Resources.Load ("images/sizes", typeof(TextAsset));
		if (sizes.text != null) {
			var lines = sizes.text.Split ("\n" [0]);
			for (int i = 0; i < lines.Length; i++) {
				if (lines [i].Length > 1) {
					var parts = lines [i].Split (' ');
					if (parts.Length > 2) {
						var padding = new int[] {
							int.Parse(parts[1]),
							int.Parse(parts[2]),
							int.Parse(parts[3])
						};
						paddings.Add (parts [0], padding);
					}
				}
			}
		}
	}

	/// <summary>
	/// Order matters: layers and tabs are built first, then containers and default parts, and only
	/// then is the autosave loaded so it can override those defaults.
	/// </summary>
	void Start () {
		tabViewTransform = tabViewController.GetComponent<RectTransform> ();
		TransformProgressBar = ProgressBar.GetComponent<RectTransform> ();
		//
		XmlDocument doc = new XmlDocument ();
		TextAsset xmlFile = (TextAsset)Resources.Load ("xml/avatar", typeof(TextAsset));
		doc.LoadXml (xmlFile.text);
		loadedParts = new List<Layer> ();
		foreach (XmlNode pack in doc.SelectNodes("parts")) {
			foreach (XmlNode part in pack.ChildNodes) {
				Layer layer = ParseLayer (part);
				layersDictionary.Add (layer.GetTitle (), layer);
				List<Sprite> previews = new List<Sprite> ();
				// Previews are looked up as "p/<title>_0", "p/<title>_1" and so on. The first
				// missing index ends the scan by pushing i past the bound, so numbering must have
				// no gaps and stops at 400. Each sprite found also counts as one part through
				// AddPart.
				for (int i = 0; i < 400; i++) {
					var title = layer.GetTitle ();
					Sprite sprite = Resources.Load ("p/" + title + "_" + i, typeof(Sprite)) as Sprite;
					if (sprite != null) {
						previews.Add (sprite);
						layer.AddPart ();
						previewsDictonary.Add (layer.GetTitle () + "_" + i, sprite);
					} else {
						i = 1000;
					}
				}

				// Runs once per part, but it installs the same two handlers every time.
				tabViewController.SetCellClickEvent (new Action<int>(ChangePart));
				tabViewController.SetSelectedFunction (new Func<int, bool>(IsSelectedPart));
				//
				if (layer.Size () > 1 || layer.isNullable ()) {
					if (layer.GetTitle ().Equals ("background")) {
						// The media icon takes grid cell 0 for the background, shifting every
						// preview one cell right; ChangePart and IsSelectedPart undo that shift.
						previews.Insert (0, MediaIcon);
					}
					Tab gridTab = new GridTab (layer.GetTitle (), Resources.Load ("icons/" + layer.GetTitle (), typeof(Sprite)) as Sprite, 
						new Action<int> (ChangePart), 
						new Func<int, bool> (IsSelectedPart), 
						previews.ToArray ());
					tabViewController.AddTab (gridTab, new Action<string>(changeLayer));
				}
				if (layer.isColorizeManager ()) {
					Tab paletteTab = new PaletteTab (layer.GetTitle (), 
						Resources.Load ("icons/" + layer.GetTitle () + "_fill", typeof(Sprite)) as Sprite, 
						layer, 
						colorPicker);
					tabViewController.AddTab (paletteTab, new Action<string>(changeLayer));
				}
				//
				Resources.UnloadUnusedAssets ();
				bool addedChild = false;
				//
				foreach (XmlNode v in part.ChildNodes) {
					//
					addedChild = true;
					//
					Layer variant = ParseLayer (v);
					// Variants inherit nullable from a nullable or multiselect parent, and
					// multiselect from a multiselect parent.
					if (layer.isNullable () || layer.isMultiselect ()) {
						variant.setNullable (true);
					}
					if (layer.isMultiselect ()) {
						variant.setMultiselect (true);
					}
					layer.AddChild (variant);
					loadedParts.Add (variant);
				}
				//
				if (!addedChild) {
					loadedParts.Add (layer);
				}
			}
		}
		// Ascending z, so the containers below are appended as children in z order and sibling
		// order follows z.
		loadedParts.Sort (delegate(Layer l1, Layer l2) {
			return Math.Sign(l1.GetZ ().CompareTo (l2.GetZ ()));
		});
		//
		foreach (Layer layer in loadedParts) {
			// Only layers without children get a container; a parent with variants is shown
			// through its children.
			if (layer.GetChildsCount () <= 0) {
				var partTitle = layer.GetTitle ();
				GameObject imageContainer = GameObject.Instantiate (containerTemplate);
				imageContainer.name = partTitle;
				imageContainer.transform.SetParent (transform, false);
				layer.SetContainer (imageContainer);
			}
			// Non-nullable layers start on part 0, while nullable ones stay empty until chosen.
			if (!layer.isNullable ()) {
				layer.SetPart (0);
			}
		}
		//
		tabViewController.ChangeTab (0);
		// ChangePart and IsSelectedPart use currentLayer, so it is set here before any tab can be
		// clicked.
		changeLayer ("background");
		//
		SetOffsetMin ();

		// Not a manual load, so nothing is cleared and layers absent from the file keep the
		// defaults just set.
		LoadAvatar (false, "autoSave");
	}

	/// <summary>
	/// Media picker callback. The picked image is scaled to 1024 by 1024; if that or setting it
	/// throws, the background falls back to part 0. The autosave then writes the custom image
	/// beside the avatar file.
	/// </summary>
	private void CustomBackgroundSelected (ePickImageFinishReason _reason, Texture2D _image) {
		try {
			TextureScale.Bilinear (_image, 1024, 1024);
			layersDictionary ["background"].SetCustomImage (_image);
		} catch (Exception) {
			// default background
			layersDictionary ["background"].SetPart (0);
		}
		SaveAvatar (string.Empty);
		tabViewController.updateSelected ();
	}

	/// <summary>
	/// On phones, shows the interstitial if one has loaded and requests the next.
	/// </summary>
	public void ShowInterstitial () {
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
			if (interstitial != null && interstitial.IsLoaded ()) {
				interstitial.Show ();
			}
			// The next ad is requested after each attempt, reusing the same InterstitialAd, so one
			// may be loaded by the next call.
			RequestInterstitial ();
		}
	}

	private void RequestInterstitial () {
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
			string adUnitId = ANDROIDinterstitialId;

			if (interstitial == null) interstitial = new InterstitialAd (adUnitId);

			AdRequest request = null;

			// NPA -1 - default 
			// NPA 0 - Adovo servise Enebled
			// NPA 1 - Adovo servise Disabled
			if (PlayerPrefs.GetInt ("NPA", -1) == 1) {
				// The "npa" extra set to "1" asks Google Mobile Ads for non-personalized ads.
				request = new AdRequest.Builder ().AddExtra ("npa", "1").Build ();
			} else
				request = new AdRequest.Builder ().Build ();

			interstitial.LoadAd (request);
		}
	}

	/// <summary>
	/// Hides whichever banner is in use: the offline one while the fallback is on, otherwise the
	/// mobile ads banner on phones.
	/// </summary>
	public void HideBanner () {
		if (useOfflineAds) {
			offlineAds.HideBanner ();
		} else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
			if (bannerView != null) {
				bannerView.Hide ();
			}
		}
	}

	/// <summary>
	/// Shows again the banner that HideBanner hid.
	/// </summary>
	public void ShowBanner () {
		if (useOfflineAds) {
			// CalculateBannerHeight gives screen pixels; dividing by the canvas scale turns it
			// into canvas units, e.g. 165 px at scale 1.5 becomes 110.
			float scaleK = canvas.GetComponent<RectTransform> ().localScale.y;
			offlineAds.ShowBanner ((int)(CalculateBannerHeight () / scaleK), GetAdPosition ());
		} else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
			if (bannerView != null) {
				bannerView.Show ();
			}
		}
	}

	/// <summary>
	/// With the fallback on, the offline banner is shown at once while a real banner is still
	/// requested on phones; HandleOnAdLoaded or HandleOnAdFailedToLoad then decides which one
	/// stays. Handlers are attached only when the BannerView is created, so repeated calls add no
	/// duplicates.
	/// </summary>
	public void RequestBanner (AdPosition position) {
		if (useOfflineAds) {
			float scaleK = canvas.GetComponent<RectTransform> ().localScale.y;
			offlineAds.ShowBanner ((int)(CalculateBannerHeight () / scaleK), GetAdPosition ());
		}
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
			string adUnitId = ANDROIDbannerId;
			if (bannerView == null) {
				bannerView = new BannerView (adUnitId, AdSize.SmartBanner, position);
				bannerView.OnAdFailedToLoad += this.HandleOnAdFailedToLoad;
				bannerView.OnAdOpening += HandleOnAdOpening;
				bannerView.OnAdLoaded += this.HandleOnAdLoaded;
			}
			// Create an empty ad request.
			AdRequest request = null;
			// NPA -1 - default 
			// NPA 0 - Adovo servise Enebled
			// NPA 1 - Adovo servise Disabled
			if (PlayerPrefs.GetInt ("NPA", -1) == 1) {
				request = new AdRequest.Builder ().AddExtra ("npa", "1").Build ();
			} else
				request = new AdRequest.Builder ().Build ();

			// Load the banner with the request.
			bannerView.LoadAd (request);
		}
	}

	void HandleOnAdOpening (object sender, EventArgs e) {
		if (menuPanel.activeSelf) {
			HideBanner ();
		}
	}

	/// <summary>
	/// A real banner loaded, so the offline banner is dropped and the fallback switched off; the
	/// banner stays hidden while the menu panel is open.
	/// </summary>
	public void HandleOnAdLoaded (object sender, EventArgs args) {
		useOfflineAds = false;
		offlineAds.HideBanner ();
		if (menuPanel.activeSelf) {
			HideBanner ();
		}
	}

	/// <summary>
	/// Switches to the offline banner until a later real load succeeds.
	/// </summary>
	public void HandleOnAdFailedToLoad (object sender, AdFailedToLoadEventArgs args) {
		useOfflineAds = true;
		float scaleK = canvas.GetComponent<RectTransform> ().localScale.y;
		offlineAds.ShowBanner ((int)(CalculateBannerHeight () / scaleK), GetAdPosition ());
	}

	/// <summary>
	/// The density factor is round(dpi / 160). At 480 dpi the factor is 3; a 1920 px high screen is
	/// within 720 × 3, giving 50 × 3 = 150, and the 10% margin makes 165. Below 80 dpi the factor,
	/// and thus the height, is 0.
	/// </summary>
	int CalculateBannerHeight () {
		int result = 0;
		float fHeight = Screen.height;
		if (fHeight <= 400 * Mathf.RoundToInt (Screen.dpi / 160f)) {
			result = 32 * Mathf.RoundToInt (Screen.dpi / 160f);
		} else if (fHeight <= 720 * Mathf.RoundToInt (Screen.dpi / 160f)) {
			result = 50 * Mathf.RoundToInt (Screen.dpi / 160f);
		} else {
			result = 90 * Mathf.RoundToInt (Screen.dpi / 160f);
		}
		result = (int)(result * 1.1f);
		return result;
	}

	/// <summary>
	/// Attributes not listed are ignored; z stays -1 when absent, and bool.Parse throws on anything
	/// but true or false. A tag attribute forces colorize on while colorizedDefault keeps only the
	/// explicit value; without a tag, the file name serves as the tag. Multiselect implies
	/// nullable.
	/// </summary>
	private Layer ParseLayer (XmlNode part) {
		string file = string.Empty;
		string tag = string.Empty;
		int z = -1;
		bool multiselect = false;
		bool colorize = false;
		bool colorizedDefault = false;
		bool nullable = false;
		//
		foreach (XmlAttribute attr in part.Attributes) {
			switch (attr.Name) {
			case "file":
				file = attr.Value;
				break;
			case "z":
				z = int.Parse (attr.Value);
				break;
			case "tag":
				tag = attr.Value;
				break;
			case "nullable":
				nullable = bool.Parse (attr.Value);
				break;
			case "multiselect":
				multiselect = bool.Parse (attr.Value);
				break;
			case "colorize":
				colorize = bool.Parse (attr.Value);
				colorizedDefault = colorize;
				break;
			}
		}
		//
		if (tag == string.Empty) {
			tag = file;
		} else {
			colorize = true;
		}
		//
		if (multiselect) {
			nullable = true;
		}
		//
		Layer layer = new Layer (file, z, tag, multiselect, nullable, colorize, colorizedDefault, spriteTemplate);
		layer.SetColor (Color.white);
		return layer;
	}

	/// <summary>
	/// Throws for a title that is not a top-level layer; tabs pass their own titles, which are
	/// layer titles.
	/// </summary>
	public void changeLayer (string layer) {
		currentLayer = layersDictionary [layer];
	}

	/// <summary>
	/// Does nothing before a layer is chosen.
	/// </summary>
	public void changeColor (Color c) {
		if (currentLayer != null) {
			changeColor (currentLayer.GetTag (), c);
		}
	}

	/// <summary>
	/// Passes the tag to SetColor on every top-level layer, so all layers sharing a tag change
	/// together.
	/// </summary>
	public void changeColor (string tag, Color c) {
		foreach (var key in layersDictionary.Keys) {
			layersDictionary [key].SetColor (tag, c);
		}
	}

	/// <summary>
	/// z is the grid cell index. On the background, cell 0 opens the image picker and cell 3
	/// selects part 2; on other layers the cell is the part index.
	/// </summary>
	public void ChangePart (int z) {
		if (currentLayer.GetTitle ().Equals ("background") && z == 0) {
			NPBinding.UI.SetPopoverPointAtLastTouchPosition ();
			NPBinding.MediaLibrary.PickImage (eImageSource.BOTH, 1f, CustomBackgroundSelected);
		} else {
			if (currentLayer.GetTitle ().Equals ("background")) {
				z--;
			}
			currentLayer.SetPart (z);
		}
	}

	/// <summary>
	/// Each nullable layer is shown with probability of about one half, and each visible layer gets
	/// a random part in [0, Size). A colourized layer gets a random opaque colour applied to its
	/// whole tag, so a later layer with the same tag overrides an earlier one's colour.
	/// </summary>
	public void RandomAvatar () {
		ShowInterstitial ();
		ClearAvatar ();
		foreach (Layer l in layersDictionary.Values) {
			if (l.isNullable ()) {
				if (UnityEngine.Random.Range (0f, 1f) <= 0.5f) {
					l.ChangeVisible (true);
				} else {
					l.ChangeVisible (false);
				}
			}  else {
				l.ChangeVisible (true);
			}
			if (l.isVisible ()) {
				l.SetPart (UnityEngine.Random.Range (0, l.Size ()));
				if (l.isColorize ()) {
					changeColor (l.GetTag (), new Color (UnityEngine.Random.Range (0f, 1f), UnityEngine.Random.Range (0f, 1f), UnityEngine.Random.Range (0f, 1f), 1f));
				}
			}
		}
		menuPanel.SetActive (false);
		tabViewController.updateSelected ();
	}

	public void ClearAvatar () {
		foreach (Layer l in layersDictionary.Values) {
			l.Clear ();
			Debug.Log (l + " reseted");
		}
		Resources.UnloadUnusedAssets ();
		tabViewController.updateSelected ();
	}

	/// <summary>
	/// Acts on the current layer only, then closes the menu.
	/// </summary>
	public void ResetLayer () {
		currentLayer.Reset ();
		Resources.UnloadUnusedAssets ();
		menuPanel.SetActive (false);
		tabViewController.updateSelected ();
	}

	public void ResetAvatar () {
		foreach (Layer l in layersDictionary.Values) {
			l.Reset ();
			Debug.Log (l + " cleared");
		}
		Resources.UnloadUnusedAssets ();
		menuPanel.SetActive (false);
		tabViewController.updateSelected ();
	}

	/// <summary>
	/// An empty name means autosave, stored as "autoSave" with no preview or toast. Only visible
	/// layers are written, e.g. {"parts" : [{"title" : "hair", "parts" : [2]}], "colors" : [{"tag"
	/// : "skin", "color" : [1, 0.5, 0, 1]}]}.
	/// </summary>
	public void SaveAvatar (string fileToSave) {
		bool auto = false;
		if (fileToSave == string.Empty) {
			auto = true;
		}
		//
		if (auto) {
			fileToSave = "autoSave";
		}
		//
		StringBuilder json = new StringBuilder ("{\n");
		json.Append ("\"parts\" : [");
		bool first = true;
		Dictionary<string, Color> colors = new Dictionary<string, Color> ();
		foreach (Layer l in layersDictionary.Values) {
			if (l.isVisible ()) {
				if (first) {
					first = false;
				} else {
					json.Append (",");
				}
				json.Append ("\n{\"title\" : \"" + l.GetTitle () + "\", \"parts\" : [" + PrintArray (l.GetCurrentParts ()) + "]}");
			}
			// A custom background is marked by int.MinValue as its first part, and its texture is
			// stored in "<name>_bg.bg" for LoadAvatar to find.
			if (l.GetTitle () == "background" && l.GetCurrentParts ().Length > 0 &&
				l.GetCurrentParts () [0] == int.MinValue && l.GetCustomImage ().texture != null) {
				string backgroundPath = Path.Combine (Application.persistentDataPath, fileToSave + "_bg.bg");
				TransparencyCapture.SaveTexture (backgroundPath, l.GetCustomImage ().texture);
			}
			Debug.Log (l.GetTitle () + " - " + l.isVisible () + " " + PrintArray (l.GetCurrentParts ()));
		}
		//
		foreach (Layer l in loadedParts) {
			if (l.isColorize ()) {
				colors [l.GetTag ()] = l.GetColor ();
			}
		}

		json.Append ("\n],\n");
		json.Append ("\"colors\" : [");
		first = true;
		foreach (KeyValuePair<string, Color> color in colors) {
			if (first) {
				first = false;
			} else {
				json.Append (",");
			}
			json.Append ("\n{\"tag\" : \"" + color.Key + "\", \"color\" : " + ColorToArray (color.Value) + "}");
		}
		json.Append ("\n]");
		json.Append ("\n}");
		//
		fileToSave = Path.Combine (Application.persistentDataPath, fileToSave);
		File.WriteAllText (fileToSave + ".avatar", json.ToString ());
		//
		if (!auto) {
			StartCoroutine (SaveAvatarImage (fileToSave + ".avatarPreview"));
			NPBinding.UI.ShowToast (Local.getInstance ().getText (Keys.avatarsaved), eToastMessageLength.LONG);
		}
		Debug.Log ("Avatar Saved");
	}

	/// <summary>
	/// The menu button is hidden and the end of the frame awaited so the capture excludes it. The
	/// largest square is read: the right-hand square in landscape, the top square in portrait (e.g.
	/// 1080×1920 reads from y 840). It is then shrunk to a fifth, 216×216, and written as PNG.
	/// </summary>
	IEnumerator SaveAvatarImage (string path) {
		menuButton.SetActive (false);
		yield return new WaitForEndOfFrame ();

		int width = Screen.width;
		int height = Screen.height;

		Texture2D tex;

		if (width > height) {
			tex = new Texture2D (height, height, TextureFormat.RGB24, false);
			tex.ReadPixels (new Rect (width - height, 0, height, height), 0, 0);
		} else {
			tex = new Texture2D (width, width, TextureFormat.RGB24, false);
			tex.ReadPixels (new Rect (0, (height - width), width, width), 0, 0);
		}

		menuButton.SetActive (true);

		TextureScale.Bilinear (tex, tex.width / 5, tex.height / 5);

		tex.Apply ();

		yield return new WaitForEndOfFrame ();

		var bytes = tex.EncodeToPNG ();

		yield return new WaitForEndOfFrame ();

		File.WriteAllBytes (path, bytes);
	}

	/// <summary>
	/// Leaving the scene autosaves the current state.
	/// </summary>
	void OnDestroy () {
		SaveAvatar (string.Empty);
	}

	/// <summary>
	/// A manual load clears first and shows a toast; if the file is missing nothing happens at all.
	/// Entries whose title is not a top-level layer are skipped, and each listed index is applied
	/// with SetPart.
	/// </summary>
	public void LoadAvatar (bool manual, string file) {
		if (manual) {
			ClearAvatar ();
		}
		//
		StringBuilder sb = new StringBuilder ();
		if (File.Exists (Path.Combine (Application.persistentDataPath, file + ".avatar"))) {
			using (StreamReader sr = new StreamReader (Path.Combine (Application.persistentDataPath, file + ".avatar"))) {
				String line;
				while ((line = sr.ReadLine ()) != null) {
					sb.AppendLine (line);
				}
			}
			string fullJson = sb.ToString ();
			JSONNode node = JSON.Parse (fullJson);
			foreach (JSONNode part in node ["parts"].Children) {
				if (layersDictionary.ContainsKey (part ["title"])) {
					JSONArray partsVariants = part ["parts"].AsArray;
					foreach (JSONNode partVariant in partsVariants) {
						if (part ["title"].Value.Equals ("background") && partVariant.AsInt == int.MinValue) {
							string backgroundPath = Path.Combine (Application.persistentDataPath, file + "_bg.bg");
							Debug.Log (backgroundPath);
							if (File.Exists (backgroundPath)) {
								byte[] bgdata = File.ReadAllBytes (backgroundPath);
								Texture2D bgtexture = new Texture2D (2, 2, TextureFormat.RGB24, false);
								bgtexture.LoadImage (bgdata);
								bgtexture.name = Path.GetFileNameWithoutExtension (backgroundPath);
								layersDictionary [part ["title"]].SetCustomImage (bgtexture);
							}
						} else {
							layersDictionary [part ["title"]].SetPart (partVariant.AsInt);
						}
					}
				}
			}

			// Each colour needs four elements, r, g, b and a, and is applied through its tag to
			// every layer sharing it.
			foreach (JSONNode color in node ["colors"].Children) {
				Color c = new Color ();
				JSONArray elements = color ["color"].AsArray;
				c.r = elements [0].AsFloat;
				c.g = elements [1].AsFloat;
				c.b = elements [2].AsFloat;
				c.a = elements [3].AsFloat;
				changeColor (color ["tag"], c);
			}
			//
			if (manual) {
				NPBinding.UI.ShowToast (Local.getInstance ().getText (Keys.avatarloaded), eToastMessageLength.LONG);
			}
			tabViewController.updateSelected ();
		}
	}

	/// <summary>
	/// Written with a point as the decimal separator whatever the culture, as JSON numbers are.
	/// </summary>
	private string ColorToArray (Color c) {
		// Color(1, 0.5, 0, 1) becomes "[1, 0.5, 0, 1]".
		return string.Format (CultureInfo.InvariantCulture, "[{0}, {1}, {2}, {3}]", c.r, c.g, c.b, c.a);
	}

	/// <summary>
	/// x is a fraction: the exporter stays visible below 1 and hides at 1 or more, while the bar is
	/// scaled horizontally by x.
	/// </summary>
	public void UpdateProgress (float x) {
		if (x >= 1f) {
			exporter.SetActive (false);
		} else {
			exporter.SetActive (true);
		}
		TransformProgressBar.localScale = new Vector3 (x, 1, 1);
	}

	/// <summary>
	/// {2, 5} gives "2, 5" and an empty array gives an empty string.
	/// </summary>
	public string PrintArray (int[] array) {
		string result = string.Empty;
		bool first = true;
		//
		foreach (int i in array) {
			if (first) {
				first = false;
			} else {
				result += ", ";
			}
			result += i;
		}
		return result;
	}

	public void ExportAvatar () {
		StartCoroutine (TransparencyCapture.Screenshot (this, canvas, Camera.main, loadedParts, false));
	}

	public void ShareAvatar () {
		StartCoroutine (TransparencyCapture.Share (this, canvas, Camera.main, loadedParts));
	}

	/// <summary>
	/// Mirrors the shift in ChangePart: background cell 0 is the custom image, stored as
	/// int.MinValue, and cell n is part n - 1. Returns false before a layer is chosen.
	/// </summary>
	public bool IsSelectedPart (int z) {
		if (currentLayer != null) {
			if (currentLayer.GetTitle ().Equals ("background")) {
				if (z == 0) return currentLayer.IsSelected (int.MinValue);
				return currentLayer.IsSelected (z - 1);
			} else {
				return currentLayer.IsSelected (z);
			}
		}
		return false;
	}

	public void StartAds () {
		RequestBanner (GetAdPosition ());
		RequestInterstitial ();
	}

	/// <summary>
	/// After the swap, width is always the short side. In landscape the tab view keeps full height
	/// but its right edge is pulled in by that side, leaving a square on the right. In portrait its
	/// top is cut to 1 - width / height, e.g. 0.4375 for 1080×1920, leaving a square at the top.
	/// </summary>
	void LateUpdate () {
		if (oldResolution.x != Screen.width || oldResolution.y != Screen.height) {
			oldResolution = new Vector2 (Screen.width, Screen.height);
			float scaleK = canvas.GetComponent<RectTransform> ().localScale.y;
			float width = Screen.width;
			float height = Screen.height;
			//
			if (Screen.width > Screen.height) {
				width = Screen.height;
				height = Screen.width;
			}
			float minSize = width < height ? width : height;
			//
			if (Screen.width > Screen.height) {
				tabViewTransform.anchorMax = new Vector2 (1f, 1f);
				tabViewTransform.offsetMax = new Vector2 (-minSize / scaleK, tabViewTransform.offsetMax.y);
				tabViewController.UpdateTab (2);
				//
			} else {
				tabViewTransform.anchorMax = new Vector2 (1f, 1f - width / height);
				tabViewTransform.offsetMax = new Vector2 (0, tabViewTransform.offsetMax.y);
				tabViewController.UpdateTab (4);
			}
			SetOffsetMin ();
			// The banner is rebuilt for the new size and position, with the offline fallback on
			// until the new one loads.
			if (bannerView != null) {
				bannerView.Destroy ();
				bannerView = null;
			}
			useOfflineAds = true;
			RequestBanner (GetAdPosition ());
			if (menuPanel.activeSelf) {
				HideBanner ();
			}
		}
	}

	/// <summary>
	/// Landscape puts the banner bottom-left, under the tab view that fills the left side.
	/// </summary>
	AdPosition GetAdPosition () {
		AdPosition position = AdPosition.Bottom;
		if (Screen.width > Screen.height) {
			position = AdPosition.BottomLeft;
		}
		return position;
	}

	/// <summary>
	/// Raises the tab view's bottom by the banner height in canvas units so the banner never covers
	/// it.
	/// </summary>
	private void SetOffsetMin () {
		float scaleK = canvas.GetComponent<RectTransform> ().localScale.y;
		tabViewTransform.offsetMin = new Vector2 (tabViewTransform.offsetMin.x, CalculateBannerHeight () / scaleK);
	}
}
