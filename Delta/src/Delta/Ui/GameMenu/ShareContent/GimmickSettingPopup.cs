/*
 * Lets the user choose one kind of shared content for the gimmick named by
 * ShareContentManager.curWatchGimmickName, fill in its files, URLs and ranges, and upload it.
 * Initialize wires the UI handlers and restores the last stored settings from the cached content
 * list into prevSettingInfo_. It also gives the handlers a working copy in curSettingInfo_. Apply
 * moves field text and picked files into curSettingInfo_, runs the validators, and after a
 * confirmation ApplySettings sends the request. Reset and Close also confirm before acting. The
 * static OnChangeThumbnailAction applies a JSON change to the scene gimmick and refreshes the
 * cached content list.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Delta.Ui.Common;
using static Delta.Core.Language.LocalizeTextLabel;
using Delta.Core.Utility;
using Delta.Core.Language;
using System.Collections;
using System.Collections.Generic;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Device;
using Delta.Avatar;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using System.Linq;
using System.IO;
using SFB;
using System;
using System.Text.RegularExpressions;

namespace Delta.Ui.GameMenu.ShareContent
{
	/// <summary>
	/// Initialize has to run once before any handler fires, because it creates the two SettingInfo
	/// objects and the texture list that every other instance method reads.
	/// </summary>
	public class GimmickSettingPopup : PopupBase
	{
		/// <summary>
		/// ギミック
		/// </summary>
		public enum GimmickType
		{
			/// <summary>
			/// なし
			/// </summary>
			None = 0,
			/// <summary>
			/// Pdf
			/// </summary>
			Pdf,
			/// <summary>
			/// ムービーオンデマンド
			/// </summary>
			MovieOnDemand,
			/// <summary>
			/// ムービーライブ
			/// </summary>
			MovieLive,
			/// <summary>
			/// Webview
			/// </summary>
			Webview,
			/// <summary>
			/// ブラウザ
			/// </summary>
			Browser,
			/// <summary>
			/// 画像
			/// </summary>
			Image,
			/// <summary>
			/// ワールド共有カメラ
			/// </summary>
			ShareCamera,
			/// <summary>
			/// PikeViewer
			/// </summary>
			PikeViewer
		}

		/// <summary>
		/// Selects how MakeFileBytes reads a file and which fields the OpenFileBrowser callback
		/// fills. Thumbnail files are decoded and re-encoded as PNG, while Pdf and Image files are
		/// returned exactly as read.
		/// </summary>
		public enum FileType
		{
			Thumbnail,
			Pdf,
			Image
		}
		/// <summary>
		/// Filled by JsonUtility.FromJson in OnChangeThumbnailAction, which maps JSON keys to these
		/// public fields by name. Renaming a field makes its key be ignored, and the field keeps
		/// its default. gimmickType holds a GimmickType value as an int. When isReset is true,
		/// every other field is ignored.
		/// </summary>
		public class ActionInfo
		{
			public int roomId;
			public int gimmickType;
			public string gimmickName;
			public int contentNumber;
			/// <summary>
			/// 更新後Pdfファイル
			/// </summary>
			public string path;
			/// <summary>
			/// 更新後サムネイル
			/// </summary>
			public string thumbnailPath;
			/// <summary>
			/// ムービープレイヤーURL
			/// </summary>
			public string url;
			/// <summary>
			/// ムービーを同期再生するか
			/// </summary>
			public bool isMovieSync;
			/// <summary>
			/// ムービーをループ再生するか
			/// </summary>
			public bool isMovieLoop;
			/// <summary>
			/// ムービーを自動再生するか
			/// </summary>
			public bool isMovieAutoPlay;
			/// <summary>
			/// 動画再生範囲
			/// </summary>
			public float playMovieRange;
			/// <summary>
			/// Pdf保存するかどうか
			/// </summary>
			public bool isPdfDownload;
			//withnの場合Pdfの同期指定
			public bool isPdfSync;
			//withnの場合Pdfの同期再生を 全員/編集者のみ にするかどうか
			public bool isPdfSyncAvailableToAllUsers;
			//画像をフルスクリーン表示にするかどうか
			public bool isImageFullScreen;
			/// <summary>
			/// 画像描画範囲
			/// </summary>
			public float dispImageRange;
			//ワールド共有カメラ動画再生範囲
			public float playShareCameraRange;
			/// <summary>
			/// サムネイル
			/// </summary>
			public int thumbnailNumber;
			/// <summary>
			/// ファイル名
			/// </summary>
			public string fileName;
			/// <summary>
			/// 全員が所持するかどうか
			/// </summary>
			public bool isAvailableToAllUsers;
			/// <summary>
			/// ビットレート
			/// </summary>
			public int shareCameraBitrate;
			/// <summary>
			/// リセットかどうか
			/// </summary>
			public bool isReset;
		}

		/// <summary>
		/// One full snapshot of the popup's inputs, with one struct per content kind. Only the part
		/// that matches gimmickTypeInfo is filled for a given type, but ApplySettings sends every
		/// part. Because the parts are structs, assigning one copies its values, while the byte
		/// arrays inside them stay shared references.
		/// </summary>
		public class SettingInfo
		{
			public struct GimmickTypeInfo
			{
				public GimmickType gimmickType;
				public GimmickTypeInfo(GimmickType type)
				{
					gimmickType = type;
				}
			}
			public struct ThumbnailInfo
			{
				public string fileName;
				public string filePath;
				public byte[] fileBytes;
				public ThumbnailInfo(string name, string path, byte[] bytes)
				{
					fileName = name;
					filePath = path;
					fileBytes = bytes;
				}
			}
			public struct PdfInfo
			{
				public bool isSave;
				public string fileName;
				public string filePath;
				public byte[] fileBytes;
				public PdfInfo(bool isSaveFlag, string name, string path, byte[] bytes)
				{
					isSave = isSaveFlag;
					fileName = name;
					filePath = path;
					fileBytes = bytes;
				}
			}
			public struct MovieInfo
			{
				public bool isLoop;
				public bool isSync;
				public bool isAutoPlay;
				/// <summary>
				/// Ranges are kept as the raw text that was typed or restored, such as "12.5". They
				/// are parsed with float.Parse only when they are checked or previewed.
				/// </summary>
				public string playRange;
				public string playUrl;
				public MovieInfo(bool isLoopFlag, bool isSyncFlag, bool isAutoPlayFlag, string range, string url)
				{
					isLoop = isLoopFlag;
					isSync = isSyncFlag;
					isAutoPlay = isAutoPlayFlag;
					playRange = range;
					playUrl = url;
				}
			}
			public struct WebviewInfo
			{
				public string openUrl;
				public WebviewInfo(string url)
				{
					openUrl = url;
				}
			}
			public struct BrowserInfo
			{
				public string openUrl;
				public BrowserInfo(string url)
				{
					openUrl = url;
				}
			}
			public struct ImageInfo
			{
				public bool isFullScreen;
				public string fileName;
				public string filePath;
				public byte[] fileBytes;
				public string dispImageRange;
				public ImageInfo(bool isFullScreenFlag, string name, string path, byte[] bytes, string range)
				{
					isFullScreen = isFullScreenFlag;
					fileName = name;
					filePath = path;
					fileBytes = bytes;
					dispImageRange = range;
				}
			}
			public struct ShareCameraInfo
			{
				public bool isAvailableToAllUsers;
				public string playRange;
				/// <summary>
				/// A bitrate text that does not parse is stored as 0. MakePrevSettingInfo maps a
				/// saved 0 to the first dropdown entry.
				/// </summary>
				public int playBitrate;
				public ShareCameraInfo(bool isAvailableToAllUsersFlag, string range, int bitrate)
				{
					isAvailableToAllUsers = isAvailableToAllUsersFlag;
					playRange = range;
					playBitrate = bitrate;
				}
			}
			/// <summary>
			/// Becomes true once the snapshot reflects stored content, either restored by
			/// MakePrevSettingInfo or saved after a successful apply. ResetCurrentSettingInfo and
			/// the Reset button's interactable state both depend on it.
			/// </summary>
			public bool isPrevInfo = false;
			/// <summary>
			/// The defaults are empty strings, false, 0 and null byte arrays, so a fresh
			/// SettingInfo reads as no type chosen and nothing entered.
			/// </summary>
			public GimmickTypeInfo gimmickTypeInfo = new GimmickTypeInfo(GimmickType.None);
			public ThumbnailInfo thumbnailInfo = new ThumbnailInfo(string.Empty, string.Empty, null);
			public PdfInfo pdfInfo = new PdfInfo(false, string.Empty, string.Empty, null);
			public MovieInfo movieInfo = new MovieInfo(false, false, false, string.Empty, string.Empty);
			public WebviewInfo webviewInfo = new WebviewInfo(string.Empty);
			public BrowserInfo browserInfo = new BrowserInfo(string.Empty);
			public ImageInfo imageInfo = new ImageInfo(false, string.Empty, string.Empty, null, string.Empty);
			public ShareCameraInfo shareCameraInfo = new ShareCameraInfo(false, string.Empty, 0);

			/// <summary>
			/// MemberwiseClone copies every field. Struct fields are copied by value, but the
			/// strings and byte arrays inside them are the same objects as in the source.
			/// </summary>
			public SettingInfo ShallowCopy()
			{
				return (SettingInfo)this.MemberwiseClone();
			}

			/// <summary>
			/// The clone already holds copies of every struct field, including shareCameraInfo, so
			/// the assignments below write the same values again. The fileBytes arrays stay shared
			/// with the source: changing the contents of an array in one copy shows in the other,
			/// but assigning a new array or string does not.
			/// </summary>
			public SettingInfo DeepCopy()
			{
				SettingInfo settingInfo = this.ShallowCopy();
				settingInfo.isPrevInfo = isPrevInfo;
				settingInfo.gimmickTypeInfo = gimmickTypeInfo;
				settingInfo.thumbnailInfo = thumbnailInfo;
				settingInfo.pdfInfo = pdfInfo;
				settingInfo.movieInfo = movieInfo;
				settingInfo.webviewInfo = webviewInfo;
				settingInfo.browserInfo = browserInfo;
				settingInfo.imageInfo = imageInfo;

				return settingInfo;
			}
		}

		[SerializeField, EnumNamedArray(typeof(TEXT_UI_GIMMICKSETTINGPOPUP))] private Text[] localizeTexts;
		/// <summary>
		/// Compared in the PDF picker against the file size in mebibytes, rounded to one decimal,
		/// and also shown in both PDF labels. A file is rejected when its rounded size is greater
		/// than or equal to this value.
		/// </summary>
		[SerializeField] private int pdfFileSizeLimit;
		[SerializeField] private GameObject parentObj_;
		[SerializeField] private GameObject thumbnailSettingUIObj_;
		[SerializeField] private GameObject shareCameraAdvancedSettingUIObj_;
		/// <summary>
		/// Indexed by position: 0 PDF, 1 on-demand without sync, 2 on-demand with sync, 3 live, 4
		/// webview, 5 browser, 6 image, 7 share camera, 8 PikeViewer. Index 7 is also resized by
		/// the advanced-setting toggle. MakePrevSettingInfo indexes gimmickTypeToggleList_ in the
		/// same order, so both lists must keep it.
		/// </summary>
		[SerializeField] private List<GameObject> settingUIList_;
		[SerializeField] private GameObject imageFullScreenUIObj_;
		[SerializeField] private string shareCameraDefaultBitrate_;
		/// <summary>
		/// Holds the dropdown option texts. A text may carry the "(推奨)" marker, which
		/// OnValueChangeShareCameraBitrate strips before parsing the number.
		/// shareCameraDefaultBitrate_ is looked up in this list by exact text.
		/// </summary>
		[SerializeField] private List<string> shareCameraBitrateList_;
		[SerializeField] private Dropdown shareCameraBitrateDropdown_;
		[SerializeField] private ScrollRect scrollRect_;
		[SerializeField] private UiColliderCallbacker callbackerReset_;
		[SerializeField] private UiColliderCallbacker callbackerClose_;
		[SerializeField] private UiColliderCallbacker callbackerApply_;
		[SerializeField] private UiColliderCallbacker callbackerSelectThumbnailFile_;
		[SerializeField] private UiColliderCallbacker callbackerSelectPdfFile_;
		[SerializeField] private UiColliderCallbacker callbackerSelectPdfFileByPikeViewer_;
		[SerializeField] private UiColliderCallbacker callbackerSelectImageFile_;
		[SerializeField] private UiColliderCallbacker callbackerOnDemandNoSyncVideoPlayRange_;
		[SerializeField] private UiColliderCallbacker callbackerOnDemandSyncVideoPlayRange_;
		[SerializeField] private UiColliderCallbacker callbackerLiveVideoPlayRange_;
		[SerializeField] private UiColliderCallbacker callbackerShareCameraPlayRange_;
		[SerializeField] private UiColliderCallbacker callbackerReturnPopup_;
		[SerializeField] private UiColliderCallbacker callbackerDispImageRange_;
		[SerializeField] private ToggleGroup gimmickTypeToggleGroup_;
		/// <summary>
		/// Each toggle's object name selects its case in OnValueChangeGimmickType, and the Pike
		/// branch of Initialize also decides what to show from these names.
		/// </summary>
		[SerializeField] private List<Toggle> gimmickTypeToggleList_;
		[SerializeField] private Toggle pdfSaveToggle_;
		[SerializeField] private Toggle movieLoopToggle_;
		[SerializeField] private Toggle movieAutoPlayToggle_;
		[SerializeField] private Toggle imageFullScreenToggle_;
		[SerializeField] private Toggle shareCameraAvailableToAllUsersToggle_;
		[SerializeField] private Toggle shareCameraAdvancedSettingToggle_;
		[SerializeField] private InputField onDemandNoSyncMovieUrlInputField_;
		[SerializeField] private InputField onDemandNoSyncMoviePlayRangeInputField_;
		[SerializeField] private InputField onDemandSyncMovieUrlInputField_;
		[SerializeField] private InputField onDemandSyncMoviePlayRangeInputField_;
		[SerializeField] private InputField liveMovieUrlInputField_;
		[SerializeField] private InputField liveMoviePlayRangeInputField_;
		[SerializeField] private InputField webUrlInputField_;
		[SerializeField] private InputField webUrlInputFieldByPikeViewer_;
		[SerializeField] private InputField browserUrlInputField_;
		[SerializeField] private InputField shareCameraPlayRangeInputField_;
		[SerializeField] private InputField dispImageRangeInputField_;
		[SerializeField] private Text selectThumbnailText_;
		[SerializeField] private Text selectPdfFileText_;
		[SerializeField] private Text selectPdfFileTextByPikeViewer_;
		[SerializeField] private Text selectImageFileText_;
		[SerializeField] private Text pdfFileSelectText_;
		[SerializeField] private Text pdfFileSelectTextByPikeViewer_;
		[SerializeField] private Text imageFileSelectText_;
		[SerializeField] private GameObject gimmickTypeSelectErrorObj_;
		[SerializeField] private GameObject thumbnailFileSelectErrorObj_;
		[SerializeField] private GameObject pdfFileSelectErrorObj_;
		[SerializeField] private GameObject pdfFileSelectErrorObjByPikeViewer_;
		[SerializeField] private GameObject onDemandNoSyncMovieUrlErrorObj_;
		[SerializeField] private GameObject onDemandNoSyncMoviePlayRangeErrorObj_;
		[SerializeField] private GameObject onDemandSyncMovieUrlErrorObj_;
		[SerializeField] private GameObject onDemandSyncMoviePlayRangeErrorObj_;
		[SerializeField] private GameObject liveMovieUrlErrorObj_;
		[SerializeField] private GameObject liveMoviePlayRangeErrorObj_;
		[SerializeField] private GameObject webViewURLErrorObj_;
		[SerializeField] private GameObject webViewURLErrorObjByPikeViewer_;
		[SerializeField] private GameObject browserURLErrorObj_;
		[SerializeField] private GameObject imageFileSelectErrorObj_;
		[SerializeField] private GameObject shareCameraPlayRangeErrorObj_;
		[SerializeField] private GameObject dispImageRangeErrorObj_;
		[SerializeField] private Text dispImageRangeText_;

		/// <summary>
		/// curSettingInfo_ is the working copy that the handlers edit and ApplySettings sends.
		/// prevSettingInfo_ is the last stored state, which IsSameSettingInfo compares against on
		/// close and ResetCurrentSettingInfo restores on a type change. Both fields are replaced
		/// with new objects rather than edited in place when a copy is taken.
		/// </summary>
		private SettingInfo curSettingInfo_;
		private SettingInfo prevSettingInfo_;

		/// <summary>
		/// Holds the textures that MakeFileBytes creates so that UnloadResources can destroy them.
		/// Entries accumulate across thumbnail loads until the next apply or close.
		/// </summary>
		private List<Texture2D> createTexture2DList_;	// 作成したTexture2Dのキャッシュ
		/// <summary>
		/// Non-null only while the range preview is shown, that is, between a successful
		/// OnClickedPlayRange and the following OnClickedReturnPopup.
		/// </summary>
		private PlayVideoRange playVideoRange_;

		/// <summary>
		/// Reports the preview state through the visibility of the return button, which
		/// OnClickedPlayRange shows and OnClickedReturnPopup hides. activeInHierarchy also reads
		/// false when a parent of that button is inactive.
		/// </summary>
		public bool IsViewPlayRange
		{
			get
			{
				if (callbackerReturnPopup_.gameObject.activeInHierarchy)
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// The order of steps matters. The gimmick-type toggle listeners are attached before
		/// MakePrevSettingInfo, so restoring a saved type runs OnValueChangeGimmickType and shows
		/// the matching panel. The other toggle and input listeners are attached after it, so the
		/// values it writes into the UI do not flow back into curSettingInfo_.
		/// </summary>
		public void Initialize()
		{
			Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(TEXT_UI_GIMMICKSETTINGPOPUP)));

			curSettingInfo_ = new SettingInfo();
			prevSettingInfo_ = new SettingInfo();
			createTexture2DList_ = new List<Texture2D>();

			callbackerReset_.Callback = OnClickedReset;
			callbackerClose_.Callback = OnClickedClose;
			callbackerApply_.Callback = OnClickedApply;

			callbackerSelectPdfFile_.Callback = OnClickedSelectPdfFile;
			callbackerSelectPdfFileByPikeViewer_.Callback = OnClickedSelectPdfFile;
			callbackerSelectThumbnailFile_.Callback = OnClickedSelectThumbnailFile;
			callbackerSelectImageFile_.Callback = OnClickedSelectImageFile;

			callbackerOnDemandNoSyncVideoPlayRange_.Callback = OnClickedPlayRange;
			callbackerOnDemandSyncVideoPlayRange_.Callback = OnClickedPlayRange;
			callbackerLiveVideoPlayRange_.Callback = OnClickedPlayRange;
			callbackerShareCameraPlayRange_.Callback = OnClickedPlayRange;
			callbackerReturnPopup_.Callback = OnClickedReturnPopup;
			callbackerDispImageRange_.Callback = OnClickedPlayRange;

			foreach (var toggle in gimmickTypeToggleList_)
			{
				toggle.onValueChanged.AddListener(OnValueChangeGimmickType);

				// PIKEイベント限定の処理
				if (AppConfig.projectId == AppConfig.ProjectId.Pike)
				{
					if (toggle.name == "Toggle_Image" || toggle.name == "Toggle_PikeViewer")
					{
						if (!toggle.gameObject.activeSelf)
						{ 
							toggle.gameObject.SetActive(true); 
						}
						if (toggle.name == "Toggle_Image")
						{
							toggle.transform.Find("Label").GetComponent<Text>().text = ShareContentManager.Instance.IsBoothPoster() ? "画像の登録(ポスター)" : "画像の登録(お品書き等)";
							imageFullScreenToggle_.gameObject.SetActive(false);
						}

						if (ShareContentManager.Instance.IsBoothPoster() && toggle.name == "Toggle_PikeViewer")
						{
							toggle.gameObject.SetActive(false);
							var groupRect = gimmickTypeToggleGroup_.GetComponent<RectTransform>();
							var toggleRect = toggle.GetComponent<RectTransform>();

							groupRect.sizeDelta = new Vector2(groupRect.sizeDelta.x, groupRect.sizeDelta.y - toggleRect.sizeDelta.y);
						}
					}
					else
					{
						if (toggle.gameObject.activeSelf) { toggle.gameObject.SetActive(false); }

						var groupRect = gimmickTypeToggleGroup_.GetComponent<RectTransform>();
						var toggleRect = toggle.GetComponent<RectTransform>();

						groupRect.sizeDelta = new Vector2(groupRect.sizeDelta.x, groupRect.sizeDelta.y - toggleRect.sizeDelta.y);
					}
				}
			}

			shareCameraBitrateDropdown_.ClearOptions();
			shareCameraBitrateDropdown_.AddOptions(shareCameraBitrateList_);
			// The listener is attached before the value is set, so the handler runs if the
			// default's index differs from the current value. The TryParse below then overwrites
			// the bitrate with the default's own number. That number is 0 when the default text is
			// not a plain integer, for example when it carries the "(推奨)" marker. IndexOf returns
			// -1 when the default is not in the list.
			shareCameraBitrateDropdown_.onValueChanged.AddListener(OnValueChangeShareCameraBitrate);
			shareCameraBitrateDropdown_.value = shareCameraBitrateList_.IndexOf(shareCameraDefaultBitrate_);
			Int32.TryParse(shareCameraDefaultBitrate_, out int defaltBitrate);
			curSettingInfo_.shareCameraInfo.playBitrate = defaltBitrate;

			// MakePrevSettingInfo replaces curSettingInfo_ with a copy of the restored snapshot,
			// so values set on curSettingInfo_ above this call do not carry past it.
			MakePrevSettingInfo();

			pdfSaveToggle_.onValueChanged.AddListener(OnValueChangePdfSave);
			movieLoopToggle_.onValueChanged.AddListener(OnValueChangeMovieLoop);
			shareCameraAvailableToAllUsersToggle_.onValueChanged.AddListener(OnValueChangeShareCameraAvailableToAllUsers);
			shareCameraAdvancedSettingToggle_.onValueChanged.AddListener(OnValueChangeShareCameraAdvancedSetting);

			onDemandNoSyncMovieUrlInputField_.onValueChanged.AddListener(OnValueChangeMovieUrl);
			onDemandSyncMovieUrlInputField_.onValueChanged.AddListener(OnValueChangeMovieUrl);
			onDemandNoSyncMoviePlayRangeInputField_.onValueChanged.AddListener(OnValueChangePlayVideoRange);
			onDemandSyncMoviePlayRangeInputField_.onValueChanged.AddListener(OnValueChangePlayVideoRange);
			liveMovieUrlInputField_.onValueChanged.AddListener(OnValueChangeMovieUrl);
			liveMoviePlayRangeInputField_.onValueChanged.AddListener(OnValueChangePlayVideoRange);
			shareCameraPlayRangeInputField_.onValueChanged.AddListener(OnValueChangePlayShareCameraRange);
			webUrlInputField_.onValueChanged.AddListener(OnValueChangeWebviewUrl);
			webUrlInputFieldByPikeViewer_.onValueChanged.AddListener(OnValueChangeWebviewUrl);
			browserUrlInputField_.onValueChanged.AddListener(OnValueChangeBrowserUrl);
			imageFullScreenToggle_.onValueChanged.AddListener(OnValueChangeImageFullScreen);
			dispImageRangeInputField_.onValueChanged.AddListener(OnValueChangeImageViewRange);
			movieAutoPlayToggle_.onValueChanged.AddListener(OnValueChangeMovieAutoPlay);
			pdfFileSelectText_.text = $"表示するPDFファイル ※{pdfFileSizeLimit}MBまで";
			pdfFileSelectTextByPikeViewer_.text = $"表示するPDFファイル ※{pdfFileSizeLimit}MBまで";

			// Registers this popup by name with MoveController's control stacker. Every close path
			// and the range preview remove the same name, and returning from the preview adds it
			// back, so each Add must stay paired with a Remove.
			MoveController.Instance.EnableControlStacker.Add(nameof(GimmickSettingPopup));

			// Shows the default operating distance with one decimal ("F1"), so a distance of 2 is
			// shown as "2.0". The same distance is the minimum that IsCheckValueOutside applies to
			// image ranges.
			if (dispImageRangeText_)
			{
				dispImageRangeText_.text = $"画像描画範囲({IW_BridgeGimmick.instance.GetDefaultOperatingDistance.ToString("F1")}~)";
			}
		}

		/// <summary>
		/// Only asks for confirmation; the reset request runs in ResetSettings after OK is pressed.
		/// The Reset button is interactable only when a stored setting exists (see
		/// MakePrevSettingInfo and ApplySettings).
		/// </summary>
		public void OnClickedReset()
		{
			var param = new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
			{
				StartCoroutine(ResetSettings());
			}, true);
			var popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false);
			popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup2_1"), "登録されている内容をすべてリセットします。", param,
			                 new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel")), 2000);
		}

		/// <summary>
		/// Closes at once when IsSameSettingInfo finds no tracked change, and asks first otherwise.
		/// Both paths unregister from the control stacker and destroy the cached textures before
		/// Close.
		/// </summary>
		public void OnClickedClose()
		{
			if (!IsSameSettingInfo())
			{
				var param = new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
				{
					MoveController.Instance.EnableControlStacker.Remove(nameof(GimmickSettingPopup));
					UnloadResources();
					Close();
				}, true);
				var popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false);
				popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup2_1"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup6_1"), param,
								 new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel")), 2000);
			}
			else
			{
				MoveController.Instance.EnableControlStacker.Remove(nameof(GimmickSettingPopup));
				UnloadResources();
				Close();
			}
		}

		/// <summary>
		/// SetCurrentSettingInfo must run first, because it copies input text into curSettingInfo_
		/// and loads the file bytes the checks read. All five checks run before the test, without
		/// short-circuiting, so every failing field shows its marker in one pass. IsNotEntered also
		/// runs before the range checks because, in the Pike image case, it writes the
		/// dispImageRange that they validate.
		/// </summary>
		public void OnClickedApply()
		{
			SetCurrentSettingInfo();
			bool isNotEntered = IsNotEntered();
			bool isPlayRangeDecimalOver = IsPlayRangeDecimalOver();
			bool isPlayRangeValueOutside = IsPlayRangeValueOutside();
			bool isSettableUrl = IsSettableUrl();
			bool isImageFraud = IsImageFraud();

			// 入力エラーの場合、エラーメッセージを表示しreturnする。
			if (isNotEntered || isPlayRangeDecimalOver || isPlayRangeValueOutside || !isSettableUrl || isImageFraud)
			{
				// When several checks fail, the missing-input message takes priority over the
				// invalid-value message.
				string stateMsg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(isNotEntered ? "text_ui_custom_gimmicksettingpopup1_2" : "text_ui_custom_gimmicksettingpopup7_1");
				var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
				popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup1_1"), stateMsg, null, null, true);
				return;
			}

			// Nothing is sent until this second confirmation; ApplySettings then makes the update
			// request.
			var param = new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
			{
				StartCoroutine(ApplySettings());
			}, true);
			var popup2 = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false);
			popup2.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup2_1"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup2_2"), param,
			                  new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel")), 2000);
		}

		/// <summary>
		/// Both PDF buttons share this handler. The picker callback chooses which label and error
		/// marker to update from AppConfig.projectId, not from which button was pressed.
		/// </summary>
		public void OnClickedSelectPdfFile()
		{
			var types = new[]
			{
				new ExtensionFilter("PDF Files", "pdf"),
			};
			OpenFileBrowser(types, FileType.Pdf);
		}

		public void OnClickedSelectThumbnailFile()
		{
			var types = new[]
			{
				new ExtensionFilter("Image Files", "png", "jpg", "jpeg"),
			};
			OpenFileBrowser(types, FileType.Thumbnail);
		}

		/// <summary>
		/// Uses the same filter as the thumbnail picker. FileType.Image makes the callback fill
		/// both the image fields and the thumbnail fields.
		/// </summary>
		public void OnClickedSelectImageFile()
		{
			var types = new[]
			{
				new ExtensionFilter("Image Files", "png", "jpg" , "jpeg"),
			};
			OpenFileBrowser(types, FileType.Image);
		}
		/// <summary>
		/// Shared by every range button, this previews the range of the current type, not of the
		/// button pressed. An empty, over-precise or too-small value stops it after the checks have
		/// shown their markers. Types without a case below keep playRange at 0. The preview
		/// attaches to the world thumbnail whose GimmickName equals the watched gimmick; when none
		/// matches, nothing changes.
		/// </summary>
		public void OnClickedPlayRange()
		{
			float playRange = 0.0f;

			bool isPlayRangeEmpty = IsPlayRangeEmpty();
			bool isPlayRangeDecimalOver = IsPlayRangeDecimalOver();
			bool isPlayRangeValueOutside = IsPlayRangeValueOutside();

			if (isPlayRangeEmpty || isPlayRangeDecimalOver || isPlayRangeValueOutside) { return; }

			switch (curSettingInfo_.gimmickTypeInfo.gimmickType)
			{
				case GimmickType.MovieOnDemand:
				case GimmickType.MovieLive:
					// On-demand and live movies share movieInfo.playRange. The checks above have
					// already rejected empty text, so Parse receives a value such as "10.5", which
					// becomes 10.5f.
					playRange = float.Parse(curSettingInfo_.movieInfo.playRange);
					break;
				case GimmickType.ShareCamera:
					playRange = float.Parse(curSettingInfo_.shareCameraInfo.playRange);
					break;
				case GimmickType.Image:
					playRange = float.Parse(curSettingInfo_.imageInfo.dispImageRange);
					break;
			}
			foreach (var thumbnail in IW_BridgeGimmick.instance.WorldThumbnails)
			{
				if (ShareContentManager.Instance.curWatchGimmickName == thumbnail.GimmickName)
				{
					playVideoRange_ = PlayVideoRange.CreatePlayVideoRange(thumbnail.transform);
					playVideoRange_.Initialize(playRange);

					// Hides the popup body and mask, shows only the return button, and unregisters
					// from the control stacker while the preview is up. OnClickedReturnPopup
					// undoes each of these steps.
					parentObj_.SetActive(false);
					PopupManager.Instance.HidePopupMask();
					callbackerReturnPopup_.gameObject.SetActive(true);
					MoveController.Instance.EnableControlStacker.Remove(nameof(GimmickSettingPopup));
					break;
				}
			}
		}

		/// <summary>
		/// Expects playVideoRange_ to have been set by an earlier OnClickedPlayRange. It restores
		/// the body, the mask and the stacker entry, then destroys the preview.
		/// </summary>
		public void OnClickedReturnPopup()
		{
			callbackerReturnPopup_.gameObject.SetActive(false);
			parentObj_.SetActive(true);
			PopupManager.Instance.SetPopupMask();
			playVideoRange_.Destroy();
			playVideoRange_ = null;
			MoveController.Instance.EnableControlStacker.Add(nameof(GimmickSettingPopup));
		}


		/// <summary>
		/// Every type toggle calls this. A false state marks no type and hides all panels. A true
		/// state first rebuilds the working settings through ResetCurrentSettingInfo, then shows
		/// the panel of whichever toggle the group reports as active. Because the reset comes
		/// first, switching types discards unsaved edits and restores either the stored snapshot or
		/// empty fields.
		/// </summary>
		public void OnValueChangeGimmickType(bool state)
		{
			if (state)
			{
				ResetCurrentSettingInfo();

				if (!thumbnailSettingUIObj_.activeSelf) { thumbnailSettingUIObj_.SetActive(true); }

				// First() takes the group's active toggle and throws InvalidOperationException
				// when the group reports none.
				Toggle activeToggle = gimmickTypeToggleGroup_.ActiveToggles().First();

				GameObject settingUIObj = null;

				// The cases match toggle object names. A name that matches no case leaves every
				// panel hidden and the type as ResetCurrentSettingInfo left it. Both on-demand
				// toggles map to MovieOnDemand and differ only in movieInfo.isSync.
				switch (activeToggle.name)
				{
					case "Toggle_Pdf":
						settingUIObj = settingUIList_[0];
						curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.Pdf;
						break;
					case "Toggle_MovieOnDemandLocal":
						settingUIObj = settingUIList_[1];
						curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.MovieOnDemand;
						curSettingInfo_.movieInfo.isSync = false;
						break;
					case "Toggle_MovieOnDemandSync":
						settingUIObj = settingUIList_[2];
						curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.MovieOnDemand;
						curSettingInfo_.movieInfo.isSync = true;
						movieLoopToggle_.gameObject.SetActive(true);
						break;
					case "Toggle_MovieLive":
						settingUIObj = settingUIList_[3];
						curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.MovieLive;
						break;
					case "Toggle_Webview":
						settingUIObj = settingUIList_[4];
						curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.Webview;
						break;
					case "Toggle_Browser":
						settingUIObj = settingUIList_[5];
						curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.Browser;
						break;
					case "Toggle_Image":
						// The image panel hides the thumbnail picker because picking an image
						// fills the thumbnail fields too (see OpenFileBrowser). For a booth
						// poster, the full-screen option is hidden and the label states the
						// required size. The range input is hidden in the Pike project, where
						// IsNotEntered supplies the range instead.
						if (thumbnailSettingUIObj_.activeSelf) { thumbnailSettingUIObj_.SetActive(false); }
						settingUIObj = settingUIList_[6];
						curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.Image;
						imageFullScreenUIObj_.SetActive(!ShareContentManager.Instance.IsBoothPoster());
						imageFileSelectText_.text = ShareContentManager.Instance.IsBoothPoster() ? "表示する画像ファイル (横1448px×縦2048px,jpeg/png(20MB以下))" : imageFileSelectText_.text;
						dispImageRangeInputField_.transform.parent.gameObject.SetActive(!(AppConfig.projectId == AppConfig.ProjectId.Pike));
						break;
					case "Toggle_ShareCamera":
						settingUIObj = settingUIList_[7];
						curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.ShareCamera;
						break;
					case "Toggle_PikeViewer":
						settingUIObj = settingUIList_[8];
						curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.PikeViewer;
						break;
				}

				// At most one panel ends up active: the matched one, or none when the name matched
				// no case.
				foreach (var obj in settingUIList_)
				{
					if (obj == settingUIObj)
					{
						obj.SetActive(true);
					}
					else
					{
						obj.SetActive(false);
					}
				}
			}
			else
			{
				curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.None;
				if (thumbnailSettingUIObj_.activeSelf) { thumbnailSettingUIObj_.SetActive(false); }
				foreach (var obj in settingUIList_)
				{
					if (obj.activeSelf)
					{
						obj.SetActive(false);
					}
				}
			}
		}

		public void OnValueChangePdfSave(bool state)
		{
			curSettingInfo_.pdfInfo.isSave = state;
		}

		public void OnValueChangeMovieLoop(bool state)
		{
			curSettingInfo_.movieInfo.isLoop = state;
		}

		/// <summary>
		/// All three movie range fields write the same movieInfo.playRange, so the last edited
		/// field wins until SetCurrentSettingInfo re-reads the field for the current type on apply.
		/// Editing also hides the matching error marker.
		/// </summary>
		public void OnValueChangePlayVideoRange(string value)
		{
			curSettingInfo_.movieInfo.playRange = value;

			switch (curSettingInfo_.gimmickTypeInfo.gimmickType)
			{
				case GimmickType.MovieOnDemand:
					if (curSettingInfo_.movieInfo.isSync)
					{
						if (onDemandSyncMoviePlayRangeErrorObj_.activeSelf) { onDemandSyncMoviePlayRangeErrorObj_.SetActive(false); }
					}
					else
					{
						if (onDemandNoSyncMoviePlayRangeErrorObj_.activeSelf) { onDemandNoSyncMoviePlayRangeErrorObj_.SetActive(false); }
					}
					break;
				case GimmickType.MovieLive:
					if (liveMoviePlayRangeErrorObj_.activeSelf) { liveMoviePlayRangeErrorObj_.SetActive(false); }
					break;
			}
		}

		/// <summary>
		/// URL text is not stored here, because SetCurrentSettingInfo reads it from the field on
		/// apply. This handler only hides the error marker of the active movie variant.
		/// </summary>
		public void OnValueChangeMovieUrl(string value)
		{
			switch (curSettingInfo_.gimmickTypeInfo.gimmickType)
			{
				case GimmickType.MovieOnDemand:
					if (curSettingInfo_.movieInfo.isSync)
					{
						if (onDemandSyncMovieUrlErrorObj_.activeSelf) { onDemandSyncMovieUrlErrorObj_.SetActive(false); }
					}
					else
					{
						if (onDemandNoSyncMovieUrlErrorObj_.activeSelf) { onDemandNoSyncMovieUrlErrorObj_.SetActive(false); }
					}
					break;
				case GimmickType.MovieLive:
					if (liveMovieUrlErrorObj_.activeSelf) { liveMovieUrlErrorObj_.SetActive(false); }
					break;
			}
		}

		/// <summary>
		/// The full-screen flag changes how MakeFileBytes sizes the thumbnail. Each flip resets the
		/// thumbnail label and shows the thumbnail error marker, while thumbnailInfo.filePath is
		/// left as it was.
		/// </summary>
		public void OnValueChangeImageFullScreen(bool state)
		{
			curSettingInfo_.imageInfo.isFullScreen = state;
			selectThumbnailText_.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup5_1");
			thumbnailFileSelectErrorObj_.SetActive(true);
		}

		/// <summary>
		/// Image range edits are stored right away, and SetCurrentSettingInfo reads the field again
		/// on apply.
		/// </summary>
		public void OnValueChangeImageViewRange(string value)
		{
			curSettingInfo_.imageInfo.dispImageRange = value;
			if (dispImageRangeErrorObj_.activeSelf) { dispImageRangeErrorObj_.SetActive(false); }
		}

		/// <summary>
		/// Webview URLs are read on apply, so editing either webview field only hides both error
		/// markers.
		/// </summary>
		public void OnValueChangeWebviewUrl(string text)
		{
			if (webViewURLErrorObj_.activeSelf) { webViewURLErrorObj_.SetActive(false); }
			if (webViewURLErrorObjByPikeViewer_.activeSelf) { webViewURLErrorObjByPikeViewer_.SetActive(false); }
		}

		public void OnValueChangeBrowserUrl(string text)
		{
			if (browserURLErrorObj_.activeSelf) { browserURLErrorObj_.SetActive(false); }
		}

		/// <summary>
		/// SetCurrentSettingInfo reads no share-camera field, so this handler is the only way a
		/// typed share-camera range reaches curSettingInfo_.
		/// </summary>
		public void OnValueChangePlayShareCameraRange(string value)
		{
			curSettingInfo_.shareCameraInfo.playRange = value;
			if (shareCameraPlayRangeErrorObj_.activeSelf) { shareCameraPlayRangeErrorObj_.SetActive(false); }
		}

		public void OnValueChangeShareCameraAvailableToAllUsers(bool state)
		{
			curSettingInfo_.shareCameraInfo.isAvailableToAllUsers = state;
		}

		/// <summary>
		/// Opening grows the share-camera panel by the advanced section's height, and closing
		/// shrinks it by the same amount. For example, a 300-high panel with a 120-high section
		/// becomes 420, then 300 again. The arrow in the toggle's label flips to match.
		/// </summary>
		public void OnValueChangeShareCameraAdvancedSetting(bool state)
		{
			var toggleText = shareCameraAdvancedSettingToggle_.GetComponentInChildren<Text>();
			RectTransform groupRect = settingUIList_[7].GetComponent<RectTransform>();
			RectTransform promptRect = shareCameraAdvancedSettingUIObj_.GetComponent<RectTransform>();
			Vector2 groupSize = groupRect.sizeDelta;
			Vector2 promptSize = promptRect.sizeDelta;

			if (state)
			{
				toggleText.text = "▼" + "詳細設定";
				shareCameraAdvancedSettingUIObj_.SetActive(true);
				groupRect.sizeDelta = new Vector2(groupSize.x, groupSize.y + promptSize.y);
			}
			else
			{
				toggleText.text = "▲" + "詳細設定";
				shareCameraAdvancedSettingUIObj_.SetActive(false);
				groupRect.sizeDelta = new Vector2(groupSize.x, groupSize.y - promptSize.y);
			}
			// ScrollBottom waits one frame before scrolling, so the scroll acts after the size
			// change has taken effect.
			StartCoroutine(ScrollBottom());
		}

		/// <summary>
		/// value is the dropdown index. The marker is removed before parsing, so "3000(推奨)" gives
		/// 3000. Text that is still not an integer makes TryParse yield 0, and that 0 is stored.
		/// </summary>
		public void OnValueChangeShareCameraBitrate(int value)
		{
			Int32.TryParse(shareCameraBitrateList_[value].Replace("(推奨)", ""), out int bitrate);
			curSettingInfo_.shareCameraInfo.playBitrate = bitrate;
		}

		public void OnValueChangeMovieAutoPlay(bool state)
		{
			curSettingInfo_.movieInfo.isAutoPlay = state;
		}

		private void SetCurrentSettingInfo()
		{
			UnloadResources();

			// パスが存在しない、もしくはパスがURLの場合はスキップする
			if (!String.IsNullOrEmpty(curSettingInfo_.thumbnailInfo.filePath) &&
				!curSettingInfo_.thumbnailInfo.filePath.Contains("https://") &&
				!curSettingInfo_.thumbnailInfo.filePath.Contains("http://"))
			{
				curSettingInfo_.thumbnailInfo.fileBytes = MakeFileBytes(curSettingInfo_.thumbnailInfo.filePath, FileType.Thumbnail);
			}

			switch (curSettingInfo_.gimmickTypeInfo.gimmickType)
			{
				case GimmickType.Pdf:
					// パスが存在しない、もしくはパスがURLの場合はスキップする
					if (!String.IsNullOrEmpty(curSettingInfo_.pdfInfo.filePath) &&
						!curSettingInfo_.pdfInfo.filePath.Contains("https://") &&
						!curSettingInfo_.pdfInfo.filePath.Contains("http://"))
					{
						curSettingInfo_.pdfInfo.fileBytes = MakeFileBytes(curSettingInfo_.pdfInfo.filePath, FileType.Pdf);
					}
					break;
				case GimmickType.MovieOnDemand:
					if (curSettingInfo_.movieInfo.isSync)
					{
						curSettingInfo_.movieInfo.playUrl = onDemandSyncMovieUrlInputField_.text;
						curSettingInfo_.movieInfo.playRange = onDemandSyncMoviePlayRangeInputField_.text;
					}
					else
					{
						// The no-sync variant never loops, so the loop flag is cleared whatever
						// the loop toggle shows.
						curSettingInfo_.movieInfo.isLoop = false;
						curSettingInfo_.movieInfo.playUrl = onDemandNoSyncMovieUrlInputField_.text;
						curSettingInfo_.movieInfo.playRange = onDemandNoSyncMoviePlayRangeInputField_.text;
					}
					break;
				case GimmickType.MovieLive:
					curSettingInfo_.movieInfo.playUrl = liveMovieUrlInputField_.text;
					curSettingInfo_.movieInfo.playRange = liveMoviePlayRangeInputField_.text;
					break;
				case GimmickType.Webview:
					curSettingInfo_.webviewInfo.openUrl = webUrlInputField_.text;
					break;
				case GimmickType.Browser:
					curSettingInfo_.browserInfo.openUrl = browserUrlInputField_.text;
					break;
				case GimmickType.Image:
					// パスが存在しない、もしくはパスがURLの場合はスキップする
					if (!String.IsNullOrEmpty(curSettingInfo_.imageInfo.filePath) &&
						!curSettingInfo_.imageInfo.filePath.Contains("https://") &&
						!curSettingInfo_.imageInfo.filePath.Contains("http://"))
					{
						// For an image, the thumbnail path points to the same file, so the
						// thumbnail bytes read above come from the same picture.
						curSettingInfo_.imageInfo.fileBytes = MakeFileBytes(curSettingInfo_.imageInfo.filePath, FileType.Image);
					}

					curSettingInfo_.imageInfo.dispImageRange = dispImageRangeInputField_.text;
					break;
				// PikeViewer carries both a PDF file and a URL. The URL goes into
				// webviewInfo.openUrl, which IsNotEntered and IsSettableUrl then check.
				case GimmickType.PikeViewer:
					// パスが存在しない、もしくはパスがURLの場合はスキップする
					if (!String.IsNullOrEmpty(curSettingInfo_.pdfInfo.filePath) &&
						!curSettingInfo_.pdfInfo.filePath.Contains("https://") &&
						!curSettingInfo_.pdfInfo.filePath.Contains("http://"))
					{
						curSettingInfo_.pdfInfo.fileBytes = MakeFileBytes(curSettingInfo_.pdfInfo.filePath, FileType.Pdf);
					}
					curSettingInfo_.webviewInfo.openUrl = webUrlInputFieldByPikeViewer_.text;
					break;
				case GimmickType.ShareCamera:
					break;
			}
		}

		/// <summary>
		/// With a stored snapshot, the working settings become a fresh copy of it and the input
		/// fields are left as they are. Without one, they become defaults, and the input fields and
		/// file labels are cleared. Once listeners are attached, clearing a range field fires its
		/// handler, which writes an empty range into the new curSettingInfo_. The caller then sets
		/// gimmickType, and every error marker is hidden in both cases.
		/// </summary>
		private void ResetCurrentSettingInfo()
		{
			if (prevSettingInfo_.isPrevInfo)
			{
				curSettingInfo_ = prevSettingInfo_.DeepCopy();
			}
			else
			{
				curSettingInfo_ = new SettingInfo();
				// The bitrate follows the entry the dropdown currently shows, if it has any.
				if (shareCameraBitrateList_.Count > 0)
				{
					OnValueChangeShareCameraBitrate(shareCameraBitrateDropdown_.value);
				}

				onDemandSyncMovieUrlInputField_.text = string.Empty;
				onDemandSyncMoviePlayRangeInputField_.text = string.Empty;
				onDemandNoSyncMovieUrlInputField_.text = string.Empty;
				onDemandNoSyncMoviePlayRangeInputField_.text = string.Empty;
				liveMovieUrlInputField_.text = string.Empty;
				webUrlInputField_.text = string.Empty;
				webUrlInputFieldByPikeViewer_.text = string.Empty;
				browserUrlInputField_.text = string.Empty;
				shareCameraPlayRangeInputField_.text = string.Empty;

				selectThumbnailText_.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup5_1");
				selectPdfFileText_.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup5_1");
				selectPdfFileTextByPikeViewer_.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup5_1");
				selectImageFileText_.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup5_1");
			}

			if (gimmickTypeSelectErrorObj_.activeSelf) { gimmickTypeSelectErrorObj_.SetActive(false); }
			if (thumbnailFileSelectErrorObj_.activeSelf) { thumbnailFileSelectErrorObj_.SetActive(false); }
			if (pdfFileSelectErrorObj_.activeSelf) { pdfFileSelectErrorObj_.SetActive(false); }
			if (onDemandNoSyncMovieUrlErrorObj_.activeSelf) { onDemandNoSyncMovieUrlErrorObj_.SetActive(false); }
			if (onDemandNoSyncMoviePlayRangeErrorObj_.activeSelf) { onDemandNoSyncMoviePlayRangeErrorObj_.SetActive(false); }
			if (onDemandSyncMovieUrlErrorObj_.activeSelf) { onDemandSyncMovieUrlErrorObj_.SetActive(false); }
			if (onDemandSyncMoviePlayRangeErrorObj_.activeSelf) { onDemandSyncMoviePlayRangeErrorObj_.SetActive(false); }
			if (liveMovieUrlErrorObj_.activeSelf) { liveMovieUrlErrorObj_.SetActive(false); }
			if (liveMoviePlayRangeErrorObj_.activeSelf) { liveMoviePlayRangeErrorObj_.SetActive(false); }
			if (webViewURLErrorObj_.activeSelf) { webViewURLErrorObj_.SetActive(false); }
			if (browserURLErrorObj_.activeSelf) { browserURLErrorObj_.SetActive(false); }
			if (imageFileSelectErrorObj_.activeSelf) { imageFileSelectErrorObj_.SetActive(false); }
			if (shareCameraPlayRangeErrorObj_.activeSelf) { shareCameraPlayRangeErrorObj_.SetActive(false); }
			if (webViewURLErrorObjByPikeViewer_.activeSelf) { webViewURLErrorObjByPikeViewer_.SetActive(false); }
			if (dispImageRangeErrorObj_.activeSelf) { dispImageRangeErrorObj_.SetActive(false); }
			// The PDF chosen before the switch is gone, so Apply is available again.
			callbackerApply_.GetComponent<Button>().interactable = true;
		}

		/// <summary>
		/// キャッシュから以前の設定を、UIに反映しつつ、保存する
		/// </summary>
		private void MakePrevSettingInfo()
		{
			// Scans each content list of the cached response for entries that belong to the
			// watched gimmick. For a match it turns on that type's toggle first, which resets the
			// working settings and clears fields through OnValueChangeGimmickType. Only then does
			// it write the restored values into the fields and into setting. When several entries
			// match, later lists overwrite earlier ones. With no match, setting stays at defaults
			// with isPrevInfo false.
			SettingInfo setting = new SettingInfo();
			string curGimmickName = ShareContentManager.Instance.curWatchGimmickName;
			var response = ShareContentManager.Instance.gimmickContentListResponseCache;
			foreach (var item in response.__dat.gimmickPdf)
			{
				if (item.gimmickName == curGimmickName)
				{
					foreach (var info in item.gimmickPdfContentList)
					{
						gimmickTypeToggleList_[0].isOn = true;
						setting.isPrevInfo = true;
						setting.gimmickTypeInfo.gimmickType = GimmickType.Pdf;
						setting.thumbnailInfo.filePath = IW_BridgeGimmick.GetThumbnailURL(info.thumbnailPath);
						// Restored file paths are server URLs built from the resource URL.
						// SetCurrentSettingInfo recognises them by their http prefix and does not
						// read them from disk, so the restored fileBytes stay null.
						setting.pdfInfo.filePath = WebRequestManager.GetResourceURL() + $"gimmick_content/download/pdf/{info.path}";
						pdfSaveToggle_.isOn = info.isPdfDownload;

						var message = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
						selectThumbnailText_.text = string.Format(message, info.thumbnailFileName);
						selectPdfFileText_.text = string.Format(message, info.fileName);
					}
				}
			}

			foreach (var item in response.__dat.gimmickMovieOnDemand)
			{
				if (item.gimmickName == curGimmickName)
				{
					foreach (var info in item.gimmickMovieOnDemandContentList)
					{
						if (!info.isMovieSync)
						{
							gimmickTypeToggleList_[1].isOn = true;
						}
						else
						{
							gimmickTypeToggleList_[2].isOn = true;
						}
						setting.isPrevInfo = true;
						setting.gimmickTypeInfo.gimmickType = GimmickType.MovieOnDemand;
						setting.thumbnailInfo.filePath = IW_BridgeGimmick.GetThumbnailURL(info.thumbnailPath);
						setting.movieInfo.isLoop = info.isMovieLoop;
						setting.movieInfo.isSync = info.isMovieSync;
						setting.movieInfo.playRange = info.playMovieRange.ToString();
						setting.movieInfo.playUrl = info.path;

						// Only the field set of the variant whose toggle was turned on above gets
						// filled. Auto-play is restored only for the no-sync variant.
						if (info.isMovieSync)
						{
							onDemandSyncMoviePlayRangeInputField_.text = info.playMovieRange.ToString();
							onDemandSyncMovieUrlInputField_.text = info.path;
						}
						else
						{
							onDemandNoSyncMoviePlayRangeInputField_.text = info.playMovieRange.ToString();
							onDemandNoSyncMovieUrlInputField_.text = info.path;
							movieAutoPlayToggle_.isOn = info.isMovieAutoPlay;
						}
						movieLoopToggle_.isOn = info.isMovieLoop;

						var message = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
						selectThumbnailText_.text = string.Format(message, info.thumbnailFileName);
					}
				}
			}
			foreach (var item in response.__dat.gimmickMovieLive)
			{
				if (item.gimmickName == curGimmickName)
				{
					foreach (var info in item.gimmickMovieLiveContentList)
					{
						gimmickTypeToggleList_[3].isOn = true;
						setting.isPrevInfo = true;
						setting.gimmickTypeInfo.gimmickType = GimmickType.MovieLive;
						setting.thumbnailInfo.filePath = IW_BridgeGimmick.GetThumbnailURL(info.thumbnailPath);
						setting.movieInfo.playRange = info.playMovieRange.ToString();
						setting.movieInfo.playUrl = info.path;

						liveMoviePlayRangeInputField_.text = info.playMovieRange.ToString();

						var message = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
						selectThumbnailText_.text = string.Format(message, info.thumbnailFileName);

						liveMovieUrlInputField_.text = info.path;
					}
				}
			}
			foreach (var item in response.__dat.gimmickWebview)
			{
				if (item.gimmickName == curGimmickName)
				{
					foreach (var info in item.gimmickWebviewContentList)
					{
						gimmickTypeToggleList_[4].isOn = true;
						setting.isPrevInfo = true;
						setting.gimmickTypeInfo.gimmickType = GimmickType.Webview;
						setting.thumbnailInfo.filePath = IW_BridgeGimmick.GetThumbnailURL(info.thumbnailPath);
						setting.webviewInfo.openUrl = info.path;

						var message = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
						selectThumbnailText_.text = string.Format(message, info.thumbnailFileName);

						webUrlInputField_.text = info.path;
					}
				}
			}
			foreach (var item in response.__dat.gimmickBrowser)
			{
				if (item.gimmickName == curGimmickName)
				{
					foreach (var info in item.gimmickBrowserContentList)
					{
						gimmickTypeToggleList_[5].isOn = true;
						setting.isPrevInfo = true;
						setting.gimmickTypeInfo.gimmickType = GimmickType.Browser;
						setting.thumbnailInfo.filePath = IW_BridgeGimmick.GetThumbnailURL(info.thumbnailPath);
						setting.browserInfo.openUrl = info.path;

						var message = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
						selectThumbnailText_.text = string.Format(message, info.thumbnailFileName);

						browserUrlInputField_.text = info.path;
					}
				}
			}
			foreach (var item in response.__dat.gimmickImage)
			{
				if (item.gimmickName == curGimmickName)
				{
					foreach (var info in item.gimmickImageContentList)
					{
						gimmickTypeToggleList_[6].isOn = true;
						setting.isPrevInfo = true;
						setting.gimmickTypeInfo.gimmickType = GimmickType.Image;
						setting.thumbnailInfo.filePath = IW_BridgeGimmick.GetThumbnailURL(info.thumbnailPath);
						setting.imageInfo.isFullScreen = info.isImageFullScreen;
						setting.imageInfo.fileName = info.fileName;
						setting.imageInfo.filePath = WebRequestManager.GetResourceURL() + $"gimmick_content/download/{info.path}";
						setting.imageInfo.dispImageRange = info.dispImageRange.ToString();
						imageFullScreenToggle_.isOn = info.isImageFullScreen;

						var message = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
						selectThumbnailText_.text = string.Format(message, info.thumbnailFileName);
						selectImageFileText_.text = string.Format(message, info.fileName);
						dispImageRangeInputField_.text = info.dispImageRange.ToString();
					}
				}
			}
			foreach (var item in response.__dat.gimmickShareCamera)
			{
				if (item.gimmickName == curGimmickName)
				{
					foreach (var info in item.gimmickShareCameraContentList)
					{
						gimmickTypeToggleList_[7].isOn = true;
						setting.isPrevInfo = true;
						setting.gimmickTypeInfo.gimmickType = GimmickType.ShareCamera;
						setting.thumbnailInfo.filePath = IW_BridgeGimmick.GetThumbnailURL(info.thumbnailPath);
						setting.shareCameraInfo.playRange = info.playShareCameraRange.ToString();
						setting.shareCameraInfo.isAvailableToAllUsers = info.isAvailableToAllUsers;
						setting.shareCameraInfo.playBitrate = info.shareCameraBitrate;

						// Picks the dropdown entry for the saved bitrate. A 0 selects the first
						// entry; any other value selects the first entry whose text contains the
						// number's digits, so 3000 matches "3000(推奨)". With no such entry the
						// dropdown stays as it was. The dropdown listener is already attached, so
						// a change also writes into curSettingInfo_, which is replaced at the end
						// of this method.
						if (info.shareCameraBitrate == 0)
						{
							shareCameraBitrateDropdown_.value = 0;
						}
						else
						{
							foreach (var bitrate in shareCameraBitrateList_)
							{
								if (bitrate.Contains(info.shareCameraBitrate.ToString()))
								{
									int index = shareCameraBitrateList_.IndexOf(bitrate);
									shareCameraBitrateDropdown_.value = index;
									break;
								}
							}
						}

						shareCameraAvailableToAllUsersToggle_.isOn = info.isAvailableToAllUsers;
						shareCameraPlayRangeInputField_.text = info.playShareCameraRange.ToString();

						var message = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
						selectThumbnailText_.text = string.Format(message, info.thumbnailFileName);
					}
				}
			}

			foreach (var item in response.__dat.gimmickPikeViewer)
			{
				if (item.gimmickName == curGimmickName)
				{
					foreach (var info in item.gimmickPikeViewerContentList)
					{
						gimmickTypeToggleList_[8].isOn = true;
						setting.isPrevInfo = true;
						setting.gimmickTypeInfo.gimmickType = GimmickType.PikeViewer;
						setting.thumbnailInfo.filePath = IW_BridgeGimmick.GetThumbnailURL(info.thumbnailPath);
						setting.pdfInfo.filePath = WebRequestManager.GetResourceURL() + $"gimmick_content/download/pdf/{info.path}";
						setting.webviewInfo.openUrl = info.path;

						var message = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
						selectThumbnailText_.text = string.Format(message, info.thumbnailFileName);
						selectPdfFileTextByPikeViewer_.text = string.Format(message, info.fileName);
						pdfSaveToggle_.isOn = info.isPdfDownload;
						webUrlInputFieldByPikeViewer_.text = info.url;
					}
				}
			}

			// The Reset button is usable only when something was restored. prevSettingInfo_ keeps
			// the restored snapshot, and curSettingInfo_ gets its own copy for editing.
			callbackerReset_.GetComponent<Button>().interactable = setting.isPrevInfo;
			prevSettingInfo_ = setting;
			curSettingInfo_ = setting.DeepCopy();
		}

		/// <summary>
		/// Thumbnails are decoded, drawn into a temporary render texture of the target size and
		/// read back, so the returned bytes are a PNG at that size. PDF and image files are
		/// returned exactly as read. The 1×1 texture is only a starting size; LoadImage resizes it
		/// to the picture's real dimensions.
		/// </summary>
		private byte[] MakeFileBytes(string filePath, FileType fileType)
		{
			byte[] fileBytes = null;

			switch (fileType)
			{
				case FileType.Thumbnail:
					var image = File.ReadAllBytes(filePath);
					Texture2D renderTargetTexture = new Texture2D(1, 1);
					renderTargetTexture.LoadImage(image);

					Vector2 textureSize = default;
					//ブースポスター時,のみ リサイズしない
					if (curSettingInfo_.gimmickTypeInfo.gimmickType == GimmickType.Image && !curSettingInfo_.imageInfo.isFullScreen)
					{
						// An image that is not full-screen keeps its own size for the thumbnail.
						// Every other case uses the size returned by
						// IW_BridgeGimmick.TextureResize.
						textureSize = new Vector2(renderTargetTexture.width, renderTargetTexture.height);
					}
					else
					{
						textureSize = IW_BridgeGimmick.TextureResize(new Vector2(renderTargetTexture.width, renderTargetTexture.height));
					}

					RenderTexture tempRenderTex = RenderTexture.GetTemporary((int)textureSize.x, (int)textureSize.y);
					Graphics.Blit(renderTargetTexture, tempRenderTex);

					// ReadPixels reads from whichever render texture is active, so the previous
					// active texture is saved here, restored afterwards, and the temporary texture
					// is released right after.
					RenderTexture tempTargetTex = RenderTexture.active;
					RenderTexture.active = tempRenderTex;

					Texture2D tempTex = new Texture2D((int)textureSize.x, (int)textureSize.y);
					tempTex.ReadPixels(new Rect(0f, 0f, (int)textureSize.x, (int)textureSize.y), 0, 0);
					tempTex.Apply();

					RenderTexture.active = tempTargetTex;
					RenderTexture.ReleaseTemporary(tempRenderTex);
					fileBytes = tempTex.EncodeToPNG();

					// Both textures stay alive in createTexture2DList_ until UnloadResources
					// destroys them.
					createTexture2DList_.Add(renderTargetTexture);
					createTexture2DList_.Add(tempTex);
					break;
				case FileType.Pdf:
				case FileType.Image:
					fileBytes = File.ReadAllBytes(filePath);
					break;
			}

			return fileBytes;
		}

		/// <summary>
		/// The dialog starts in the app's data folder on Windows, in the user's Downloads folder on
		/// macOS, and at an empty path elsewhere. The selection arrives later, in the callback.
		/// Cancelling yields no paths or an empty first path and changes nothing. Multi-select is
		/// off, so only the first path is used.
		/// </summary>
		private void OpenFileBrowser(ExtensionFilter[] extensions, FileType type)
		{
			string defaultPath = string.Empty;
			if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
			{
				defaultPath = Application.dataPath;
			}
			else if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
			{
				defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Downloads";
				defaultPath = defaultPath.Replace("\\", "/");
			}

			SFB.StandaloneFileBrowser.OpenFilePanelAsync("ファイル選択", defaultPath, extensions, false,
				(string[] paths) =>
				{
					if (paths.Length == 0 || paths[0] == string.Empty) { return; }
					switch (type)
					{
						// サムネイル
						case FileType.Thumbnail:
							curSettingInfo_.thumbnailInfo.filePath = paths[0];
							curSettingInfo_.thumbnailInfo.fileName = Path.GetFileName(paths[0]);

							var message = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
							selectThumbnailText_.text = string.Format(message, curSettingInfo_.thumbnailInfo.fileName);
							thumbnailFileSelectErrorObj_.SetActive(false);
							break;

						// PDF選択
						case FileType.Pdf:
							curSettingInfo_.pdfInfo.filePath = paths[0];
							curSettingInfo_.pdfInfo.fileName = Path.GetFileName(paths[0]);
							// ファイルサイズが制限を超えた場合、警告を表記する
							double fileSize = Math.Round((double)(new FileInfo(curSettingInfo_.pdfInfo.filePath).Length / 1024f / 1024f), 1, MidpointRounding.AwayFromZero);
							if (fileSize >= pdfFileSizeLimit)
							{
								// Apply stays disabled until a PDF under the limit is chosen or the content type changes.
								callbackerApply_.GetComponent<Button>().interactable = false;
								if (AppConfig.projectId != AppConfig.ProjectId.Pike)
								{
									pdfFileSelectErrorObj_.SetActive(true);
									pdfFileSelectErrorObj_.GetComponentInChildren<Text>().text = "※最大アップロードサイズを超えています。";
								}
								else
								{
									pdfFileSelectErrorObjByPikeViewer_.SetActive(true);
									pdfFileSelectErrorObjByPikeViewer_.GetComponentInChildren<Text>().text = "※最大アップロードサイズを超えています。";
								}
								
							}
							else
							{
								callbackerApply_.GetComponent<Button>().interactable = true;
								if (AppConfig.projectId != AppConfig.ProjectId.Pike)
								{
									pdfFileSelectErrorObj_.SetActive(false);
									// GetComponentInChildren(true) also finds the text of the
									// marker that was just hidden, so its default wording is
									// restored for the next time the marker shows.
									pdfFileSelectErrorObj_.GetComponentInChildren<Text>(true).text = "※PDFファイルを選択してください。";
								}
								else
								{
									pdfFileSelectErrorObjByPikeViewer_.SetActive(false);
									pdfFileSelectErrorObjByPikeViewer_.GetComponentInChildren<Text>(true).text = "※PDFファイルを選択してください。";
								}
							}
							if (AppConfig.projectId != AppConfig.ProjectId.Pike)
							{
								var message2 = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
								selectPdfFileText_.text = string.Format(message2, curSettingInfo_.pdfInfo.fileName);
							}
							else
							{
								var message2 = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
								selectPdfFileTextByPikeViewer_.text = string.Format(message2, curSettingInfo_.pdfInfo.fileName);
							}
							break;

						// 画像選択
						case FileType.Image:
							// The image also serves as the thumbnail: both paths point to the same
							// file, and MakeFileBytes produces the PNG thumbnail bytes from it on
							// apply.
							curSettingInfo_.thumbnailInfo.filePath = paths[0];
							curSettingInfo_.thumbnailInfo.fileName = Path.GetFileName(paths[0]);
							curSettingInfo_.imageInfo.filePath = paths[0];
							curSettingInfo_.imageInfo.fileName = Path.GetFileName(paths[0]);

							var message3 = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
							selectImageFileText_.text = string.Format(message3, curSettingInfo_.imageInfo.fileName);
							imageFileSelectErrorObj_.SetActive(false);
							break;
					}
				});
		}

		/// <summary>
		/// Destroys each cached texture with Unity's Destroy, then empties the list so that later
		/// calls do not touch the same textures again.
		/// </summary>
		private void UnloadResources()
		{
			foreach (var texture in createTexture2DList_)
			{
				Destroy(texture);
			}
			createTexture2DList_.Clear();
		}

		/// <summary>
		/// Returns true only when range parses to a value below the minimum, which defaults to
		/// IW_BridgeGimmick's default operating distance. Empty text is not outside here, because
		/// IsPlayRangeEmpty and IsNotEntered report it. With a minimum of 2.0, "1.5" is outside
		/// while "2" and "3.5" are not. Non-numeric text makes float.Parse throw.
		/// </summary>
		private bool IsCheckValueOutside(string range, float? rangeValue_min = null)
		{
			bool isValueOutside = false;
			if(rangeValue_min == null)
			{
				rangeValue_min = IW_BridgeGimmick.instance.GetDefaultOperatingDistance;
			}
			if (String.IsNullOrEmpty(range))
			{
				return false;
			}

			float rangeValue = float.Parse(range);

			if (rangeValue < rangeValue_min)
			{
				isValueOutside = true;
			}

			return isValueOutside;
		}

		/// <summary>
		/// Accepts positive values with at most one decimal digit. Traces: "3" and "2.5" pass;
		/// "2.55" fails because it has two digits after the point; "-1.5" fails because it is not
		/// positive; "0" fails through the early check. Integer-valued text such as "0.0" or "-2"
		/// skips the decimal branch and passes. Empty text passes, and non-numeric text makes
		/// float.Parse throw.
		/// </summary>
		private bool IsCheckDecimalOver(string range)
		{
			bool isDecimalOver = false;
			//空でないかのチェック
			if (string.IsNullOrEmpty(range))
			{
				return false;
			}
			//0.0だと"0"表示になるため.をとる
			if (range == "0")
			{
				return true;
			}
			float rangeValue = float.Parse(range);
			if (rangeValue - Math.Floor(rangeValue) != 0)
			{
				string decimalRange = range.Substring(range.IndexOf(".") + 1);
				if (String.IsNullOrEmpty(range) || float.Parse(range) <= 0.0f || decimalRange.Length > 1)
				{
					isDecimalOver = true;
				}
			}
			return isDecimalOver;
		}

		/// <summary>
		/// Shows an error marker for every required value that is empty and returns whether any
		/// was. With no type chosen, it flags the type, flags the thumbnail if that is empty, and
		/// stops. Otherwise the thumbnail is always required, plus per type: the PDF file, the
		/// movie URL and range, the webview or browser URL, the image file and range, or the
		/// PikeViewer URL. Share camera adds nothing.
		/// </summary>
		private bool IsNotEntered()
		{
			bool isNotEntered = false;

			if (curSettingInfo_.gimmickTypeInfo.gimmickType == GimmickType.None)
			{
				gimmickTypeSelectErrorObj_.SetActive(true);
				isNotEntered = true;
				if (String.IsNullOrEmpty(curSettingInfo_.thumbnailInfo.filePath))
				{
					thumbnailFileSelectErrorObj_.SetActive(true);
					isNotEntered = true;
				}
				return isNotEntered;
			}
			else
			{
				if (String.IsNullOrEmpty(curSettingInfo_.thumbnailInfo.filePath))
				{
					thumbnailFileSelectErrorObj_.SetActive(true);
					isNotEntered = true;
				}
			}

			switch (curSettingInfo_.gimmickTypeInfo.gimmickType)
			{
				case GimmickType.Pdf:
					if (String.IsNullOrEmpty(curSettingInfo_.pdfInfo.filePath))
					{
						pdfFileSelectErrorObj_.SetActive(true);
						isNotEntered = true;
					}
					break;
				case GimmickType.MovieOnDemand:
					// URL
					if (String.IsNullOrEmpty(curSettingInfo_.movieInfo.playUrl))
					{
						if (curSettingInfo_.movieInfo.isSync)
						{
							onDemandSyncMovieUrlErrorObj_.SetActive(true);
						}
						else
						{
							onDemandNoSyncMovieUrlErrorObj_.SetActive(true);
						}
						isNotEntered = true;
					}
					// 再生範囲
					if (String.IsNullOrEmpty(curSettingInfo_.movieInfo.playRange))
					{
						var stateMsg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup8_1_1");
						if (curSettingInfo_.movieInfo.isSync)
						{
							onDemandSyncMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = stateMsg;
							onDemandSyncMoviePlayRangeErrorObj_.SetActive(true);
						}
						else
						{
							onDemandNoSyncMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = stateMsg;
							onDemandNoSyncMoviePlayRangeErrorObj_.SetActive(true);
						}
						isNotEntered = true;
					}
					break;
				case GimmickType.MovieLive:
					// URL
					if (String.IsNullOrEmpty(curSettingInfo_.movieInfo.playUrl))
					{
						liveMovieUrlErrorObj_.SetActive(true);
						isNotEntered = true;
					}
					// 再生範囲
					if (String.IsNullOrEmpty(curSettingInfo_.movieInfo.playRange))
					{
						var stateMsg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup8_1_1");
						liveMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = stateMsg;
						liveMoviePlayRangeErrorObj_.SetActive(true);
						isNotEntered = true;
					}
					break;
				case GimmickType.Webview:
					if (String.IsNullOrEmpty(curSettingInfo_.webviewInfo.openUrl))
					{
						webViewURLErrorObj_.SetActive(true);
						isNotEntered = true;
					}
					break;
				case GimmickType.Browser:
					if (String.IsNullOrEmpty(curSettingInfo_.browserInfo.openUrl))
					{
						browserURLErrorObj_.SetActive(true);
						isNotEntered = true;
					}
					break;
				case GimmickType.Image:
					if (String.IsNullOrEmpty(curSettingInfo_.imageInfo.filePath))
					{
						imageFileSelectErrorObj_.SetActive(true);
						isNotEntered = true;
					}

					// In the Pike project the image range is not typed but set here, to the
					// booth-poster distance or the default operating distance, before the empty
					// check. The later range checks in OnClickedApply see this value.
					if (AppConfig.projectId == AppConfig.ProjectId.Pike)
					{
						if (ShareContentManager.Instance.IsBoothPoster())
						{
							curSettingInfo_.imageInfo.dispImageRange = IW_BridgeGimmick.instance.GetBoothPosterDistance.ToString();
						}
						else
						{
							curSettingInfo_.imageInfo.dispImageRange = IW_BridgeGimmick.instance.GetDefaultOperatingDistance.ToString();
						}
					}
					if (String.IsNullOrEmpty(curSettingInfo_.imageInfo.dispImageRange))
					{
						var stateMsg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup8_1_3");
						dispImageRangeErrorObj_.GetComponentInChildren<Text>().text = stateMsg;
						dispImageRangeErrorObj_.SetActive(true);
						isNotEntered = true;
					}
					break;
				case GimmickType.ShareCamera:
					break;
				case GimmickType.PikeViewer:
					if (String.IsNullOrEmpty(curSettingInfo_.webviewInfo.openUrl))
					{
						webViewURLErrorObjByPikeViewer_.SetActive(true);
						isNotEntered = true;
					}
					break;
			}

			return isNotEntered;
		}

		/// <summary>
		/// Only the preview button calls this, and unlike Apply it also checks the share-camera
		/// range. On-demand movies treat whitespace-only text as empty, while the other types
		/// reject only null or "".
		/// </summary>
		private bool IsPlayRangeEmpty()
		{
			bool isPlayRangeEmpty = false;

			switch (curSettingInfo_.gimmickTypeInfo.gimmickType)
			{
				case GimmickType.MovieOnDemand:
					if (string.IsNullOrWhiteSpace(curSettingInfo_.movieInfo.playRange))
					{
						var stateMsg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup8_1_1");
						if (curSettingInfo_.movieInfo.isSync)
						{
							onDemandSyncMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = stateMsg;
							onDemandSyncMoviePlayRangeErrorObj_.SetActive(true);
						}
						else
						{
							onDemandNoSyncMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = stateMsg;
							onDemandNoSyncMoviePlayRangeErrorObj_.SetActive(true);
						}
						isPlayRangeEmpty = true;
					}
					break;
				case GimmickType.MovieLive:
					if (String.IsNullOrEmpty(curSettingInfo_.movieInfo.playRange))
					{
						var stateMsg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup8_1_1");
						liveMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = stateMsg;
						liveMoviePlayRangeErrorObj_.SetActive(true);
						isPlayRangeEmpty = true;
					}
					break;
				case GimmickType.ShareCamera:
					if (String.IsNullOrEmpty(curSettingInfo_.shareCameraInfo.playRange))
					{
						shareCameraPlayRangeErrorObj_.SetActive(true);
						isPlayRangeEmpty = true;
					}
					break;
				case GimmickType.Image:
					if (String.IsNullOrEmpty(curSettingInfo_.imageInfo.dispImageRange))
					{
						var stateMsg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup8_1_3");
						dispImageRangeErrorObj_.GetComponentInChildren<Text>().text = stateMsg;
						dispImageRangeErrorObj_.SetActive(true);
						isPlayRangeEmpty = true;
					}
					break;
			}

			return isPlayRangeEmpty;
		}

		/// <summary>
		/// Runs IsCheckDecimalOver on the current type's range and, on failure, puts the shared
		/// decimal message on that type's marker. Types without a range always pass.
		/// </summary>
		private bool IsPlayRangeDecimalOver()
		{
			bool isPlayRangeDecimalOver = false;

			switch (curSettingInfo_.gimmickTypeInfo.gimmickType)
			{
				case GimmickType.MovieOnDemand:
					if (IsCheckDecimalOver(curSettingInfo_.movieInfo.playRange))
					{
						var stateMsg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup8_2");
						if (curSettingInfo_.movieInfo.isSync)
						{
							onDemandSyncMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = stateMsg;
							onDemandSyncMoviePlayRangeErrorObj_.SetActive(true);
						}
						else
						{
							onDemandNoSyncMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = stateMsg;
							onDemandNoSyncMoviePlayRangeErrorObj_.SetActive(true);
						}
						isPlayRangeDecimalOver = true;
					}
					break;
				case GimmickType.MovieLive:
					if (IsCheckDecimalOver(curSettingInfo_.movieInfo.playRange))
					{
						var stateMsg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup8_2");
						liveMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = stateMsg;
						liveMoviePlayRangeErrorObj_.SetActive(true);
						isPlayRangeDecimalOver = true;
					}
					break;
				case GimmickType.ShareCamera:
					if (IsCheckDecimalOver(curSettingInfo_.shareCameraInfo.playRange))
					{
						var stateMsg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup8_2");
						shareCameraPlayRangeErrorObj_.GetComponentInChildren<Text>().text = stateMsg;
						shareCameraPlayRangeErrorObj_.SetActive(true);
						isPlayRangeDecimalOver = true;
					}
					break;
				case GimmickType.Image:
					if (IsCheckDecimalOver(curSettingInfo_.imageInfo.dispImageRange))
					{
						var stateMsg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup8_2");
						dispImageRangeErrorObj_.GetComponentInChildren<Text>().text = stateMsg;
						dispImageRangeErrorObj_.SetActive(true);
						isPlayRangeDecimalOver = true;
					}
					break;
			}

			return isPlayRangeDecimalOver;
		}

		/// <summary>
		/// Only image ranges have a minimum, so movie and share-camera ranges always pass this
		/// check.
		/// </summary>
		private bool IsPlayRangeValueOutside()
		{
			bool isValueOutside = false;
			switch (curSettingInfo_.gimmickTypeInfo.gimmickType)
			{
				case GimmickType.Image:
					if (IsCheckValueOutside(curSettingInfo_.imageInfo.dispImageRange))
					{
						var stateMsg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup8_3_3");
						dispImageRangeErrorObj_.GetComponentInChildren<Text>().text = stateMsg;
						dispImageRangeErrorObj_.SetActive(true);
						isValueOutside = true;
					}
					break;
			}
			return isValueOutside;
		}
		/// <summary>
		/// Decides whether closing needs a confirmation. Strings are compared by value and byte
		/// arrays by reference, so a newly read array counts as a change even when its content is
		/// identical. Only the fields below count as a change: PDF save, auto-play, the
		/// share-camera bitrate and sharing flag, and the image range are not compared.
		/// </summary>
		private bool IsSameSettingInfo()
		{
			// ギミックが違う場合
			if (prevSettingInfo_.gimmickTypeInfo.gimmickType != curSettingInfo_.gimmickTypeInfo.gimmickType)
			{
				return false;
			}

			// サムネイル情報が違う場合
			if (prevSettingInfo_.thumbnailInfo.fileName != curSettingInfo_.thumbnailInfo.fileName ||
				prevSettingInfo_.thumbnailInfo.filePath != curSettingInfo_.thumbnailInfo.filePath ||
				prevSettingInfo_.thumbnailInfo.fileBytes != curSettingInfo_.thumbnailInfo.fileBytes)
			{
				return false;
			}

			// PDF情報が違う場合
			if (prevSettingInfo_.pdfInfo.fileName != curSettingInfo_.pdfInfo.fileName ||
				prevSettingInfo_.pdfInfo.filePath != curSettingInfo_.pdfInfo.filePath ||
				prevSettingInfo_.pdfInfo.fileBytes != curSettingInfo_.pdfInfo.fileBytes)
			{
				return false;
			}

			// 動画情報が違う場合
			if (prevSettingInfo_.movieInfo.isLoop != curSettingInfo_.movieInfo.isLoop ||
				prevSettingInfo_.movieInfo.isSync != curSettingInfo_.movieInfo.isSync ||
				prevSettingInfo_.movieInfo.playRange != curSettingInfo_.movieInfo.playRange ||
				prevSettingInfo_.movieInfo.playUrl != curSettingInfo_.movieInfo.playUrl)
			{
				return false;
			}

			// Webページ情報が違う場合
			if (prevSettingInfo_.webviewInfo.openUrl != curSettingInfo_.webviewInfo.openUrl)
			{
				return false;
			}

			// ブラウザページ情報が違う場合
			if (prevSettingInfo_.browserInfo.openUrl != curSettingInfo_.browserInfo.openUrl)
			{
				return false;
			}

			// 画像情報が違う場合
			if (prevSettingInfo_.imageInfo.isFullScreen != curSettingInfo_.imageInfo.isFullScreen ||
				prevSettingInfo_.imageInfo.fileName != curSettingInfo_.imageInfo.fileName ||
				prevSettingInfo_.imageInfo.filePath != curSettingInfo_.imageInfo.filePath ||
				prevSettingInfo_.imageInfo.fileBytes != curSettingInfo_.imageInfo.fileBytes)
			{
				return false;
			}

			// ワールド共有カメラ情報が違う場合
			if (prevSettingInfo_.shareCameraInfo.playRange != curSettingInfo_.shareCameraInfo.playRange)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Only the webview, browser and PikeViewer types carry a URL. The URL must first match the
		/// pattern below and then pass the event's filter lists. On failure, that type's marker
		/// shows the matching message.
		/// </summary>
		private bool IsSettableUrl()
		{
			string openUrl = "";
			GameObject obj = null;
			switch (curSettingInfo_.gimmickTypeInfo.gimmickType)
			{
				case GimmickType.Browser:
					openUrl = curSettingInfo_.browserInfo.openUrl;
					obj = browserURLErrorObj_;
					break;
				case GimmickType.Webview:
					openUrl = curSettingInfo_.webviewInfo.openUrl;
					obj = webViewURLErrorObj_;
					break;
				case GimmickType.PikeViewer:
					openUrl = curSettingInfo_.webviewInfo.openUrl;
					obj = webViewURLErrorObjByPikeViewer_;
					break;
				default:
					// 他のギミックはURLを指定しないので常にtrueを返す。
					return true;
			}

			// URLが正常な形式か確認
			if (!Regex.IsMatch(openUrl, @"^s?https?://[-_.!~*'()a-zA-Z0-9;/?:@&=+$,%#\p{IsKatakana}\p{IsCJKUnifiedIdeographs}]+$"))
			{
				// 対応していない形式のURLなどが含まれていた場合
				string text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup9_1");
				obj.GetComponentInChildren<Text>().text = text;
				obj.SetActive(true);
				return false;
			}

			// フィルタリングリストが設定されてなければ送信可にして終了
			var info = IW_Bridge.Instance.eventWebFilteringInfo;
			// Without filter info, every URL that matches the pattern is accepted.
			if (info == null)
			{
				return true;
			}

			// blackList（ブラックリスト）に含まれているURLが有るか確認
			bool blackListFlag = false;
			var blackList = info.blackList;
			foreach (string blackListUrl in blackList)
			{
				if (openUrl.Contains(blackListUrl))
				{
					// 有った場合はループ終了
					blackListFlag = true;
					break;
				}
			}

			// whiteList（ホワイトリスト）
			bool whiteListFlag = (info.whiteList.Length == 0) ? true : false;
			// An empty whitelist counts as matched. Both lists use a plain substring test, so an
			// entry matches anywhere in the URL. Traces: empty lists pass; a blacklist hit fails
			// even with an empty whitelist; a non-empty whitelist with no hit fails; a whitelist
			// hit passes only when no blacklist entry also hits.
			var whiteList = info.whiteList;
			foreach (string whiteListUrl in whiteList)
			{
				if (openUrl.Contains(whiteListUrl))
				{
					whiteListFlag = true;
					break;
				}
			}

			// blackListFlagがtrue　＝　blackListにマッチしている
			// whiteListFlagがtrue　＝　whiteListにマッチしている
			// 以下の場合のみ設定を送って良い
			// 「blackListにマッチして無くてwhiteListにマッチしている」もしくは「blackリストとwhiteリストに含まれられていない」場合
			bool ret = (!blackListFlag && whiteListFlag) ||
					   (info.blackList.Length == 0 && info.whiteList.Length == 0);

			// URLが不正
			if (!ret)
			{
				var text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup9_2");
				obj.GetComponentInChildren<Text>().text = text;
				obj.SetActive(true);
			}
			return ret;
		}

		/// <summary>
		/// Only booth-poster images are checked, through CheckBoothPoster; every other case passes.
		/// The key passed to GetUIText here is the message text itself.
		/// </summary>
		private bool IsImageFraud()
		{
			bool ret = false;
			switch (curSettingInfo_.gimmickTypeInfo.gimmickType)
			{
				case GimmickType.Image:
					if (ShareContentManager.Instance.IsBoothPoster())
					{
						if (!CheckBoothPoster())
						{
							var text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("※指定サイズの画像ファイルを選択してください (横1448px×縦2048px(20MB以下))");
							imageFileSelectErrorObj_.GetComponentInChildren<Text>().text = text;
							imageFileSelectErrorObj_.SetActive(true);
							ret = true;
						}
					}
					break;
			}
			return ret;
		}
		/// <summary>
		/// New bytes pass only when they are at most 20971520 bytes (20 × 1024 × 1024) and decode
		/// to exactly 1448 × 2048. With no bytes, as for an image restored from the server, the
		/// check passes; a null path fails. SetCurrentSettingInfo must run first so that fileBytes
		/// holds the picked file.
		/// </summary>
		private bool CheckBoothPoster()
		{
			bool ret = false;
			if (curSettingInfo_.imageInfo.filePath != null)
			{
				if (curSettingInfo_.imageInfo.fileBytes != null)
				{
					Texture2D renderTargetTexture = new Texture2D(1, 1);
					renderTargetTexture.LoadImage(curSettingInfo_.imageInfo.fileBytes);

					ret = (curSettingInfo_.imageInfo.fileBytes.Length <= 20971520 && renderTargetTexture.width == 1448 && renderTargetTexture.height == 2048) ? true : false;
				}
				else
				{
					//変更前
					ret = true;
				}
			}
			return ret;
		}

		/// <summary>
		/// Static, so it works without a popup instance. It applies the JSON change to the scene
		/// gimmick at once and also requests the full content list. The cache is replaced only when
		/// that reply arrives with an OK result, after this method has returned.
		/// </summary>
		public static void OnChangeThumbnailAction(string json)
		{
			// サムネイルの内容が変わったらキャッシュを更新する
			var userInfo = UserInfoManager.Instance.UserInfo;
			var roomId = RoomInfoManager.Instance.roomInfo.roomId;
			var reqData = GimmickContentListContainer.GetRequestData(userInfo.DeviceInfo.password, userInfo.DeviceInfo.location, Convert.ToInt32(roomId));
			WebRequestManager.Instance.StartRequest(GimmickContentListContainer.URL, WebRequestManager.ReceiveType.Json, reqData,
			() =>
			{
				var response = GimmickContentListContainer.GetResponse(WebRequestManager.Instance.JsonText);
				// Names arrive escaped and are unescaped before caching, so "a%20b.pdf" becomes "a
				// b.pdf"; MakePrevSettingInfo later shows these names. Only PDF, image and
				// PikeViewer entries carry a file name besides the thumbnail name.
				if (response.__bas.result == "OK")
				{
					// UnEscapeURLでエンコードされたファイル名を正しい情報に戻す
					foreach (var info in response.__dat.gimmickPdf)
					{
						foreach (var content in info.gimmickPdfContentList)
						{
							content.fileName = UnityWebRequest.UnEscapeURL(content.fileName);
							content.thumbnailFileName = UnityWebRequest.UnEscapeURL(content.thumbnailFileName);
						}
					}
					foreach (var info in response.__dat.gimmickMovieOnDemand)
					{
						foreach (var content in info.gimmickMovieOnDemandContentList)
						{
							content.thumbnailFileName = UnityWebRequest.UnEscapeURL(content.thumbnailFileName);
						}
					}
					foreach (var info in response.__dat.gimmickMovieLive)
					{
						foreach (var content in info.gimmickMovieLiveContentList)
						{
							content.thumbnailFileName = UnityWebRequest.UnEscapeURL(content.thumbnailFileName);
						}
					}
					foreach (var info in response.__dat.gimmickWebview)
					{
						foreach (var content in info.gimmickWebviewContentList)
						{
							content.thumbnailFileName = UnityWebRequest.UnEscapeURL(content.thumbnailFileName);
						}
					}
					foreach (var info in response.__dat.gimmickBrowser)
					{
						foreach (var content in info.gimmickBrowserContentList)
						{
							content.thumbnailFileName = UnityWebRequest.UnEscapeURL(content.thumbnailFileName);
						}
					}
					foreach (var info in response.__dat.gimmickImage)
					{
						foreach (var content in info.gimmickImageContentList)
						{
							content.fileName = UnityWebRequest.UnEscapeURL(content.fileName);
							content.thumbnailFileName = UnityWebRequest.UnEscapeURL(content.thumbnailFileName);
						}
					}
					foreach (var info in response.__dat.gimmickShareCamera)
					{
						foreach (var content in info.gimmickShareCameraContentList)
						{
							content.thumbnailFileName = UnityWebRequest.UnEscapeURL(content.thumbnailFileName);
						}
					}
					foreach (var info in response.__dat.gimmickPikeViewer)
					{
						foreach (var content in info.gimmickPikeViewerContentList)
						{
							content.fileName = UnityWebRequest.UnEscapeURL(content.fileName);
							content.thumbnailFileName = UnityWebRequest.UnEscapeURL(content.thumbnailFileName);
						}
					}

					// Fileではなくここで、キャッシュを更新する
					ShareContentManager.Instance.gimmickContentListResponseCache = response;
				}
			});

			// A reset message only resets the gimmick, though the list request above is still
			// sent. Otherwise gimmickType selects the action, and a value outside the enum matches
			// no case.
			ActionInfo info1 = JsonUtility.FromJson<ActionInfo>(json);

			if (info1.isReset)
			{
				IW_Bridge.Instance.BridgeGimmick.ResetThumbnailAction(info1.gimmickName, true);
				return;
			}
			switch((GimmickType)info1.gimmickType)
			{
				case GimmickType.Pdf:
					IW_Bridge.Instance.BridgeGimmick.SetThumbnailPdfAction(info1.gimmickName, info1.path, info1.isPdfDownload, info1.isPdfSync, info1.isPdfSyncAvailableToAllUsers, true);
					IW_Bridge.Instance.BridgeGimmick.SetOverridePDFInfo(info1.contentNumber, info1.gimmickName, info1.path, info1.fileName, info1.thumbnailNumber);
					break;
				case GimmickType.MovieOnDemand:
					IW_Bridge.Instance.BridgeGimmick.SetThumbnailMovieAction(GimmickType.MovieOnDemand, info1.gimmickName, info1.playMovieRange, info1.isMovieSync, info1.isMovieLoop, info1.isMovieAutoPlay, true);
					break;
				case GimmickType.MovieLive:
					// Live movies pass fixed true, false, true where the on-demand call passes the
					// sync, loop and auto-play flags, and false as the last argument where the
					// other calls pass true.
					IW_Bridge.Instance.BridgeGimmick.SetThumbnailMovieAction(GimmickType.MovieLive, info1.gimmickName, info1.playMovieRange, true, false, true, false);
					break;
				case GimmickType.Webview:
					IW_Bridge.Instance.BridgeGimmick.SetThumbnailWebviewAction(info1.gimmickName, info1.path, true);
					break;
				case GimmickType.Browser:
					IW_Bridge.Instance.BridgeGimmick.SetThumbnailBrowserAction(info1.gimmickName, info1.path, true);
					break;
				case GimmickType.Image:
					IW_Bridge.Instance.BridgeGimmick.SetThumbnailImageAction(info1.gimmickName, info1.path, info1.isImageFullScreen, info1.dispImageRange, true);
					break;
				case GimmickType.ShareCamera:
					IW_Bridge.Instance.BridgeGimmick.SetThumbnailShareCameraAction(info1.gimmickName, info1.playShareCameraRange, info1.shareCameraBitrate, info1.isAvailableToAllUsers, true);
					break;
				case GimmickType.PikeViewer:
					IW_Bridge.Instance.BridgeGimmick.SetThumbnailPikeViewerAction(info1.gimmickName, info1.path, info1.url, true);
					IW_Bridge.Instance.BridgeGimmick.SetOverridePDFInfo(info1.contentNumber, info1.gimmickName, info1.path, info1.fileName, info1.thumbnailNumber);
					break;
			}

			// The thumbnail is downloaded again only when the message names a thumbnail path; this
			// runs for every type, including one that matched no case.
			if (!string.IsNullOrEmpty(info1.thumbnailPath))
			{
				IW_BridgeGimmick.instance.RedownloadThumbnail(IW_BridgeGimmick.GetThumbnailURL(info1.thumbnailPath), info1.gimmickName);
			}
		}

		/// <summary>
		/// Waits one frame, then sets verticalNormalizedPosition to 0, which is the bottom of the
		/// scroll range.
		/// </summary>
		private IEnumerator ScrollBottom()
		{
			yield return null;
			scrollRect_.verticalNormalizedPosition = 0.0f;
		}
		/// <summary>
		/// The progress popup's close callback decides the outcome. isApplied is set only on an OK
		/// result, so an error or any other result shows the failure dialog. The request is built
		/// from curSettingInfo_ as it is now, with booleans sent as 0 or 1 and ranges as their raw
		/// text.
		/// </summary>
		private IEnumerator ApplySettings()
		{
			// 通信処理+UIの遅延表示させるための対策でコルーチン内部でウィンドウを生成
			bool isApplied = false;
			var bar = (PopupSquareProgress)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/Popup_SquareProgress", true, false);
			bar.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup15_1"),
						   Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup15_2"), false,
						   null, () =>
						   {
							   if (!isApplied)
							   {
								   var errorPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
								   errorPopup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup1_1"), "設定の反映に失敗しました。", null, null, true);
								   return;
							   }
							   var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
							   popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup2_1"),
												Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup3_1"), () =>
												{
													// 以前のギミック設定情報を保存する
													curSettingInfo_.isPrevInfo = true;
													// Saving the snapshot in the completion dialog's
													// callback makes IsSameSettingInfo compare against
													// the uploaded settings and lets a later type switch
													// restore them. isPrevInfo is set first so that the
													// copy carries it and the Reset button becomes
													// usable.
													prevSettingInfo_ = curSettingInfo_.DeepCopy();

													callbackerReset_.GetComponent<Button>().interactable = prevSettingInfo_.isPrevInfo;
												}, null, true);
						   });
			var userInfo = UserInfoManager.Instance.UserInfo;
			var roomId = RoomInfoManager.Instance.roomInfo.roomId;
			var reqData = GimmickContentUpdateContainer.GetRequestData(userInfo.DeviceInfo.password, userInfo.DeviceInfo.location, Convert.ToInt32(roomId),
																	  (int)curSettingInfo_.gimmickTypeInfo.gimmickType, ShareContentManager.Instance.curWatchGimmickName, curSettingInfo_.thumbnailInfo.fileName, curSettingInfo_.thumbnailInfo.fileBytes,
																	  curSettingInfo_.pdfInfo.fileName, curSettingInfo_.pdfInfo.fileBytes, Convert.ToInt32(curSettingInfo_.pdfInfo.isSave),
																	  curSettingInfo_.movieInfo.playUrl, Convert.ToInt32(curSettingInfo_.movieInfo.isLoop), Convert.ToInt32(curSettingInfo_.movieInfo.isSync), curSettingInfo_.movieInfo.playRange,
																	  curSettingInfo_.webviewInfo.openUrl, curSettingInfo_.browserInfo.openUrl,
																	  Convert.ToInt32(curSettingInfo_.imageInfo.isFullScreen), curSettingInfo_.imageInfo.fileName, curSettingInfo_.imageInfo.fileBytes, curSettingInfo_.imageInfo.dispImageRange,
																	  curSettingInfo_.shareCameraInfo.playRange, Convert.ToInt32(curSettingInfo_.shareCameraInfo.isAvailableToAllUsers), curSettingInfo_.shareCameraInfo.playBitrate,
																	  Convert.ToInt32(curSettingInfo_.movieInfo.isAutoPlay));

			// One frame passes before the request starts, so the progress popup can appear first.
			yield return null;

			WebRequestManager.Instance.StartRequest(GimmickContentUpdateContainer.URL, WebRequestManager.ReceiveType.Json, reqData,
			() =>
			{
				var response = GimmickContentUpdateContainer.GetResponse(WebRequestManager.Instance.JsonText);
				if (response.__bas.result == "OK")
				{
					// The progress popup always closes. Only an OK result shows the completion
					// dialog; any other result or an error shows a failure message.
					isApplied = true;
				}
				bar.Close();
			}, (i,container) =>
			{
				Debug.Log(string.Format("GimmickContentUpload　ErrCode: {0}", i.ToString()));
				// The error path also closes the progress popup; with isApplied still false, its
				// close callback shows the failure dialog.
				WebRequestManager.Instance.FailedNextRequest();
				bar.Close();
			});

		}
		/// <summary>
		/// The progress popup's close callback unregisters from the control stacker and closes this
		/// popup. The progress popup itself is closed only when the reset reply reports OK.
		/// </summary>
		private IEnumerator ResetSettings()
		{
			// 通信処理+UIの遅延表示させるための対策でコルーチン内部でウィンドウを生成
			var bar = (PopupSquareProgress)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/Popup_SquareProgress", true, false);
			bar.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup16_1"),
						   Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup16_2"), false,
						   null, () =>
						   {
							   MoveController.Instance.EnableControlStacker.Remove(nameof(GimmickSettingPopup));
							   Close();
						   });

			var roomId = RoomInfoManager.Instance.roomInfo.roomId;
			var reqData = GimmickContentResetContainer.GetRequestData(Convert.ToInt32(roomId), ShareContentManager.Instance.curWatchGimmickName);

			yield return null;

			WebRequestManager.Instance.StartRequest(GimmickContentResetContainer.URL, WebRequestManager.ReceiveType.Json, reqData,
			() =>
			{
				var response = GimmickContentResetContainer.GetResponse(WebRequestManager.Instance.JsonText);
				if (response.__bas.result == "OK")
				{
					bar.Close();
				}
			});

		}
	}
}
