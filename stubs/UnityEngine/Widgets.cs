// Stand-in for the Unity engine's UI: image, text, button and scroll view.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Image : MonoBehaviour
	{
		public Sprite sprite;
		public Color color = Color.white;

		public RectTransform rectTransform => (RectTransform)transform;

		/// <summary>Sized to the sprite's pixels, at the lower anchor.</summary>
		public void SetNativeSize ()
		{
			if (sprite == null)
				return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = sprite.rect.size;
		}
	}

	public class Text : MonoBehaviour
	{
		public string text = string.Empty;
	}

	public class Button : MonoBehaviour
	{
		public bool interactable = true;
		public UnityEvent onClick = new UnityEvent ();
	}

	/// <summary>Moves its content over its own rect; a move raises onValueChanged with (horizontal, vertical).</summary>
	public class ScrollRect : MonoBehaviour
	{
		public RectTransform content;
		public UnityEvent<Vector2> onValueChanged = new UnityEvent<Vector2> ();

		private float range => System.Math.Max (0, content.rect.height - ((RectTransform)transform).rect.height);

		/// <summary>1 shows the top of the content, 0 its bottom.</summary>
		public float verticalNormalizedPosition {
			set {
				float y = (1 - value) * range;
				if (y != content.anchoredPosition.y) {
					content.anchoredPosition = new Vector2 (content.anchoredPosition.x, y);
					onValueChanged.Invoke (new Vector2 (0, value));
				}
			}
		}
	}
}
