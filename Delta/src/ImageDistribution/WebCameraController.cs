using System;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;


namespace ImageDistribution
{
	// ウェブカメラ映像処理
	// Reads the selected camera's frames and hands them to the cast controller, and shows them on the
	// sender's own preview (the source view object) and full-screen view.
	public class WebCameraController : MonoBehaviour
	{
		public enum UsedType
		{
			Chat = 0,
			Share
		}

		public enum Phase
		{
			None = 0,
			Initializing,
			Running,
			Finalizing
		}

		/// <summary>
		/// The camera picked in the setup popup, with the size it really gives and the pixel buffer its
		/// frames are read into.
		/// </summary>
		public class SelectedWebCameraInfo
		{
			public WebCamTexture webCamTexture = null;
			public WebCamDevice webCamDevice;
			public int webCamIndex = 0;
			public int textureWidth = 0;
			public int textureHeight = 0;
			public Color32[] webCamColor = null;
			public bool flip = false;
			public int bitrate = 0;

			/// <summary>
			/// Lets go of the camera texture and the buffer (the caller stops the texture first).
			/// </summary>
			public void Destroy()
			{
				if (this.webCamTexture != null)
				{
					UnityEngine.Object.Destroy(this.webCamTexture);
					this.webCamTexture = null;
				}
				this.webCamColor = null;
				this.textureWidth = 0;
				this.textureHeight = 0;
			}
		}

		/// <summary>
		/// The setup popup's preview: its frame, the object showing the camera and that object's texture.
		/// </summary>
		public class PreviewInfo
		{
			public GameObject viewFrame;
			public GameObject viewObject;
			public Texture2D viewObjectTexture;
			public Texture2D shrinkTexture;

			/// <summary>
			/// Makes the preview texture of the camera's size and shows it on the view object's Image.
			/// </summary>
			public void CreateViewObjectTexture(int width, int height)
			{
				this.viewObjectTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
				if (this.viewObject != null)
				{
					Image image = this.viewObject.GetComponent<Image>();
					if (image != null)
					{
						image.sprite = Sprite.Create(this.viewObjectTexture, new Rect(0.0f, 0.0f, width, height), new Vector2(0.5f, 0.5f));
					}
				}
			}

			/// <summary>
			/// Makes the texture a frame is shrunk into for sending: at most CastTextureSize high, same aspect.
			/// </summary>
			public void CreateShrinkTexture(int width, int height)
			{
				float scaleRate = Mathf.Min(1.0f, ((float)CastTextureSize) / height);
				this.shrinkTexture = new Texture2D(Mathf.Max(1, (int)(width * scaleRate)), Mathf.Max(1, (int)(height * scaleRate)), TextureFormat.RGBA32, false);
			}
		}

		/// <summary>
		/// Height in pixels of a shrunk frame.
		/// </summary>
		public const int CastTextureSize = 320;

		// 制御用
		private bool initialized_ = false;
		private Phase phase_ = Phase.None;
		private UsedType usedType_ = UsedType.Chat;

		// カメラ関連
		private SelectedWebCameraInfo selectedWebCameraInfo_ = null;
		private Texture2D camTex_;

		// 出力オブジェクト関連
		private GameObject viewObjectSrc_;
		private Texture2D srcTex_;
		private GameObject viewObjectFullScreen_;


		// 制御用
		public bool initialized { get { return this.initialized_; } }
		public Phase phase { get { return this.phase_; } }
		public UsedType usedType { get { return this.usedType_; } }

		/// <summary>
		/// Starts on the selected camera; a selection without a running texture (kept from an earlier
		/// share) opens the camera again at its size.
		/// </summary>
		public void Initialize(UsedType usedType, SelectedWebCameraInfo selectedWebCameraInfo)
		{
			if (!this.initialized_)
			{
				this.phase_ = Phase.Initializing;
				this.usedType_ = usedType;
				this.selectedWebCameraInfo_ = selectedWebCameraInfo;

				if (selectedWebCameraInfo != null)
				{
					if (selectedWebCameraInfo.webCamTexture == null)
					{
						selectedWebCameraInfo.webCamTexture = new WebCamTexture(selectedWebCameraInfo.webCamDevice.name, selectedWebCameraInfo.textureWidth, selectedWebCameraInfo.textureHeight);
						selectedWebCameraInfo.webCamTexture.requestedFPS = 15f;
					}
					if (!selectedWebCameraInfo.webCamTexture.isPlaying)
					{
						selectedWebCameraInfo.webCamTexture.Play();
					}
					if (selectedWebCameraInfo.webCamColor == null)
					{
						selectedWebCameraInfo.webCamColor = new Color32[selectedWebCameraInfo.textureWidth * selectedWebCameraInfo.textureHeight];
					}
					this.camTex_ = new Texture2D(selectedWebCameraInfo.textureWidth, selectedWebCameraInfo.textureHeight, TextureFormat.RGBA32, false);
				}

				this.initialized_ = true;
			}
		}
		public void Destroy()
		{
			lock (ImageDistributionManager.locker)
			{
				if (this.initialized_)
				{
					this.phase_ = Phase.Finalizing;

					// カメラ関連
					if (this.selectedWebCameraInfo_ != null && this.selectedWebCameraInfo_.webCamTexture != null)
					{
						this.selectedWebCameraInfo_.webCamTexture.Stop();
					}
					this.selectedWebCameraInfo_ = null;
					if (this.camTex_ != null)
					{
						Destroy(this.camTex_);
						this.camTex_ = null;
					}

					// 出力オブジェクト関連
					this.srcTex_ = null;
					this.viewObjectSrc_ = null;
					this.viewObjectFullScreen_ = null;

					this.phase_ = Phase.None;
					this.initialized_ = false;
				}
			}
		}

