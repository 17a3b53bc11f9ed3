// Stand-in for the TextureScale helper: scales a texture's pixels to a new size, bilinearly.
using System;
using UnityEngine;

public static class TextureScale
{
	public static void Bilinear (Texture2D texture, int newWidth, int newHeight)
	{
		Color[] source = texture.GetPixels ();
		int width = texture.width, height = texture.height;
		Color[] result = new Color[newWidth * newHeight];
		for (int y = 0; y < newHeight; y++) {
			float fy = newHeight > 1 ? y * (height - 1f) / (newHeight - 1) : 0;
			int y0 = (int)fy, y1 = Math.Min (y0 + 1, height - 1);
			for (int x = 0; x < newWidth; x++) {
				float fx = newWidth > 1 ? x * (width - 1f) / (newWidth - 1) : 0;
				int x0 = (int)fx, x1 = Math.Min (x0 + 1, width - 1);
				Color bottom = Color.Lerp (source [y0 * width + x0], source [y0 * width + x1], fx - x0);
				Color top = Color.Lerp (source [y1 * width + x0], source [y1 * width + x1], fx - x0);
				result [y * newWidth + x] = Color.Lerp (bottom, top, fy - y0);
			}
		}
		texture.Resize (newWidth, newHeight);
		texture.SetPixels (result);
		texture.Apply ();
	}
}
