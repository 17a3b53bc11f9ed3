// Builds what the editor's scene holds, wired as the scene wires it, and runs the host's commands
// on it, each followed by a frame. No renderer is rebuilt: show prints the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using uCPf;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The public fields give commands and callers the components once they are wired. The private
/// fields keep the canvas and the avatar that Fit resizes.
/// </summary>
public class Scene {
	public Layers Layers;
	public TabViewController Tabs;
	public TableViewController Grid;
	public ScrollRect Scroll;
	public ColorPicker Picker;
	public MenuController Menu;
	public SlotsUnlocker Unlocker;
	public GDPR Gdpr;
	public LocalizationUI Labels;
	private Canvas canvas;
	private RectTransform avatar;
	/// <summary>
	/// Collects each object that Label makes, plus the exporting TextMesh. The constructor copies
	/// it into Labels.goArray before activation, so nothing added afterwards reaches
	/// LocalizationUI.
	/// </summary>
	private List<GameObject> labels = new List<GameObject> ();

	/// <summary>
	/// Built inactive, then activated, so every field is wired before any Awake. The tab view comes
	/// before the avatar, as Layers.Start fills the grid that TableViewController.Start makes.
	/// </summary>
	public Scene () {
		GameObject root = new GameObject ("Canvas");
		root.SetActive (false);
		canvas = root.AddComponent<Canvas> ();
		// One canvas unit is one pixel at 160 dpi. At 320 dpi the factor is 2, and Fit divides the
		// screen by it.
		canvas.scaleFactor = Screen.dpi / 160f;

		RectTransform prefabs = Node ("Prefabs", root.transform);
		// The templates under this inactive node keep activeSelf true, so copies placed under
		// active parents show. The templates themselves stay out of show, Find and tap, which walk
		// only active objects.
		prefabs.gameObject.SetActive (false);
		GameObject container = Node ("Container", prefabs).gameObject;
		Image part = Corner (Node ("Part", prefabs), 0, 0).gameObject.AddComponent<Image> ();
		Button tabButton = MakeButton ("Tab", prefabs, null);
		// Tab copies are 40 by 40 at the bar's top left. AddTab shifts each one by its index times
		// this width, so the third tab sits at x 80.
		Corner (tabButton.GetComponent<RectTransform> (), 40, 40);
		Button slot = MakeButton ("Slot", prefabs, null);
		// A button made with no action gets no label, so the slot's Text is added by hand.
		Node ("Text", slot.transform).gameObject.AddComponent<Text> ();

		RectTransform tabView = Node ("TabView", root.transform);
		Tabs = tabView.gameObject.AddComponent<TabViewController> ();
		Tabs.tabButtonPrefab = tabButton;
		Tabs.tabButtons = Node ("TabBar", tabView);
		Tabs.tabButtons.anchorMin = new Vector2 (0, 1);
		// Anchors from (0,1) to (1,1) with a bottom offset of -40 make a strip 40 units tall
		// across the top.
		Tabs.tabButtons.offsetMin = new Vector2 (0, -40);
		RectTransform pointer = Corner (Node ("Pointer", Tabs.tabButtons), 40, 4);
		pointer.gameObject.AddComponent<Image> ();
		Tabs.pointer = pointer.gameObject.AddComponent<PointerController> ();
		Tabs.gridView = Node ("Grid", tabView).gameObject;
		Tabs.gridView.GetComponent<RectTransform> ().pivot = new Vector2 (0, 1);
		Tabs.gridView.GetComponent<RectTransform> ().offsetMax = new Vector2 (0, -40);
		Scroll = Tabs.gridView.AddComponent<ScrollRect> ();
		Grid = Tabs.tableViewController = Tabs.gridView.AddComponent<TableViewController> ();
		// One node is both the scroll content and the grid's parts container, so whatever the grid
		// puts there scrolls.
		Scroll.content = Grid.partsContainerTransform = Corner (Node ("Content", Tabs.gridView.transform), 0, 0);
		// Corner pinned both anchors to the top left. Moving the right anchor to 1 stretches the
		// content across the width, and its height stays the sizeDelta height.
		Scroll.content.anchorMax = new Vector2 (1, 1);
		Grid.scrollTransform = Node ("ScrollIndicator", Tabs.gridView.transform);
		Grid.scrollTransform.anchorMin = new Vector2 (1, 1);
		Grid.scrollTransform.pivot = new Vector2 (1, 1);
		Grid.scrollTransform.sizeDelta = new Vector2 (6, 30);
		Grid.scrollImage = Grid.scrollTransform.gameObject.AddComponent<Image> ();
		Grid.scrollImage.color = new Color (0.4f, 0.4f, 0.4f, 0);
		Scroll.onValueChanged.AddListener (Grid.Scroll);
		Tabs.paletteView = Node ("Palette", tabView).gameObject;
		Tabs.paletteView.GetComponent<RectTransform> ().offsetMax = new Vector2 (0, -40);
		// The picker is active only while the palette view is, and the color command checks
		// exactly that.
		Picker = Node ("ColorPicker", Tabs.paletteView.transform).gameObject.AddComponent<ColorPicker> ();

		avatar = Node ("Avatar", root.transform);
		avatar.anchorMin = avatar.pivot = new Vector2 (1, 1);
		Fit ();
		Layers = avatar.gameObject.AddComponent<Layers> ();
		Layers.canvas = canvas;
		Layers.spriteTemplate = part;
		Layers.containerTemplate = container;
		Layers.tabViewController = Tabs;
		Layers.colorPicker = Picker;
		Layers.MediaIcon = Resources.Load ("icons/media", typeof(Sprite)) as Sprite;
		Picker.onValueChanged.AddListener (Layers.changeColor);
		RectTransform banner = Node ("Banner", root.transform);
		banner.gameObject.SetActive (false);
		banner.gameObject.AddComponent<Image> ();
		// The banner starts hidden, and OfflineAds sizes it against the root's height when shown.
		Layers.offlineAds = banner.gameObject.AddComponent<OfflineAds> ();

		// Like the slots window, the exporter and the GDPR panel, the menu starts inactive, so its
		// buttons can't be found or tapped until something activates it.
		GameObject menu = Node ("Menu", root.transform).gameObject;
		menu.SetActive (false);
		GameObject window = Node ("SlotsWindow", root.transform).gameObject;
		window.SetActive (false);
		Label ("slots", window.transform);
		GameObject slotList = Node ("SlotList", window.transform).gameObject;
		GameObject exporter = Node ("Exporter", root.transform).gameObject;
		exporter.SetActive (false);
		Layers.ProgressBar = Node ("ProgressBar", exporter.transform).gameObject;
		Layers.ProgressBar.AddComponent<Image> ();
		GameObject exporting = Node ("exporting", exporter.transform).gameObject;
		exporting.AddComponent<TextMesh> ();
		// It is a TextMesh, not a Text, so it joins labels directly rather than through Label,
		// which would add a Text.
		labels.Add (exporting);
		GameObject gdprPanel = Node ("GDPRPanel", root.transform).gameObject;
		gdprPanel.SetActive (false);
		Label ("gdprtext", gdprPanel.transform);

		Menu = root.AddComponent<MenuController> ();
		Unlocker = root.AddComponent<SlotsUnlocker> ();
		Gdpr = root.AddComponent<GDPR> ();
		Labels = root.AddComponent<LocalizationUI> ();
		Layers.menuPanel = Menu.buttons = menu;
		Layers.exporter = Menu.exporter = exporter;
		// A button made with an action gets a child label named like the button. These names match
		// the Keys constants, such as menu and save.
		Layers.menuButton = MakeButton ("menu", root.transform, Menu.ClickMenuButton).gameObject;
		Menu.layers = Unlocker.Layers = Gdpr.Layers = Layers;
		Menu.slotPrefab = slot;
		Menu.saveLoadSlots = slotList;
		Menu.saveLoadWindow = window;
		MakeButton ("close", window.transform, Menu.HideSlots);
		MakeButton ("random", menu.transform, Layers.RandomAvatar);
		MakeButton ("resetavatar", menu.transform, Layers.ResetAvatar);
		MakeButton ("resetlayer", menu.transform, Layers.ResetLayer);
		MakeButton ("clear", menu.transform, Layers.ClearAvatar);
		MakeButton ("save", menu.transform, Menu.SaveSlots);
		MakeButton ("load", menu.transform, Menu.LoadSlots);
		MakeButton ("export", menu.transform, Layers.ExportAvatar);
		MakeButton ("share", menu.transform, Layers.ShareAvatar);
		// In the slots window, which is open when a reward adds slots to it.
		Unlocker.MoreSlots = MakeButton ("moreslots", window.transform, null);
		// Passing null above stops MakeButton from adding a label, so MoreSlotsText is the only
		// Text under the button. The click listener is therefore added here.
		Unlocker.MoreSlots.onClick.AddListener (Unlocker.OnClick);
		Unlocker.MoreSlotsText = Node ("Text", Unlocker.MoreSlots.transform).gameObject.AddComponent<Text> ();
		Unlocker.MenuController = Menu;
		Gdpr.panel = gdprPanel;
		Gdpr.GDPRLink = "https://example.com/privacy";
		Gdpr.gdprButton = MakeButton ("gdpr", root.transform, () => gdprPanel.SetActive (true)).gameObject;
		MakeButton ("yes", gdprPanel.transform, Gdpr.ClickYes);
		MakeButton ("no", gdprPanel.transform, Gdpr.ClickNo);
		MakeButton ("privacy", gdprPanel.transform, Gdpr.ClickURL);
		MakeButton ("generateKeys", root.transform, Labels.generateKeys);
		Labels.goArray = labels.ToArray ();

		root.SetActive (true);
	}

