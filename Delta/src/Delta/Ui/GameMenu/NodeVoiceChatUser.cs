/*
 * Displays one voice chat participant: name, mic state, speaking indicator and, in the image
 * layout, a shared web camera image. Initialize runs once, guarded by a flag, from Awake or
 * SetInfo. It resets every layout in infos and shows only the one chosen by whether the web camera
 * size is nonzero. SetInfo binds a ProfileInfo and may take ownership of the user's WebCamImage.
 * Update then keeps the camera image and the camera-inactive overlay in step with the latest voice
 * chat info on every frame.
 */
using Delta.Ui.GameMenu.VoiceChat;
using ImageDistribution;
using UnityEngine;
using UnityEngine.UI;

using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu {
	public class NodeVoiceChatUser: NodeBase {

		/// <summary>
		/// Carries the data passed to SetInfo. voiceChatType is not read anywhere in this class.
		/// </summary>
		public class ProfileInfo {
			public VoiceChatInfo voiceChatInfo = null;
			public VoiceChatType voiceChatType = VoiceChatType.None;
		}

		/// <summary>
		/// The values are indexes into infos, so the array order must match.
		/// </summary>
		public enum InfoId {
			Normal = 0 ,
			WithImage ,
		}

		/// <summary>
		/// The values are indexes into each Info's icons array. Initialize uses mic_other, so every
		/// layout needs at least two icons.
		/// </summary>
		public enum IconId {
			mic_same = 0 ,
			mic_other ,
			mic_loudspeaker ,
			mic_same_mute ,
			mic_other_mute ,
			mic_loudspeaker_mute ,
		}

		[System.Serializable]
		public class Info {
			[SerializeField]
			public GameObject root = null;
			[SerializeField]
			public UserBaseInfoDisplayController userBaseInfoDisplayController = null;
			[SerializeField]
			public GameObject userNameFrame = null;
			[SerializeField]
			public GameObject[] icons = null;
			[SerializeField]
			public GameObject vocalization = null;
			[SerializeField]
			public GameObject webCamera = null;
			[SerializeField]
			public GameObject cameraInactive = null;
		}

		[SerializeField,EnumNamedArray(typeof(InfoId))]
		private Info[] infos = null;

		public Info info { get { return this.info_; } }

		private InfoId infoId_ = InfoId.Normal;
		private Info info_ = null;
		private ProfileInfo profileInfo_ = null;
		private WebCamImage webCamImage_ = null;
		private bool initialized_ = false;
		/// <summary>
		/// Setting this to false lets Initialize reset the layouts again on the next SetInfo.
		/// </summary>
		public bool initialized { get { return this.initialized_; } set { this.initialized_ = value; } }

		private void Initialize()
		{
			if (this.initialized == true) {
				return;
			}

			// Every layout is reset: all icons off except mic_other, name frame on, vocalization
			// off and root hidden. Only the chosen layout is shown again below.
			foreach (Info element in this.infos) {
				foreach (GameObject icon in element.icons) {
					icon.SetActive (false);
				}
				element.userNameFrame.SetActive (true);
				if (element.webCamera != null) {
					element.webCamera.SetActive (true);
				}
				element.vocalization.SetActive (false);
				element.icons [(int)IconId.mic_other].SetActive (true);
				element.root.SetActive (false);
			}
			if (SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraSize != 0) {
				this.infoId_ = InfoId.WithImage;
				this.info_ = infos [(int)InfoId.WithImage];
			} else {
				this.infoId_ = InfoId.Normal;
				this.info_ = infos [(int)InfoId.Normal];
			}
			if (this.info_.webCamera != null) {
				// UI siblings draw in order, so moving the camera to the first sibling puts it
				// behind the rest of the node.
				this.info_.webCamera.transform.SetAsFirstSibling ();
				this.info_.webCamera.SetActive (true);
			}
			if (this.info_.cameraInactive != null) {
				this.info_.cameraInactive.SetActive (false);
			}
			this.info_.root.SetActive (true);
			this.initialized_ = true;
		}

		void Awake()
		{
			Initialize ();
		}

		void Start () {
		}
	
		void Update () {
			UpdateVisible ();
		}

		private void UpdateVisible()
		{
			// Does nothing until SetInfo has supplied voice chat info.
			if (this.profileInfo_ != null && this.profileInfo_.voiceChatInfo != null) {
				if (this.profileInfo_.voiceChatInfo.isDirty == true) {
					// Dirty info is replaced with a fresh entry looked up by the user's uuid.
					this.profileInfo_.voiceChatInfo = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.GetVoiceChatInfo (this.profileInfo_.voiceChatInfo.userBaseInfoDisplayController.uuid);
				}
				// The image is managed only while it is parented to this node's root. If it has
				// been moved elsewhere, it is left alone.
				if (this.webCamImage_ != null && this.webCamImage_.transform.parent == this.info_.root.transform) {
					if (this.profileInfo_.voiceChatInfo.isCamMuted == true) {
						if (this.webCamImage_.gameObject.activeSelf == true) {
							// When the camera is muted, queued image data is cleared under the
							// shared lock, the image is hidden, and its texture is filled black,
							// so a stale frame is not shown when it reappears.
							ViewingController viewingController = SingletonMonoBehaviour<ImageDistributionManager>.Instance.GetForChatViewingController (this.profileInfo_.voiceChatInfo.appUserIntId);
							if (viewingController != null) {
								lock (ImageDistributionManager.locker) {
									viewingController.ClearImageInfos ();
								}
							}
							this.webCamImage_.gameObject.SetActive (false);
							TextureUtils.SetPixelFull(this.webCamImage_.image.sprite.texture, Color.black, true);
						}
					} else {
						if (this.webCamImage_.gameObject.activeSelf == false) {
							this.webCamImage_.gameObject.SetActive (true);
						}
					}
				}
				// The overlay is shown when the camera is muted. Otherwise it is shown when there
				// is no image, or when the image sits under neither this node nor the wipe view,
				// unless the user is in loudspeaker mode.
				bool cameraInactive = false;

				if (this.profileInfo_.voiceChatInfo.isCamMuted == true) {
					cameraInactive = true;
				} else {
					if (this.webCamImage_ != null) {
						if (this.webCamImage_.transform.parent != SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.info.root.transform
						    && this.webCamImage_.transform.parent != this.info_.root.transform) {
							cameraInactive = true;
						}
					} else {
						cameraInactive = true;
					}

	                //拡声器なら表示しない
	                if (this.profileInfo_ != null && this.profileInfo_.voiceChatInfo!=null)
	                {
	                    if (this.profileInfo_.voiceChatInfo.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
	                    {
	                        cameraInactive = false;
	                    }
	                }
				}

                // SetActive is called only when the state actually changes.
                if (this.info != null && this.info.cameraInactive != null && this.info.cameraInactive.activeSelf != cameraInactive) {
					this.info.cameraInactive.SetActive (cameraInactive);
				}
			}
		}

		public void SetInfo(ProfileInfo profileInfo)
		{
			// Initialize runs first so that info_ exists. Without voice chat info, the name and
			// code stay empty and the mic icon is unchanged.
			this.Initialize ();
			this.profileInfo_ = profileInfo;
			string name = "";
			string user_code = "";
			if(profileInfo.voiceChatInfo != null) {
				name = profileInfo.voiceChatInfo.userBaseInfoDisplayController.name;
				user_code = profileInfo.voiceChatInfo.userBaseInfoDisplayController.uuid;
				if (profileInfo.voiceChatInfo.isMicMuted == true) {
					this.SetIcon (IconId.mic_same_mute);
				} else {
					this.SetIcon (IconId.mic_same);
				}
			}
			if (this.info_ != null)
			{
				this.info_.userBaseInfoDisplayController.Setup (name, user_code);
				if (this.infoId_ == InfoId.WithImage && profileInfo.voiceChatInfo != null) {
					// Only the image layout takes the user's web camera image, looked up by
					// appUserIntId.
					WebCamImage webCamImage = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.GetWebCamImage(profileInfo.voiceChatInfo.appUserIntId);
					if (webCamImage != null)
					{
						this.SetWebCamImage (webCamImage);
					}
				}
				// This runs after SetWebCamImage hid the overlay, so a muted camera still shows
				// it.
				if (this.info_.cameraInactive != null && profileInfo.voiceChatInfo != null) {
					this.info_.cameraInactive.SetActive (profileInfo.voiceChatInfo.isCamMuted);
				}
			}
		}

		/// <summary>
		/// Leaves exactly the icon at iconId active, or none if the id is out of range. States
		/// change only where they differ.
		/// </summary>
		public void SetIcon(IconId iconId)
		{
			if (this.info_ != null) {
				for (int i = 0; i < this.info_.icons.Length; i++) {
					GameObject transform = this.info_.icons [i];
					if (i == (int)iconId) {
						if (transform.activeSelf == false) {
							transform.SetActive (true);
						}
					} else {
						if (transform.activeSelf == true) {
							transform.SetActive (false);
						}
					}
				}
			}
		}

		public void SetVocalization(bool active)
		{
			if (this.info_ != null) {
				if (this.info_.vocalization.activeSelf != active) {
					this.info_.vocalization.SetActive (active);
				}
			}
		}


        /// <summary>
        /// This is ignored unless the image layout is in use and a valid image is given. The image
        /// is reparented at index 1, just after the camera placed first in Initialize, and passing
        /// false keeps its local layout values. It is then stored so that UpdateVisible manages it.
        /// </summary>
        public void SetWebCamImage(WebCamImage webCamImage)
        {
            if (this.infoId_ == InfoId.WithImage)
            {
                if (this.info_ != null)
                {
                    if (this.info_.root != null)
                    {
                        if (webCamImage != null && webCamImage.image != null)
                        {
                            if (this.info_.cameraInactive != null)
                            {
                                this.info_.cameraInactive.SetActive(false);
                            }
                            webCamImage.transform.SetParent(this.info_.root.transform, false);
                            webCamImage.transform.SetSiblingIndex(1);
                            webCamImage.gameObject.SetActive(true);
                            this.webCamImage_ = webCamImage;
                        }
                    }
                }
            }
        }

	}

}
