/*
 * Each test starts a fresh Editor, drives it with text commands through Do (taps by object name
 * and index, waits in seconds, scrolls, colour picks, keys, resizes) and then checks scene
 * objects, layer parts, saved files and the text that Do returns. Restart stands for quitting and
 * launching again, so tests that call it check what survives a restart: autosave, unlocked slots
 * and stored answers. The Scene members give direct access to the layers, tabs, grid, picker, menu
 * and labels. The culture test resets CurrentCulture in a finally block so the tests that follow
 * keep the invariant culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The editor's jobs, each run from the start as a user runs it.
/// </summary>
public class JobTests {
	/// <summary>
	/// Returns the names of the direct children in sibling order, which is the order Unity draws
	/// them in, so later names draw on top.
	/// </summary>
	private static string[] Children (GameObject parent) =>
		parent.transform.Cast<Transform> ().Select (t => t.gameObject.name).ToArray ();

	[Fact]
	public void StartBuildsLayersTabsAndContainersInZOrder () {
		using Editor e = new Editor ();
		// Hair is split into two layers, one behind the body and one in front of it.
		Assert.Equal (new[] { "background", "hairback", "body", "hairfront", "acc" }, Children (e.Scene.Layers.gameObject));
		// Body and hair each have two buttons with the same name; the second one, tapped as "body
		// 2" or "hair 2", opens the colour picker.
		Assert.Equal (new[] { "Pointer", "background", "body", "body", "hair", "hair", "acc" }, Children (e.Scene.Tabs.tabButtons.gameObject));
		// The background tab is open at start, and its first cell is the photo cell "media".
		Assert.Equal (new[] { "media", "background_0", "background_1", "background_2" }, e.Cells ());
		Assert.Equal ("background_0", e.Layer ("background").GetImage ().sprite.name);
		Assert.Equal ("body_0", e.Layer ("body").GetImage ().sprite.name);
		Assert.Empty (e.Parts ("hair"));
		Assert.Empty (e.Parts ("acc"));
	}

	[Fact]
	public void TabsShowTheirGridAndCellsSetParts () {
		using Editor e = new Editor ();
		// The wait gives the pointer time to reach the tab before its x is compared.
		e.Do ("tap hair", "wait 0.3");
		Assert.Equal (new[] { "hair_0", "hair_1", "hair_2" }, e.Cells ());
		Assert.Equal (e.Get<RectTransform> ("hair").anchoredPosition.x, e.Get<RectTransform> ("Pointer").anchoredPosition.x);
		// Icon 5 is the first part cell of this grid, so Icon 6 is hair_1 and part 1.
		e.Do ("tap Icon 6");
		Assert.Equal (new[] { 1 }, e.Parts ("hair"));
		Assert.Equal (new[] { "hairback_1", "hairfront_1" }, e.Layer ("hair").GetChilds ().Select (l => l.GetImage ().sprite.name));
		Assert.Equal (new[] { 1 }, e.Marked ());
		// A second tap on a selected hair part clears it and leaves both hair layers without an
		// image.
		e.Do ("tap Icon 6");
		Assert.Empty (e.Parts ("hair"));
		Assert.All (e.Layer ("hair").GetChilds (), l => Assert.Null (l.GetImage ()));
		// The five taps ask for parts 0 to 4, but only four are kept and the fifth is not added.
		e.Do ("tap acc", "tap Icon 5", "tap Icon 6", "tap Icon 7", "tap Icon 8", "tap Icon 9");
		Assert.Equal (new[] { 0, 1, 2, 3 }, e.Parts ("acc"));
		Assert.Equal (new[] { 0, 1, 2, 3 }, e.Marked ());
		// Body always keeps a part: tapping the same cell twice leaves part 1 in place instead of
		// clearing it.
		e.Do ("tap body", "tap Icon 6", "tap Icon 6");
		Assert.Equal (new[] { 1 }, e.Parts ("body"));
		Assert.Equal ("body_1", e.Layer ("body").GetImage ().sprite.name);
	}

	[Fact]
	public void ScrollingRecyclesRowsAndTheIndicatorFades () {
		using Editor e = new Editor ();
		// Scrolling to 0 reaches the end of the list, so the row holding acc_0 is reused for later
		// parts such as acc_23.
		e.Do ("tap acc", "scroll 0");
		Assert.Contains ("acc_23", e.Cells ());
		Assert.DoesNotContain ("acc_0", e.Cells ());
		Assert.True (e.Scene.Grid.scrollImage.color.a > 0.9f);
		// TapCell finds the cell by name, so it also works on a reused cell.
		e.TapCell ("acc_20");
		Assert.Equal (new[] { 20 }, e.Parts ("acc"));
		// After 1.2 seconds without scrolling the indicator has faded to almost transparent.
		e.Do ("wait 1.2");
		Assert.True (e.Scene.Grid.scrollImage.color.a < 0.1f);
		e.Do ("scroll 1");
		// Back at the top, the 16 pooled cells, four rows of the four-per-row grid, hold acc_0 to
		// acc_15 again. Both sides are sorted because reused cells can sit in any sibling order.
		Assert.Equal (Enumerable.Range (0, 16).Select (i => "acc_" + i).OrderBy (s => s), e.Cells ().OrderBy (s => s));
	}

	[Fact]
	public void PhotoCellSetsTheBackgroundOrFallsBackToPartZero () {
		using Editor e = new Editor ();
		// In this tab Icon 5 is the photo cell; with no photo to pick, the background falls back
		// to part 0 and the autosave is written.
		e.Do ("tap Icon 6", "tap Icon 5");
		Assert.Equal (new[] { 0 }, e.Parts ("background"));
		Assert.True (File.Exists (e.File ("autoSave.avatar")));
		e.PutPhoto (new Color (0, 0, 1));
		e.Do ("tap Icon 5");
		// A photo background is recorded as the part int.MinValue, not as a part index.
		Assert.Equal (new[] { int.MinValue }, e.Parts ("background"));
		Texture2D photo = e.Layer ("background").GetCustomImage ().texture;
		Assert.Equal ((1024, 1024), (photo.width, photo.height));
		Assert.Equal (new Color (0, 0, 1), photo.GetPixels () [0]);
		Assert.True (File.Exists (e.File ("autoSave_bg.bg")));
		Assert.Equal (new[] { 0 }, e.Marked ());
	}

	[Fact]
	public void PickedColourPaintsEveryLayerWithTheTag () {
		using Editor e = new Editor ();
		e.Do ("tap body 2");
		Assert.True (e.Scene.Picker.gameObject.activeInHierarchy);
		Assert.False (e.Scene.Grid.gameObject.activeInHierarchy);
		// Each colour goes to the layer whose picker is open: red to body, then green to both hair
		// layers once hair_0 is picked.
		e.Do ("color 1 0 0", "tap hair", "tap Icon 5", "tap hair 2", "color 0 1 0");
		Assert.Equal (new Color (1, 0, 0), e.ColorOf ("body"));
		Assert.All (e.Layer ("hair").GetChilds (), l => Assert.Equal (new Color (0, 1, 0), l.GetImage ().color));
		e.Do ("tap body 2");
		// Reopening the body picker shows the colour stored for body.
		Assert.Equal (new Color (1, 0, 0), e.Scene.Picker.color);
	}

	[Fact]
	public void RandomAvatarPicksPartsAndColours () {
		using Editor e = new Editor ();
		e.Do ("tap menu", "tap random");
		Assert.False (e.Shown ("Menu"));
		Assert.NotEqual (Color.white, e.ColorOf ("body"));
		Assert.Equal (1f, e.ColorOf ("body").a);
		foreach (Layer l in e.Scene.Layers.layersDictionary.Values) {
			// Every chosen part index lies between 0 and Size() - 1 of its layer.
			Assert.All (l.GetCurrentParts (), p => Assert.InRange (p, 0, l.Size () - 1));
		}
	}

	[Fact]
	public void ResetLayerResetAvatarAndClear () {
		using Editor e = new Editor ();
		// Reset layer acts only on the tab that is open (acc) and leaves the red body colour
		// alone.
		e.Do ("tap body", "tap Icon 6", "tap body 2", "color 1 0 0", "tap acc", "tap Icon 5", "tap menu", "tap resetlayer");
		Assert.Empty (e.Parts ("acc"));
		Assert.Equal (new Color (1, 0, 0), e.ColorOf ("body"));
		// Reset avatar returns body to part 0 and white and empties hair.
		e.Do ("tap hair", "tap Icon 6", "tap menu", "tap resetavatar");
		Assert.Equal (new[] { 0 }, e.Parts ("body"));
		Assert.Equal (Color.white, e.ColorOf ("body"));
		Assert.Empty (e.Parts ("hair"));
		// Clear also empties hair and whitens body; it does not assert anything about body parts.
		e.Do ("tap hair", "tap Icon 5", "tap body 2", "color 1 0 0", "tap menu", "tap clear");
		Assert.Empty (e.Parts ("hair"));
		Assert.All (e.Layer ("hair").GetChilds (), l => Assert.Null (l.GetImage ()));
		Assert.Equal (Color.white, e.ColorOf ("body"));
	}

	[Fact]
	public void SaveWritesTheSlotAndItsPreview () {
		using Editor e = new Editor ();
		Assert.Contains ("Toast: Avatar saved", e.Do ("tap menu", "tap save", "tap Slot 3"));
		// The preview files are checked only after this short wait.
		e.Do ("wait 0.1");
		Assert.True (File.Exists (e.File ("slot3.avatar")));
		Assert.True (File.Exists (e.File ("slot3.avatarPreview")));
		// An avatar file with no preview, for a slot that was never saved from the editor.
		File.WriteAllText (e.File ("slot5.avatar"), "{}");
		e.Do ("tap menu", "tap save");
		Sprite preview = e.Get<Image> ("Slot", 3).sprite;
		Assert.Equal ("slot3", preview.name);
		// Closing and reopening the window destroys the old preview sprite, which Unity's == then
		// reports as null, and loads a new one.
		e.Do ("key Escape", "tap save");
		Assert.True (preview == null);
		Assert.Equal ("slot3", e.Get<Image> ("Slot", 3).sprite.name);
		// The slot with a preview shows no text, a slot with no file shows "Empty", and a file
		// without a preview shows its date on the first line.
		Assert.Equal (string.Empty, e.SlotText (3));
		Assert.Equal ("Empty", e.SlotText (1));
		Assert.StartsWith (DateTime.Now.ToShortDateString () + "\n", e.SlotText (5));
	}

	[Fact]
	public void LoadRestoresPartsAndColoursInAnyCulture () {
		// German formatting writes 0.5 as "0,5", so this checks that saved colours round-trip
		// regardless of culture.
		CultureInfo.CurrentCulture = new CultureInfo ("de-DE");
		try {
			using Editor e = new Editor ();
			e.Do ("tap acc", "tap Icon 7", "tap body 2", "color 0.5 0.25 1", "tap menu", "tap save", "tap Slot 1");
			e.Do ("tap acc", "tap Icon 8", "tap body 2", "color 1 1 0");
			// Slot 2 is empty, so loading refuses it; Slot 1 then brings back part 2 and the
			// colour saved there.
			string output = e.Do ("tap menu", "tap load", "tap Slot 2", "tap Slot 1");
			Assert.Contains ("Slot 2 can't be tapped", output);
			Assert.Contains ("Toast: Avatar loaded", output);
			Assert.Equal (new[] { 2 }, e.Parts ("acc"));
			Assert.Equal (new Color (0.5f, 0.25f, 1), e.ColorOf ("body"));
		} finally {
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		}
	}

	[Fact]
	public void AutosaveAtExitIsRestoredAtStart () {
		using Editor e = new Editor ();
		e.PutPhoto (new Color (1, 0, 0));
		e.Do ("tap Icon 5", "tap hair", "tap Icon 6", "tap hair 2", "color 0 1 0");
		e.Restart ();
		Assert.Equal (new[] { 1 }, e.Parts ("hair"));
		Assert.Equal (new Color (0, 1, 0), e.Layer ("hair").GetChild (0).GetImage ().color);
		Assert.Equal (new[] { int.MinValue }, e.Parts ("background"));
		Assert.Equal (1024, e.Layer ("background").GetCustomImage ().texture.width);
	}

	[Fact]
	public void ExportDrawsTheLayersIntoTheGalleryWithProgress () {
		using Editor e = new Editor ();
		e.Do ("tap body 2", "color 1 0 0", "tap menu", "tap export");
		Assert.True (e.Shown ("Exporter"));
		Assert.InRange (e.Get<RectTransform> ("ProgressBar").localScale.x, 0f, 0.99f);
		e.Do ("wait 0.2");
		Assert.False (e.Shown ("Exporter"));
		Texture2D picture = new Texture2D (2, 2);
		// Single fails unless the export wrote exactly one file; LoadImage replaces the 2x2 size
		// with the picture's own.
		picture.LoadImage (File.ReadAllBytes (Directory.GetFiles (e.File ("Gallery")).Single ()));
		Assert.Equal ((360, 360), (picture.width, picture.height));
		// GetPixels starts at the bottom-left corner, so index 140 * 360 + 180 is row 140, column
		// 180, on the red body; 355 * 360 + 5 is near the top-left corner, on the white
		// background.
		Assert.Equal (new Color (1, 0, 0), picture.GetPixels () [140 * 360 + 180]);
		Assert.Equal (Color.white, picture.GetPixels () [355 * 360 + 5]);
	}

	[Fact]
	public void ShareWritesAndSharesThePicture () {
		using Editor e = new Editor ();
		Assert.Contains ("Shared: ", e.Do ("tap menu", "tap share", "wait 0.2"));
		Assert.Single (Directory.GetFiles (e.File ("Shared")));
	}

	[Fact]
	public void MenuButtonAndEscape () {
		using Editor e = new Editor ();
		e.Do ("tap menu");
		Assert.True (e.Shown ("Menu"));
		Assert.False (e.Shown ("Banner"));
		e.Do ("tap menu");
		Assert.False (e.Shown ("Menu"));
		Assert.True (e.Shown ("Banner"));
		e.Do ("tap menu", "tap export", "key Escape");
		Assert.True (e.Shown ("Menu"));
		// The wait lets the export finish before the save window is opened.
		e.Do ("wait 0.2", "tap save", "key Escape");
		Assert.False (e.Shown ("SlotsWindow"));
		Assert.True (e.Shown ("Menu"));
		e.Do ("key Escape");
		Assert.False (e.Shown ("Menu"));
		// With nothing left open, Run returns false for Escape, and the autosave file then exists.
		Assert.False (e.Scene.Run ("key Escape", TextWriter.Null));
		Assert.True (File.Exists (e.File ("autoSave.avatar")));
	}

	[Fact]
	public void RewardedVideoAddsTwoSlotsAndLocksTheButton () {
		using Editor e = new Editor ();
		e.Do ("tap menu", "tap save");
		Assert.Equal ("Get 2 more slots", e.Scene.Unlocker.MoreSlotsText.text);
		Assert.Contains ("Toast: 2 more slots unlocked", e.Do ("tap moreslots"));
		// Slot 10 is one of the two new slots and starts empty.
		Assert.Equal ("Empty", e.SlotText (10));
		// Either 60 or 59 is accepted, since a second may pass before the check.
		Assert.Matches ("^(60|59)$", e.Scene.Unlocker.MoreSlotsText.text);
		Assert.False (e.Scene.Unlocker.MoreSlots.interactable);
		e.Restart ();
		// Both the ten slots and the locked button are still there after a restart.
		Assert.Equal (10, e.Scene.Menu.saveLoadSlots.transform.Cast<Transform> ().Count ());
		Assert.False (e.Scene.Unlocker.MoreSlots.interactable);
	}

	[Fact]
	public void ConsentIsAskedInTheListedRegionsUntilAnswered () {
		// The argument is the locale; with en_US neither the panel nor its gdpr button is shown.
		using (Editor outside = new Editor ("en_US.UTF-8")) {
			Assert.False (outside.Shown ("GDPRPanel"));
			Assert.False (outside.Shown ("gdpr"));
		}
		using Editor e = new Editor ("de_DE.UTF-8");
		Assert.True (e.Shown ("GDPRPanel"));
		Assert.Contains ("Open URL: https://example.com/privacy", e.Do ("tap privacy"));
		e.Do ("tap no");
		Assert.False (e.Shown ("GDPRPanel"));
		e.Restart ();
		Assert.False (e.Shown ("GDPRPanel"));
		// Answering no stores 1 under this key, and yes later stores 0; -1 would mean no answer is
		// stored.
		Assert.Equal (1, PlayerPrefs.GetInt ("NPA", -1));
		e.Do ("tap gdpr", "tap yes");
		Assert.Equal (0, PlayerPrefs.GetInt ("NPA", -1));
	}

	[Fact]
	public void OfflineBannerIsSizedByTheDpiTiers () {
		using Editor e = new Editor ();
		Rect banner = e.Get<RectTransform> ("Banner").rect;
		// Banner size in portrait; in landscape it becomes 280 by 35.
		Assert.Equal ((360f, 55f), (banner.width, banner.height));
		e.Do ("resize 1920 1080");
		banner = e.Get<RectTransform> ("Banner").rect;
		Assert.Equal ((280f, 35f), (banner.width, banner.height));
		e.Do ("tap menu", "resize 1080 1920");
		// The banner stays hidden while the menu is open, even after a resize.
		Assert.False (e.Shown ("Banner"));
	}

	[Fact]
	public void TabViewGoesBelowOrBesideTheAvatarAboveTheBanner () {
		using Editor e = new Editor ();
		RectTransform tabView = e.Get<RectTransform> ("TabView");
		// 640 * 0.4375 = 280, minus the 55-unit banner, gives a height of 225 below the avatar; in
		// landscape the width matches the banner's 280 and the height is 360 - 35 = 325.
		Assert.Equal ((360f, 640 * 0.4375f - 55), (tabView.rect.width, tabView.rect.height));
		Assert.Equal (4, e.Scene.Grid.tilesNumInRow);
		e.Do ("resize 1920 1080");
		Assert.Equal ((280f, 360f - 35), (tabView.rect.width, tabView.rect.height));
		Assert.Equal (2, e.Scene.Grid.tilesNumInRow);
		Assert.Equal (80f, e.Scene.Grid.cachePool [0].RectTransform ().sizeDelta.x);
	}

	[Fact]
	public void LabelsAreFilledAndKeysAreGenerated () {
		using Editor e = new Editor ();
		// The second object named "menu" holds the label.
		Assert.Equal ("Menu", e.Get<Text> ("menu", 2).text);
		Assert.Equal ("Exporting...", e.Scene.Labels.goArray.Single (l => l.name == "exporting").GetComponent<TextMesh> ().text);
		e.Do ("tap generateKeys");
		string root = AppContext.BaseDirectory;
		// Walks up from the test output folder until it finds the folder containing src/Keys.cs,
		// then requires the generated copy to match it exactly.
		while (!File.Exists (Path.Combine (root, "src", "Keys.cs"))) {
			root = Path.GetDirectoryName (root);
		}
		Assert.Equal (File.ReadAllText (Path.Combine (root, "src", "Keys.cs")), File.ReadAllText (Path.Combine (Application.dataPath, "Keys.cs")));
	}
}
