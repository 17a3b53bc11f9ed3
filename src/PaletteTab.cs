/*
 * Selecting this tab shows the palette view and opens the color picker on its layer's color.
 */
using UnityEngine;
using UnityEngine.UI;
using uCPf;

public class PaletteTab : Tab {

    private Layer myLayer;
    private ColorPicker colorPicker;

    public PaletteTab(string title, Sprite iconSprite, Layer myLayer, ColorPicker colorPicker): base(title, iconSprite)
    {
        this.myLayer = myLayer;
        this.colorPicker = colorPicker;
    }

    public override void Select(TabViewController tabViewController) {
        tabViewController.hideAllTabs();
        tabViewController.viewPaletteTab();
        // The color is read again on every selection, so the picker starts from the layer's
        // current color.
        colorPicker.Show(myLayer.GetColor());
    }
}
