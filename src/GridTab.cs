/*
 * Selecting this tab hides the other tabs, shows the grid view and hands its sprites and both
 * callbacks to the shared table controller.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class GridTab : Tab {
    private Sprite[] images;
    private Action<int> clickFunction;
    private Func<int, bool> selectedFunction;

    public GridTab(string title, Sprite iconSprite, Action<int> clickFunction, Func<int, bool> selectedFunction, Sprite[] images): base(title, iconSprite) {
        this.images = images;
        this.clickFunction = clickFunction;
        this.selectedFunction = selectedFunction;
    }

    public override void Select(TabViewController tabViewController) {
        tabViewController.hideAllTabs();
        tabViewController.viewGridTab();
		// The callbacks receive indexes into images.
		tabViewController.tableViewController.SetContent(images, clickFunction, selectedFunction);
    }
}
