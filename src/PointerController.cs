/*
 * Slides a UI element horizontally to a target x, with y set to 0, over cc/22 seconds per move.
 */
using UnityEngine;
using UnityEngine.UI;

public class PointerController : MonoBehaviour {
	private RectTransform cachedTransform;
	private Vector3 oldPosition;
	private Vector3 newPosition;
	private float c;
	private float t= -1;
	void Awake () {
		cachedTransform = GetComponent<RectTransform> ();
	}
	public void MoveTo(float x, float cc){
		t = 0;
		oldPosition = cachedTransform.anchoredPosition;
		newPosition = new Vector3(x, 0,0);
		// c is progress per second: cc = 11 gives c = 2, so the move ends after 0.5 s.
		c = 22.0f/cc;
	}
	void Update () {
		if (t >= 0) {
			t+=Time.deltaTime;
			cachedTransform.anchoredPosition = Vector3.Lerp (oldPosition, newPosition, t*c);
			if (t*c > 1) {
				t = -1;
			}
		}
	}
}
