using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Texts of the labels and messages, from Resources/texts: one "key=text" a line.
/// </summary>
public class Local {
	private static Local instance;
	private Dictionary<string, string> texts = new Dictionary<string, string> ();

	private Local () {
		TextAsset file = (TextAsset)Resources.Load ("texts", typeof(TextAsset));
		foreach (string line in file.text.Split ('\n')) {
			int split = line.IndexOf ('=');
			if (split > 0) {
				texts [line.Substring (0, split)] = line.Substring (split + 1).TrimEnd ('\r');
			}
		}
	}

	public static Local getInstance () {
		if (instance == null) {
			instance = new Local ();
		}
		return instance;
	}

	/// <summary>
	/// A key that the texts file does not have reads as itself.
	/// </summary>
	public string getText (string key) {
		string text;
		return texts.TryGetValue (key, out text) ? text : key;
	}

	/// <summary>
	/// Writes Keys.cs under Application.dataPath, a constant for each key of the texts file.
	/// </summary>
	public void generateKeys () {
		StringBuilder source = new StringBuilder ("/// <summary>\n/// The keys of Resources/texts, written by Local.generateKeys.\n/// </summary>\npublic static class Keys {\n");
		foreach (string key in texts.Keys) {
			source.Append ("\tpublic const string " + key + " = \"" + key + "\";\n");
		}
		source.Append ("}\n");
		File.WriteAllText (Path.Combine (Application.dataPath, "Keys.cs"), source.ToString ());
	}
}
