/*
 * Runs the main menu and its save/load window. Slot buttons are created from a count kept in
 * PlayerPrefs and can be added in pairs; each passes "slotN" to ClickSlotButton, which saves or
 * loads through Layers depending on whether SaveSlots or LoadSlots opened the window. Opening the
 * menu shows an interstitial and hides the banner, and closing it shows the banner again.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class MenuController : MonoBehaviour {
	public Layers layers;

	public Button slotPrefab;

	/// <summary>
	/// Replaced in Awake by the stored count.
	/// </summary>
	private int slotsCount = 8;

	public GameObject buttons;

	public GameObject saveLoadSlots;
	public GameObject saveLoadWindow;
	public GameObject exporter;

	/// <summary>
	/// Set by SaveSlots and LoadSlots, and read by UpdateSlots and ClickSlotButton.
	/// </summary>
	private bool save;

	void Awake () {
		slotsCount = PlayerPrefs.GetInt ("SlotsCount", 8);
		CreateSlots ();
	}

	void OnDestroy () {
	}

	public void ClickMenuButton () {
		saveLoadWindow.SetActive (false);
		buttons.SetActive (!buttons.activeSelf);
		if (buttons.activeSelf) {
			layers.ShowInterstitial ();
			layers.HideBanner ();
		} else {
			layers.ShowBanner ();
		}
	}

	public void HideSlots () {
		saveLoadWindow.SetActive (false);
	}

	public void LoadSlots () {
		save = false;
		saveLoadWindow.SetActive (true);
		UpdateSlots ();
	}

	void CreateSlots () {
		Transform containerTransform = saveLoadSlots.transform;
		for (int i = 0; i < slotsCount; i++) {
			// Container
			Button slot = GameObject.Instantiate (slotPrefab, containerTransform, false);
			// Copied into a fresh local each iteration, so each listener captures its own name
			// rather than the shared loop variable.
			string message = "slot" + (i + 1);
			slot.onClick.AddListener (() => {
				ClickSlotButton (message);
			});
		}
	}

	/// <summary>
	/// Slot names follow child order, starting at "slot1". A slot shows its preview when one
	/// exists, otherwise the file's time; empty slots are disabled in load mode.
	/// </summary>
	public void UpdateSlots () {
		Transform containerTransform = saveLoadSlots.transform;
		int index = 1;
		foreach (Transform slot in containerTransform) {
			string fileText;
			string fileToSave = "slot" + (index++);
			string fileName = fileToSave + ".avatar";
			string path = Path.Combine (Application.persistentDataPath, fileName);
			Button btn = slot.gameObject.GetComponentInChildren<Button> ();
			btn.interactable = true;
			if (File.Exists (path)) {
				string previewPath = Path.Combine (Application.persistentDataPath, fileToSave + ".avatarPreview");
				if (File.Exists (previewPath)) {
					fileText = string.Empty;
					byte[] imageData = File.ReadAllBytes (previewPath);
					Texture2D imageTexture = new Texture2D (64, 64, TextureFormat.ARGB32, false);
					imageTexture.LoadImage (imageData);
					imageTexture.name = Path.GetFileNameWithoutExtension (previewPath);
					Sprite sprite = Sprite.Create (imageTexture, new Rect (0, 0, imageTexture.width, imageTexture.height), new Vector2 (0.5f, 0.5f), 100f);
					// The preview made by the last refresh of this slot is released before it is replaced.
					Sprite oldSprite = btn.GetComponent<Image> ().sprite;
					// Previews are named after their slot file, so only a sprite made here for
					// this slot is destroyed, never the prefab's own.
					if (oldSprite != null && oldSprite.texture.name == imageTexture.name) {
						Destroy (oldSprite.texture);
						Destroy (oldSprite);
					}
					btn.GetComponent<Image> ().sprite = sprite;
				} else {
					FileInfo info = new FileInfo (path);
					fileText = info.LastWriteTime.ToShortDateString () + "\n" + info.LastWriteTime.ToLongTimeString ();
				}
			} else {
				fileText = Local.getInstance ().getText (Keys.emptyslot);
				if (!save) {
					btn.interactable = false;
				}
			}
			slot.gameObject.GetComponentInChildren<Text> ().text = fileText;
		}
	}

	public void UnlockMoreSlots () {
		// Numbering continues from the old count, e.g. 8 slots gain "slot9" and "slot10".
		slotsCount += 2;
		PlayerPrefs.SetInt ("SlotsCount", slotsCount);
		Transform containerTransform = saveLoadSlots.transform;
		for (int i = slotsCount - 2; i < slotsCount; i++) {
			// Container
			Button slot = GameObject.Instantiate (slotPrefab, containerTransform, false);
			string message = "slot" + (i + 1);
			slot.onClick.AddListener (() => {
				ClickSlotButton (message);
			});
		}
		UpdateSlots ();
	}

	public void SaveSlots () {
		save = true;
		saveLoadWindow.SetActive (true);
		UpdateSlots ();
	}

	public void ClickSlotButton (string slot) {
		if (save) {
			layers.SaveAvatar (slot);
			UpdateSlots ();
			buttons.SetActive (false);
			saveLoadWindow.SetActive (false);
			layers.ShowBanner ();
		} else {
			layers.LoadAvatar (true, slot);
			buttons.SetActive (false);
			saveLoadWindow.SetActive (false);
			layers.ShowBanner ();
		}
	}

	void Update () {
		// Escape is ignored while an export is running.
		if (!exporter.activeSelf && Input.GetKeyDown (KeyCode.Escape)) {
			Close ();
		}
	}

	/// <summary>
	/// Closes the innermost open panel first, and quits only when nothing is open.
	/// </summary>
	void Close () {
		if (saveLoadWindow.activeSelf) {
			saveLoadWindow.SetActive (false);
		} else if (buttons.activeSelf) {
			buttons.SetActive (false);
		} else {
			Application.Quit ();
		}
	}

}
