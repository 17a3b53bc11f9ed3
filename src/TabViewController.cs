using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The row of tab buttons over the shared grid and colour picker. Choosing a tab shows its view,
/// passes the tab's title to the tab's action and slides the pointer under the tab's button.
/// </summary>
public class TabViewController : MonoBehaviour {
	public TableViewController tableViewController;
	public Button tabButtonPrefab;
	public RectTransform tabButtons;
	public PointerController pointer;
	public GameObject gridView;
	public GameObject paletteView;

	private List<Tab> tabs = new List<Tab> ();
	private List<Action<string>> actions = new List<Action<string>> ();
	private List<RectTransform> buttons = new List<RectTransform> ();
	private int currentTab = 0;
	private Action<int> cellClickEvent;
	private Func<int, bool> selectedFunction;

	/// <summary>
	/// Adds a button showing the tab's icon, placed after the buttons already there.
	/// </summary>
	public void AddTab (Tab tab, Action<string> action) {
		int index = tabs.Count;
		tabs.Add (tab);
		actions.Add (action);
		Button button = Instantiate (tabButtonPrefab, tabButtons, false);
		button.name = tab.GetTitle ();
		button.GetComponent<Image> ().sprite = tab.GetIcon ();
		RectTransform buttonTransform = button.GetComponent<RectTransform> ();
		buttonTransform.anchoredPosition = new Vector2 (index * buttonTransform.sizeDelta.x, 0);
		button.onClick.AddListener (() => ChangeTab (index));
		buttons.Add (buttonTransform);
	}

	public void ChangeTab (int i) {
		currentTab = i;
		tabs [i].Select (this);
		actions [i] (tabs [i].GetTitle ());
		pointer.MoveTo (buttons [i].anchoredPosition.x, 4.4f);
	}

	public void hideAllTabs () {
		gridView.SetActive (false);
		paletteView.SetActive (false);
	}

	/// <summary>
	/// Shows the grid scrolled to its top.
	/// </summary>
	public void viewGridTab () {
		gridView.SetActive (true);
		tableViewController.scrollRect.verticalNormalizedPosition = 1f;
	}

	public void viewPaletteTab () {
		paletteView.SetActive (true);
	}

	public void SetCellClickEvent (Action<int> clickEvent) {
		cellClickEvent = clickEvent;
	}

	public void SetSelectedFunction (Func<int, bool> function) {
		selectedFunction = function;
	}

	public void updateSelected () {
		tableViewController.updateSelected ();
	}

	/// <summary>
	/// Sets the tiles a row and selects the current tab again, so its grid is laid out anew.
	/// </summary>
	public void UpdateTab (int tilesNumInRow) {
		tableViewController.tilesNumInRow = tilesNumInRow;
		tabs [currentTab].Select (this);
	}
}
