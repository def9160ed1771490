/*
 * Shows a popup grid of selectable avatars, fills it from the server, the current event area or
 * the VRoid account depending on AppConfig, and passes the chosen cell to an OnSelectAvatar
 * callback. Initialize or Initialize2 must run first: each resets the grid, sets the OK label,
 * highlights a starting tab and registers an after-open handler, so loading starts only once the
 * open animation ends. Those handlers build NodeAvatarGridScrollData cells, and CollectVRoidAvatar
 * adds VRoid cells that start unavailable until batched properties pass the Max* limits in
 * IsAvailable. Tab methods switch which AvatarType the grid shows, clicks store the cell in
 * mSelectData, and Decision or Cancel hand it, or null, to the callback.
 */
using NORMEREL.ReuseScroll;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.Thumbnail;
using Delta.Network.WebRequest;
using Delta.Sound;
using Delta.Ui.Common;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using VRoidSDK;
using Delta.Avatar;
using Caldatra.VroidSdk.Api.DataModel;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// Derives from PopupBase; its afterOpenAnimationCallback drives loading and its Close ends a
	/// cancelled popup.
	/// </summary>
	public class PopupAvatarListView : PopupBase
	{
		#region Variables.
		/// <summary>
		/// Holds every cell; the tab methods filter it by AvatarType through TypeReset or
		/// TypeResetEmptyCheck, and OnDisable clears it.
		/// </summary>
		[SerializeField] private AvatarGridScrollView mGridScroll = null;
		/// <summary>
		/// Passed unchanged, with mSpecifiedType, to every mGridScroll.Initialize call as the
		/// starting position.
		/// </summary>
		[SerializeField] private int mSelectIndex;
		[SerializeField] private GridScrollView<NodeAvatar, NodeAvatarGridScrollData>.SpecifiedPositionType mSpecifiedType;
		/// <summary>
		/// Kept hidden until a list has reached the grid; each load path activates it after
		/// Initialize, or after the VRoid collection callback for Pike.
		/// </summary>
		[SerializeField] private GameObject mNodeParent = null;
		/// <summary>
		/// Indexed by AvatarTab values, so this array and avatarButtons must list the tabs in that
		/// enum's order and hold at least five entries.
		/// </summary>
		[SerializeField] private GameObject[] avatarTabs;
		[SerializeField] private Button[] avatarButtons;

		/// <summary>
		/// Indexed by SPRITE_TYPE: slot 0 is the highlighted tab look and slot 1 the normal look;
		/// EnableButtonImage does nothing when fewer than two entries are set.
		/// </summary>
		[SerializeField] private SPRITE_INFO[] sprInfo = null;

		[SerializeField] private Button OkButton;
		[SerializeField] private Text OkButtonText;
		/// <summary>
		/// Shows a localized message only when the VRoid or favorite tab finds no cells; the other
		/// tab methods and both Initialize methods clear it.
		/// </summary>
		[SerializeField] private Text EmptyAvatarText;

		#region CallbackDelegate
		public delegate void OnSelectAvatar(NodeAvatarGridScrollData data);
		/// <summary>
		/// Set by Initialize or Initialize2; receives the selected cell from Decision and null from
		/// Cancel.
		/// </summary>
		private OnSelectAvatar mEndCallback = null;
		#endregion

		/// <summary>
		/// Last clicked cell, written by OnClickNode, which every built cell uses as its
		/// mSelectCellDlg.
		/// </summary>
		public NodeAvatarGridScrollData mSelectData = null;

		/// <summary>
		/// Event area passed to Initialize2; OnAfterOpenAnimation2 reads its eventAvatarInfos
		/// instead of the room manager's current area.
		/// </summary>
		private EventAreaInfo eventAreaInfo_ = null;

		/// <summary>
		/// Order gives the indices into avatarTabs and avatarButtons.
		/// </summary>
		private enum AvatarTab
		{
			Preset,
			VRM,
			Area,
			VRoid,
			FavoriteVroid
		}

		// sprite_info.
		[System.Serializable]
		public class SPRITE_INFO
		{
			public string id = string.Empty;
			/// <summary>
			/// EnableButtonImage puts this sprite on the tab's Image and textColor on its child
			/// Text.
			/// </summary>
			public Sprite image = null;
			public Color textColor = Color.gray;
		}

		[System.Serializable]
		public enum SPRITE_TYPE : int
		{
			BTN_ENABLE,
			BTN_DISABLE,
			MAX_
		}

		/// <summary>
		/// Integer values matter: VRoid cells store (int)VRoid, (int)VRoidFavorite or
		/// (int)VRoidPreset in AvatarInfo.avatarType, and the literals 8 and 9 used for the VRC and
		/// default entries equal (int)Vrc and (int)DefaultAvatarCustom.
		/// </summary>
		public enum AvatarType
		{
			None,
			Preset,
			VRM,
			Area,
			VRoid,
			VRoidFavorite,
			VRoidDownloadLicense,
			VRoidPreset,
			Vrc,
			DefaultAvatarCustom,
			InvisibleAvatar
		}

		/// <summary>
		/// SetUITexts receives this array together with the label enum's names, so its slots follow
		/// that enum's order.
		/// </summary>
		[Core.Utility.EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_AVATARLISTVIEWPOPUP))]
		[SerializeField] private Text[] localizeTexts = null;

		/// <summary>
		/// Shown while VRoid lists load; each tab method sets it from the completion flag of the
		/// list it displays.
		/// </summary>
		[SerializeField] private GameObject loadingIcon = null;

		/// <summary>
		/// Completion flags for the three VRoid fetches; CollectVRoidAvatar clears them, each fetch
		/// sets its own on success or error, and the coroutine waits for all three.
		/// </summary>
		private bool finishedAvatarTypeVRoid;
		private bool finishedAvatarTypeVRoidFavorite;
		private bool finishedAvatarTypeVRoidPreset;

		/// <summary>
		/// Limits used by IsAvailable and shown by GetAvailableInfo; a model passes only when each
		/// value is at or under its limit, so 70000 triangles passes and 70001 fails, and the
		/// bounding box limit applies to each axis separately.
		/// </summary>
		private const int MaxPolygonCount               = 70000;
		private const float MaxBoundingBoxSize          = 2.5f;
		private const int MaxMeshCount                  = 16;
		private const int MaxPrimitiveCount             = 32;
		private const int MaxMaterialCount              = 16;
		private const int MaxTextureCount               = 16;
		private const int MaxJointCount                 = 200;
		private const int MaxMeshPrimitiveMorphCount    = 128;
		#endregion

		#region Unityメッセージ.
		#endregion

		#region Public Function.
		/// <summary>
		/// 初期化.
		/// </summary>
		/// <param name="endFunc">終了時コールバック.</param>
		public void Initialize(PopupAvatarListView.OnSelectAvatar endFunc = null)
		{
			// Both Initialize variants differ only in the OK label key, which tab is highlighted
			// and visible, and which after-open handler loads the list.
			Core.Utility.Singleton<Core.Language.LocalizeTextManager>.Instance.SetUITexts(transform, this.localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_AVATARLISTVIEWPOPUP)));

			this.mEndCallback = endFunc;
			// Drops cells left from an earlier opening so the after-open handler starts from an
			// empty grid.
			this.mGridScroll.Clear();
			// OK stays off until EnableOkButton is called.
			this.DisableOkButton();

			this.OkButtonText.text = Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_1_1");
			this.EmptyAvatarText.text = "";

			// サムネイルのリクエスト数を上げる
			ThumbnailManager.Instance.SetRequestMax(3);

			// Loading is deferred to OnAfterOpenAnimation, which PopupBase runs after the open
			// animation.
			this.afterOpenAnimationCallback = this.OnAfterOpenAnimation;

			// テストタブの非表示
			foreach (GameObject avatarTab in avatarTabs)
			{
				avatarTab.SetActive(false);
			}

			// Without VRoid every tab stays hidden and only the list built after opening is shown.
			if (AppConfig.VRoidEnabled)
			{
				// ボタン画像変更
				EnableButtonImage(avatarButtons[(int)AvatarTab.Preset]);
				// If the Preset tab carries a UiColliderUnityEvent, its button is switched on as
				// well.
				UiColliderUnityEvent uiVirtual = avatarTabs[(int)AvatarTab.Preset].GetComponent<UiColliderUnityEvent>();
				if (uiVirtual)
				{
					uiVirtual.SwitchButtonEnabled(true);
				}

				// ボタン無効
				foreach (Button button in avatarButtons)
				{
					// Runs after EnableButtonImage, which sets interactable back to true on
					// buttons that have a Text child, so this order leaves every tab button
					// non-interactable.
					button.interactable = false;
				}

				// Activating the VRoid tab's parent shows the tab row; Preset, VRoid and favorite
				// tabs become visible while Area stays hidden.
				avatarTabs[(int)AvatarTab.VRoid].transform.parent.gameObject.SetActive(true);
				avatarTabs[(int)AvatarTab.Preset].SetActive(true);
				avatarTabs[(int)AvatarTab.Area].SetActive(false);
				avatarTabs[(int)AvatarTab.VRoid].SetActive(true);
				avatarTabs[(int)AvatarTab.FavoriteVroid].SetActive(true);
			}

		}

		public void Initialize2(EventAreaInfo eventAreaInfo, PopupAvatarListView.OnSelectAvatar endFunc = null)
		{
			Core.Utility.Singleton<Core.Language.LocalizeTextManager>.Instance.SetUITexts(transform, this.localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_AVATARLISTVIEWPOPUP)));

			// Precondition: eventAreaInfo must not be null, since the log call below and
			// OnAfterOpenAnimation2 both dereference it.
			this.eventAreaInfo_ = eventAreaInfo;

			Debug.Log(this.eventAreaInfo_.id);

			this.mEndCallback = endFunc;
			this.mGridScroll.Clear();
			this.DisableOkButton();

			this.OkButtonText.text = Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_2_1");
			this.EmptyAvatarText.text = "";

			// サムネイルのリクエスト数を上げる
			ThumbnailManager.Instance.SetRequestMax(3);

			// The second handler builds the list from eventAreaInfo_ rather than from
			// RoomInfoManager.
			this.afterOpenAnimationCallback = this.OnAfterOpenAnimation2;

			// テストタブの非表示
			foreach (GameObject avatarTab in avatarTabs)
			{
				avatarTab.SetActive(false);
			}

			if (AppConfig.VRoidEnabled)
			{
				// ボタン画像変更
				EnableButtonImage(avatarButtons[(int)AvatarTab.Area]);
				UiColliderUnityEvent uiVirtual = avatarTabs[(int)AvatarTab.Area].GetComponent<UiColliderUnityEvent>();
				if (uiVirtual)
				{
					uiVirtual.SwitchButtonEnabled(true);
				}

				// ボタン無効
				foreach (Button button in avatarButtons)
				{
					button.interactable = false;
				}

				avatarTabs[(int)AvatarTab.VRoid].transform.parent.gameObject.SetActive(true);
				avatarTabs[(int)AvatarTab.Preset].SetActive(false);
				avatarTabs[(int)AvatarTab.Area].SetActive(true);
				avatarTabs[(int)AvatarTab.VRoid].SetActive(true);
				avatarTabs[(int)AvatarTab.FavoriteVroid].SetActive(true);

			}

		}


		/// <summary>
		/// 開閉アニメーション終了後に呼ばれるコールバック.
		/// </summary>
		private void OnAfterOpenAnimation()
		{
			// WebRTC loads the account's avatars from the server and Ticket builds the list from
			// the current event area; any other flow type leaves the grid empty.
			if (AppConfig.flowType == AppConfig.FlowType.WebRTC)
			{
				// ユーザーアバターリスト取得
				BaseRequestData requestData = MyAvatarListContainer.GetRequestData();
				// Set before the request starts; the OK branch of the response clears it.
				WebRequestManager.Instance.NowLoading = true;

				WebRequestManager.Instance.StartRequest("my/avatar_list", WebRequestManager.ReceiveType.Json, requestData,
				() =>
				{

					// アバターデータ作成
					List<NodeAvatarGridScrollData> avatarDataList = new List<NodeAvatarGridScrollData>();
					// Ids count from 0 across uploaded, bought and public avatars in that order;
					// with 2 uploaded, 1 bought and 3 public they get 0-1, 2 and 3-5.
					uint id = 0;

					AvatarResponse response = MyAvatarListContainer.GetResponse(WebRequestManager.Instance.JsonText);
					// Any result other than OK shows an API error popup and never initializes the
					// grid.
					if (response.__bas.result == "OK")
					{
						foreach (AvatarInfo avatarInfo in response.__dat.uploadAvatars)
						{
							NodeAvatarGridScrollData cell = new NodeAvatarGridScrollData();
							cell.avatarInfo = avatarInfo;
							cell.id = id++;

							// Uploaded and bought avatars both go under the VRM tab.
							cell.avatarType = AvatarType.VRM;

							cell.mSelectCellDlg = OnClickNode;
							avatarDataList.Add(cell);
						}

						foreach (AvatarInfo avatarInfo in response.__dat.boughtAvatars)
						{
							NodeAvatarGridScrollData cell = new NodeAvatarGridScrollData();
							cell.avatarInfo = avatarInfo;
							cell.id = id++;

							cell.avatarType = AvatarType.VRM;

							cell.mSelectCellDlg = OnClickNode;
							avatarDataList.Add(cell);
						}

						foreach (AvatarInfo avatarInfo in response.__dat.publicAvatars)
						{
							// Entries with this binaryCode are left out of the public list; the
							// Ticket path adds them back as InvisibleAvatar only for Edu
							// maintenance accounts.
							if (avatarInfo.binaryCode == "avt_99999999-9999-9999-9999-999999999999")
							{
								continue;
							}

							NodeAvatarGridScrollData cell = new NodeAvatarGridScrollData();
							cell.avatarInfo = avatarInfo;
							cell.id = id++;

							cell.avatarType = AvatarType.Preset;

							cell.mSelectCellDlg = OnClickNode;
							avatarDataList.Add(cell);
						}


						mGridScroll.Initialize(avatarDataList, mSelectIndex, this.mSpecifiedType);
						mNodeParent.SetActive(true);

						WebRequestManager.Instance.NowLoading = false;
					}
					else
					{
						ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
					}

				},
				null
				);

				// Started right after StartRequest returns, without waiting for the avatar list
				// response; the null callback means nothing extra runs when the VRoid lists
				// finish.
				this.StartCoroutine(this.CollectVRoidAvatar(null));
			}
			else if(AppConfig.flowType == AppConfig.FlowType.Ticket)
			{
				// Reads the current event area from RoomInfoManager; with no manager or no area
				// the method returns and the grid stays empty and hidden.
				RoomInfoManager roomInfoManager = Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance;
				EventAreaInfo nowEventInfo = null;
				if (roomInfoManager != null)
				{
					nowEventInfo = roomInfoManager._nowEventAreaInfo;
				}

				if (nowEventInfo == null)
				{
					return;
				}

				// 教育アプリの場合
				if (AppConfig.projectId == AppConfig.ProjectId.Edu
					|| AppConfig.projectId == AppConfig.ProjectId.Life
					|| AppConfig.projectId == AppConfig.ProjectId.Chemistry)
				{
					// アバターデータ作成
					List<NodeAvatarGridScrollData> avatarDataList = new List<NodeAvatarGridScrollData>();
					// Cell order is default avatar, created VRC avatar, area avatars, then
					// invisible avatars, with ids counting from 0 in that order.
					uint id = 0;

					// デフォルトアバターを追加.
					if (AppConfig.DefaultAvatarEnabled == true)
					{
						NodeAvatarGridScrollData avatardata = new NodeAvatarGridScrollData();
						AvatarInfo avatarInfo = new AvatarInfo();
						avatarInfo.binaryName = "デフォルトアバター";
						avatarInfo.binaryCode = "";
						// 9 equals (int)AvatarType.DefaultAvatarCustom; this entry has an empty
						// binaryCode.
						avatarInfo.avatarType = 9;
						avatardata.avatarInfo = avatarInfo;
						avatardata.id = id++;

						avatardata.avatarType = AvatarType.DefaultAvatarCustom;

						avatardata.mSelectCellDlg = OnClickNode;
						avatarDataList.Add(avatardata);
					}

					// VRCアバターを選択肢に追加.
					if (UserInfoManager.Instance.AvatarInfo.CreatedVrcAvatarInfo != null)
					{
						NodeAvatarGridScrollData avatardata = new NodeAvatarGridScrollData();
						AvatarInfo avatarInfo = new AvatarInfo();
						avatarInfo.binaryName = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_vrc_create_menu_avatar_name");
						avatarInfo.binaryCode = UserInfoManager.Instance.AvatarInfo.CreatedVrcAvatarInfo.RelationId;
						avatarInfo.avatarType = 8;
						avatardata.avatarInfo = avatarInfo;
						avatardata.id = id++;

						avatardata.avatarType = AvatarType.Vrc;

						avatardata.mSelectCellDlg = OnClickNode;
						avatarDataList.Add(avatardata);
					}

					foreach (EventAvatarInfo eventAvatarInfo in nowEventInfo.eventAvatarInfos)
					{
						// The hidden entry is skipped here and handled by the maintenance-only
						// pass below.
						if (eventAvatarInfo.binaryCode == "avt_99999999-9999-9999-9999-999999999999")
						{
							continue;
						}

						NodeAvatarGridScrollData avatardata = new NodeAvatarGridScrollData();
						AvatarInfo avatarInfo = new AvatarInfo();
						avatarInfo.binaryName = eventAvatarInfo.name;
						avatarInfo.binaryCode = eventAvatarInfo.binaryCode;
						avatarInfo.binaryPath = eventAvatarInfo.binaryPath;
						avatarInfo.binaryVersion = eventAvatarInfo.binaryVersion;
						// Event avatar fields are copied into a new AvatarInfo, the type every
						// cell carries and Decision stores.
						avatarInfo.characterId = eventAvatarInfo.characterId.ToString();
						avatarInfo.created = eventAvatarInfo.created;
						avatarInfo.modified = eventAvatarInfo.modified;
						avatarInfo.publicEnded = eventAvatarInfo.publicEnded;
						avatarInfo.publicGrade = eventAvatarInfo.publicGrade;
						avatarInfo.publicStarted = eventAvatarInfo.publicStarted;
						avatarInfo.isOfficialAvatar = eventAvatarInfo.isOfficialAvatar;
						avatarInfo.isCanMove = eventAvatarInfo.isCanMove;
						avatarInfo.isCanJump = eventAvatarInfo.isCanJump;
						avatarInfo.isCanRotate = eventAvatarInfo.isCanRotate;
						avatardata.avatarInfo = avatarInfo;
						avatardata.id = id++;

						avatardata.avatarType = AvatarType.Area;

						avatardata.mSelectCellDlg = OnClickNode;
						avatarDataList.Add(avatardata);
					}

					// 教育メンテナンスアカウントなら不可視アバターを追加.
					if (AppConfig.projectId == AppConfig.ProjectId.Edu && UserInfoManager.Instance.UserInfo.LoginInfo.isMaintenanceAccount == true)
					{
						foreach (EventAvatarInfo eventAvatarInfo in nowEventInfo.eventAvatarInfos)
						{
							if (eventAvatarInfo.binaryCode != "avt_99999999-9999-9999-9999-999999999999")
							{
								continue;
							}

							NodeAvatarGridScrollData avatardata = new NodeAvatarGridScrollData();
							AvatarInfo avatarInfo = new AvatarInfo();
							avatarInfo.binaryName = eventAvatarInfo.name;
							avatarInfo.binaryCode = eventAvatarInfo.binaryCode;
							avatarInfo.binaryPath = eventAvatarInfo.binaryPath;
							avatarInfo.binaryVersion = eventAvatarInfo.binaryVersion;
							avatarInfo.characterId = eventAvatarInfo.characterId.ToString();
							avatarInfo.created = eventAvatarInfo.created;
							avatarInfo.modified = eventAvatarInfo.modified;
							avatarInfo.publicEnded = eventAvatarInfo.publicEnded;
							avatarInfo.publicGrade = eventAvatarInfo.publicGrade;
							avatarInfo.publicStarted = eventAvatarInfo.publicStarted;
							avatarInfo.isOfficialAvatar = eventAvatarInfo.isOfficialAvatar;
							avatardata.avatarInfo = avatarInfo;
							avatardata.id = id++;

							avatardata.avatarType = AvatarType.InvisibleAvatar;

							avatardata.mSelectCellDlg = OnClickNode;
							avatarDataList.Add(avatardata);
						}
					}

					mGridScroll.Initialize(avatarDataList, mSelectIndex, this.mSpecifiedType);
					mNodeParent.SetActive(true);

					// Runs without a callback; VRoid cells are added to the grid already
					// initialized above.
					this.StartCoroutine(this.CollectVRoidAvatar(null));

				}
				// 教育以外アプリの場合
				else if (AppConfig.projectId == AppConfig.ProjectId.Pike)
				{
					// アバターデータ作成
					List<NodeAvatarGridScrollData> avatarDataList = new List<NodeAvatarGridScrollData>();
					// Pike starts with an empty grid; all its cells come from CollectVRoidAvatar,
					// and the grid is shown only after every VRoid batch has been checked.
					mGridScroll.Initialize(avatarDataList, mSelectIndex, this.mSpecifiedType);

					this.StartCoroutine(this.CollectVRoidAvatar(() =>
					{
						mNodeParent.SetActive(true);

						// With no type chosen yet the Preset tab is applied; otherwise the current
						// type is applied again and OK is disabled.
						if (this.mGridScroll.currentAvatarType == AvatarType.None)
						{
							this.PresetList();
						}
						else
						{
							this.DisableOkButton();
							this.mGridScroll.TypeReset(this.mGridScroll.currentAvatarType);
						}
					}));
				}

			}
		}

		/// <summary>
		/// 開閉アニメーション終了後に呼ばれるコールバック.
		/// </summary>
		private void OnAfterOpenAnimation2()
		{
			//教育アプリの場合
			if (AppConfig.projectId == AppConfig.ProjectId.Edu
				|| AppConfig.projectId == AppConfig.ProjectId.Life
				|| AppConfig.projectId == AppConfig.ProjectId.Chemistry)
			{
				// アバターデータ作成
				List<NodeAvatarGridScrollData> avatarDataList = new List<NodeAvatarGridScrollData>();
				// Same list as the Ticket path of OnAfterOpenAnimation but read from
				// eventAreaInfo_, with no flow-type check and no VRoid collection for these
				// project ids.
				uint id = 0;

				// デフォルトアバターを追加.
				if (AppConfig.DefaultAvatarEnabled == true)
				{
					NodeAvatarGridScrollData avatardata = new NodeAvatarGridScrollData();
					AvatarInfo avatarInfo = new AvatarInfo();
					avatarInfo.binaryName = "デフォルトアバター";
					avatarInfo.binaryCode = "";
					avatarInfo.avatarType = 9;
					avatardata.avatarInfo = avatarInfo;
					avatardata.id = id++;

					avatardata.avatarType = AvatarType.DefaultAvatarCustom;

					avatardata.mSelectCellDlg = OnClickNode;
					avatarDataList.Add(avatardata);
				}

				// VRCアバターを選択肢に追加.
				if (UserInfoManager.Instance.AvatarInfo.CreatedVrcAvatarInfo != null)
				{
					NodeAvatarGridScrollData avatardata = new NodeAvatarGridScrollData();
					AvatarInfo avatarInfo = new AvatarInfo();
					avatarInfo.binaryName = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_vrc_create_menu_avatar_name");
					avatarInfo.binaryCode = UserInfoManager.Instance.AvatarInfo.CreatedVrcAvatarInfo.RelationId;
					avatarInfo.avatarType = 8;
					avatardata.avatarInfo = avatarInfo;
					avatardata.id = id++;

					avatardata.avatarType = AvatarType.Vrc;

					avatardata.mSelectCellDlg = OnClickNode;
					avatarDataList.Add(avatardata);
				}

				// An empty eventAvatarInfos leaves only the default and VRC entries.
				foreach (EventAvatarInfo eventAvatarInfo in eventAreaInfo_.eventAvatarInfos)
				{
					if (eventAvatarInfo.binaryCode == "avt_99999999-9999-9999-9999-999999999999")
					{
						continue;
					}

					NodeAvatarGridScrollData avatardata = new NodeAvatarGridScrollData();
					AvatarInfo avatarInfo = new AvatarInfo();
					avatarInfo.binaryName = eventAvatarInfo.name;
					avatarInfo.binaryCode = eventAvatarInfo.binaryCode;
					avatarInfo.binaryPath = eventAvatarInfo.binaryPath;
					avatarInfo.binaryVersion = eventAvatarInfo.binaryVersion;
					avatarInfo.characterId = eventAvatarInfo.characterId.ToString();
					avatarInfo.created = eventAvatarInfo.created;
					avatarInfo.modified = eventAvatarInfo.modified;
					avatarInfo.publicEnded = eventAvatarInfo.publicEnded;
					avatarInfo.publicGrade = eventAvatarInfo.publicGrade;
					avatarInfo.publicStarted = eventAvatarInfo.publicStarted;
					avatarInfo.isOfficialAvatar = eventAvatarInfo.isOfficialAvatar;
					avatarInfo.isCanMove = eventAvatarInfo.isCanMove;
					avatarInfo.isCanJump = eventAvatarInfo.isCanJump;
					avatarInfo.isCanRotate = eventAvatarInfo.isCanRotate;
					avatardata.avatarInfo = avatarInfo;
					avatardata.id = id++;

					avatardata.avatarType = AvatarType.Area;

					avatardata.mSelectCellDlg = OnClickNode;
					avatarDataList.Add(avatardata);
				}

				// 教育メンテナンスアカウントなら不可視アバターを追加.
				if (AppConfig.projectId == AppConfig.ProjectId.Edu && UserInfoManager.Instance.UserInfo.LoginInfo.isMaintenanceAccount == true)
				{
					foreach (EventAvatarInfo eventAvatarInfo in eventAreaInfo_.eventAvatarInfos)
					{
						if (eventAvatarInfo.binaryCode != "avt_99999999-9999-9999-9999-999999999999")
						{
							continue;
						}

						NodeAvatarGridScrollData avatardata = new NodeAvatarGridScrollData();
						AvatarInfo avatarInfo = new AvatarInfo();
						avatarInfo.binaryName = eventAvatarInfo.name;
						avatarInfo.binaryCode = eventAvatarInfo.binaryCode;
						avatarInfo.binaryPath = eventAvatarInfo.binaryPath;
						avatarInfo.binaryVersion = eventAvatarInfo.binaryVersion;
						avatarInfo.characterId = eventAvatarInfo.characterId.ToString();
						avatarInfo.created = eventAvatarInfo.created;
						avatarInfo.modified = eventAvatarInfo.modified;
						avatarInfo.publicEnded = eventAvatarInfo.publicEnded;
						avatarInfo.publicGrade = eventAvatarInfo.publicGrade;
						avatarInfo.publicStarted = eventAvatarInfo.publicStarted;
						avatarInfo.isOfficialAvatar = eventAvatarInfo.isOfficialAvatar;
						avatardata.avatarInfo = avatarInfo;
						avatardata.id = id++;

						avatardata.avatarType = AvatarType.InvisibleAvatar;

						avatardata.mSelectCellDlg = OnClickNode;
						avatarDataList.Add(avatardata);
					}
				}

				mGridScroll.Initialize(avatarDataList, mSelectIndex, this.mSpecifiedType);
				mNodeParent.SetActive(true);
			}
			// 教育以外アプリの場合
			else if (AppConfig.projectId == AppConfig.ProjectId.Pike)
			{
				// アバターデータ作成
				List<NodeAvatarGridScrollData> avatarDataList = new List<NodeAvatarGridScrollData>();
				// Like the Pike path of OnAfterOpenAnimation, but the first tab applied is
				// AreaList, which for Pike also shows the VRoidPreset cells.
				mGridScroll.Initialize(avatarDataList, mSelectIndex, this.mSpecifiedType);

				this.StartCoroutine(this.CollectVRoidAvatar(() =>
				{
					mNodeParent.SetActive(true);

					if (this.mGridScroll.currentAvatarType == AvatarType.None)
					{
						this.AreaList();
					}
					else
					{
						this.DisableOkButton();
						this.mGridScroll.TypeReset(this.mGridScroll.currentAvatarType);
					}
				}));
			}
		}

		/// <summary>
		/// When VRoid is enabled, fetches the account's models, hearted models and preset models,
		/// adds them as unavailable cells, then requests optimized properties in batches and sets
		/// each cell's available flag through IsAvailable; callback runs at the end in every case,
		/// and at once when VRoid is disabled.
		/// </summary>
		private IEnumerator CollectVRoidAvatar(System.Action callback)
		{
			if (AppConfig.VRoidEnabled)
			{
				// Set by the first failing request so only one message reaches SetErrorMessage; it
				// also stops the batch loop.
				bool isRequestedErrorMessage = false;

				// トークン取得中に使用不可にする。
				this.finishedAvatarTypeVRoid = false;
				this.finishedAvatarTypeVRoidFavorite = false;
				this.finishedAvatarTypeVRoidPreset = false;

				List<string> characterModelIds = new List<string>();
				// VRoid ids start at 100, above the 0-based ids of the other lists while those
				// stay under 100 entries.
				uint id = 100;
				// Shared by all three fetch callbacks, so each AddDatas call receives every cell
				// collected so far, and the batch step searches all of them.
				List<NodeAvatarGridScrollData> dataList = new List<NodeAvatarGridScrollData>();
				this.loadingIcon.SetActive(true);
				// The fetches start only from the logged-in callback; the other callback does
				// nothing.
				VRoidLoader.Instance.CheckLogin(
					(_r) =>
					{

					},
					(account) =>
					{
						// アカウントが保持している CharacterModel を取得する
						VRoidLoader.Instance.GetAccountCharacterModels(
							(characterModels, f) =>
							{
								foreach (CharacterModel model in characterModels)
								{
									NodeAvatarGridScrollData avatardata = new NodeAvatarGridScrollData();
									avatardata.avatarInfo = new AvatarInfo();
									avatardata.avatarInfo.characterId = model.id;
									avatardata.avatarInfo.binaryName = model.character.name;
									avatardata.avatarInfo.binaryPath = model.portrait_image.sq150.url;
									avatardata.avatarInfo.avatarType = (int)AvatarType.VRoid;
									avatardata.id = id++;
									avatardata.avatarType = AvatarType.VRoid;
									avatardata.mSelectCellDlg = OnClickNode;
									// Each VRoid cell starts unavailable; only the batch property
									// step can set available to true.
									avatardata.available = false;
									avatardata.characterModel = model;
									// Per-model property request; on error the cell gets an empty
									// property, and a later batch result with the same id replaces
									// either value.
									VRoidLoader.Instance.GetCharacterModelProperty(model, (property) =>
									{
										avatardata.characterModelProperty = property;
									},
									(e) =>
									{
										avatardata.characterModelProperty = new Caldatra.VroidSdk.Api.DataModel.CharacterModelProperty();
									});
									dataList.Add(avatardata);
									characterModelIds.Add(model.id);
									this.LogModelInfo(model);

								}

								this.mGridScroll.AddDatas(dataList);

								// 処理が終了した事を知らせる。
								this.finishedAvatarTypeVRoid = true;
							},
							(errorFormat) =>
							{
								Debug.LogError("ERROR:GetAccountCharacterModels()");

								if (!isRequestedErrorMessage)
								{
									isRequestedErrorMessage = true;
									VRoidLoader.Instance.SetErrorMessage(errorFormat.message);
								}

								// トークン取得に失敗＝VRoidAPI取得不可の為、処理終了
								this.finishedAvatarTypeVRoid = true;
							});

						// サンプルアプリを使用して、アカウントが favorite した CharacterModel を取得する
						VRoidLoader.Instance.GetHearts(
							(characterModels, f) =>
							{
								foreach (CharacterModel model in characterModels)
								{
									NodeAvatarGridScrollData avatardata = new NodeAvatarGridScrollData();
									avatardata.avatarInfo = new AvatarInfo();
									avatardata.avatarInfo.characterId = model.id;
									avatardata.avatarInfo.binaryName = model.character.name;
									avatardata.avatarInfo.binaryPath = model.portrait_image.sq150.url;
									avatardata.avatarInfo.avatarType = (int)AvatarType.VRoidFavorite;
									avatardata.id = id++;
									avatardata.avatarType = AvatarType.VRoidFavorite;
									avatardata.mSelectCellDlg = OnClickNode;
									avatardata.available = false;
									avatardata.characterModel = model;
									VRoidLoader.Instance.GetCharacterModelProperty(model, (property) =>
									{
										avatardata.characterModelProperty = property;
									},
									(e) =>
									{
										avatardata.characterModelProperty = new Caldatra.VroidSdk.Api.DataModel.CharacterModelProperty();
									});
									dataList.Add(avatardata);
									characterModelIds.Add(model.id);
									this.LogModelInfo(model);

								}

								this.mGridScroll.AddDatas(dataList);

								// 処理が終了した事を知らせる。
								this.finishedAvatarTypeVRoidFavorite = true;
							},
							(errorFormat) =>
							{
								Debug.LogError("ERROR:GetHearts()");

								if (!isRequestedErrorMessage)
								{
									isRequestedErrorMessage = true;
									VRoidLoader.Instance.SetErrorMessage(errorFormat.message);
								}

								// トークン取得に失敗＝VRoidAPI取得不可の為、処理終了
								this.finishedAvatarTypeVRoidFavorite = true;
							});
						// サンプルアプリを使用して、アカウントが ネコッと用に作成したプリセットを取得する
						VRoidLoader.Instance.GetZalvivexPresetCharacterModels(
							(characterModels, f) =>
							{
								foreach (CharacterModel model in characterModels)
								{
									NodeAvatarGridScrollData avatardata = new NodeAvatarGridScrollData();
									avatardata.avatarInfo = new AvatarInfo();
									avatardata.avatarInfo.characterId = model.id;
									avatardata.avatarInfo.binaryName = model.character.name;
									avatardata.avatarInfo.binaryPath = model.portrait_image.sq150.url;
									avatardata.avatarInfo.avatarType = (int)AvatarType.VRoidPreset;
									avatardata.id = id++;
									avatardata.avatarType = AvatarType.VRoidPreset;
									avatardata.mSelectCellDlg = OnClickNode;
									avatardata.available = false;
									avatardata.characterModel = model;
									VRoidLoader.Instance.GetCharacterModelProperty(model, (property) =>
									{
										avatardata.characterModelProperty = property;
									},
									(e) =>
									{
										avatardata.characterModelProperty = new Caldatra.VroidSdk.Api.DataModel.CharacterModelProperty();
									});
									dataList.Add(avatardata);
									characterModelIds.Add(model.id);
									this.LogModelInfo(model);

								}

								this.mGridScroll.AddDatas(dataList);

								// 処理が終了した事を知らせる。
								this.finishedAvatarTypeVRoidPreset = true;
							},
							(errorFormat) =>
							{
								Debug.LogError(errorFormat.message);

								if (!isRequestedErrorMessage)
								{
									isRequestedErrorMessage = true;
									VRoidLoader.Instance.SetErrorMessage(errorFormat.message);
								}

								// トークン取得に失敗＝VRoidAPI取得不可の為、処理終了
								this.finishedAvatarTypeVRoidPreset = true;
							});
					});

				// Waits one frame at a time until each of the three fetches has reported success
				// or error.
				while (true)
				{
					if (this.finishedAvatarTypeVRoid && this.finishedAvatarTypeVRoidFavorite && this.finishedAvatarTypeVRoidPreset)
					{
						break;
					}
					yield return null;
				}

				// Sends ids in chunks of 100, so 250 ids go as 100, 100 and 50, and the fourth
				// pass finds none and ends; any failed request also ends the loop.
				int characterModelIdIndex = 0;
				List<string> tempCharacterModelIds = new List<string>();
				while (!isRequestedErrorMessage)
				{
					tempCharacterModelIds.Clear();
					for (int i = 0; i < 100; i++)
					{
						if (characterModelIds.Count <= characterModelIdIndex)
						{
							break;
						}
						tempCharacterModelIds.Add(characterModelIds[characterModelIdIndex++]);
					}

					if (tempCharacterModelIds.Count == 0)
					{
						break;
					}

					// Reset for each batch and set by both callbacks, so the wait below ends on
					// success and on failure alike.
					bool isGotOptimizedCharacterModelsProperties = false;
					VRoidLoader.Instance.PostCharacterModelsOptimizedPropertiesBatch(tempCharacterModelIds, (characterModelPropertys) =>
					{
						isGotOptimizedCharacterModelsProperties = true;
						// Matches each returned property to its cell by model id; cells outside
						// this batch find no match and keep their values.
						foreach(NodeAvatarGridScrollData data in dataList)
						{
							foreach(CharacterModelProperty property in characterModelPropertys)
							{
								if(property.id == data.characterModel.id)
								{
									data.characterModelProperty = property;
									data.available = IsAvailable(data.characterModel, property);
									break;
								}
							}
						}

					},
					(errorFormat) =>
					{
						Debug.LogError(errorFormat.message);

						if (!isRequestedErrorMessage)
						{
							isRequestedErrorMessage = true;
							VRoidLoader.Instance.SetErrorMessage(errorFormat.message);
						}

						// トークン取得に失敗＝VRoidAPI取得不可の為、処理終了
						isGotOptimizedCharacterModelsProperties = true;
					});
					while (!isGotOptimizedCharacterModelsProperties)
					{
						yield return null;
					}
				}
			}

			// Reached when the batch loop ends, whether by success or failure, or at once when
			// VRoid is disabled.
			callback?.Invoke();
		}

		/// <summary>
		/// Logs the latest version's counts as one multi-line message; a null file size, compressed
		/// size or conversion state is printed as null.
		/// </summary>
		private void LogModelInfo(Caldatra.VroidSdk.Api.DataModel.CharacterModel model)
		{
			string info = "";
			info += string.Format("character.name={0}\n", model.character.name);
			info += string.Format("triangle_count={0}\n", model.latest_character_model_version.triangle_count);
			info += string.Format("mesh_count={0}\n", model.latest_character_model_version.mesh_count);
			info += string.Format("mesh_primitive_count={0}\n", model.latest_character_model_version.mesh_primitive_count);
			info += string.Format("mesh_primitive_morph_count={0}\n", model.latest_character_model_version.mesh_primitive_morph_count);
			info += string.Format("joint_count={0}\n", model.latest_character_model_version.joint_count);
			info += string.Format("material_count={0}\n", model.latest_character_model_version.material_count);
			info += string.Format("texture_count={0}\n", model.latest_character_model_version.texture_count);
			if(model.latest_character_model_version.original_file_size != null)
			{
				info += string.Format("original_file_size={0}\n", model.latest_character_model_version.original_file_size);
			}
			else
			{
				info += string.Format("original_file_size=null\n");
				
			}
			if (model.latest_character_model_version.original_file_compressed_file_size != null)
			{
				info += string.Format("original_file_compressed_file_size={0}\n", model.latest_character_model_version.original_file_compressed_file_size);
			}
			else
			{
				info += string.Format("original_file_compressed_file_size=null\n");

			}
			if (model.latest_character_model_version.conversion_state != null)
			{
				CharacterModelVersion characterModelVersion = model.latest_character_model_version;
				info += string.Format("conversion_state={0}", characterModelVersion.conversion_state.current_state);
			}
			else
			{
				info += string.Format("conversion_state=null");
			}
			Debug.Log(info);
		}


		/// <summary>
		/// プリセットリストの表示.
		/// </summary>
		public void PresetList()
		{
			//教育アプリの場合
			if (AppConfig.projectId == AppConfig.ProjectId.Edu
				|| AppConfig.projectId == AppConfig.ProjectId.Life
				|| AppConfig.projectId == AppConfig.ProjectId.Chemistry)
			{
				// Edu, Life and Chemistry show Preset cells, Pike shows VRoidPreset cells, and
				// other project ids leave the grid's type as it was.
				mGridScroll.TypeReset(AvatarType.Preset);
			}
			// 教育以外アプリの場合
			else if (AppConfig.projectId == AppConfig.ProjectId.Pike)
			{
				mGridScroll.TypeReset(AvatarType.VRoidPreset);
			}

			this.EmptyAvatarText.text = "";
			EnableButtonImage(avatarButtons[(int)AvatarTab.Preset]);

			// The spinner stays on until the preset fetch has finished.
			this.loadingIcon.SetActive(!this.finishedAvatarTypeVRoidPreset);
		}

		/// <summary>
		/// VRMリストの表示.
		/// </summary>
		public void VRMList()
		{
			DisableOkButton();

			// VRM cells are created only by the WebRTC path of OnAfterOpenAnimation.
			mGridScroll.TypeReset(AvatarType.VRM);

			this.EmptyAvatarText.text = "";
			EnableButtonImage(avatarButtons[(int)AvatarTab.VRM]);
		}


		/// <summary>
		/// エリアアバターリストの表示.
		/// </summary>
		public void AreaList()
		{
			DisableOkButton();


			//教育アプリの場合
			if (AppConfig.projectId == AppConfig.ProjectId.Edu
				|| AppConfig.projectId == AppConfig.ProjectId.Life
				|| AppConfig.projectId == AppConfig.ProjectId.Chemistry)
			{
				mGridScroll.TypeReset(AvatarType.Area);
			}
			// 教育以外アプリの場合
			else if (AppConfig.projectId == AppConfig.ProjectId.Pike)
			{
				// Pike never builds Area cells, so this tab shows VRoidPreset for it.
				mGridScroll.TypeReset(AvatarType.VRoidPreset);
			}

			EmptyAvatarText.text = "";
			EnableButtonImage(avatarButtons[(int)AvatarTab.Area]);

			// Follows the preset flag because that is the list Pike shows on this tab.
			this.loadingIcon.SetActive(!this.finishedAvatarTypeVRoidPreset);
		}

		/// <summary>
		/// VRoidリストの表示.
		/// </summary>
		public void VRoidList()
		{
			this.DisableOkButton();

			// TypeResetEmptyCheck switches the grid to VRoid cells; a true result takes the branch
			// that shows the empty-list message.
			if (mGridScroll.TypeResetEmptyCheck(AvatarType.VRoid))
			{
				this.EmptyAvatarText.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_3_1");
			}
			else
			{
				this.EmptyAvatarText.text = "";
			}

			EnableButtonImage(avatarButtons[(int)AvatarTab.VRoid]);

			// The spinner follows only the account model fetch.
			this.loadingIcon.SetActive(!this.finishedAvatarTypeVRoid);
		}

		/// <summary>
		/// VRoid お気に入りリストの表示.
		/// </summary>
		public void FavoriteVroidList()
		{
			this.DisableOkButton();

			// Same as VRoidList for the hearted models, with its own empty-list message.
			if (mGridScroll.TypeResetEmptyCheck(AvatarType.VRoidFavorite))
			{
				this.EmptyAvatarText.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_4_1");
			}
			else
			{
				this.EmptyAvatarText.text = "";
			}

			EnableButtonImage(avatarButtons[(int)AvatarTab.FavoriteVroid]);

			this.loadingIcon.SetActive(!this.finishedAvatarTypeVRoidFavorite);
		}

		/// <summary>
		/// OKボタン.
		/// </summary>
		public void Decision()
		{
			// Precondition: mSelectData must have been set by OnClickNode; its avatarInfo becomes
			// the user's AreaAvatarInfo before the callback runs, and unlike Cancel this method
			// does not close the popup.
			IWAudioManager.Instance.PlaySound("se_common_ok");
			SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AreaAvatarInfo = this.mSelectData.avatarInfo;
			mEndCallback?.Invoke(this.mSelectData);
		}

		/// <summary>
		/// キャンセルボタン.
		/// </summary>
		public void Cancel()
		{
			IWAudioManager.Instance.PlaySound("se_common_cancel");
			// A null selection tells the callback the popup was cancelled; PopupBase then closes
			// it.
			this.mSelectData = null;
			this.mEndCallback?.Invoke(this.mSelectData);
			base.Close();
		}

		/// <summary>
		/// 現在の値を再チェック.
		/// </summary>
		public void NowSelectReset()
		{
			this.mGridScroll.NowSelectReset();
		}

		/// <summary>
		/// Enabling is left to callers; Initialize, both Initialize variants and most tab methods
		/// turn it off again.
		/// </summary>
		public void EnableOkButton()
		{
			this.OkButton.interactable = true;
		}

		public void DisableOkButton()
		{
			this.OkButton.interactable = false;
		}

		#endregion

		/// <summary>
		/// Only records the cell; the index is not used and the OK button is handled separately.
		/// </summary>
		public void OnClickNode(int _index, NodeAvatarGridScrollData data)
		{
			this.mSelectData = data;
		}

		#region Unity.

		/// <summary>
		/// Cells do not survive disabling; the next opening rebuilds them through Initialize or
		/// Initialize2 and the after-open handler.
		/// </summary>
		private void OnDisable()
		{
			this.mGridScroll.Clear();
		}

		#endregion

		#region PRIVATE.
		#endregion

		#region VRoid
		/// <summary>
		///  モデルが利用可能かの確認.
		/// </summary>
		private bool IsAvailable(Caldatra.VroidSdk.Api.DataModel.CharacterModel model, Caldatra.VroidSdk.Api.DataModel.CharacterModelProperty property)
		{
			// Returns false at the first limit exceeded; each comparison is strictly greater-than,
			// so a value equal to its limit passes, a missing bounding box fails, and the latest
			// version's conversion state must be success.
			Caldatra.VroidSdk.Api.DataModel.CharacterModelVersion characterModelVersion = model.latest_character_model_version;

			if (property.triangle_count > MaxPolygonCount)
			{
				return false;
			}

			if (property?.character_model_version_bounding_box == null)
			{
				return false;
			}

			// Each axis is tested on its own, so a box of 0.6 x 1.8 x 2.6 fails on z alone.
			if (property.character_model_version_bounding_box.size.x > MaxBoundingBoxSize
			 || property.character_model_version_bounding_box.size.y > MaxBoundingBoxSize
			 || property.character_model_version_bounding_box.size.z > MaxBoundingBoxSize)
			{
				return false;
			}

			if (property.mesh_count > MaxMeshCount)
			{
				return false;
			}

			if (property.mesh_primitive_count > MaxPrimitiveCount)
			{
				return false;
			}

			if (property.material_count > MaxMaterialCount)
			{
				return false;
			}

			if (property.texture_count > MaxTextureCount)
			{
				return false;
			}

			if (property.joint_count > MaxJointCount)
			{
				return false;
			}

			if (property.mesh_primitive_morph_count > MaxMeshPrimitiveMorphCount)
			{
				return false;
			}
			// Conversion state comes from the model's latest version, not from property.
			if (characterModelVersion.conversion_state == null || characterModelVersion.conversion_state.current_state != Caldatra.VroidSdk.Api.DataModel.EnumConversionState.success)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// モデルの情報をテキストで取得
		/// </summary>
		/// <param name="model">モデル</param>
		/// <param name="property">モデルのプロパティ</param>
		/// <returns>テキスト</returns>
		public string GetAvailableInfo(Caldatra.VroidSdk.Api.DataModel.CharacterModel model, Caldatra.VroidSdk.Api.DataModel.CharacterModelProperty property)
		{
			// Builds one rich-text line per limit in IsAvailable's order: localized label, the
			// limit as (Max N), then the value wrapped in the not-possible colour when over the
			// limit and in the possible colour otherwise.
			string notPossibleTemplate = "<color=#E75A56>{0}</color>";
			string possibleTemplate = "<color=#0096FA>{0}</color>";

			// For the bounding box, a missing box prints ?, ?, ? in the not-possible colour and
			// known sizes print with one decimal.
			string notPossibleVectorTemplate = "<color=#E75A56>{0}, {1}, {2}</color>";
			string notPossibleFloatTemplate = "<color=#E75A56>{0:0.0}, {1:0.0}, {2:0.0}</color>";
			string possibleVectorTemplate = "<color=#0096FA>{0:0.0}, {1:0.0}, {2:0.0}</color>";

			string contents = "";

			Caldatra.VroidSdk.Api.DataModel.CharacterModelVersion characterModelVersion = model.latest_character_model_version;

			string template = "";
			if (property.triangle_count > MaxPolygonCount)
			{
				template = string.Format(notPossibleTemplate, property.triangle_count);
			}
			else
			{
				template = string.Format(possibleTemplate, property.triangle_count);
			}
			// With 80000 triangles this appends the label, (Max 70000)：, then 80000 in the
			// not-possible colour and a newline.
			contents += string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_5_1") + " (Max {0})：{1}\n", MaxPolygonCount, template);

			if (property?.character_model_version_bounding_box == null)
			{
				template = string.Format(notPossibleVectorTemplate, "?", "?", "?");
			}
			else if (property.character_model_version_bounding_box.size.x > MaxBoundingBoxSize
			 || property.character_model_version_bounding_box.size.y > MaxBoundingBoxSize
			 || property.character_model_version_bounding_box.size.z > MaxBoundingBoxSize)
			{
				template = string.Format(notPossibleFloatTemplate, property.character_model_version_bounding_box.size.x, property.character_model_version_bounding_box.size.y, property.character_model_version_bounding_box.size.z);
			}
			else
			{
				template = string.Format(possibleVectorTemplate, property.character_model_version_bounding_box.size.x, property.character_model_version_bounding_box.size.y, property.character_model_version_bounding_box.size.z);
			}
			contents += string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_6_1") + " (Max {0:0.0}, {1:0.0}, {2:0.0})：{3}\n", MaxBoundingBoxSize, MaxBoundingBoxSize, MaxBoundingBoxSize, template);

			if (property.mesh_count > MaxMeshCount)
			{
				template = string.Format(notPossibleTemplate, property.mesh_count);
			}
			else
			{
				template = string.Format(possibleTemplate, property.mesh_count);
			}
			contents += string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_7_1") + " (Max {0})：{1}\n", MaxMeshCount, template);

			if (property.mesh_primitive_count > MaxPrimitiveCount)
			{
				template = string.Format(notPossibleTemplate, property.mesh_primitive_count);
			}
			else
			{
				template = string.Format(possibleTemplate, property.mesh_primitive_count);
			}
			contents += string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_8_1") + " (Max {0})：{1}\n", MaxPrimitiveCount, template);

			if (property.material_count > MaxMaterialCount)
			{
				template = string.Format(notPossibleTemplate, property.material_count);
			}
			else
			{
				template = string.Format(possibleTemplate, property.material_count);
			}
			contents += string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_9_1") + " (Max {0})：{1}\n", MaxMaterialCount, template);

			if (property.texture_count > MaxTextureCount)
			{
				template = string.Format(notPossibleTemplate, property.texture_count);
			}
			else
			{
				template = string.Format(possibleTemplate, property.texture_count);
			}
			contents += string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_10_1") + " (Max {0})：{1}\n", MaxTextureCount, template);

			if (property.joint_count > MaxJointCount)
			{
				template = string.Format(notPossibleTemplate, property.joint_count);
			}
			else
			{
				template = string.Format(possibleTemplate, property.joint_count);
			}
			contents += string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_11_1") + " (Max {0})：{1}\n", MaxJointCount, template);

			if (property.mesh_primitive_morph_count > MaxMeshPrimitiveMorphCount)
			{
				template = string.Format(notPossibleTemplate, property.mesh_primitive_morph_count);
			}
			else
			{
				template = string.Format(possibleTemplate, property.mesh_primitive_morph_count);
			}
			contents += string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_12_1") + " (Max {0})：{1}\n", MaxMeshPrimitiveMorphCount, template);

			// Starts as the 13_1 text in the not-possible colour, which a null state or any state
			// other than the four below keeps; only success uses the possible colour.
			template = string.Format(notPossibleTemplate, Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_13_1"));
			if (characterModelVersion.conversion_state != null)
			{
				if (characterModelVersion.conversion_state.current_state == EnumConversionState.transcode)
				{
					template = string.Format(notPossibleTemplate, Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_13_2"));
				}
				else if (characterModelVersion.conversion_state.current_state == EnumConversionState.waiting)
				{
					template = string.Format(notPossibleTemplate, Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_13_3"));
				}
				else if (characterModelVersion.conversion_state.current_state == EnumConversionState.inprocess)
				{
					template = string.Format(notPossibleTemplate, Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_13_4"));
				}
				else if (characterModelVersion.conversion_state.current_state == EnumConversionState.success)
				{
					template = string.Format(possibleTemplate, Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_13_5"));
				}
			}
			// The 14_1 text is itself the format string, with {0} for the conversion state, and no
			// newline follows it.
			contents += string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_14_1"), template);

			return contents;
		}

		#endregion

		#region Reigon_option.
		/// <summary>
		/// ボタン画像の有効化切り替え.
		/// </summary>
		/// <param name="btnCompo"></param>
		private void EnableButtonImage(UnityEngine.UI.Button btnCompo)
		{
			// 未設定で歳警告.
			if (this.sprInfo == null || this.sprInfo.Length < 2)
			{
				// Without both sprite slots no tab look changes at all.
				Debug.LogWarning("UiColliderOption.EnableButtonImage> Not found sprite info.");
				return;
			}

			// Every tab is reset to the normal sprite and text colour first, then btnCompo is
			// highlighted, so only that button keeps the highlighted look.
			foreach (UnityEngine.UI.Button button in avatarButtons)
			{
				// 全てのボタンを無効表示.
				Image btnImage = button?.GetComponent<Image>();
				if (btnImage)
				{
					btnImage.sprite = this.sprInfo[(int)SPRITE_TYPE.BTN_DISABLE].image;
				}

				// A tab button without a child named "Text" gets only the sprite change.
				Text textCompo = button?.transform.Find("Text")?.GetComponent<Text>();
				if (textCompo != null)
				{
					textCompo.color = this.sprInfo[(int)SPRITE_TYPE.BTN_DISABLE].textColor;
					// Buttons with a Text child return to the Normal animation trigger.
					button.animationTriggers.normalTrigger = "Normal";
					button.interactable = false;
					button.interactable = true;                                             // ボタンテキストの色を更新するために必要.
				}

			}


			// ボタンを有効表示.
			Image btnImage2 = btnCompo?.GetComponent<Image>();
			if (btnImage2)
			{
				btnImage2.sprite = this.sprInfo[(int)SPRITE_TYPE.BTN_ENABLE].image;
			}
			Text textCompo2 = btnCompo?.transform.Find("Text")?.GetComponent<Text>();
			if (textCompo2 != null)
			{
				textCompo2.color = this.sprInfo[(int)SPRITE_TYPE.BTN_ENABLE].textColor;
				// The highlighted button gets an empty normal trigger and becomes the
				// EventSystem's selected object through Select.
				btnCompo.animationTriggers.normalTrigger = "";
				btnCompo.Select();
			}
		}
		#endregion
	}
}
