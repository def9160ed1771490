/*
 * Captures the first monitor and the mouse cursor and prepares each frame for casting.
 * SL.Screen_Capture callbacks copy raw pixels, 4 bytes each, into per-source byte buffers while
 * locking those buffers. Update on the main thread turns the buffers into BGRA32 textures.
 * Initialize sets the Initializing phase; the first Update then enables encoding on the manager's
 * cast controller and moves to Running. In Running, each frame rebuilds the monitor texture, draws
 * the cursor on it when it fits, scales and crops it to 320x320, flips it, hands it to the cast
 * controller, and copies it into the source view's sprite.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using Delta.Core.Utility;
using static SL.Screen_Capture;


namespace ImageDistribution
{
	// モニター画面処理
	public class MonitorScreenController : MonoBehaviour
	{
		/// <summary>
		/// None before Initialize and after Destroy. Initializing lasts until the next Update,
		/// Running until Destroy, and Finalizing only during Destroy.
		/// </summary>
		public enum Phase
		{
			None = 0,
			Initializing,
			Running,
			Finalizing
		}
		/// <summary>
		/// Holds the latest frame from one capture source. scBytes is also the lock object shared
		/// by the callback and Update, and scDataChanged is set by the callback and cleared by
		/// Update.
		/// </summary>
		private class CaptureInfo
		{
			public Image scImage = null;
			public byte[] scBytes = new byte[0];
			public Texture2D scTexture = null;
			public bool scDataChanged = false;
		};

		/// <summary>
		/// Side of the square texture sent to the cast controller, and also the size of the source
		/// sprite texture.
		/// </summary>
		public const int CastTextureSize = 320;

		// 制御用
		private bool initialized_ = false;
		private Phase phase_ = Phase.None;

		// 画面キャプチャ関連
		private ScreenCaptureManager screenCaptureManager_;

		private Monitor scMonitor_ = null;
		private MousePoint scMousePoint_ = null;
		/// <summary>
		/// Set whenever the cursor position differs from the last callback, or when no point has
		/// been seen yet.
		/// </summary>
		private bool updateMousePoint_ = false;

		private CaptureInfo captureInfoMonitor_ = null;
		private CaptureInfo captureInfoMouse_ = null;

		// テクスチャ関連
		private GameObject srcObj_;
		private Texture2D srcTex_;

		private GameObject desObj_;
		private Texture2D desTex_;

		// 出力オブジェクト関連
		private GameObject viewObjectSrc_;
		private GameObject viewObjectDes_;


		// 制御用
		public bool initialized { get { return this.initialized_; } }
		public Phase phase { get { return this.phase_; } }

		private void Start()
		{
		}

		/// <summary>
		/// Logs each monitor found, starts capturing, then creates both CaptureInfo objects.
		/// Callbacks that arrive before those objects exist return early.
		/// </summary>
		public void Initialize()
		{
			if (!this.initialized_)
			{
				this.phase_ = Phase.Initializing;

				Monitor[] monitors = GetMonitors();
				foreach (Monitor elem in monitors)
				{
					Debug.Log($"{elem}");
				}
				this.screenCaptureManager_ = this.CreateScreenCaptureManager();

				this.captureInfoMonitor_ = new CaptureInfo();
				this.captureInfoMouse_ = new CaptureInfo();

				this.initialized_ = true;
			}
		}
		/// <summary>
		/// Runs under the manager's locker. Once the CaptureInfo fields are null, late capture
		/// callbacks return early and Update returns before touching them.
		/// </summary>
		public void Destroy()
		{
			lock (ImageDistributionManager.locker)
			{
				if (this.initialized_)
				{
					this.phase_ = Phase.Finalizing;

					// 画面キャプチャ関連
					if (this.screenCaptureManager_ != null)
					{
						this.screenCaptureManager_.Dispose();
						this.screenCaptureManager_ = null;
					}

					// テクスチャ関連
					if (this.srcObj_ != null)
					{
						Destroy(this.srcObj_);
						this.srcObj_ = null;
					}
					this.srcTex_ = null;
					if (this.desObj_ != null)
					{
						Destroy(this.desObj_);
						this.desObj_ = null;
					}
					this.desTex_ = null;

					this.captureInfoMonitor_ = null;
					this.captureInfoMouse_ = null;

					// 出力オブジェクト関連
					this.viewObjectSrc_ = null;
					this.viewObjectDes_ = null;

					this.phase_ = Phase.None;
					this.initialized_ = false;
				}
			}
		}

		private void OnApplicationQuit()
		{
			this.Destroy();
		}

		public Monitor[] GetScreenCaptureMonitors()
		{
			return GetMonitors();
		}
		/// <summary>
		/// The configuration only ever captures the first monitor (Take(1)). Both callbacks are
		/// registered before start_capturing, and both change intervals are set to 1.
		/// </summary>
		private ScreenCaptureManager CreateScreenCaptureManager()
		{
			CaptureConfigurationData<MonitorType> captureConfigurationData = CaptureConfiguration.CreateCaptureConfiguration(() => GetMonitors().Take(1).ToArray());
			onNewFrame(captureConfigurationData, this.ImageMonitorCallback);
			onMouseChanged(captureConfigurationData, this.ImageMousePointCallback);
			ScreenCaptureManager screenCaptureManager = start_capturing(captureConfigurationData);

			screenCaptureManager.setFrameChangeInterval(1);
			screenCaptureManager.setMouseChangeInterval(1);

			return screenCaptureManager;
		}
		/// <summary>
		/// The buffer size is width × height × 4. For example, 1920x1080 gives 8,294,400 bytes. The
		/// array is reallocated only when that size changes, and then exactly that many bytes are
		/// copied from img.Data.
		/// </summary>
		private void ImageMonitorCallback(Image img, Monitor monitor)
		{
			if (this.captureInfoMonitor_ == null)
			{
				return;
			}
			lock (this.captureInfoMonitor_.scBytes)
			{
				this.scMonitor_ = monitor;
				if (img != null)
				{
					this.captureInfoMonitor_.scImage = img;

					int len = img.Bounds.width * img.Bounds.height * 4;
					if (this.captureInfoMonitor_.scBytes.Length != len)
					{
						this.captureInfoMonitor_.scBytes = new byte[len];
					}
					Marshal.Copy(img.Data, this.captureInfoMonitor_.scBytes, 0, this.captureInfoMonitor_.scBytes.Length);
					this.captureInfoMonitor_.scDataChanged = true;
				}
			}
		}
		/// <summary>
		/// Works like the monitor callback, but also records whether the cursor moved. It stores
		/// mousePoint even when no cursor image comes with it.
		/// </summary>
		private void ImageMousePointCallback(Image img, MousePoint mousePoint)
		{
			if (this.captureInfoMouse_ == null)
			{
				return;
			}
			lock (this.captureInfoMouse_.scBytes)
			{
				if (this.scMousePoint_ == null || this.scMousePoint_.Position != mousePoint.Position)
				{
					this.updateMousePoint_ = true;
				}
				this.scMousePoint_ = mousePoint;
				if (img != null)
				{
					this.captureInfoMouse_.scImage = img;

					int len = img.Bounds.width * img.Bounds.height * 4;
					if (this.captureInfoMouse_.scBytes.Length != len)
					{
						this.captureInfoMouse_.scBytes = new byte[len];
					}
					Marshal.Copy(img.Data, this.captureInfoMouse_.scBytes, 0, this.captureInfoMouse_.scBytes.Length);
					this.captureInfoMouse_.scDataChanged = true;
				}
			}
		}

		/// <summary>
		/// Does nothing until a source view is set. It wraps a new texture in a centre-pivot sprite
		/// on the view's Image and keeps the texture so that each frame's output can be copied into
		/// it.
		/// </summary>
		private void CreateTexture(int width, int height)
		{
			if (this.viewObjectSrc_ != null)
			{
				UnityEngine.UI.Image image = this.viewObjectSrc_.GetComponent<UnityEngine.UI.Image>();

				Texture2D texture = new Texture2D(width, height);
				Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, width, height), new Vector2(0.5f, 0.5f));
				image.sprite = sprite;

				this.srcTex_ = sprite.texture;
			}
		}
		private void Update()
		{
			// The first Update after Initialize enables encoding and moves straight to Running.
			if (this.phase_ == Phase.Initializing)
			{
				SingletonMonoBehaviour<ImageDistributionManager>.Instance.castController.encodeEnabled = true;

				this.phase_ = Phase.Running;
			}
			else if (this.phase_ == Phase.Running)
			{
				if (this.captureInfoMonitor_ == null || this.captureInfoMouse_ == null)
				{
					return;
				}

				if (this.captureInfoMouse_.scDataChanged)
				{
					lock (this.captureInfoMouse_.scBytes)
					{
						this.captureInfoMouse_.scDataChanged = false;

						// The cursor texture is rebuilt only when its size no longer matches the
						// cursor image; otherwise the same texture is reloaded.
						if (this.captureInfoMouse_.scTexture == null || this.captureInfoMouse_.scTexture.width != this.captureInfoMouse_.scImage.Bounds.width || this.captureInfoMouse_.scTexture.height != this.captureInfoMouse_.scImage.Bounds.height)
						{
							if (this.captureInfoMouse_.scTexture != null)
							{
								Destroy(this.captureInfoMouse_.scTexture);
							}
							this.captureInfoMouse_.scTexture = new Texture2D(this.captureInfoMouse_.scImage.Bounds.width, this.captureInfoMouse_.scImage.Bounds.height, TextureFormat.BGRA32, false);
						}
						try
						{
							this.captureInfoMouse_.scTexture.LoadRawTextureData(this.captureInfoMouse_.scBytes);
							this.captureInfoMouse_.scTexture.Apply();
						}
						catch (Exception ex)
						{
							Debug.LogException(ex);
						}
					}
				}

				if (this.captureInfoMonitor_.scDataChanged)
				{
					lock (this.captureInfoMonitor_.scBytes)
					{
						this.captureInfoMonitor_.scDataChanged = false;

						// Only the first changed frame matters here: it creates the monitor
						// texture once and sets up the 320x320 source sprite.
						if (this.captureInfoMonitor_.scTexture == null)
						{
							this.captureInfoMonitor_.scTexture = new Texture2D(this.captureInfoMonitor_.scImage.Bounds.width, this.captureInfoMonitor_.scImage.Bounds.height, TextureFormat.BGRA32, false);
							this.CreateTexture(CastTextureSize, CastTextureSize);
						}
					}
				}

				// Once the monitor texture exists, this runs every frame, whether or not
				// scDataChanged was set, and rebuilds the texture from the current bytes.
				try
				{
					if (this.captureInfoMonitor_.scTexture != null)
					{
						lock (this.captureInfoMonitor_.scBytes)
						{
							Destroy(this.captureInfoMonitor_.scTexture);
							this.captureInfoMonitor_.scTexture = new Texture2D(this.captureInfoMonitor_.scImage.Bounds.width, this.captureInfoMonitor_.scImage.Bounds.height, TextureFormat.BGRA32, false);
							this.captureInfoMonitor_.scTexture.LoadRawTextureData(this.captureInfoMonitor_.scBytes);
							this.captureInfoMonitor_.scTexture.Apply();

							if (this.captureInfoMouse_.scTexture != null)
							{
								lock (this.captureInfoMouse_.scBytes)
								{
									int _x = scMousePoint_.Position.x;
									int _y = scMousePoint_.Position.y;

									int x0 = _x;
									int y0 = _y;
									int x1 = _x + this.captureInfoMouse_.scImage.Bounds.width;
									int y1 = _y + this.captureInfoMouse_.scImage.Bounds.height;
									// The cursor is drawn only when its whole rectangle fits. For
									// example, a 32x32 cursor at (100, 50) on a 1920x1080 frame
									// ends at (132, 82) and is drawn; a cursor at x = −1 is
									// skipped.
									if (0 <= x0 && 0 <= y0 && x1 < this.captureInfoMonitor_.scTexture.width && y1 < this.captureInfoMonitor_.scTexture.height)
									{
										Color32[] pixcels = this.captureInfoMouse_.scTexture.GetPixels32();
										this.captureInfoMonitor_.scTexture.SetPixels32(_x, _y, this.captureInfoMouse_.scImage.Bounds.width, this.captureInfoMouse_.scImage.Bounds.height, pixcels);
										this.captureInfoMonitor_.scTexture.Apply();
									}
								}
							}

							Color[] color = this.captureInfoMonitor_.scTexture.GetPixels();
							// Scales so the height becomes 320 and the width keeps the aspect
							// ratio. For example, a 1280x640 frame gives a rate of 0.5 and a
							// 640x320 result.
							float scaleRate = ((float)CastTextureSize) / this.captureInfoMonitor_.scTexture.height;
							int width = (int)(this.captureInfoMonitor_.scTexture.width * scaleRate);
							int height = (int)(this.captureInfoMonitor_.scTexture.height * scaleRate);
							Color[] colorScaled = TextureUtils.Scale(color, this.captureInfoMonitor_.scTexture.width, this.captureInfoMonitor_.scTexture.height, width, height);
							Texture2D texture = new Texture2D(width, height, TextureFormat.BGRA32, false);
							texture.SetPixels(colorScaled);
							texture.Apply();

							Destroy(this.captureInfoMonitor_.scTexture);
							// The 320-high scaled image and a new 320x320 texture go to
							// TextureUtils.Crop, and the result is passed through
							// TextureUtils.Flip before it is sent. The temporary scaled texture is
							// destroyed right after the crop.
							this.captureInfoMonitor_.scTexture = new Texture2D(CastTextureSize, CastTextureSize, TextureFormat.BGRA32, false);
							TextureUtils.Crop(texture, this.captureInfoMonitor_.scTexture);
							Destroy(texture);
							TextureUtils.Flip(this.captureInfoMonitor_.scTexture);

							// The texture handed over here is destroyed and replaced at the start
							// of the next frame's rebuild.
							SingletonMonoBehaviour<ImageDistributionManager>.Instance.castController.SetTexture(this.captureInfoMonitor_.scTexture);

							// srcTex_ was created at 320x320, the same size as the cast texture,
							// so the pixel array fits it exactly.
							if (this.srcTex_ != null)
							{
								this.srcTex_.SetPixels32(this.captureInfoMonitor_.scTexture.GetPixels32());
								this.srcTex_.Apply();
							}
						}
					}
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}
			}
		}

		public void SetSrcViewObject(GameObject viewObject)
		{
			this.viewObjectSrc_ = viewObject;
		}
		public void DestroySrcViewObject()
		{
			if (this.viewObjectSrc_ != null)
			{
				Destroy(this.viewObjectSrc_);
				this.viewObjectSrc_ = null;
			}
		}

		/// <summary>
		/// The object is expected to be non-null. If it carries a UI Image, the manager builds the
		/// monitor viewing controller that draws received frames into it at 240x135.
		/// </summary>
		public void SetDesViewObject(GameObject viewObject)
		{
			this.viewObjectDes_ = viewObject;

			UnityEngine.UI.Image image = this.viewObjectDes_.GetComponent<UnityEngine.UI.Image>();
			if (image != null)
			{
				SingletonMonoBehaviour<ImageDistributionManager>.Instance.SetMonitorScreenViewingController(image, 240, 135);
			}
		}
	}
}
