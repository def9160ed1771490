/*
 * Runs a profile-picture editor popup: the user picks a local image, pans, scales and rotates it
 * behind a mask, then the masked screen region is captured, saved as a JPEG and either uploaded
 * or, when the preview is empty, a server-side thumbnail delete is requested. Initialize must run
 * first: it records the preview's starting transform, sets the save path and shows any previously
 * saved crop without editing. Pan state lives in imagePosition; scale and rotation live in the two
 * sliders, which the step buttons, mouse wheel and resets all write to. isEditable and the preview
 * texture together decide whether drag and scroll do anything.
 */
using Coffee.UIExtensions;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using SFB;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// Popup whose buttons, sliders and pointer events call the public handlers below.
	/// </summary>
	public class ProfileImage : PopupBase
	{
		/// <summary>
		/// One label per TEXT_UI_PROFILE_IMAGE enum member, filled by name in Initialize.
		/// </summary>
		[SerializeField]
		[EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_PROFILE_IMAGE))]
		private Text[] localizeTexts;

		[SerializeField]
		private GameObject imageMask;

		[SerializeField]
		private Button buttonToSetParameter;

		[SerializeField]
		private Button buttonImageClear;

		[SerializeField]
		private Button buttonImageMoveUp;

		[SerializeField]
		private Button buttonImageMoveDown;

		[SerializeField]
		private Button buttonImageMoveLeft;

		[SerializeField]
		private Button buttonImageMoveRight;

		[SerializeField]
		private Button buttonScaleMinus;

		[SerializeField]
		private Button buttonScalePlus;

		[SerializeField]
		private Button buttonScaleReset;

		[SerializeField]
		private Button buttonRotationMinus;

		[SerializeField]
		private Button buttonRotationPlus;

		[SerializeField]
		private Button buttonRotationReset;

		[SerializeField]
		private Slider scaleSlider;

		[SerializeField]
		private Slider rotateSlider;

		[SerializeField]
		private Text textScaleValue;

		[SerializeField]
		private Text textRotateValue;

		[SerializeField]
		private RawImage imagePreview;

		[SerializeField]
		private GameObject notice;

		/// <summary>
		/// Current pan offset of the preview in local units, kept here so move buttons and dragging
		/// accumulate on one value.
		/// </summary>
		private Vector3 imagePosition;

		/// <summary>
		/// Scale vector reused for the preview; only its x and y are written from the scale slider.
		/// </summary>
		private Vector3 imageScale;

		private GameObject statusWindow;

		/// <summary>
		/// File-picker filter that limits selection to png, jpg and jpeg.
		/// </summary>
		private readonly ExtensionFilter[] imageExtensionFilters = new ExtensionFilter[1]
		{
			new ExtensionFilter("Image Files", new string[3] { "png", "jpg", "jpeg" })
		};

		private const int ImageMoveDistance = 10;

		/// <summary>
		/// Local file that SaveImage writes and Initialize reloads; set in Initialize.
		/// </summary>
		private string createImagePath;

		private Vector2 mouseCurrentPos;

		/// <summary>
		/// Mouse position from the previous drag event, used to turn absolute positions into
		/// per-event deltas.
		/// </summary>
		private Vector3 mouseLastPos;

		/// <summary>
		/// Gates OnDrag and OnScroll; set only through SetEditActive.
		/// </summary>
		private bool isEditable;

		public void Initialize()
		{
			Singleton<LocalizeTextManager>.Instance.SetUITexts(base.transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_PROFILE_IMAGE)));
			// Brings the scale label and preview scale in line with the slider before the starting
			// transform is recorded below.
			OnSliderScaleValueChange();
			Debug.Log((object)Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_ui_custom_profileimage_2_1"));
			// The toast appears only when event ticket info exists and its isUseFacePicture flag
			// is false.
			if (SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.eventTicketInfo != null && !SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.eventTicketInfo.isUseFacePicture)
			{
				SingletonMonoBehaviour<Delta.Ui.Common.ToastMessageManager>.Instance.Show(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profileimage_2_1"), 3f);
			}
			createImagePath = Application.persistentDataPath + "/face_image.jpg";
			imagePosition = ((Graphic)imagePreview).rectTransform.localPosition;
			imageScale = ((Graphic)imagePreview).rectTransform.localScale;
			// The Unmask rect gives the crop size, so a previously saved crop is shown at exactly
			// the size it was captured from.
			RectTransform component = ((Component)imageMask.GetComponentInChildren<Unmask>()).GetComponent<RectTransform>();
			// The callback runs on both success and load error, so the set button is enabled even
			// when no saved image exists.
			StartCoroutine(LoadImage(createImagePath, delegate
			{
				((Selectable)buttonToSetParameter).interactable = true;
			}, component.sizeDelta.x, component.sizeDelta.y));
		}

		public void OnButtonCancel()
		{
			Close(null);
		}

		/// <summary>
		/// Loads a user-chosen file for editing. On success the preview takes the texture's pixel
		/// size and editing is enabled with position, scale and rotation reset; on error only the
		/// callback runs; an oversized file shows a popup and the callback is not called.
		/// </summary>
		private IEnumerator LoadImage(string path, Action action = null)
		{
			WWW www = new WWW("file:///" + path);
			yield return (object)www;
			if (!string.IsNullOrEmpty(www.error))
			{
				action?.Invoke();
				yield break;
			}
			// The size check runs after the whole file has been read, against a limit of 10485760
			// bytes.
			if ((long)www.bytesDownloaded > 10485760L)
			{
				((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false)).Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profileimage_3_1"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profileimage_3_2"), null, null, true);
				yield break;
			}
			((Component)imagePreview).GetComponent<RectTransform>().sizeDelta = new Vector2(www.texture.width, www.texture.height);
			imagePreview.texture = www.texture;
			SetImageEditActive(true);
			((Selectable)buttonImageClear).interactable = true;
			notice.SetActive(false);
			action?.Invoke();
		}

		/// <summary>
		/// Shows the previously saved crop read-only: editing is turned off first and the preview
		/// is sized to the given mask dimensions rather than to the texture.
		/// </summary>
		private IEnumerator LoadImage(string path, Action action, float width, float height)
		{
			SetEditActive(false);
			WWW www = new WWW("file:///" + path);
			yield return (object)www;
			if (!string.IsNullOrEmpty(www.error))
			{
				// With no saved file there is nothing to clear, so the clear button is disabled.
				action?.Invoke();
				((Selectable)buttonImageClear).interactable = false;
				yield break;
			}
			((Component)imagePreview).GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
			imagePreview.texture = www.texture;
			((Selectable)buttonToSetParameter).interactable = true;
			notice.SetActive(false);
			action?.Invoke();
		}

		/// <summary>
		/// The set button is left as it is, so confirming after a clear reaches the delete branch
		/// of SaveImage.
		/// </summary>
		public void OnButtonClearImage()
		{
			imagePreview.texture = null;
			SetImageEditActive(false);
			((Selectable)buttonImageClear).interactable = false;
			notice.SetActive(true);
		}

		/// <summary>
		/// Hides the mask and move buttons, waits for the end of the frame so the capture sees the
		/// screen without them, then crops the mask's area out of a full-screen capture.
		/// </summary>
		private IEnumerator SaveImage()
		{
			imageMask.SetActive(false);
			((Component)buttonImageMoveUp).gameObject.SetActive(false);
			((Component)buttonImageMoveDown).gameObject.SetActive(false);
			((Component)buttonImageMoveLeft).gameObject.SetActive(false);
			((Component)buttonImageMoveRight).gameObject.SetActive(false);
			yield return (object)new WaitForEndOfFrame();
			Texture2D texture = ScreenCapture.CaptureScreenshotAsTexture();
			RectTransform component = ((Component)imageMask.GetComponentInChildren<Unmask>(true)).GetComponent<RectTransform>();
			// Crop size in screen pixels is the rect size times its world scale; a 256x256 rect at
			// lossyScale 0.5 gives a 128x128 crop.
			Vector2 captureSize = Vector2.Scale(component.rect.size, (Vector2)((Transform)component).lossyScale);
			int width = (int)captureSize.x;
			int height = (int)captureSize.y;
			// The mask transform's position, truncated to integers, is used as the lower-left
			// pixel of the crop in the screenshot.
			int x = (int)((Component)component).transform.position.x;
			int y = (int)((Component)component).transform.position.y;
			Color[] pixels = texture.GetPixels(x, y, width, height);
			Texture2D croppedTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
			croppedTexture.SetPixels(pixels);
			// The crop is written to disk in both branches below, replacing any earlier file.
			File.WriteAllBytes(createImagePath, croppedTexture.EncodeToJPG());
			Debug.Log((object)("ProdileImage.SaveImage: Save image path : " + Application.persistentDataPath + "/avatar_create_image.jpg"));
			// Editing stays off after a save; nothing in this method turns it back on.
			SetEditActive(false);
			imageMask.SetActive(true);
			// An empty preview, after OnButtonClearImage, means remove the server thumbnail;
			// otherwise the crop is uploaded.
			if ((UnityEngine.Object)imagePreview.texture == (UnityEngine.Object)null)
			{
				BaseRequestData requestData = ThumbnailDeleteContainer.GetRequestData(4, SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
				SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("/thumbnail/delete", WebRequestManager.ReceiveType.Json, (WWWForm)requestData, delegate
				{
					BaseResponse response = ThumbnailDeleteContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
					if (response.__bas.result == "OK")
					{
						((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false)).Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profileimage_1_1"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profileimage_1_2"), null, delegate
						{
							Close(null);
						}, true);
						// After a successful change the profile is refetched; inside a room, the
						// new faceIconVersion is sent through the own avatar when it exists, and
						// the own face picture is requested again.
						SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.GetMyProfileData(delegate
						{
							if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
							{
								MunObjSync selfAvatar = SingletonMonoBehaviour<Delta.Network.RealTime.NetworkPlayerManager>.Instance.SelfAvatar;
								if ((UnityEngine.Object)selfAvatar != (UnityEngine.Object)null)
								{
									selfAvatar.RpcSend_FaceIconVersion(SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.myProfileData.faceIconVersion);
								}
								SingletonMonoBehaviour<Delta.Avatar.Default.FacePictureLoader>.Instance.Request(SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
							}
						});
						// Removing the local file makes the next Initialize hit the load-error
						// path and show no image.
						File.Delete(createImagePath);
					}
					else
					{
						// On a non-OK result the popup closes first and the API error is shown.
						Close(null);
						ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
						Debug.Log((object)"Thumbnail Delete Response Err");
					}
				}, null);
			}
			else
			{
				// The crop is encoded again here as the upload body.
				BaseRequestData requestData2 = ThumbnailUploadContainer.GetRequestData(4, SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, croppedTexture.EncodeToJPG());
				SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("thumbnail/upload", WebRequestManager.ReceiveType.Json, (WWWForm)requestData2, delegate
				{
					BaseResponse response2 = ThumbnailUploadContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
					if (response2.__bas.result == "OK")
					{
						((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false)).Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profileimage_1_1"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profileimage_1_2"), null, delegate
						{
							Close(null);
						}, true);
						SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.GetMyProfileData(delegate
						{
							if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
							{
								MunObjSync selfAvatar2 = SingletonMonoBehaviour<Delta.Network.RealTime.NetworkPlayerManager>.Instance.SelfAvatar;
								if ((UnityEngine.Object)selfAvatar2 != (UnityEngine.Object)null)
								{
									selfAvatar2.RpcSend_FaceIconVersion(SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.myProfileData.faceIconVersion);
								}
								SingletonMonoBehaviour<Delta.Avatar.Default.FacePictureLoader>.Instance.Request(SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
							}
						});
					}
					else
					{
						Close(null);
						ErrorPopup.CreateTypeAPI(response2.__err.errMsg, response2.__err.errCode);
						Debug.Log((object)"Thumbnail Upload Response Err");
					}
				}, null);
			}
		}

		/// <summary>
		/// Resets pan to local zero, not to the position recorded in Initialize, plus scale 1 and
		/// rotation 0; turning editing off also drops the texture.
		/// </summary>
		private void SetImageEditActive(bool active)
		{
			((Graphic)imagePreview).rectTransform.localPosition = (imagePosition = Vector3.zero);
			OnButtonScaleReset();
			OnButtonRotateReset();
			if (!active)
			{
				imagePreview.texture = null;
			}
			SetEditActive(active);
		}

		/// <summary>
		/// Move buttons are hidden rather than made non-interactable, unlike the scale and rotation
		/// controls.
		/// </summary>
		private void SetEditActive(bool active)
		{
			isEditable = active;
			((Selectable)scaleSlider).interactable = active;
			((Selectable)rotateSlider).interactable = active;
			((Selectable)buttonScaleMinus).interactable = active;
			((Selectable)buttonScalePlus).interactable = active;
			((Selectable)buttonScaleReset).interactable = active;
			((Selectable)buttonRotationMinus).interactable = active;
			((Selectable)buttonRotationPlus).interactable = active;
			((Selectable)buttonRotationReset).interactable = active;
			((Component)buttonImageMoveUp).gameObject.SetActive(active);
			((Component)buttonImageMoveDown).gameObject.SetActive(active);
			((Component)buttonImageMoveLeft).gameObject.SetActive(active);
			((Component)buttonImageMoveRight).gameObject.SetActive(active);
		}

		public void OnButtonSelectImage()
		{
			// Single-selection picker; the first chosen path goes through the editable LoadImage
			// overload, and an empty array does nothing.
			StandaloneFileBrowser.OpenFilePanelAsync("Select Photo", "", imageExtensionFilters, false, delegate(string[] paths)
			{
				if (paths.Length != 0)
				{
					StartCoroutine(LoadImage(paths[0], null));
				}
			});
		}

		public void OnButtonToSetProfileImageParameterStep()
		{
			// The save runs as a coroutine because it must wait for the end of the frame before
			// capturing.
			StartCoroutine(SaveImage());
		}

		public void OnButtonImageMoveUp()
		{
			// Each press moves 10 local units; positive y is up.
			imagePosition.y += 10f;
			((Graphic)imagePreview).rectTransform.localPosition = imagePosition;
		}

		public void OnButtonImageMoveDown()
		{
			imagePosition.y -= 10f;
			((Graphic)imagePreview).rectTransform.localPosition = imagePosition;
		}

		public void OnButtonImageMoveLeft()
		{
			imagePosition.x -= 10f;
			((Graphic)imagePreview).rectTransform.localPosition = imagePosition;
		}

		public void OnButtonImageMoveRight()
		{
			imagePosition.x += 10f;
			((Graphic)imagePreview).rectTransform.localPosition = imagePosition;
		}

		public void OnSliderScaleValueChange()
		{
			Debug.Log((object)("Scale Value Changed. Scale: " + scaleSlider.value));
			// The label shows the slider as a percentage, so 1.25 reads as 125%.
			textScaleValue.text = scaleSlider.value * 100f + "%";
			imageScale.x = scaleSlider.value;
			imageScale.y = scaleSlider.value;
			((Graphic)imagePreview).rectTransform.localScale = imageScale;
		}

		public void OnButtonScaleMinus()
		{
			// Steps by 0.1 within the slider's own limits, so a value 0.05 below the maximum lands
			// on the maximum.
			scaleSlider.value = Mathf.Clamp(scaleSlider.value - 0.1f, scaleSlider.minValue, scaleSlider.maxValue);
		}

		public void OnButtonScalePlus()
		{
			scaleSlider.value = Mathf.Clamp(scaleSlider.value + 0.1f, scaleSlider.minValue, scaleSlider.maxValue);
		}

		public void OnButtonScaleReset()
		{
			scaleSlider.value = 1f;
		}

		public void OnSliderRotateValueChange()
		{
			Debug.Log((object)("Rotate Value Changed. Rotate: " + rotateSlider.value));
			// Rotation is absolute about Z, taken straight from the slider, and set in world
			// space.
			textRotateValue.text = rotateSlider.value + "°";
			((Graphic)imagePreview).rectTransform.rotation = Quaternion.Euler(0f, 0f, rotateSlider.value);
		}

		public void OnButtonRotateMinus()
		{
			// Steps by 1 degree clamped to -180..180 regardless of the slider's own limits; 180
			// plus 1 stays 180.
			rotateSlider.value = Mathf.Clamp(rotateSlider.value - 1f, -180f, 180f);
		}

		public void OnButtonRotatePlus()
		{
			rotateSlider.value = Mathf.Clamp(rotateSlider.value + 1f, -180f, 180f);
		}

		public void OnButtonRotateReset()
		{
			rotateSlider.value = 0f;
		}

		public void OnBeginDrag()
		{
			// Recording the press point makes the first drag delta start from where the pointer
			// went down.
			mouseLastPos = Input.mousePosition;
		}

		public void OnDrag()
		{
			if (!isEditable)
			{
				return;
			}
			if ((UnityEngine.Object)imagePreview.texture == (UnityEngine.Object)null)
			{
				return;
			}
			mouseCurrentPos = Input.mousePosition;
			// Deltas are in screen pixels and are added unchanged to the local position.
			imagePosition.x += mouseCurrentPos.x - mouseLastPos.x;
			imagePosition.y += mouseCurrentPos.y - mouseLastPos.y;
			mouseLastPos = mouseCurrentPos;
			((Graphic)imagePreview).rectTransform.localPosition = imagePosition;
		}

		public void OnScroll()
		{
			if (isEditable && !((UnityEngine.Object)imagePreview.texture == (UnityEngine.Object)null))
			{
				// Any non-positive wheel delta, including zero, scales down.
				if (Input.mouseScrollDelta.y > 0f)
				{
					OnButtonScalePlus();
				}
				else
				{
					OnButtonScaleMinus();
				}
			}
		}
	}
}
