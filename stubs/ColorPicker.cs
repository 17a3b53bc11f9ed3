// Stand-in for the uCPf colour picker widget: it opens at a colour, and a colour that the user
// picks (the host sets it) goes to its listeners.
using UnityEngine;
using UnityEngine.Events;

namespace uCPf
{
	public class ColorPicker : MonoBehaviour
	{
		public UnityEvent<Color> onValueChanged = new UnityEvent<Color> ();
		private Color current;

		public Color color {
			get => current;
			set {
				current = value;
				onValueChanged.Invoke (value);
			}
		}

		public void Show (Color color)
		{
			current = color;
			gameObject.SetActive (true);
		}
	}
}