	/// <summary>
	/// Stretched over its parent.
	/// </summary>
	private static RectTransform Node (string name, Transform parent) {
		RectTransform node = (RectTransform)new GameObject (name).transform;
		node.SetParent (parent, false);
		node.anchorMin = Vector2.zero;
		node.anchorMax = new Vector2 (1, 1);
		node.offsetMin = node.offsetMax = Vector2.zero;
		return node;
	}

	/// <summary>
	/// At its parent's top left corner, of the given size.
	/// </summary>
	private static RectTransform Corner (RectTransform node, float width, float height) {
		// With both anchors and the pivot at one point, an anchoredPosition of zero puts the
		// node's top left on the parent's, and sizeDelta is the real size.
		node.anchorMin = node.anchorMax = node.pivot = new Vector2 (0, 1);
		node.anchoredPosition = Vector2.zero;
		node.sizeDelta = new Vector2 (width, height);
		return node;
	}

	/// <summary>
	/// A text object named after its key, which LocalizationUI fills.
	/// </summary>
	private void Label (string key, Transform parent) {
		GameObject label = Node (key, parent).gameObject;
		label.AddComponent<Text> ();
		labels.Add (label);
	}

	private Button MakeButton (string name, Transform parent, UnityAction onClick) {
		GameObject node = Node (name, parent).gameObject;
		node.AddComponent<Image> ();
		Button button = node.AddComponent<Button> ();
		// Templates are made with null, so their copies carry no label.
		if (onClick != null) {
			button.onClick.AddListener (onClick);
			Label (name, node.transform);
		}
		return button;
	}

