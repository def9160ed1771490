/*
 * Lets the user pick a webcam for camera sharing or video chat, previews its feed, and passes the
 * chosen camera on when confirmed. Initialize sets the texts and buttons, fills the device
 * dropdown and starts SetupWebCamera for the selected device. That coroutine opens a
 * WebCamTexture, waits for a real size, fills selectedWebCameraInfo_ and enables OK, while Update
 * copies each frame into the preview texture. Event1 (OK) hands the camera to okCallback_ and, in
 * Share mode, to the image distribution service. Event2 (Cancel) stops and destroys it, and both
 * remove the movement block that Initialize adds.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Sound;
using ImageDistribution;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace Delta.Ui.Common
{
	public class SetupShareCameraPopup : PopupBase
	{
		/// <summary>
		/// Describes one button: its label, the sound played on press, its action, and whether
		/// pressing closes the popup, in which case the action runs inside the close delegate.
		/// </summary>
		public class Param
		{
			public string title;

			public string se;

			public Action action;

			public bool isClose;

			public Param(string _title, Action _action = null, bool close = true, string _se = "")
			{
				title = _title;
				action = _action;
				isClose = close;
				se = _se;
			}
		}

		/// <summary>
		/// Share and Chat pick the texts, the requested resolution, the mask and the frame aspect.
		/// None keeps the prefab's texts, requests 1280x720 like Share and leaves the frame aspect
		/// unchanged.
		/// </summary>
		public enum Mode
		{
			None,
			Share,
			Chat
		}

		[SerializeField]
		protected UiColliderCallbacker eventButton1;

		[SerializeField]
		protected UiColliderCallbacker eventButton2;

		[SerializeField]
		private Text mTitle;

		[SerializeField]
		protected Text mBody;

		[SerializeField]
		private Dropdown webCameraDeviceChangeUI;

		[SerializeField]
		private GameObject viewObject;

		[SerializeField]
		private GameObject viewFrame;

		[SerializeField]
		private Text imageSizeText;

		[SerializeField]
		private GameObject flipCheckObject;

		[SerializeField]
		private Image flipCheckImage;

		[SerializeField]
		private RectMask2D imageMask;

		private Param mButtonParam1;

		private Param mButtonParam2;

		/// <summary>
		/// A single instance is reused across device switches: SetupWebCamera stops and destroys
		/// its contents before filling it again, and this is what OK hands out.
		/// </summary>
		private WebCameraController.SelectedWebCameraInfo selectedWebCameraInfo_ = new WebCameraController.SelectedWebCameraInfo();

		private WebCamDevice[] webCamDevices_;

		/// <summary>
		/// Kept so that a device switch or a button press can stop a setup that is still running.
		/// </summary>
		private Coroutine coroutineSetupWebCamera_;

		private GameObject viewingObject_;

		private Mode mode_;

		/// <summary>
		/// Copied into selectedWebCameraInfo_.bitrate; it defaults to 0.
		/// </summary>
		private int bitrate_;

		private WebCameraController.PreviewInfo previewInfo_ = new WebCameraController.PreviewInfo();

		private Action<WebCameraController.SelectedWebCameraInfo> okCallback_;

		public UiColliderCallbacker eventbtn => eventButton1;

		public Action<WebCameraController.SelectedWebCameraInfo> okCallback
		{
			set
			{
				okCallback_ = value;
			}
		}

		/// <summary>
		/// previewInfo_ gets its frame and view objects here, so CreateTexture has nothing to size
		/// before this runs. OK starts disabled and is enabled only once a camera reports a usable
		/// size.
		/// </summary>
		public void Initialize(GameObject viewingObject, Mode mode, int bitrate = 0)
		{
			Param param = new Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), null, close: true, "se_common_ok");
			Param param2 = new Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, close: true, "se_common_cancel");
			viewingObject_ = viewingObject;
			mode_ = mode;
			bitrate_ = bitrate;
			if (mode_ == Mode.Share)
			{
				if ((bool)mTitle)
				{
					mTitle.text = "カメラ共有の開始";
				}
				if ((bool)mBody)
				{
					mBody.text = "選択したカメラの映像をパネルに表示します。";
				}
			}
			else if (mode_ == Mode.Chat)
			{
				if ((bool)mTitle)
				{
					mTitle.text = "ビデオチャットの開始";
				}
				if ((bool)mBody)
				{
					mBody.text = "選択したカメラの映像をチャットリストに表示します。";
				}
			}
			if (param != null && (bool)eventButton1)
			{
				eventButton1.SetText = param.title;
			}
			if (param2 != null && (bool)eventButton2)
			{
				eventButton2.SetText = param2.title;
			}
			mButtonParam1 = param;
			mButtonParam2 = param2;
			previewInfo_.viewFrame = viewFrame;
			previewInfo_.viewObject = viewObject;
			flipCheckImage.enabled = false;
			// The size label's parent stays hidden until a camera reports its resolution.
			imageSizeText.transform.parent.gameObject.SetActive(value: false);
			imageSizeText.text = "";
			// The mask clips the preview only in Chat mode, where CreateTexture forces the frame
			// to square.
			imageMask.enabled = (mode_ == Mode.Chat);
			eventButton1.GetComponent<Button>().interactable = false;
			// The dropdown is filled first, so ChangeWebCameraDeviceChange can read the selected
			// option and start the camera for it.
			UpdateWebCameraDevicePullDown();
			ChangeWebCameraDeviceChange();
			// Event1 and Event2 remove this same key, so the string must stay identical in all
			// three places.
			SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("SetupShareCameraPopup");
		}

		public void Event1()
		{
			// A setup still running is stopped, so it can't replace the camera after the button is
			// pressed.
			if (coroutineSetupWebCamera_ != null)
			{
				StopCoroutine(coroutineSetupWebCamera_);
				coroutineSetupWebCamera_ = null;
			}
			if (mButtonParam1 != null)
			{
				if (!string.IsNullOrEmpty(mButtonParam1.se))
				{
					IWAudioManager.Instance.PlaySound(mButtonParam1.se);
				}
				if (mButtonParam1.isClose)
				{
					// The work is deferred into the delegate given to Close: first the button
					// action, then okCallback_ with the selected camera, then in Share mode the
					// image distribution setup.
					Close(delegate
					{
						mButtonParam1.action?.Invoke();
						okCallback_?.Invoke(selectedWebCameraInfo_);
						if (mode_ == Mode.Share)
						{
							// An empty uuid is used if any link in the user info chain is null.
							string userUuid = SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
							// Sharing uses the measured texture size and the flip choice, not the
							// requested resolution.
							ImageDistributionManager.ShareWebCameraInfo arg = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.CreateShareWebCameraInfo(userUuid, viewingObject_, selectedWebCameraInfo_.textureWidth, selectedWebCameraInfo_.textureHeight, selectedWebCameraInfo_.flip);
							SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.SetupWebCameraForShareSender(arg, selectedWebCameraInfo_);
						}
					});
				}
				else
				{
					mButtonParam1.action?.Invoke();
				}
			}
			else
			{
				Close();
			}
			// The key is removed even when isClose is false and the popup stays open.
			SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("SetupShareCameraPopup");
		}

		public void Event2()
		{
			if (coroutineSetupWebCamera_ != null)
			{
				StopCoroutine(coroutineSetupWebCamera_);
				coroutineSetupWebCamera_ = null;
			}
			if (mButtonParam2 != null)
			{
				if (!string.IsNullOrEmpty(mButtonParam2.se))
				{
					IWAudioManager.Instance.PlaySound(mButtonParam2.se);
				}
				if (mButtonParam2.isClose)
				{
					Close(delegate
					{
						mButtonParam2.action?.Invoke();
						// Cancel stops the camera and frees selectedWebCameraInfo_, while OK
						// leaves it running for whoever receives it.
						if (selectedWebCameraInfo_.webCamTexture != null)
						{
							selectedWebCameraInfo_.webCamTexture.Stop();
						}
						selectedWebCameraInfo_.Destroy();
					});
				}
				else
				{
					mButtonParam2.action?.Invoke();
				}
			}
			else
			{
				Close();
			}
			SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("SetupShareCameraPopup");
		}

		protected override IEnumerator EnterAction()
		{
			eventButton1.ClearCallback();
			eventButton1.Callback = Event1;
			eventButton2.ClearCallback();
			eventButton2.Callback = Event2;
			yield return base.EnterAction();
		}

		/// <summary>
		/// webCamColor is null while SetupWebCamera switches devices, which pauses copying. The
		/// buffer is width*height long (1280x720 gives 921600 entries), which matches the texture
		/// CreateTexture builds.
		/// </summary>
		private void Update()
		{
			if (selectedWebCameraInfo_ != null && selectedWebCameraInfo_.webCamTexture != null && selectedWebCameraInfo_.webCamColor != null)
			{
				selectedWebCameraInfo_.webCamTexture.GetPixels32(selectedWebCameraInfo_.webCamColor);
				previewInfo_.viewObjectTexture.SetPixels32(selectedWebCameraInfo_.webCamColor);
				previewInfo_.viewObjectTexture.Apply();
			}
		}

		/// <summary>
		/// Rebuilds the preview textures at the camera's measured size and sets aspect ratios. The
		/// image always uses width/height (1280/720 ≈ 1.78); the frame uses the same ratio in Share
		/// and 1 in Chat.
		/// </summary>
		private void CreateTexture()
		{
			if (previewInfo_.viewObject != null)
			{
				Vector3 localScale = previewInfo_.viewObject.transform.localScale;
				// Flip is done by making the y scale negative; taking Abs first means repeated
				// calls don't toggle the sign back.
				float f = Mathf.Abs(localScale.y);
				localScale.y = (selectedWebCameraInfo_.flip ? (f * -1f) : Mathf.Abs(f));
				previewInfo_.viewObject.transform.localScale = localScale;
				previewInfo_.CreateViewObjectTexture(selectedWebCameraInfo_.textureWidth, selectedWebCameraInfo_.textureHeight);
				previewInfo_.CreateShrinkTexture(selectedWebCameraInfo_.textureWidth, selectedWebCameraInfo_.textureHeight);
				AspectRatioFitter component = previewInfo_.viewObject.GetComponent<AspectRatioFitter>();
				if (component != null)
				{
					component.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
					component.aspectRatio = (float)selectedWebCameraInfo_.textureWidth / (float)selectedWebCameraInfo_.textureHeight;
				}
				component = previewInfo_.viewFrame.GetComponent<AspectRatioFitter>();
				if (component != null)
				{
					component.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
					if (mode_ == Mode.Share)
					{
						component.aspectRatio = (float)selectedWebCameraInfo_.textureWidth / (float)selectedWebCameraInfo_.textureHeight;
					}
					else if (mode_ == Mode.Chat)
					{
						component.aspectRatio = 1f;
					}
				}
			}
		}

		/// <summary>
		/// Saves the dropdown's current choice in AppConfig and restarts SetupWebCamera for it. It
		/// then rebuilds the dropdown, which moves the saved device to the top. An empty dropdown
		/// does nothing.
		/// </summary>
		public void ChangeWebCameraDeviceChange()
		{
			if (webCameraDeviceChangeUI != null && webCameraDeviceChangeUI.options != null && webCameraDeviceChangeUI.options.Count > 0)
			{
				for (int i = 0; i < webCameraDeviceChangeUI.options.Count; i++)
				{
					if (webCameraDeviceChangeUI.value == i)
					{
						string text = webCameraDeviceChangeUI.options[i].text;
						AppConfig.Instance.SetShareWebCameraDeviceSetting(text);
						if (coroutineSetupWebCamera_ != null)
						{
							StopCoroutine(coroutineSetupWebCamera_);
						}
						coroutineSetupWebCamera_ = StartCoroutine(SetupWebCamera(text));
						break;
					}
				}
				UpdateWebCameraDevicePullDown();
			}
		}

		/// <summary>
		/// Lists the current webcam names with the saved device swapped into slot 0, then selects
		/// it. For example, devices A,B,C with B saved give B,A,C and value 0. If the saved name is
		/// absent, the order is unchanged and the final loop sets no value.
		/// </summary>
		public void UpdateWebCameraDevicePullDown()
		{
			if (webCameraDeviceChangeUI != null && webCameraDeviceChangeUI.options != null)
			{
				webCameraDeviceChangeUI.ClearOptions();
				List<string> list = new List<string>();
				webCamDevices_ = WebCamTexture.devices;
				if (webCamDevices_ != null && webCamDevices_.Length != 0)
				{
					WebCamDevice[] array = webCamDevices_;
					foreach (WebCamDevice webCamDevice in array)
					{
						list.Add(webCamDevice.name);
					}
				}
				string shareWebCameraDeviceSetting = AppConfig.Instance.shareWebCameraDeviceSetting;
				for (int j = 0; j < list.Count; j++)
				{
					if (list[j] == shareWebCameraDeviceSetting)
					{
						string value = list[0];
						list[0] = shareWebCameraDeviceSetting;
						list[j] = value;
					}
				}
				webCameraDeviceChangeUI.AddOptions(list);
				for (int k = 0; k < webCameraDeviceChangeUI.options.Count; k++)
				{
					if (webCameraDeviceChangeUI.options[k].text == AppConfig.Instance.shareWebCameraDeviceSetting)
					{
						webCameraDeviceChangeUI.value = k;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Blacks out the preview, disables OK and nulls webCamColor so Update stops copying. After
		/// half a second it stops and destroys the previous camera before opening the named one.
		/// </summary>
		private IEnumerator SetupWebCamera(string webCameraDeviceName)
		{
			TextureUtils.SetPixelFull(previewInfo_.viewObjectTexture, Color.black);
			imageSizeText.transform.parent.gameObject.SetActive(false);
			imageSizeText.text = "";
			eventButton1.GetComponent<Button>().interactable = false;
			selectedWebCameraInfo_.webCamColor = null;
			yield return new WaitForSeconds(0.5f);
			if (selectedWebCameraInfo_.webCamTexture != null)
			{
				selectedWebCameraInfo_.webCamTexture.Stop();
			}
			selectedWebCameraInfo_.Destroy();
			WebCamDevice[] devices = WebCamTexture.devices;
			// With no devices at all, OK stays disabled and the preview stays black.
			if (devices.Length == 0)
			{
				yield break;
			}
			// Waits for popup animations to end before opening the camera.
			while (PopupManager.Instance.PopupAnimation)
			{
				yield return null;
			}
			// The requested sizes are only hints passed to WebCamTexture; the real size is read
			// back below.
			int requestedWidth = 1280;
			int requestedHeight = 720;
			if (mode_ == Mode.Chat)
			{
				requestedWidth = 320;
				requestedHeight = 240;
			}
			int index = 0;
			// Walks the device list one device per frame until the name matches. If none matches,
			// the loop ends with OK still disabled.
			while (true)
			{
				if (devices[index].name == webCameraDeviceName)
				{
					WebCamTexture webCamTexture = new WebCamTexture(devices[index].name, requestedWidth, requestedHeight);
					webCamTexture.Play();
					selectedWebCameraInfo_.webCamTexture = webCamTexture;
					int texWidth = 0;
					int texHeight = 0;
					// A started WebCamTexture reports a small placeholder size until frames
					// arrive, so this polls every frame until both sides exceed 16.
					do
					{
						texWidth = webCamTexture.width;
						texHeight = webCamTexture.height;
						yield return null;
					}
					while (texWidth <= 16 || texHeight <= 16);
					if (texWidth > 16 && texHeight > 16)
					{
						webCamTexture.requestedFPS = 15f;
						selectedWebCameraInfo_.webCamTexture = webCamTexture;
						selectedWebCameraInfo_.webCamDevice = devices[index];
						selectedWebCameraInfo_.webCamIndex = index;
						selectedWebCameraInfo_.textureWidth = texWidth;
						selectedWebCameraInfo_.textureHeight = texHeight;
						selectedWebCameraInfo_.webCamColor = new Color32[selectedWebCameraInfo_.textureWidth * selectedWebCameraInfo_.textureHeight];
						// A flip toggled before the camera was ready is carried over here.
						selectedWebCameraInfo_.flip = flipCheckImage.enabled;
						selectedWebCameraInfo_.bitrate = bitrate_;
						imageSizeText.transform.parent.gameObject.SetActive(true);
						imageSizeText.text = $"{texWidth}x{texHeight}";
						eventButton1.GetComponent<Button>().interactable = true;
						CreateTexture();
						break;
					}
				}
				int num = index + 1;
				index = num;
				if (num >= devices.Length)
				{
					break;
				}
				yield return null;
			}
		}

		/// <summary>
		/// Toggles the flip mark and mirrors the preview vertically by negating its y scale. The
		/// flag goes into selectedWebCameraInfo_ and so into the share info built on OK.
		/// </summary>
		public void OnClickFlipCheck()
		{
			flipCheckImage.enabled = !flipCheckImage.enabled;
			selectedWebCameraInfo_.flip = flipCheckImage.enabled;
			Vector3 localScale = previewInfo_.viewObject.transform.localScale;
			float f = Mathf.Abs(localScale.y);
			localScale.y = (selectedWebCameraInfo_.flip ? (f * -1f) : Mathf.Abs(f));
			previewInfo_.viewObject.transform.localScale = localScale;
		}
	}
}
