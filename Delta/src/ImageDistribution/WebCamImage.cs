using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.GameMenu.VoiceChat;


namespace ImageDistribution
{
	// ウェブカメラ画像表示
	// One user's camera picture in the voice chat list or the wipe list: the Image the frames are drawn
	// on and the voice chat entry of the user it belongs to.
	public class WebCamImage : MonoBehaviour
	{
		[SerializeField]
		private Image image_;

		private VoiceChatInfo voiceChatInfo_;

		public Image image { get { return this.image_; } }
		public VoiceChatInfo voiceChatInfo { get { return this.voiceChatInfo_; } }

		private void Awake()
		{
			if (this.image_ == null)
			{
				this.image_ = GetComponentInChildren<Image>();
			}
		}

		/// <summary>
		/// A receiver's picture: the viewing controller draws the frames, at the size the sender reported.
		/// </summary>
		public void Initialize(VoiceChatInfo voiceChatInfo)
		{
			Initialize(voiceChatInfo.camResolutionWidth, voiceChatInfo.camResolutionHeight, voiceChatInfo, false);
		}

		/// <summary>
		/// Starts the picture black at the given size, mirrored vertically when flip is set.
		/// </summary>
		public void Initialize(int width, int height, VoiceChatInfo voiceChatInfo, bool flip)
		{
			this.voiceChatInfo_ = voiceChatInfo;
			if (this.image_ == null)
			{
				this.image_ = GetComponentInChildren<Image>();
			}
			if (this.image_ != null && width > 0 && height > 0)
			{
				Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
				TextureUtils.SetPixelFull(texture, Color.black);
				texture.Apply();
				this.image_.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, width, height), new Vector2(0.5f, 0.5f));

				Vector3 scale = this.image_.transform.localScale;
				scale.y = flip ? Mathf.Abs(scale.y) * (-1) : Mathf.Abs(scale.y);
				this.image_.transform.localScale = scale;
			}
		}
	}
}
