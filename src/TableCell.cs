using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A reusable grid tile. currentNumber is the content index it shows, and can be negative or past
/// the end for a blank slot.
/// </summary>
public class TableCell : MonoBehaviour {
	
	private int currentNumber = 0;
    private Image image;
    private Image selecter;
    private Button button;
    private RectTransform transform;

    /**
	 * Sets all fields
	 */
	public void SetCell(int id, Image _image, Image _selecter, RectTransform _transform, Button _button) {
		// Called once when the cell is created; recycling later goes through SetCurrentNumber
		// only.
		currentNumber = id;
        image = _image;
        selecter = _selecter;
        transform = _transform;
        button = _button;
    }

    /**
	 * Sets a new current number.
	 */
	public void SetCurrentNumber(int i){
            currentNumber = i;   
	}

    /**
     * Gets current number for cell
     */
    public int GetCurrentNumber() {
        return currentNumber;
    }

    /**
     * Select or unselected cell (show border)
     */
    public void Select(bool b) {
        // selecter is the tinted background behind the sprite, shown as the selection border.
        selecter.enabled = b;
    }

    /**
     * Return cell Image for set sprite
     */
    public Image Image() {
        return image;
    }

    /**
     * Return cell rectTransform
     */
    public RectTransform RectTransform() {
        return transform;
    }
}