		private void OnApplicationQuit()
		{
			this.Destroy();
		}

		/// <summary>
		/// Puts a texture of the camera's size on the source view object's Image (the sender's own preview);
		/// nothing happens until SetSrcViewObject has been called.
		/// </summary>
		public void CreateTexture()
		{
			if (this.viewObjectSrc_ != null && this.selectedWebCameraInfo_ != null)
			{
				int width = this.selectedWebCameraInfo_.textureWidth;
				int height = this.selectedWebCameraInfo_.textureHeight;
				Image image = this.viewObjectSrc_.GetComponent<Image>();
				if (image == null)
				{
					image = this.viewObjectSrc_.GetComponentInChildren<Image>();
				}
				if (image != null)
				{
					Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
					image.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, width, height), new Vector2(0.5f, 0.5f));
					this.srcTex_ = texture;

					Vector3 scale = image.transform.localScale;
					scale.y = this.selectedWebCameraInfo_.flip ? Mathf.Abs(scale.y) * (-1) : Mathf.Abs(scale.y);
					image.transform.localScale = scale;
				}
			}
		}

		/// <summary>
		/// Initializing lasts one frame: it turns on encoding and moves to Running. From then on each new
		/// camera frame goes to the cast controller and the views.
		/// </summary>
		private void Update()
		{
			if (this.phase_ == Phase.Initializing)
			{
				SingletonMonoBehaviour<ImageDistributionManager>.Instance.castController.encodeEnabled = true;

				this.phase_ = Phase.Running;
			}
			else if (this.phase_ == Phase.Running)
			{
				SelectedWebCameraInfo info = this.selectedWebCameraInfo_;
				if (info == null || info.webCamTexture == null || info.webCamColor == null || this.camTex_ == null)
				{
					return;
				}
				if (!info.webCamTexture.didUpdateThisFrame)
				{
					return;
				}

				try
				{
					info.webCamTexture.GetPixels32(info.webCamColor);
					this.camTex_.SetPixels32(info.webCamColor);
					this.camTex_.Apply();

					SingletonMonoBehaviour<ImageDistributionManager>.Instance.castController.SetTexture(this.camTex_);

					if (this.srcTex_ != null && this.srcTex_.width == this.camTex_.width && this.srcTex_.height == this.camTex_.height)
					{
						this.srcTex_.SetPixels32(info.webCamColor);
						this.srcTex_.Apply();
					}
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}
			}
		}

		/// <summary>
		/// Fills the camera and preview textures with one colour (black when a share stops).
		/// </summary>
		public void SetPixelFull(Color color)
		{
			if (this.camTex_ != null)
			{
				TextureUtils.SetPixelFull(this.camTex_, color);
				this.camTex_.Apply();
			}
			if (this.srcTex_ != null)
			{
				TextureUtils.SetPixelFull(this.srcTex_, color);
				this.srcTex_.Apply();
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
			this.srcTex_ = null;
		}

		/// <summary>
		/// Shows the sender's own camera texture full screen, mirrored as the selection says and keeping
		/// the camera's aspect ratio.
		/// </summary>
		public void SetFullScreenViewObject(GameObject fullScreenViewObject)
		{
			this.viewObjectFullScreen_ = fullScreenViewObject;
			if (fullScreenViewObject == null || this.camTex_ == null)
			{
				return;
			}

			Vector3 scale = fullScreenViewObject.transform.localScale;
			bool flip = this.selectedWebCameraInfo_ != null && this.selectedWebCameraInfo_.flip;
			scale.y = flip ? Mathf.Abs(scale.y) * (-1) : Mathf.Abs(scale.y);
			fullScreenViewObject.transform.localScale = scale;

			Image fullScreenImage = fullScreenViewObject.GetComponent<Image>();
			if (fullScreenImage != null)
			{
				fullScreenImage.sprite = Sprite.Create(this.camTex_, new Rect(0f, 0f, this.camTex_.width, this.camTex_.height), new Vector2(0.5f, 0.5f));
			}

			AspectRatioFitter aspectRatioFitter = fullScreenViewObject.GetComponent<AspectRatioFitter>();
			if (aspectRatioFitter != null)
			{
				aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
				aspectRatioFitter.aspectRatio = (float)this.camTex_.width / (float)this.camTex_.height;
			}
		}
	}
}
