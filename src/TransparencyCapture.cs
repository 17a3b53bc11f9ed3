using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

/// <summary>
/// Draws the avatar's parts, each sprite tinted by its image's colour, onto a transparent picture
/// the size of the avatar area, then saves it to the gallery or shares it.
/// </summary>
public class TransparencyCapture {

	/// <summary>
	/// Draws one layer a frame in the order given, lowest z first, showing the progress.
	/// </summary>
	public static IEnumerator Screenshot (Layers layers, Canvas canvas, Camera camera, List<Layer> parts, bool share) {
		RectTransform area = layers.GetComponent<RectTransform> ();
		int width = (int)area.rect.width;
		int height = (int)area.rect.height;
		Color[] pixels = new Color[width * height];
		for (int i = 0; i < parts.Count; i++) {
			layers.UpdateProgress ((float)i / parts.Count);
			yield return null;
			foreach (Image image in parts [i].GetImages ()) {
				Draw (pixels, width, height, image, area);
			}
		}
		Texture2D picture = new Texture2D (width, height, TextureFormat.ARGB32, false);
		picture.name = "avatar";
		picture.SetPixels (pixels);
		picture.Apply ();
		if (share) {
			NPBinding.Sharing.ShareImage (picture);
		} else {
			NPBinding.MediaLibrary.SaveImageToGallery (picture);
		}
		layers.UpdateProgress (1f);
	}

	public static IEnumerator Share (Layers layers, Canvas canvas, Camera camera, List<Layer> parts) {
		return Screenshot (layers, canvas, camera, parts, true);
	}

	public static void SaveTexture (string path, Texture2D texture) {
		File.WriteAllBytes (path, texture.EncodeToPNG ());
	}

	/// <summary>
	/// Blends the sprite over the pixels that the image's rect covers in the area.
	/// </summary>
	private static void Draw (Color[] pixels, int width, int height, Image image, RectTransform area) {
		Rect rect = image.rectTransform.rect;
		if (!image.enabled || !image.gameObject.activeInHierarchy || image.sprite == null || rect.width <= 0 || rect.height <= 0) {
			return;
		}
		float left = rect.x, bottom = rect.y, w = rect.width, h = rect.height;
		for (RectTransform t = image.rectTransform; t != area; t = (RectTransform)t.parent) {
			left = left * t.localScale.x + t.localPosition.x;
			bottom = bottom * t.localScale.y + t.localPosition.y;
			w *= t.localScale.x;
			h *= t.localScale.y;
		}
		left -= area.rect.x;
		bottom -= area.rect.y;
		Rect spriteRect = image.sprite.rect;
		Color[] source = image.sprite.texture.GetPixels ();
		Color tint = image.color;
		for (int y = 0; y < height; y++) {
			for (int x = 0; x < width; x++) {
				float u = (x + 0.5f - left) / w;
				float v = (y + 0.5f - bottom) / h;
				if (u < 0 || u >= 1 || v < 0 || v >= 1) {
					continue;
				}
				Color c = source [(int)(spriteRect.y + v * spriteRect.height) * image.sprite.texture.width + (int)(spriteRect.x + u * spriteRect.width)];
				Color under = pixels [y * width + x];
				float a = c.a * tint.a;
				float alpha = a + under.a * (1 - a);
				if (alpha > 0) {
					pixels [y * width + x] = new Color (
						(c.r * tint.r * a + under.r * under.a * (1 - a)) / alpha,
						(c.g * tint.g * a + under.g * under.a * (1 - a)) / alpha,
						(c.b * tint.b * a + under.b * under.a * (1 - a)) / alpha,
						alpha);
				}
			}
		}
	}
}
