/*
 * Keeps a texture's pixels in a pinned Color32 array, so that colorPtr stays a fixed address for
 * use outside managed code. Any earlier pin is freed before a new one is made, and Destroy frees
 * the last one.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;


namespace ImageDistribution
{
	// テクスチャ付きビットマップ管理
	public class TextureInfo
	{
		public Color32[] color;
		public GCHandle colorHandle;
		public IntPtr colorPtr = IntPtr.Zero;

		public Texture2D texture;
		public int textureWidth;
		public int textureHeight;

		public TextureInfo()
		{

		}

		/// <summary>
		/// A second call finds the handle unallocated and only resets the fields.
		/// </summary>
		public void Destroy()
		{
			if (this.colorHandle.IsAllocated)
			{
				this.colorHandle.Free();
			}
			this.color = null;
			this.colorPtr = IntPtr.Zero;
			this.texture = null;
			this.textureWidth = 0;
			this.textureHeight = 0;
		}

		/// <summary>
		/// Checks the pinned pointer, whereas IsCompletedSetTexture checks the texture reference.
		/// </summary>
		public bool IsEnabled()
		{
			return this.colorPtr != IntPtr.Zero && 0 < this.textureWidth && 0 < this.textureHeight;
		}
		public void SetTexture(Texture2D texture)
		{
			if (texture != null)
			{
				if (this.colorHandle.IsAllocated)
				{
					this.colorHandle.Free();
				}

				this.texture = texture;
				this.color = this.texture.GetPixels32();
				this.colorHandle = GCHandle.Alloc(this.color, GCHandleType.Pinned);
				this.colorPtr = this.colorHandle.AddrOfPinnedObject();

				this.textureWidth = this.texture.width;
				this.textureHeight = this.texture.height;
			}
		}
		/// <summary>
		/// Makes a new pixel array from the current texture, so colorPtr changes on each call. The
		/// width and height stay the values from SetTexture.
		/// </summary>
		public void UpdateTexture()
		{
			if (this.texture != null)
			{
				if (this.colorHandle.IsAllocated)
				{
					this.colorHandle.Free();
				}

				this.color = this.texture.GetPixels32();
				this.colorHandle = GCHandle.Alloc(this.color, GCHandleType.Pinned);
				this.colorPtr = this.colorHandle.AddrOfPinnedObject();
			}
		}
		public bool IsCompletedSetTexture()
		{
			return (this.texture != null && 0 < this.textureWidth && 0 < this.textureHeight);
		}
	}
}