	/// <summary>
	/// The avatar is the largest square at the screen's top right; the tab view takes the rest.
	/// </summary>
	private void Fit () {
		// A 1080 by 1920 screen at scale 2 gives a side of 540 units.
		float side = Math.Min (Screen.width, Screen.height) / canvas.scaleFactor;
		avatar.sizeDelta = new Vector2 (side, side);
	}

	/// <summary>
	/// Runs one command and a frame after it; false once the editor has quit.
	/// </summary>
	public bool Run (string command, TextWriter output) {
		// Empty entries are dropped, so repeated spaces do no harm. A blank line gives no words,
		// and the null case answers it without a frame.
		string[] words = command.Split (' ', StringSplitOptions.RemoveEmptyEntries);
		// Parses word i in the invariant culture, so 0.5 reads the same in every locale. A missing
		// word throws, and Program prints the error.
		Func<int, float> number = i => float.Parse (words [i], CultureInfo.InvariantCulture);
		switch (words.FirstOrDefault ()) {
		case null:
			return true;
		case "tap":
			// The optional count starts at 1, so tap slot 2 taps the second active slot in show
			// order.
			Tap (words [1], words.Length > 2 ? int.Parse (words [2]) : 1, output);
			break;
		case "key":
			Engine.PressKey (Enum.Parse<KeyCode> (words [1]));
			break;
		case "scroll":
			Scroll.verticalNormalizedPosition = number (1);
			break;
		case "color":
			if (Picker.gameObject.activeInHierarchy) {
				// Three components give an opaque colour. The setter notifies the picker's
				// listeners, so the layers change too.
				Picker.color = new Color (number (1), number (2), number (3));
			} else {
				output.WriteLine ("the colour picker is not open");
			}
			break;
		case "resize":
			Screen.SetResolution (int.Parse (words [1]), int.Parse (words [2]), false);
			Fit ();
			break;
		case "wait":
			// Runs a frame about every 16 ms until the time passes; wait 1 runs at most about 60.
			// A frame that returns false ends Run at once.
			for (DateTime end = DateTime.UtcNow.AddSeconds (number (1)); DateTime.UtcNow < end; Thread.Sleep (16)) {
				if (!Engine.Frame ()) {
					return false;
				}
			}
			break;
		case "show":
			Show (Engine.Roots, string.Empty, output);
			break;
		case "quit":
			Application.Quit ();
			break;
		default:
			output.WriteLine ("unknown command: " + command);
			break;
		}
		// Every command except a blank line, or a wait that ended early, returns the result of one
		// more frame.
		return Engine.Frame ();
	}

