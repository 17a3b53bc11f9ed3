// Stand-in for the Unity engine: the frame loop that runs the behaviours, and the engine's
// services (application, screen, input, time, log, PlayerPrefs, Resources).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// What the host calls: run a frame, press a key, see the root objects, start a new world.
	/// </summary>
	public static class Engine
	{
		internal static List<GameObject> roots = new List<GameObject> ();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour> ();
		internal static List<Object> destroyQueue = new List<Object> ();
		internal static HashSet<KeyCode> keys = new HashSet<KeyCode> ();
		internal static bool quitting;
		internal static int world;
		private static List<(MonoBehaviour owner, IEnumerator routine, bool endOfFrame)> routines = new List<(MonoBehaviour, IEnumerator, bool)> ();
		private static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo> ();
		private static DateTime lastFrame = DateTime.UtcNow;

		public static IReadOnlyList<GameObject> Roots => roots;

		/// <summary>Forgets every object, as a new run of the program starts with none.</summary>
		public static void Reset ()
		{
			roots.Clear ();
			behaviours.Clear ();
			destroyQueue.Clear ();
			routines.Clear ();
			keys.Clear ();
			quitting = false;
			world++;
			Screen.SetResolution (1080, 1920, true);
			PlayerPrefs.values = null;
			lastFrame = DateTime.UtcNow;
		}

		/// <summary>Held down during the next frame.</summary>
		public static void PressKey (KeyCode key) => keys.Add (key);

		/// <summary>Runs one frame; false once the application has quit.</summary>
		public static bool Frame ()
		{
			DateTime now = DateTime.UtcNow;
			Time.deltaTime = (float)(now - lastFrame).TotalSeconds;
			lastFrame = now;
			foreach (MonoBehaviour b in behaviours.ToList ())
				if (Running (b) && !b.started) {
					b.started = true;
					Call (b, "Start");
				}
			Each ("FixedUpdate");
			Each ("Update");
			Resume (false);
			Each ("LateUpdate");
			Resume (true);
			keys.Clear ();
			foreach (Object o in destroyQueue.ToList ())
				DestroyNow (o);
			destroyQueue.Clear ();
			behaviours.RemoveAll (b => b.destroyed);
			if (quitting) {
				foreach (GameObject root in roots.ToList ())
					DestroyNow (root);
				PlayerPrefs.Save ();
				Reset ();
				return false;
			}
			return true;
		}

		private static bool Running (MonoBehaviour b) => b.awoken && !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

		private static void Each (string method)
		{
			foreach (MonoBehaviour b in behaviours.ToList ())
				if (Running (b) && b.started)
					Call (b, method);
		}

		/// <summary>Calls the behaviour's own method of that name, public or not, if it has one.</summary>
		internal static void Call (MonoBehaviour b, string method)
		{
			if (!methods.TryGetValue ((b.GetType (), method), out MethodInfo info))
				methods [(b.GetType (), method)] = info = b.GetType ().GetMethod (method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			info?.Invoke (b, BindingFlags.DoNotWrapExceptions, null, null, null);
		}

		/// <summary>Runs a coroutine to its next yield: null waits a frame, WaitForEndOfFrame the frame's end.</summary>
		internal static void Step (MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.destroyed && routine.MoveNext ())
				routines.Add ((owner, routine, routine.Current is WaitForEndOfFrame));
		}

		private static void Resume (bool endOfFrame)
		{
			foreach (var r in routines.Where (r => r.endOfFrame == endOfFrame).ToList ()) {
				routines.Remove (r);
				Step (r.owner, r.routine);
			}
		}

		private static void DestroyNow (Object o)
		{
			if (o.destroyed)
				return;
			o.destroyed = true;
			if (o is GameObject g) {
				foreach (Transform child in g.transform)
					DestroyNow (child.gameObject);
				foreach (Component c in g.components)
					DestroyNow (c);
				g.transform.parent?.children.Remove (g.transform);
				roots.Remove (g);
			} else if (o is MonoBehaviour b && b.awoken) {
				Call (b, "OnDestroy");
			}
		}
	}

	public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

	public enum KeyCode { Escape }

	public static class Application
	{
		/// <summary>The setting PERSISTENT_DATA_PATH, ./data when it is not set.</summary>
		public static string persistentDataPath => Directory.CreateDirectory (Environment.GetEnvironmentVariable ("PERSISTENT_DATA_PATH") ?? "data").FullName;

		/// <summary>The folder that holds Resources.</summary>
		public static string dataPath => AppContext.BaseDirectory;

		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

		public static void OpenURL (string url) => Console.WriteLine ("Open URL: " + url);

		/// <summary>At the end of the frame every object is destroyed and PlayerPrefs are saved.</summary>
		public static void Quit () => Engine.quitting = true;
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1080;
		public static int height { get; private set; } = 1920;
		public static float dpi => 480;

		public static void SetResolution (int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	public static class Input
	{
		public static bool GetKeyDown (KeyCode key) => Engine.keys.Contains (key);
	}

	public static class Time
	{
		/// <summary>The real time since the last frame.</summary>
		public static float deltaTime { get; internal set; }
	}

	public static class Debug
	{
		public static void Log (object message) => Console.Error.WriteLine (message);
	}

	/// <summary>Kept in the file PlayerPrefs under persistentDataPath, written by Save and at quit.</summary>
	public static class PlayerPrefs
	{
		internal static Dictionary<string, int> values;

		private static string file => Path.Combine (Application.persistentDataPath, "PlayerPrefs");

		private static Dictionary<string, int> Values => values ??= !File.Exists (file) ? new Dictionary<string, int> ()
			: File.ReadAllLines (file).Select (l => l.Split ('=')).ToDictionary (p => p [0], p => int.Parse (p [1]));

		public static int GetInt (string key, int defaultValue) => Values.TryGetValue (key, out int value) ? value : defaultValue;

		public static void SetInt (string key, int value) => Values [key] = value;

		public static void Save () => File.WriteAllLines (file, Values.Select (p => p.Key + "=" + p.Value));
	}

	/// <summary>Reads the Resources folder beside the build: a Sprite from a PNG, a TextAsset from text.</summary>
	public static class Resources
	{
		public static Object Load (string path, Type type)
		{
			string folder = Path.Combine (AppContext.BaseDirectory, "Resources", Path.GetDirectoryName (path));
			string file = Directory.Exists (folder) ? Directory.GetFiles (folder, Path.GetFileName (path) + ".*").FirstOrDefault () : null;
			if (file == null)
				return null;
			Object asset;
			if (type == typeof(Sprite)) {
				Texture2D texture = new Texture2D (2, 2);
				texture.LoadImage (File.ReadAllBytes (file));
				texture.name = Path.GetFileNameWithoutExtension (file);
				asset = Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), new Vector2 (0.5f, 0.5f), 100);
			} else {
				asset = new TextAsset { text = File.ReadAllText (file) };
			}
			asset.name = Path.GetFileNameWithoutExtension (file);
			return asset;
		}

		/// <summary>Nothing is cached, so there is nothing to unload.</summary>
		public static void UnloadUnusedAssets () { }
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public class WaitForEndOfFrame { }

	[AttributeUsage (AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	public static class Random
	{
		private static System.Random random = new System.Random ();

		/// <summary>Both ends included.</summary>
		public static float Range (float min, float max) => min + (float)random.NextDouble () * (max - min);

		/// <summary>The upper end excluded.</summary>
		public static int Range (int min, int max) => random.Next (min, max);
	}

	public static class Mathf
	{
		public static float Ceil (float f) => (float)Math.Ceiling (f);
		public static int RoundToInt (float f) => (int)Math.Round (f);
	}
}
