// Stand-in for the native plug-in (the device is not rebuilt): toasts print, the photo picker
// answers with the newest PNG of the gallery folder (Gallery/ under persistentDataPath), a save
// writes into that folder, and a share writes the picture and prints what is shared.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
	public enum eToastMessageLength { SHORT, LONG }

	public enum eImageSource { ALBUM, CAMERA, BOTH }

	public enum ePickImageFinishReason { SELECTED, CANCELLED }

	public delegate void PickImageCompletion (ePickImageFinishReason _reason, Texture2D _image);

	public static class NPBinding
	{
		public static readonly UI UI = new UI ();
		public static readonly MediaLibrary MediaLibrary = new MediaLibrary ();
		public static readonly Sharing Sharing = new Sharing ();

		internal static string Write (string folder, Texture2D texture)
		{
			string path = Path.Combine (Directory.CreateDirectory (Path.Combine (Application.persistentDataPath, folder)).FullName,
				texture.name + DateTime.Now.ToString ("_yyyyMMdd_HHmmss_fff") + ".png");
			File.WriteAllBytes (path, texture.EncodeToPNG ());
			return path;
		}
	}

	public class UI
	{
		public void ShowToast (string message, eToastMessageLength length) => Console.WriteLine ("Toast: " + message);

		public void SetPopoverPointAtLastTouchPosition () { }
	}

	public class MediaLibrary
	{
		public void PickImage (eImageSource source, float scaleFactor, PickImageCompletion onCompletion)
		{
			DirectoryInfo gallery = new DirectoryInfo (Path.Combine (Application.persistentDataPath, "Gallery"));
			FileInfo newest = gallery.Exists ? gallery.GetFiles ("*.png").OrderBy (f => f.LastWriteTimeUtc).LastOrDefault () : null;
			if (newest == null) {
				onCompletion (ePickImageFinishReason.CANCELLED, null);
				return;
			}
			Texture2D image = new Texture2D (2, 2);
			image.LoadImage (File.ReadAllBytes (newest.FullName));
			image.name = Path.GetFileNameWithoutExtension (newest.Name);
			onCompletion (ePickImageFinishReason.SELECTED, image);
		}

		public void SaveImageToGallery (Texture2D texture) => Console.WriteLine ("Saved to the gallery: " + NPBinding.Write ("Gallery", texture));
	}

	public class Sharing
	{
		public void ShareImage (Texture2D texture) => Console.WriteLine ("Shared: " + NPBinding.Write ("Shared", texture));
	}
}
