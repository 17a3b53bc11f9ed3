/*
 * On Start, writes the localized string keyed by each listed object's name into that object's
 * Text, or failing that the first Text found on it or its children, and also into a TextMesh on
 * it; null entries are skipped. generateKeys just forwards to Local.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizationUI : MonoBehaviour {
    public GameObject[] goArray;
	// Use this for initialization
	private void Start () {
        foreach (GameObject go in goArray)
        {
            if (go != null)
            {
                if (go.GetComponent<Text>() != null)
                {
                    go.GetComponent<Text>().text = Local.getInstance().getText(go.name);
                }
                else
                {
                    Text childText = go.GetComponentInChildren<Text>();
                    if (childText != null)
                    {
                        childText.text = Local.getInstance().getText(go.name);
                    }
                }
                
                if (go.GetComponent<TextMesh>() != null)
                {
                    go.GetComponent<TextMesh>().text = Local.getInstance().getText(go.name);
                }
                else
                {
                    // With no TextMesh present, the first Text found is written again with the
                    // same string.
                    Text childText = go.GetComponentInChildren<Text>();
                    if (childText != null)
                    {
                        childText.text = Local.getInstance().getText(go.name);
                    }
                }
            }
        }
    }

    public void generateKeys()
    {
        Local.getInstance().generateKeys();
    }
}