	private static IEnumerable<GameObject> Children (GameObject parent) {
		foreach (Transform child in parent.transform) {
			yield return child.gameObject;
		}
	}

	private static IEnumerable<GameObject> Active (IEnumerable<GameObject> objects) {
		// Works depth first, so each active object comes before its active descendants. If A holds
		// B and C, and B holds D, the order is A, B, D, C, which is show's order.
		return objects.Where (o => o.activeInHierarchy).SelectMany (o => Active (Children (o)).Prepend (o));
	}

	/// <summary>
	/// A tap reaches a button that is interactable and has an enabled image on it or under it.
	/// </summary>
	private static bool Tappable (Button button) {
		// The button's own object is searched first. A missing image fails the == true test.
		return button.interactable && Active (new[] { button.gameObject }).Any (o => o.GetComponent<Image> ()?.enabled == true);
	}

	/// <summary>
	/// The n-th active object of that name, counted from 1 in the order that show prints.
	/// </summary>
	public static GameObject Find (string name, int n = 1) {
		// Skip with a negative count skips nothing, so n of 0 returns the first match. Too few
		// matches give null.
		return Active (Engine.Roots).Where (o => o.name == name).Skip (n - 1).FirstOrDefault ();
	}

	private static void Tap (string name, int n, TextWriter output) {
		Button button = Find (name, n)?.GetComponent<Button> ();
		if (button == null) {
			output.WriteLine ("no button " + name + " " + n);
		} else if (!Tappable (button)) {
			output.WriteLine (name + " " + n + " can't be tapped");
		} else {
			button.onClick.Invoke ();
		}
	}

	/// <summary>
	/// The active objects, indented under their parents, with each shown image's sprite and colour,
	/// each text, and the buttons that can't be tapped.
	/// </summary>
	private static void Show (IEnumerable<GameObject> objects, string indent, TextWriter output) {
		foreach (GameObject o in objects.Where (o => o.activeInHierarchy)) {
			string line = indent + o.name;
			Image image = o.GetComponent<Image> ();
			if (image != null && image.enabled) {
				Color c = image.color;
				// Each channel is scaled by 255 and truncated. The scroll indicator's grey, 0.4
				// with alpha 0, prints as #66666600.
				line += string.Format (" [{0} #{1:X2}{2:X2}{3:X2}{4:X2}]", image.sprite != null ? image.sprite.name : "-",
					(int)(c.r * 255), (int)(c.g * 255), (int)(c.b * 255), (int)(c.a * 255));
			}
			Text text = o.GetComponent<Text> ();
			TextMesh mesh = o.GetComponent<TextMesh> ();
			if (text != null || mesh != null) {
				// A Text wins over a TextMesh. Newlines become spaces, so each object stays on one
				// line.
				line += " \"" + (text != null ? text.text : mesh.text).Replace ("\n", " ") + "\"";
			}
			Button button = o.GetComponent<Button> ();
			if (button != null && !Tappable (button)) {
				line += " (can't tap)";
			}
			output.WriteLine (line);
			Show (Children (o), indent + "  ", output);
		}
	}
}
