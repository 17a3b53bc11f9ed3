using UnityEngine;

/// <summary>
/// Base for layer tabs: holds the title and icon, while subclasses decide what selecting the tab
/// shows.
/// </summary>
public abstract class Tab {
    private Sprite icon;
    private string title;

    /**
     * Constructor for layer viewing tabs
     */
    public Tab(string title, Sprite iconSprite) {
        this.title = title;
        icon = iconSprite;
    }

    /**
     * Changes tab view to current tab and populates data on content body
     */
    public abstract void Select(TabViewController tabViewController);

    /**
     * Returns tab title
     */
    public string GetTitle() {
        return title;
    }

    /**
     * Returns tab icon sprite
     */
    public Sprite GetIcon() {
        return icon;
    }

}
