/*
 * Two static helpers for avatar recolouring: one multiplies a texture by a colour into a new
 * texture, and the other estimates a texture's memory use.
 */
using UnityEngine;

namespace Delta.Avatar.Default
{
	/// <summary>
	/// デフォルトアバターの部位の色替えテクスチャを作る。元のテクスチャに色を掛けた新しいテクスチャを返す
	/// </summary>
	public static class TextureCreator
	{
		/// <summary>
		/// 色を変えられる部位
		/// </summary>
		public enum Type
		{
			Hair,
			Eyebrow,
			Pupil,
			Tops,
			Bottoms,
			Shoes,
			AccessoryFace,
		}

		/// <summary>
		/// source の各画素に color を掛けたテクスチャを作る(source は変えない)
		/// </summary>
		public static Texture2D CreateColoredTexture(Texture2D source, Color color)
		{
			// The source must be readable for GetPixels. All channels multiply, alpha included:
			// (0.8, 0.8, 0.8, 1) × (1, 0.5, 0, 1) gives (0.8, 0.4, 0, 1). The caller owns the
			// returned texture.
			var pixels = source.GetPixels();
			for (int i = 0; i < pixels.Length; i++)
			{
				pixels[i] = pixels[i] * color;
			}
			var texture = new Texture2D(source.width, source.height);
			texture.name = source.name + "_colored";
			texture.SetPixels(pixels);
			texture.Apply();
			return texture;
		}

		/// <summary>
		/// テクスチャのおおよそのメモリ量(1画素4バイト)
		/// </summary>
		public static long GetMemorySize(Texture texture)
		{
			// The width is widened to long before multiplying. A 256 × 256 texture gives 262,144.
			// Mipmaps and compression are not counted.
			return texture == null ? 0 : (long)texture.width * texture.height * 4;
		}
	}
}
