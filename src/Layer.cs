/*
 * Keeps a tree of named layers in which leaf layers own UI Images cloned from a prefab into a
 * container, one per selected part. Each sprite is loaded from Resources as "images/<title>_<id>"
 * and offset by Layers.paddings. SetPart is the entry point: it updates currentParts according to
 * the nullable and multiselect flags. OnAdd, OnSet and OnRemove then either change the leaf's
 * images or pass the part id to every child's SetPart. Reset and Clear walk the tree the same way,
 * and colors spread down it by tag.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class Layer
{
    private string title;
    private int z;
    private string tag;
    private Color color;
    private bool multiselect;
    private bool nullable;
    private bool colorize;
    private bool colorizeManager;
    private bool visible;

    private int partsNum;
    private List<Layer> childs = new List<Layer>();
    private GameObject container;

    private int lastSize = 1;

    private Image imagePrefab;

    /// <summary>
    /// Images in creation order; SetImageForPart moves the reused first image to the end.
    /// </summary>
    private LinkedList<Image> images;
    /// <summary>
    /// Maps a part id to its Image so RemoveImageForPart can find it; Add throws on a duplicate id.
    /// </summary>
    private Dictionary<int, Image> imagesLinks;
    /// <summary>
    /// Selected part ids; SetPart only adds ids of zero or more.
    /// </summary>
    private List<int> currentParts;

    public Layer(string _title, int _z, string _tag, bool _multiselect, bool _nullable, bool _colorize, bool _colorizeManager, Image _imagePrefab)
    {
        images = new LinkedList<Image>();
        imagesLinks = new Dictionary<int, Image>();
        title = _title;
        z = _z;
        tag = _tag;
        multiselect = _multiselect;
        nullable = _nullable;
        colorize = _colorize;
        color = Color.white;
        colorizeManager = _colorizeManager;
        currentParts = new List<int>();
        imagePrefab = _imagePrefab;
    }

    public void SetContainer(GameObject _container)
    {
        container = _container;
    }

    /// <summary>
    /// Replaces the first image's sprite with one made from the whole texture, with a centered
    /// pivot and 100 pixels per unit, so at least one image must exist. int.MinValue marks the
    /// selection as custom, a value SetPart never adds.
    /// </summary>
    public void SetCustomImage(Texture2D texture)
    {
        imagesLinks.Clear();
        currentParts.Clear();
        currentParts.Add(int.MinValue);
        Image im = images.First.Value;
        var rect = new Rect(0, 0, texture.width, texture.height);
        var sprite = Sprite.Create(texture, rect, new Vector2(0.5f,0.5f), 100);
        im.sprite = sprite;
    }

    public Sprite GetCustomImage() {
        Image im = images.First.Value;
        return im.sprite;
    }

    /// <summary>
    /// Reuses the first image instead of creating one: it is rekeyed from oldId to id and moved to
    /// the end of the list. If no sprite exists for id, the old part's image is removed; with no
    /// images yet, OnAdd creates one.
    /// </summary>
    public void SetImageForPart(int oldId, int id)
    {
        Sprite sprite;
        if (images.Count > 0)
        {
            sprite = LoadSprite(id);
            if (sprite != null)
            {
                Image im = images.First.Value;
                images.Remove(im);
                imagesLinks.Remove(oldId);
                im.sprite = LoadSprite(id);
                im.SetNativeSize();

                // Entries 1 and 2 of the padding for "<title>_<id>" are negated, so a padding of
                // 10 and 20 anchors the image at (-10, -20); the key must be present.
                im.rectTransform.anchoredPosition = new Vector2(-Layers.paddings[title + "_" + id][1], -Layers.paddings[title + "_" + id][2]);
                images.AddLast(im);
                imagesLinks.Add(id, im);
            }
            else
            {
                OnRemove(oldId);
            }
        }
        else
        {
            OnAdd(id);
        }
    }

    public void RemoveImageForPart(int id)
    {
        // An id with no image is ignored.
        if (imagesLinks.ContainsKey(id))
        {
            Image im = imagesLinks[id];
            images.Remove(im);
            imagesLinks.Remove(id);
            MonoBehaviour.Destroy(im.gameObject);
        }    
    }

    //To load sprites to the layer's container
    public void AddImageForPart(int num)
    {
        Sprite sprite = LoadSprite(num);
        // When no sprite exists for the id, nothing is created.
        if (sprite != null)
        {
            
            Image obj = MonoBehaviour.Instantiate<Image>(imagePrefab);
            obj.name = title;
            obj.color = color;
            // Parents without keeping world position and zeroes the offsets, then SetNativeSize
            // sizes the image to its sprite before the padding offset is applied.
            obj.rectTransform.SetParent(container.transform, false);
            obj.rectTransform.localScale = new Vector3(1, 1, 1);
            obj.rectTransform.offsetMin = new Vector2(0, 0);
            obj.rectTransform.offsetMax = new Vector2(0, 0);
            obj.sprite = sprite;
            images.AddLast(obj);
            imagesLinks.Add(num, obj);
            obj.enabled = true;
            obj.sprite = sprite;
            obj.SetNativeSize();

            obj.rectTransform.anchoredPosition = new Vector2(-Layers.paddings[title + "_" + num][1], -Layers.paddings[title + "_" + num][2]);

        }
    }

    public bool isVisible()
    {
        // Non-nullable layers always count as visible; otherwise a visible child, or a leaf that
        // has images, wins over the visible flag.
        if(!nullable) {
            return true;
        }
        foreach (Layer l in childs)
        {
            if (l.isVisible())
                return true;
        }
        if(childs.Count <= 0 && images.Count > 0) {
            return true;
        }
        return visible;
    }

    private void UpdateVisible() {
    }

    public void ChangeVisible()
    {
        visible = !visible;
        UpdateVisible();
    }

    public void ChangeVisible(bool _visible)
    {
        visible = _visible;
        UpdateVisible();
    }

    public void setMultiselect(bool b)
    {
        multiselect = b;
    }

    public void SetTitle(string s)
    {
        title = s;
    }

    public string GetTitle()
    {
        return title;
    }

    public override string ToString()
    {
        return title + " (" + Size() + ")";
    }

    public void SetTag(string s)
    {
        tag = s;
    }

    public string GetTag()
    {
        return tag;
    }

    public void SetZ(int i)
    {
        z = i;
    }

    public int GetZ()
    {
        return z;
    }

    public void SetColor(string _tag, Color c)
    {
        // Stores the color only on layers whose tag matches, but always recurses into every child,
        // so one call tints all matching layers below.
        if(_tag == tag) {
            color = c;
            SetColor(c);
        }
        foreach (Layer l in childs)
        {
            l.SetColor(_tag, c);
        }
    }

    public Image GetImage()
    {
        if (images.Count > 0)
        {
            return images.First.Value;
        } else
        {
            return null;
        }
    }

    public LinkedList<Image> GetImages()
    {
        return images;
    }

    public void SetColor(Color c)
    {
        foreach (Image img in images)
        {
            img.color = this.color;
        }
    }

    public Color GetColor()
    {
        return color;
    }

    public void setNullable(bool n)
    {
        nullable = n;
    }

    public bool isNullable()
    {
        return nullable;
    }

    public bool isMultiselect()
    {
        return multiselect;
    }

    public bool isColorize()
    {
        return colorize;
    }

    public bool isColorizeManager()
    {
        return colorizeManager;
    }

    public void AddChild(Layer child)
    {
        childs.Add(child);
    }

    public int GetChildsCount()
    {
        return childs.Count;
    }

    public Layer GetChild(int i)
    {
        return childs[i];
    }

    public List<Layer> GetChilds()
    {
        return childs;
    }

    public void AddPart()
    {
        partsNum++;
    }

    public int Size()
    {
        return partsNum;
    }

    //Set image or piece by its id
    public void SetPart(int num)
    {
        // Nullable layers toggle, so choosing a selected id removes it. Multiselect adds up to
        // four ids, e.g. [2, 5] plus 7 gives [2, 5, 7], and a fifth is ignored. Otherwise the one
        // id is replaced, e.g. [3] then 7 calls OnSet(3, 7) and leaves [7]. Negative ids change no
        // selection.
        bool update = false;
        if (nullable)
        {
            if (currentParts.Contains(num))
            {
                //If __nullable__ and part is already selected, hide the part.
                update = true;
                currentParts.Remove(num);
                OnRemove(num);
            }
            else if (multiselect)
            {
                //if __multiselect__ and __nullable__ and the number of parts is less than 4, set part.
                if (currentParts.Count < 4)
                {
                    update = true;
                    if (num >= 0)
                    {
                        currentParts.Add(num);
                        OnAdd(num);
                    }
                }
            }
            else
            {

                //if not multiselect, rewrite part
                if (num >= 0)
                {
                    if (currentParts.Count == 0)
                    {
                        OnAdd(num);
                    }
                    else
                    {
                        // OnSet runs before the list is cleared because it needs the old id to
                        // rekey the image.
                        OnSet(currentParts[0], num);
                        currentParts.Clear();
                    }
                    currentParts.Add(num);
                }
            }
        }
        else
        {
            if (num >= 0)
            {
                if (currentParts.Count == 0)
                {
                    OnAdd(num);
                }
                else
                {
                    OnSet(currentParts[0], num);
                    currentParts.Clear();
                }
                currentParts.Add(num);
            }
        }
    }

    private void OnAdd(int num)
    {
        // Leaves change their own images; inner layers only forward the id, so each child applies
        // its own nullable and multiselect rules.
        if (childs.Count <= 0)
        {
            AddImageForPart(num);
        }
        else
        {
            foreach (Layer l in childs)
            {
                l.SetPart(num);
            }
        }
    }

    private void OnSet(int oldId, int num)
    {
        if (childs.Count <= 0)
        {
            SetImageForPart(oldId, num);
        }
        else
        {
            foreach (Layer l in childs)
            {
                l.SetPart(num);
            }
        }
    }

    private void OnRemove(int num)
    {
        if (childs.Count <= 0)
        {
            RemoveImageForPart(num);
        }
        else
        {
            // Removal is forwarded as SetPart too, so a nullable child holding num drops it by
            // toggling, while a non-nullable child selects it.
            foreach (Layer l in childs)
            {
                l.SetPart(num);
            }
        }
    }

    public int[] GetCurrentParts()
    {
        // Returns a copy, so callers cannot change the selection through it.
        return currentParts.ToArray();
    }

    public Sprite LoadSprite(int num)
    {
        // The as cast yields null when the asset is missing or is not a Sprite, which callers
        // treat as no image for that part.
        return Resources.Load("images/" + title + "_" + num, typeof(Sprite)) as Sprite;
    }

    public void Reset()
    {
        // Non-nullable layers return to part 0; nullable ones lose their selection, and nullable
        // leaves destroy every image.
        if (!isNullable())
        {
            SetPart(0);
        }
        else
        {
            currentParts.Clear();
        }
        if (childs.Count <= 0)
        {
            //Remove all piece images
            if (isNullable())
            {
                imagesLinks.Clear();
                foreach (Image img in images)
                {
                    MonoBehaviour.Destroy(img.gameObject);
                }
                images.Clear();
            }
        }
        else
        {
            foreach (Layer l in childs)
            {
                l.Reset();
            }
        }
        // Sets this layer's tag color back to white, which also recurses through the children.
        SetColor(tag, Color.white);
    }

    public void Clear()
    {
        if (!isNullable())
        {
            // SetPart(-1) changes no selection, since negative ids are never added, so a
            // non-nullable layer keeps its current part and image.
            SetPart(-1);
        }
        else
        {
            currentParts.Clear();
            SetPart(-1);
        }
        if (childs.Count <= 0)
        {
            //Remove all piece images
            if (isNullable())
            {
                imagesLinks.Clear();
                foreach (Image img in images)
                {
                    MonoBehaviour.Destroy(img.gameObject);
                }
                images.Clear();
            }
        }
        else
        {
            foreach (Layer l in childs)
            {
                l.Clear();
            }
        }
        SetColor(tag, Color.white);
    }

    public bool IsSelected(int z) {
        return currentParts.Contains(z);
    }
    public int CurrentSelected() {
        return currentParts.Count;
    }
}
