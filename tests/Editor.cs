using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

/// <summary>
/// One run of the editor as the start builds it, on a data folder of its own, driven by the
/// start's commands. Restart quits and starts again on the same data.
/// </summary>
public sealed class Editor : IDisposable {
	public readonly string Data = Directory.CreateTempSubdirectory ("avatar").FullName;
	public Scene Scene;

	public Editor (string lang = "en_US.UTF-8") {
		Environment.SetEnvironmentVariable ("PERSISTENT_DATA_PATH", Data);
		Environment.SetEnvironmentVariable ("LANG", lang);
		Start ();
	}

	private void Start () {
		Engine.Reset ();
		Layers.paddings.Clear ();
		Scene = new Scene ();
		Engine.Frame ();
	}

	/// <summary>
	/// What the commands print, toasts included.
	/// </summary>
	public string Do (params string[] commands) {
		StringWriter output = new StringWriter ();
		Console.SetOut (output);
		foreach (string command in commands) {
			Scene.Run (command, output);
		}
		return output.ToString ();
	}

	public void Restart () {
		Do ("quit");
		Start ();
	}

	public string File (string name) => Path.Combine (Data, name);

	public Layer Layer (string title) => Scene.Layers.layersDictionary [title];

	public int[] Parts (string title) => Layer (title).GetCurrentParts ();

	public Color ColorOf (string title) => Layer (title).GetImage ().color;

	public T Get<T> (string name, int n = 1) where T : Component => Scene.Find (name, n).GetComponent<T> ();

	public string SlotText (int n) => Scene.Find ("Slot", n).GetComponentInChildren<Text> ().text;

	public bool Shown (string name) => Scene.Find (name) != null;

	/// <summary>
	/// The sprites of the grid's cells that show one, top row first.
	/// </summary>
	public IEnumerable<string> Cells () => Scene.Grid.cachePool.Where (c => c.Image ().enabled).Select (c => c.Image ().sprite.name);

	/// <summary>
	/// The content numbers of the cells marked as chosen.
	/// </summary>
	public IEnumerable<int> Marked () => Scene.Grid.cachePool.Where (c => c.GetComponent<Image> ().enabled).Select (c => c.GetCurrentNumber ());

	public void TapCell (string sprite) => Scene.Grid.cachePool.First (c => c.Image ().enabled && c.Image ().sprite.name == sprite).GetComponent<Button> ().onClick.Invoke ();

	public void PutPhoto (Color color) {
		Texture2D photo = new Texture2D (8, 4);
		photo.SetPixels (Enumerable.Repeat (color, 32).ToArray ());
		System.IO.File.WriteAllBytes (Path.Combine (Directory.CreateDirectory (File ("Gallery")).FullName, "photo.png"), photo.EncodeToPNG ());
	}

	public void Dispose () {
		Do ("quit");
		Directory.Delete (Data, true);
	}
}
