// Stand-in for the Unity engine: canvas, camera, text mesh and events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public float referencePixelsPerUnit = 100;

		/// <summary>The canvas's own scale, as on a screen-space canvas.</summary>
		public float scaleFactor {
			get => transform.localScale.x;
			set => transform.localScale = new Vector3 (value, value, 1);
		}
	}

	public class Camera : Behaviour
	{
		/// <summary>
		/// A plain field that stays null until something assigns it, unlike Unity, where
		/// Camera.main finds the enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main;
	}

	public class TextMesh : Component
	{
		public string text;
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction ();

	public delegate void UnityAction<T> (T arg);

	public abstract class UnityEventBase
	{
		protected List<Delegate> listeners = new List<Delegate> ();

		internal UnityEventBase Copy ()
		{
			UnityEventBase copy = (UnityEventBase)MemberwiseClone ();
			copy.listeners = new List<Delegate> (listeners);
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener (UnityAction call) => listeners.Add (call);

		public void Invoke ()
		{
			foreach (UnityAction call in listeners.ToArray ())
				call ();
		}
	}

	public class UnityEvent<T> : UnityEventBase
	{
		public void AddListener (UnityAction<T> call) => listeners.Add (call);

		public void Invoke (T arg)
		{
			foreach (UnityAction<T> call in listeners.ToArray ())
				call (arg);
		}
	}
}
