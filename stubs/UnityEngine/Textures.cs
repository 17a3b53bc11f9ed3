// Stand-in for the Unity engine: textures with real pixels, kept bottom row first as the engine
// keeps them, read from and written to PNG; sprites over them.
using System.IO;
using BigGustave;

namespace UnityEngine
{
	public enum TextureFormat { RGB24, ARGB32 }

	public class Texture2D : Object
	{
		private Color[] pixels;

		public int width { get; private set; }
		public int height { get; private set; }

		public Texture2D (int width, int height) => Resize (width, height);

		public Texture2D (int width, int height, TextureFormat format, bool mipChain) : this (width, height) { }

		/// <summary>New size, pixels cleared.</summary>
		public bool Resize (int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
			return true;
		}

		public Color[] GetPixels () => (Color[])pixels.Clone ();

		public void SetPixels (Color[] colors) => pixels = (Color[])colors.Clone ();

		/// <summary>No renderer is rebuilt, so nothing is uploaded.</summary>
		public void Apply () { }

		/// <summary>No renderer is rebuilt: the screen reads as blank black.</summary>
		public void ReadPixels (Rect source, int destX, int destY)
		{
			for (int y = 0; y < source.height && destY + y < height; y++)
				for (int x = 0; x < source.width && destX + x < width; x++)
					pixels [(destY + y) * width + destX + x] = Color.black;
		}

		/// <summary>Takes the PNG's size and pixels.</summary>
		public bool LoadImage (byte[] data)
		{
			Png png = Png.Open (data);
			Resize (png.Width, png.Height);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++) {
					Pixel p = png.GetPixel (x, height - 1 - y);
					pixels [y * width + x] = new Color (p.R / 255f, p.G / 255f, p.B / 255f, p.A / 255f);
				}
			return true;
		}

		public byte[] EncodeToPNG ()
		{
			PngBuilder png = PngBuilder.Create (width, height, true);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++) {
					Color c = pixels [y * width + x];
					png.SetPixel (new Pixel (Byte (c.r), Byte (c.g), Byte (c.b), Byte (c.a), false), x, height - 1 - y);
				}
			return png.Save ();
		}

		private static byte Byte (float f) => (byte)System.Math.Round (System.Math.Clamp (f, 0f, 1f) * 255);
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		public static Sprite Create (Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
			new Sprite { texture = texture, rect = rect, name = texture.name };
	}
}
