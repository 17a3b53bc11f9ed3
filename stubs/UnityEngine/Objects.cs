// Stand-in for the Unity engine: objects, components and the hierarchy of rect transforms.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		public virtual string name { get; set; }

		public static implicit operator bool (Object o) => !ReferenceEquals (o, null) && !o.destroyed;
		public static bool operator == (Object a, Object b) => (!a && !b) || ReferenceEquals (a, b);
		public static bool operator != (Object a, Object b) => !(a == b);
		public override bool Equals (object o) => ReferenceEquals (this, o);
		public override int GetHashCode () => base.GetHashCode ();

		/// <summary>Takes effect at the end of the frame.</summary>
		public static void Destroy (Object obj) => Engine.destroyQueue.Add (obj);

		public static T Instantiate<T> (T original) where T : Object => Instantiate (original, null, false);

		/// <summary>Copies the GameObject, or the component's GameObject, with its children.</summary>
		public static T Instantiate<T> (T original, Transform parent, bool worldPositionStays) where T : Object
		{
			GameObject source = original as GameObject ?? (original as Component).gameObject;
			// The copy keeps the original's name, where Unity adds (Clone) to it.
			// worldPositionStays is ignored: the copy keeps its local position, as Unity does only
			// when that argument is false.
			GameObject copy = source.Clone (parent);
			if (original is GameObject)
				return copy as T;
			return copy.components [source.components.IndexOf (original as Component)] as T;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public T GetComponent<T> () where T : Component => gameObject.GetComponent<T> ();
		public T GetComponentInChildren<T> () where T : Component => gameObject.GetComponentInChildren<T> ();

		/// <summary>A field copy for the given GameObject; an event gets its own listener list.</summary>
		internal Component CloneTo (GameObject owner)
		{
			// A shallow copy: fields that refer to objects inside the copied hierarchy still point
			// at the originals, whereas Unity points such references at the copies.
			Component copy = (Component)MemberwiseClone ();
			copy.gameObject = owner;
			for (System.Type t = GetType (); t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (f.GetValue (copy) is UnityEventBase e)
						f.SetValue (copy, e.Copy ());
			if (copy is Transform transform) {
				transform.parentTransform = null;
				transform.children = new List<Transform> ();
			}
			if (copy is MonoBehaviour behaviour) {
				behaviour.awoken = behaviour.started = false;
				Engine.behaviours.Add (behaviour);
			}
			return copy;
		}
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public void StartCoroutine (IEnumerator routine) => Engine.Step (this, routine);
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component> ();

		public GameObject () : this ("New Game Object") { }

		public GameObject (string name)
		{
			this.name = name;
			// Every GameObject gets a RectTransform here, while in Unity a plain GameObject gets a
			// Transform.
			components.Add (new RectTransform { gameObject = this });
			Engine.roots.Add (this);
		}

		public Transform transform => (Transform)components [0];
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive (bool value)
		{
			activeSelf = value;
			// Only Awake is called. Unlike Unity, no OnEnable or OnDisable is ever called on the
			// behaviours.
			Awake ();
		}

		public T AddComponent<T> () where T : Component, new()
		{
			T component = new T { gameObject = this };
			components.Add (component);
			if (component is MonoBehaviour behaviour)
				Engine.behaviours.Add (behaviour);
			Awake ();
			return component;
		}

		public T GetComponent<T> () where T : Component => components.OfType<T> ().FirstOrDefault ();

		/// <summary>Depth first over the active objects, this one first.</summary>
		public T GetComponentInChildren<T> () where T : Component
		{
			if (!activeInHierarchy)
				return null;
			T found = GetComponent<T> ();
			foreach (Transform child in transform)
				found = found ?? child.gameObject.GetComponentInChildren<T> ();
			return found;
		}

		/// <summary>Awakes each behaviour once, when its object is first active in the hierarchy.</summary>
		internal void Awake ()
		{
			if (!activeInHierarchy)
				return;
			foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour> ().ToList ())
				if (!behaviour.awoken) {
					behaviour.awoken = true;
					Engine.Call (behaviour, "Awake");
				}
			foreach (Transform child in transform)
				child.gameObject.Awake ();
		}

		internal GameObject Clone (Transform parent)
		{
			GameObject copy = new GameObject (name) { activeSelf = false };
			copy.components = components.Select (c => c.CloneTo (copy)).ToList ();
			foreach (Transform child in transform)
				child.gameObject.Clone (copy.transform);
			copy.transform.SetParent (parent, false);
			copy.SetActive (activeSelf);
			return copy;
		}
	}

	public abstract class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform> ();

		public Vector3 localScale = Vector3.one;
		public abstract Vector3 localPosition { get; set; }

		public Transform parent { get => parentTransform; set => SetParent (value); }

		public void SetParent (Transform parent) => SetParent (parent, true);

		/// <summary>
		/// The local position is kept whatever worldPositionStays says, unlike Unity, which keeps
		/// the world position when it is true.
		/// </summary>
		public void SetParent (Transform parent, bool worldPositionStays)
		{
			if (parentTransform != null)
				parentTransform.children.Remove (this);
			else
				Engine.roots.Remove (gameObject);
			parentTransform = parent;
			if (parent != null)
				parent.children.Add (this);
			else
				Engine.roots.Add (gameObject);
			gameObject.Awake ();
		}

		/// <summary>The children in order, as they were when the loop began.</summary>
		public IEnumerator GetEnumerator () => children.ToList ().GetEnumerator ();
	}

	/// <summary>
	/// Every GameObject's transform. The rect is placed in the parent's rect by the anchors, and the
	/// local position is the anchored position measured from the anchors' reference point.
	/// </summary>
	public class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2 (0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2 (0.5f, 0.5f);
		public Vector2 pivot = new Vector2 (0.5f, 0.5f);
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta = new Vector2 (100, 100);
		private float z;

		public Vector2 offsetMin {
			get => anchoredPosition - Vector2.Scale (sizeDelta, pivot);
			set => Place (value, offsetMax);
		}

		public Vector2 offsetMax {
			get => offsetMin + sizeDelta;
			set => Place (offsetMin, value);
		}

		private void Place (Vector2 min, Vector2 max)
		{
			sizeDelta = max - min;
			anchoredPosition = min + Vector2.Scale (sizeDelta, pivot);
		}

		private Rect ParentRect () => parent != null ? ((RectTransform)parent).rect : new Rect (0, 0, 0, 0);

		/// <summary>Relative to the pivot; a root canvas covers the screen.</summary>
		public Rect rect {
			get {
				Vector2 size = Vector2.Scale (ParentRect ().size, anchorMax - anchorMin) + sizeDelta;
				if (parent == null && GetComponent<Canvas> () != null)
					size = new Vector2 (Screen.width / localScale.x, Screen.height / localScale.y);
				return new Rect (-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}

		private Vector2 AnchorPoint ()
		{
			Rect p = ParentRect ();
			Vector2 anchor = anchorMin + Vector2.Scale (anchorMax - anchorMin, pivot);
			return new Vector2 (p.x + p.width * anchor.x, p.y + p.height * anchor.y);
		}

		public override Vector3 localPosition {
			get {
				Vector2 position = AnchorPoint () + anchoredPosition;
				return new Vector3 (position.x, position.y, z);
			}
			set {
				anchoredPosition = (Vector2)value - AnchorPoint ();
				z = value.z;
			}
		}
	}
}
