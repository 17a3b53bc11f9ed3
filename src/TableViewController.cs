/*
 * Start builds the cell pool once. SetContent then sizes the tiles to the container width, fills
 * the pool with a hidden spare row above the first content row, and sets the content height.
 * Scroll takes the normalized scroll position, moves a separate indicator and turns content
 * movement into row recycles, one per cellSize travelled. Selection borders are refreshed from
 * selectedFunction after every fill, recycle and click.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

/// <summary>
/// Shows any number of sprites with a fixed pool of cacheSize cells. Each time the content scrolls a
/// full row, the row leaving one edge is moved to the other edge and refilled.
/// </summary>
public class TableViewController : MonoBehaviour {

	/// <summary>
	/// Kept in screen order with the top pool row first; Scroll rotates rows between the two ends.
	/// </summary>
	public List < TableCell > cachePool = new List<TableCell>();

    public RectTransform partsContainerTransform;
	public ScrollRect scrollRect;

    private Func<int, bool> selectedFunction;

	public float padding = 40.0f;
	public int tilesNumInRow = 4;
	
	private float tileSize;
	private float cellSize;

    /// <summary>
    /// Counts pool rows in Start and at the top of SetContent, but content rows once SetContent has
    /// filled the pool.
    /// </summary>
    private int rowNum = 0;
	private int topNum = 0;
	/// <summary>
	/// Content index of the first cell in the top pool row; it starts at -tilesNumInRow for the
	/// spare row.
	/// </summary>
	private int bottomNum = 0;
    private int cacheSize = 20;
    private int elementsNum;
	private Action<int> clickFunction;
	private int currentRow = 0;
	private float scrollRectHeight;
	/// <summary>
	/// Padding plus one cellSize for each net row recycled upward; both recycle loops place rows
	/// from this value.
	/// </summary>
	private float moveHeight;
    private float currentHeight;
    private float lastPosition = 0;
    private float deltaY = 0;
    private float scrollProgress = 0;
	private float scrollLimit = 0;

	public RectTransform scrollTransform;
	public Image scrollImage;

	private float scrollTimer = 0;
    private Sprite[] content = new Sprite[0];

    int rows;
    int columns;

	void Awake() {
		scrollRect = GetComponent<ScrollRect> ();
	}

	void Start () {
		// Builds only full rows, so the pool holds rowNum * tilesNumInRow cells: with 20 and 4
		// that is 5 rows of 4.
		rowNum = (int) Mathf.Ceil( ((float)cacheSize)/((float)tilesNumInRow));
        int currentNumber = -tilesNumInRow;
        for (int i = 0; i < rowNum; i++) {
			for (int j = 0; j < tilesNumInRow; j++) {
                GameObject cellObject = new GameObject();
                cellObject.name = "Icon";

                GameObject imageObject = new GameObject();
                imageObject.transform.parent = cellObject.transform;

                Image image = imageObject.AddComponent<Image>();
                image.rectTransform.localScale = new Vector3(1, 1, 1);
                image.rectTransform.anchorMin = new Vector2(0, 0);
                image.rectTransform.anchorMax = new Vector2(1, 1);
                image.rectTransform.pivot = new Vector2(0, 1);
				image.rectTransform.offsetMin = new Vector2(0, 0);
                image.rectTransform.offsetMax = new Vector2(0, 0);

                Image selecter = cellObject.AddComponent<Image>();
                selecter.color = new Color(186.0f / 255.0f, 227.0f / 255.0f, 248.0f / 255.0f);
                selecter.enabled = false;

                Button button = cellObject.AddComponent<Button>();
                RectTransform rectTransform = cellObject.GetComponent<RectTransform>();
                TableCell cell = cellObject.AddComponent<TableCell>();
                button.onClick.AddListener(() => click(cell));
                cell.SetCell(currentNumber, image, selecter, rectTransform, button);

                cachePool.Add(cell);
                currentNumber++;
            }
        }
	}

	public void SetContent(Sprite[] images, Action<int> _clickFunction, Func<int, bool> _selectedFunction) {
		clickFunction = _clickFunction;
        selectedFunction = _selectedFunction;


        content = images;

        int currentNumber = -tilesNumInRow;
		topNum = 0;
		bottomNum = -tilesNumInRow;
		lastPosition = 0;
		scrollProgress = 0;
		rowNum = (int) Mathf.Ceil( ((float)cacheSize)/((float)tilesNumInRow));
		
		// Example: width 1000, padding 40 and 4 per row give w = 800, tileSize = 200 and cellSize
		// = 240.
		float w = partsContainerTransform.rect.width - padding * (tilesNumInRow+1);

		tileSize = w / tilesNumInRow;
		cellSize = padding + tileSize;

		for (int i = 0; i < rowNum; i++) {
			for (int j = 0; j < tilesNumInRow; j++) {
                TableCell cell = cachePool[currentNumber + tilesNumInRow];
                
                cell.Image().enabled = false;
                if (currentNumber >= 0 && currentNumber < content.Length)
                {
					cell.Image().enabled = true;
					cell.Image().sprite = content[currentNumber];
				}
				// topNum ends as the content index that the next row loaded at the bottom
				// starts from, past the end too when there are fewer items than cells.
				if (currentNumber >= 0) {
					topNum++;
				}

                cell.SetCurrentNumber(currentNumber);
                RectTransform rectTransform = cell.RectTransform();
				rectTransform.SetParent(partsContainerTransform);
                rectTransform.localScale = new Vector3(1, 1, 1);
				rectTransform.anchorMin = new Vector2(0, 1);
				rectTransform.anchorMax = new Vector2(0, 1);
				rectTransform.pivot = new Vector2(0, 1);
				rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, 30);

				// Row i sits at y = -padding - cellSize*(i-1), so row 0 is the hidden spare row,
				// one cellSize above the first content row at -padding.
				rectTransform.localPosition = new Vector3 (padding + cellSize * j, -padding - cellSize * (i-1), 0);
				rectTransform.sizeDelta = new Vector2 (tileSize, tileSize);
                currentNumber++;
			}
		}

        elementsNum = images.Length;
        rowNum = (int)Mathf.Ceil(((float)elementsNum) / ((float)tilesNumInRow));
		currentRow = 0;
        // Example: 10 images at 4 per row make 3 rows; with cellSize 240 and padding 40 the
        // content is 760 tall.
        scrollRectHeight = padding + rowNum * cellSize;
		partsContainerTransform.sizeDelta = new Vector2 (0, scrollRectHeight);
		moveHeight = padding;
		scrollLimit = cellSize;
        updateSelected(cachePool);
	}

	public void Scroll(Vector2 np) {
		// np.y runs from 1 at the top to 0 at the bottom, which maps the indicator from 0 down to
		// -scrollRectHeight. The indicator never sits higher than minus its own height.
		float scrollHeight = -scrollRectHeight * (1 - np.y);
		if (scrollHeight>-scrollTransform.sizeDelta.y) {
			scrollHeight = -scrollTransform.sizeDelta.y;
		}

		scrollTransform.localPosition = new Vector3 (scrollTransform.localPosition.x, scrollHeight, 0);

		// Restarts the one-second fade in Update.
		scrollTimer = 1;

        // Content y grows as the user scrolls down the list, so positive progress recycles rows
        // downward. For example, cellSize 240 and progress 500 move two rows and leave 20.
        deltaY = partsContainerTransform.localPosition.y - lastPosition;
        lastPosition = partsContainerTransform.localPosition.y;
        scrollProgress += deltaY;

		while (scrollProgress >= scrollLimit) {
			scrollProgress -= scrollLimit;
			currentRow ++;
			Debug.Log ("MOVE UP!");
			List < TableCell > subList = cachePool.GetRange(0, tilesNumInRow);
			cachePool.RemoveRange (0, tilesNumInRow);
			int j = 0;
			// Whole pool rows left after the top row is taken out.
			int n = cachePool.Count / tilesNumInRow;

            // Each cell of the old top row moves one cellSize below the current last row, placed
            // left to right.
            foreach (TableCell cell in subList) {
                cell.RectTransform().localPosition = new Vector3(padding + cellSize * (j++), -(moveHeight + n * cellSize), 0);

                // Cells past the end of the content are hidden but keep their old number;
                // updateSelected ignores hidden cells.
                if (topNum >= 0 && topNum < content.Length)
                {
                    cell.Image().enabled = true;
                    cell.SetCurrentNumber(topNum);
                    cell.Image().sprite = content[topNum];
                }
                else
                {
                    cell.Image().enabled = false;
                }
                topNum++;
                bottomNum++;
            }
            moveHeight += cellSize;

            cachePool.AddRange (subList);

            updateSelected(cachePool);
		}
		while (scrollProgress <= -scrollLimit) {
			scrollProgress += scrollLimit;
			currentRow --;
			Debug.Log ("MOVE DOWN!");
			// All rows but the bottom one are set aside; the bottom row becomes the new top row,
			// filled right to left as bottomNum counts down.
			List < TableCell > subList = cachePool.GetRange(0, cachePool.Count-tilesNumInRow);
			cachePool.RemoveRange (0, cachePool.Count-tilesNumInRow);
			int j = tilesNumInRow-1;
			int n = cachePool.Count / tilesNumInRow;
            foreach (TableCell cell in cachePool) {
				topNum--;
				bottomNum--;
				// With n = 1, this lands one cellSize above the current top row.
				cell.RectTransform().localPosition = new Vector3 (padding + cellSize * (j--), -(moveHeight-(n+1) * cellSize), 0);

                if (bottomNum >= 0 && bottomNum < content.Length)
                {
                    cell.Image().enabled = true;
                    cell.SetCurrentNumber(bottomNum);
                    cell.Image().sprite = content[bottomNum];
                }
                else
                {
                    cell.Image().enabled = false;
                }
            }
            moveHeight -= cellSize;

			cachePool.AddRange (subList);

			updateSelected(cachePool);
		}
	}

	/**
	 * Updates selected cells in cachePool 
	 */
	private void updateSelected(List < TableCell > cells) {
		foreach (TableCell cell in cells) {
            // The enabled check keeps hidden cells, whose numbers may be stale, from showing a
            // border.
            if (selectedFunction != null && selectedFunction(cell.GetCurrentNumber()) && cell.Image().enabled)
            {
                cell.Select(true);
            }
            else
            {
                cell.Select(false);
            }
        }
    }

    public void updateSelected()
    {
        if (cachePool != null)
            updateSelected(cachePool);
    }

    /**
     * Calls after cell click
     */
    private void click(TableCell cell) {
		clickFunction (cell.GetCurrentNumber());
        // Refreshes the borders right after the callback, which may change what selectedFunction
        // returns.
        updateSelected(cachePool);
    }
	
	// Update is called once per frame
	void Update () {
		scrollTimer -= Time.deltaTime;
		if (scrollTimer >= 0) {
			// Alpha follows the timer, so the indicator fades from opaque to clear over one second
			// after the last scroll.
			scrollImage.color = new Color(0.4f, 0.4f, 0.4f, scrollTimer);
		}
    }
}
