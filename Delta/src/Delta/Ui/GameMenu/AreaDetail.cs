/*
 * Runs a popup that shows one event area or free room, and carries the user from its join button
 * into that room. One of two initializers fills the labels, thumbnail and occupancy row, and
 * leaves a RoomInfo in roomInfo_. GoWorld then picks an avatar into selectData_: a remembered one,
 * the user's current one, or one from a picker. ConfirmationJoin and CheckRoomPassword gather any
 * ticket confirmation and password, and OnAdmission starts AdmissionAsync on MainScene, which
 * applies and loads the avatar and then joins through LeaveRoom or JoinRoom. For parallel areas,
 * parallelid selects the sub-room, ParallelRoomJoinEnabled checks its capacity, and a full
 * sub-room triggers a reload that rebuilds the shared list, whose cells open new popups through
 * OnClickParallelArea.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;
using System;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Ui.World;
using Delta.Avatar;
using Delta.VtClient;
using Delta.Network.Thumbnail;
using Delta.Core.Language;
using Delta.Core.Utility;
using UnityEngine.Events;
using Delta.Device;
using VRoidSDK;
using Delta.SaveData;
using System.Collections.Generic;
using System.Collections;
using NORMEREL.ReuseScroll;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// Serialized references are wired in the prefab at prefabPath. One initializer must run after
    /// the popup opens, because GoWorld, JoinRoom and AdmissionAsync all read the roomInfo_ and
    /// eventAreaInfo_ fields that the initializers fill.
    /// </summary>
    public class AreaDetail : PopupBase
    {
        /// <summary>
        /// Resource path of this popup's prefab. OnClickParallelArea opens the same path as a
        /// literal string, so the two must change together.
        /// </summary>
        public const string prefabPath = "Prefab/Menu/PopUp/AreaDetail";
        /// <summary>
        /// Header label. Both initializers set it to the same localized text,
        /// text_ui_custom_areadetail_3_1, whatever kind of room is shown.
        /// </summary>
        [SerializeField]
        private Text title = default;

        /// <summary>
        /// Description label. Both initializers return at once when this reference is missing,
        /// before any callback is bound or room data is stored, so the prefab must assign it for
        /// the popup to work.
        /// </summary>
        [SerializeField]
        private Text textDetail = default;

        /// <summary> 基本情報_ルーム名 </summary>
        [SerializeField]
        private Text roomName = default;

        /// <summary>
        /// Occupancy label in "joined/max" form. Its parent object is toggled to show or hide the
        /// whole occupancy row, not just this text.
        /// </summary>
        [SerializeField]
        private Text roomJoinMember = default;

        /// <summary>
        /// Area thumbnail target. It gets either a sprite copied from the caller's list cell or a
        /// download registered with ThumbnailManager, which OnDisable releases.
        /// </summary>
        [SerializeField]
        private Image thumbnailImage = default;

        /// <summary> 基本情報_OFFICIAL </summary>
        [SerializeField]
        private GameObject official = default;

        /// <summary> 基本情報_決定・戻る 1</summary>
        [SerializeField]
        private GameObject[] buttonUI = default;

        /// <summary> 基本情報_戻るのみ 2</summary>
        [SerializeField]
        private GameObject closeButton = default;

        /// <summary> 作成者情報_ユーザ名 </summary>
        [SerializeField]
        private Text createrName = default;

        /// <summary> 作成者情報_ユーザUUID </summary>
        [SerializeField]
        private Text createrUUID = default;

        /// <summary> 作成者情報_アイコン </summary>
        [SerializeField]
        private Image createrThumbnailImage = default;

        /// <summary> 作成者情報_OFFICIAL </summary>
        [SerializeField]
        private GameObject officialObj = default;

        /// <summary> 作成者情報_ユーザーミュート </summary>
        [SerializeField]
        private GameObject userMuteObj = default;

        /// <summary> 作成者情報_在室中 </summary>
        [SerializeField]
        private GameObject onlineObj = default;

        /// <summary>AdmissionType.LotteryReceptionの場合のみ表示 </summary>
        [SerializeField]
        private Text lotteryText = default;

        /// <summary>AdmissionType.TicketHave, AdmissionType.LotteryDuringの場合のみ表示 </summary>
        [SerializeField]
        private Text ticketNum = default;

        /// <summary>AdmissionType.LotteryReceptionの場合のみ表示 </summary>
        [SerializeField]
        private Text ticketPrice = default;

        /// <summary>
        /// Join button whose child Text and own Image color SetAddmissionButton rewrites to match
        /// the admission state.
        /// </summary>
        [SerializeField]
        private Button goButton = default;

        /// <summary> パスワードアイコン </summary>
        [SerializeField]
        private GameObject passwordIcon = default;

        /// <summary> チケットアイコン </summary>
        [SerializeField]
        private GameObject ticketIcon = default;

        /// <summary>
        /// Collider callback that both initializers bind to GoWorld.
        /// </summary>
        [SerializeField]
        private UiColliderCallbacker decision = default;

        /// <summary>
        /// Collider callback that both initializers bind to Cancel, which closes only this popup.
        /// </summary>
        [SerializeField]
        private UiColliderCallbacker cancel = default;

        [SerializeField]
        private UiColliderCallbacker profile = default;


        /// <summary>
        /// Admission state that drives GoWorld, ConfirmationJoin and the join button look. It
        /// starts as Admission, the enum's first member, and both initializers pass it to
        /// SetAddmissionButton without changing it.
        /// </summary>
        private AdmissionType mAdmissionType;
        /// <summary>
        /// Event area behind this popup, read for isParallel, parallelInfos, joinMax and
        /// eventAvatarInfos. InitializeRoom stores its eventAreaInfo argument here, and several
        /// methods read isParallel from it, so it must be non-null once a join starts.
        /// </summary>
        private EventAreaInfo eventAreaInfo_;
        /// <summary>
        /// Room to join. InitializeEventAreaInfo builds a new object field by field from the event
        /// area, while InitializeRoom keeps the caller's own object, so later changes to it are
        /// shared with the caller.
        /// </summary>
        private RoomInfo roomInfo_;
        /// <summary>
        /// Avatar chosen for this join, set by GoWorld or SelectAvatar just before
        /// ConfirmationJoin. AdmissionAsync skips every avatar step when it is null and goes
        /// straight to the join.
        /// </summary>
        NodeAvatarGridScrollData selectData_;

        /// <summary>
        /// Labels localized from the TEXT_UI_AREADETAIL names, in enum order. Only
        /// InitializeEventAreaInfo applies them.
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_AREADETAIL))]
        private Text[] localizeTexts = default;

        /// <summary>
        /// Index into eventAreaInfo_.parallelInfos of the sub-room this popup shows. 0 is the first
        /// sub-room, which keeps the bare area name, and JoinRoom passes this value on as
        /// nextParallelID.
        /// </summary>
        private int parallelid = 0;
        /// <summary>
        /// Code that the thumbnail was requested under, used as the key when OnDisable releases the
        /// reference. It stays empty until an initializer runs.
        /// </summary>
        private string binaryCode = "";
        /// <summary>
        /// Parallel list view given by the caller. It is passed on to child popups so that a
        /// full-room reload in any of them can rebuild the same list.
        /// </summary>
        private ParallelAreaGridScrollView parallelAreaGridScrollView = null;
        /// <summary>
        /// Root object of the parallel list. The full-room reload hides it and shows it again only
        /// after the matching area is rebuilt.
        /// </summary>
        private GameObject rootObject = null;

        /// <summary>
        /// When true, cancelling the password prompt or dismissing the avatar picker closes every
        /// popup, instead of leaving the user on this one.
        /// </summary>
        public bool isFocusClose;

        // ====================================================================
        //! @brife AreaInfoを使ったイベントエリアイベントの初期化
        //!        サムネイルはイベントのゲームオブジェクト情報
        // ====================================================================
        public void InitializeEventAreaInfo(EventAreaInfo info, Image thumbnail = null, int parallelID = 0, GameObject rootObj = null, ParallelAreaGridScrollView _parallelAreaGridScrollView = null)
        {
            // Labels are localized first, so they update even when the early return just below is
            // taken.
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_AREADETAIL)));

            // Without the description label, setup ends here with no callbacks bound and no room
            // data stored. A later GoWorld would then find roomInfo_ and eventAreaInfo_ unset.
            if (textDetail == null)
            {
                return;
            }

            // A null info is only logged. The method does not return here.
            if (info == null)
            {
                Debug.LogError("InitializeEventAreaInfo() _info Null");
            }

            // The callbacks are assigned, not added, so calling an initializer again on the same
            // popup replaces the earlier bindings instead of stacking them.
            decision.Callback = GoWorld;
            cancel.Callback = () =>
            {
                Cancel();
            };

            title.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_areadetail_3_1");

            eventAreaInfo_ = info;
            // A new RoomInfo is built so the join path gets the same type that InitializeRoom
            // receives. The area id becomes roomId, which the full-room reload later compares with
            // area ids to find this area again.
            roomInfo_ = new RoomInfo();
            roomInfo_.roomId = eventAreaInfo_.id;
            roomInfo_.roomUuid = eventAreaInfo_.roomUuid;
            roomInfo_.roomPassword = eventAreaInfo_.roomPassword;
            roomInfo_.needPassword = eventAreaInfo_.needPassword;
            roomInfo_.binaryCode = eventAreaInfo_.binaryCode;
            roomInfo_.binaryVersion = eventAreaInfo_.binaryVersion;
            roomInfo_.binarySize = eventAreaInfo_.binarySize;
            roomInfo_.characterId = eventAreaInfo_.characterId;
            roomInfo_.nearDistance = eventAreaInfo_.nearDistance;
            roomInfo_.farDistance = eventAreaInfo_.farDistance;
            roomInfo_.roomName = eventAreaInfo_.name;
            roomInfo_.nearCastRanges = eventAreaInfo_.nearCastRanges;
            roomInfo_.conversationalDistance = eventAreaInfo_.conversationalDistance;
            roomInfo_.audibleDistance = eventAreaInfo_.audibleDistance;

            // Kept so OnDisable can release the thumbnail reference under the same code it was
            // requested with.
            binaryCode = info.thumbnailBinaryCode;
            // A sprite from the list cell is reused as is. Otherwise the thumbnail is downloaded
            // into thumbnailImage.
            if (thumbnail)
            {
                thumbnailImage.sprite = thumbnail.sprite;
            }
            else
            {
                ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.World, info.thumbnailBinaryCode, thumbnailImage, "world", false);
            }

            // The heading comes from EventAreaInfo.GetAreaName applied to the raw name, not from
            // the name field directly.
            roomName.text = EventAreaInfo.GetAreaName(info.name);

            ParallelAreaGridScrollData data = new ParallelAreaGridScrollData();
            data.eventAreaInfo = eventAreaInfo_;
            // Stores the list context for ParallelRoomJoinEnabled and OnClickParallelArea. A call
            // with default arguments leaves index 0 and null list references, so a later full-room
            // reload only refreshes data and touches no list UI.
            parallelid = parallelID;
            parallelAreaGridScrollView = _parallelAreaGridScrollView;
            rootObject = rootObj;

            if (eventAreaInfo_.isParallel)
            {
                // The occupancy row is shown only when parallelID indexes into parallelInfos.
                // Index 0 keeps the bare area name, and other indexes get the sub-room number
                // appended.
                if (info.parallelInfos.Length > parallelID)
                {
                    if (parallelID != 0)
                    {
                        // parallelNum is appended with no separator: an area heading "Hall" with
                        // parallelNum 3 becomes "Hall3".
                        roomName.text += info.parallelInfos[parallelID].parallelNum;
                    }
                    roomJoinMember.transform.parent.gameObject.SetActive(true);
                    // Shows real joined count over the area maximum, for example "12/50".
                    roomJoinMember.text = info.parallelInfos[parallelID].joinRealNum + "/" + info.joinMax;
                }
            }
            else
            {
                // Non-parallel areas show the area's own real joined count against joinMax, for
                // example 8 of 20 as "8/20".
                roomJoinMember.transform.parent.gameObject.SetActive(true);
                roomJoinMember.text = info.joinRealNum + "/" + info.joinMax;
            }


            textDetail.text = info.description;
            // The official badge is optional in the prefab. A null eventAreaInfo_ gives false
            // through the null-conditional and null-coalescing chain.
            if (official != null)
            {
                official.SetActive(eventAreaInfo_?.isOfficialWorld ?? false);
            }

            // The password icon follows needPassword, the same flag CheckRoomPassword reads to
            // decide whether to prompt.
            if (roomInfo_.needPassword == true)
            {
                passwordIcon.SetActive(true);
            }
            else
            {
                passwordIcon.SetActive(false);
            }

            // This initializer always hides the ticket icon.
            ticketIcon.SetActive(false);

            // Sets the join button label and color from the current admission state.
            SetAddmissionButton(mAdmissionType);
        }

        // ====================================================================
        //! @brife RoomInfoを使ったフリーエリアイベントの初期化
        //!        サムネイルはフリーエリアのゲームオブジェクト情報
        // ====================================================================
        public void InitializeRoom(RoomInfo info, EventAreaInfo eventAreaInfo, Image thumbnail = null)
        {
            // Same early exit as the event initializer, but this initializer does no label
            // localization at all.
            if (textDetail == null)
            {
                return;
            }

            // Logged only. The method does not return here.
            if (info == null)
            {
                Debug.LogError("InitializeRoom() _info Null");
            }

            decision.Callback = GoWorld;
            cancel.Callback = () =>
            {
                Cancel();
            };

            title.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_areadetail_3_1");

            // Stored as given. It must not be null, because isParallel is read from it a few lines
            // below.
            eventAreaInfo_ = eventAreaInfo;
            roomInfo_ = info;

            // The release key here is the room's own binary code, because the thumbnail is
            // requested under that code rather than under a separate thumbnail code.
            binaryCode = info.binaryCode;
            if (thumbnail)
            {
                thumbnailImage.sprite = thumbnail.sprite;
            }
            else
            {
                ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.World, info.binaryCode, thumbnailImage, "world", false);
            }

            // The heading uses roomName as is, with no GetAreaName formatting and no sub-room
            // suffix.
            roomName.text = info.roomName;
            if (eventAreaInfo_.isParallel)
            {
                // Occupancy is hidden for parallel areas, because the room's own counts would not
                // match a single sub-room.
                roomJoinMember.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                roomJoinMember.transform.parent.gameObject.SetActive(true);
                roomJoinMember.text = info.roomJoinRealNum + "/" + info.roomJoinMaxNum;
            }
            // The description comes from the room's profile text.
            textDetail.text = info.roomProfile;
            if (official != null)
            {
                official.SetActive(eventAreaInfo_?.isOfficialWorld ?? false);
            }
            SetAddmissionButton(mAdmissionType);
        }

        // ====================================================================
        //! @brife フリーエリアに入る時のボタン押化時処理
        // ====================================================================
        public void GoWorld()
        {
            // With no IW_Bridge instance the press does nothing.
            if (SingletonMonoBehaviour<IW_Bridge>.Instance)
            {
                // Only Admission and TicketHave go on. Every other state ends the press at the
                // break below.
                switch (mAdmissionType)
                {
                    case AdmissionType.Admission:
                    case AdmissionType.TicketHave:
                        //** アバターが存在していない時用に処理
                        if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                        {
                            // Inside a room, the user's current avatar is tried first: the default
                            // custom avatar when there is no original avatar and defaults are
                            // enabled, or else the original avatar's code. A match skips the
                            // picker.
                            NodeAvatarGridScrollData selectData = null;
                            if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo == null)
                            {
                                // With no original avatar and defaults disabled, selectData stays
                                // null and the flow falls through to SelectAvatar.
                                if (AppConfig.DefaultAvatarEnabled)
                                {
                                    selectData = GetAvatarData("DefaultAvatarCustom");
                                }
                            }
                            else
                            {
                                var binaryCode = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo.binaryCode;
                                // GetAvatarData returns null outside the ticket flow of the listed
                                // projects, or when the code matches no known avatar. In either
                                // case the SelectAvatar path below runs.
                                selectData = GetAvatarData(binaryCode);
                            }
                            if (selectData != null)
                            {
                                selectData_ = selectData;
                                // Goes straight to confirmation. Unlike SelectAvatar, this path
                                // leaves InvisibleAvatar as it is.
                                ConfirmationJoin();
                                return;
                            }
                        }
                        // Reached when the user is not yet in a room, or when no current avatar
                        // resolves.
                        SelectAvatar();
                        break;
                    // These states only break, so the join button has no effect for them.
                    case AdmissionType.Full:
                    case AdmissionType.Close:
                    case AdmissionType.TicketBuy:
                    case AdmissionType.TicketUnSold:
                    case AdmissionType.TicketSoldOut:
                    case AdmissionType.LotteryReception:
                    case AdmissionType.LotteryDuring:
                    case AdmissionType.LottryEnd:
                        break;
                }
            }
        }

        // ====================================================================
        //! @brife プロフィールを確認するボタン押下時処理
        // ====================================================================
        public void CheckProfile()
        {
            // Opens the user profile for the UUID in the creator label, so it needs SetCreaterInfo
            // to have filled that label first.
            ProfilePopup profilePopup = (ProfilePopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user");
            profilePopup.Initialize(createrUUID.text, ProfilePopup.Mode.Normal);
        }

        // ====================================================================
        //! @brife エリア離脱処理の後にす入る処理をかく場合はここに追加している
        // ====================================================================
        private void LeaveRoom(string leaveRoomName, RoomInfo joinRoomInfo, string event_id, string roomPassword)
        {
            // Goes straight on to JoinRoom with the same target, event id and password.
            JoinRoom(joinRoomInfo, event_id, roomPassword);
        }

        // ====================================================================
        //! @brife エリア入場処理
        // ====================================================================
        private void JoinRoom(RoomInfo joinRoomInfo, string event_id, string roomPassword = null)
        {
            // For parallel areas the capacity check runs first. When it fails, it has already
            // shown the full-room notice, so this returns without joining.
            if (eventAreaInfo_.isParallel)
            {
                if (ParallelRoomJoinEnabled(joinRoomInfo))
                {
                }
                else
                {
                    return;
                }
            }
            if (eventAreaInfo_.isParallel)
            {
                // The move flag and the parallel index are set just before Join, so the room
                // manager can pick the sub-room that matches this popup's index.
                SingletonMonoBehaviour<RoomInfoManager>.Instance.parallelAreaMoveFlag = true;
                SingletonMonoBehaviour<RoomInfoManager>.Instance.nextParallelID = parallelid;
            }
            // The password is null when no prompt was shown. event_id is null when the user has no
            // event ticket info.
            RoomManager.Join(joinRoomInfo, event_id, null, roomPassword, null, true);
        }

        // ====================================================================
        //! @brife パラレルエリアの人数チェック
        // ====================================================================
        private bool ParallelRoomJoinEnabled(RoomInfo joinRoomInfo)
        {
            // Returns true unless a parallel sub-room is judged full. The reload below starts only
            // from the notice's OK button, so the false result is returned long before any new
            // counts arrive.
            bool check = true;
            if (eventAreaInfo_.isParallel)
            {
                // Starts as false, so an index at or past parallelInfos.Length counts as full.
                // With two sub-rooms and parallelid 2, the full notice is shown.
                bool fullCheck = false;

                if (eventAreaInfo_.parallelInfos.Length > parallelid)
                {
                    fullCheck = true;
                    // Full means the current joinNum is at or over joinMax. For example, 50 joined
                    // with a max of 50 is full. The account grades below bypass this and may
                    // always enter.
                    if (eventAreaInfo_.parallelInfos[parallelid].joinNum >= eventAreaInfo_.joinMax)
                    {
                        fullCheck = false;
                    }
                    // The grade check runs after the count check and overrides it, so a listed
                    // grade enters even at 50 of 50.
                    switch (SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.accountGrade)
                    {
                        case 10:        // 3S プラン
                        case 30:        // 3S プラン 体験中
                        case 9999:      // 運営
                        case 99999:     // meetaサポーター
                            fullCheck = true;
                            break;
                    }
                }

                if (!fullCheck)
                {
                    // Shows a fixed notice. Only its OK button starts the join-count reload.
                    check = false;
                    PopupCommonOk popupCommonOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                    popupCommonOk.Initialize("確認", "移動先のルームが満員です", null, () =>
                    {
                        // The request is keyed by the event id from the user's event ticket info.
                        BaseRequestData requestData = RoomJoinInfoListContainer.GetRequestData(SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId.ToString());
                        List<ParallelAreaGridScrollData> dataList = new List<ParallelAreaGridScrollData>();
                        // The parallel list root is hidden while the fresh join counts load and
                        // shown again only when the matching area is rebuilt. On an error, or when
                        // that area is absent, it stays hidden.
                        if (rootObject != null) rootObject.SetActive(false);
                        // Reloads join info for the whole event. It updates joinMax on every area
                        // in the cached event ticket info, but replaces parallelInfos and rebuilds
                        // the scroll list only for the area being joined.
                        SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("room/join_info_list", WebRequestManager.ReceiveType.Json, requestData, () =>
                            {
                                var response = RoomJoinInfoListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                                // Only an OK result updates data. Any other result shows the API
                                // error popup, and the list root stays hidden.
                                if (response.__bas.result == "OK")
                                {
                                    // A null roomJoinInfos, or missing ticket info, falls out of
                                    // the callback with no popup and with the list root still
                                    // hidden.
                                    if (response.__dat.roomJoinInfos != null)
                                    {
                                        var dataArray = SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo?.eventAreaInfos;
                                        if (dataArray != null)
                                        {
                                            foreach (var roomInfo in response.__dat.roomJoinInfos)
                                            {
                                                foreach (var eventAreaInfoData in dataArray)
                                                {
                                                    // Each returned room is matched to the cached area
                                                    // with the same id, and joinMax is refreshed for
                                                    // every match, parallel or not.
                                                    if (eventAreaInfoData.id == roomInfo.roomId)
                                                    {
                                                        eventAreaInfoData.joinMax = roomInfo.roomJoinMaxNum;
                                                        if (eventAreaInfoData.isParallel)
                                                        {
                                                            if (eventAreaInfoData.id == joinRoomInfo.roomId)
                                                            {
                                                                eventAreaInfoData.parallelInfos = roomInfo.parallelInfos;
                                                                // One cell per parallel sub-room, with the cell id
                                                                // set to its index. Clicking a cell opens a new
                                                                // AreaDetail for that index through
                                                                // OnClickParallelArea.
                                                                for (int idx = 0; idx < eventAreaInfoData.parallelInfos.Length; idx++)
                                                                {
                                                                    ParallelAreaGridScrollData data = new ParallelAreaGridScrollData();
                                                                    data.eventAreaInfo = eventAreaInfoData;
                                                                    // The cell id is the sub-room index. The list passes
                                                                    // it back as _index to OnClickParallelArea.
                                                                    data.id = (uint)idx;
                                                                    data.mSelectCellDlg = OnClickParallelArea;
                                                                    dataList.Add(data);
                                                                    // Each sub-room's scene object, when present, is
                                                                    // activated along with its cell.
                                                                    if (data.eventAreaInfo.parallelInfos[idx].parallelObj != null)
                                                                    {
                                                                        data.eventAreaInfo.parallelInfos[idx].parallelObj.gameObject.SetActive(true);
                                                                    }
                                                                }
                                                                if (rootObject != null) rootObject.SetActive(true);
                                                                // The scroll view is rebuilt from the new cells,
                                                                // starting at position 0 with FIT placement.
                                                                if (parallelAreaGridScrollView != null) parallelAreaGridScrollView.Initialize(dataList, 0, ParallelAreaGridScrollView.SpecifiedPositionType.FIT);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Returns after the loop whether or not a matching
                                            // area was found. Only a non-OK result shows an error
                                            // popup.
                                            return;
                                        }
                                    }
                                }
                                else
                                {
                                    ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                                }
                            });
                    });
                }
            }
            // Non-parallel areas always return true.
            return check;
        }

        /// <summary>
        /// Opens a fresh detail popup for the chosen parallel sub-room. It passes along the same
        /// list root and scroll view so that popup can refresh the list again if the sub-room is
        /// full.
        /// </summary>
        public void OnClickParallelArea(int _index, ParallelAreaGridScrollData data)
        {
            // The opened prefab must carry an AreaDetail component, because the result is cast to
            // it.
            AreaDetail areaDetail = (AreaDetail)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AreaDetail");
            // With no eventAreaInfo on the cell, the new popup stays open but is never
            // initialized.
            if (data.eventAreaInfo != null)
            {
                areaDetail.InitializeEventAreaInfo(data.eventAreaInfo, null, _index, rootObject, parallelAreaGridScrollView);
            }
        }

        // ====================================================================
        //! @brief オブジェクトが非アクティブに不った時用
        // ====================================================================
        void OnDisable()
        {
            // Releases the thumbnail reference under binaryCode each time the object is disabled.
            // The key matches the one used in whichever initializer ran.
            ThumbnailManager.Instance.RemoveReference(binaryCode, thumbnailImage);
        }

        /// <summary>ボタンUIの表示状態を設定する</summary>
        public void ButtonActive(bool active)
        {
            // The decide and back buttons switch together, and a missing entry is skipped.
            // closeButton always takes the opposite state.
            foreach (var obj in buttonUI)
            {
                if (obj)
                {
                    obj.SetActive(active);
                }
            }
            if (closeButton)
            {
                closeButton.SetActive(!active);
            }
        }

        public void RealTimeRoomJoinNum()
        {
            // Uses the user's current room join count against this area's maximum. It is meant for
            // when the user is inside this area.
            if (eventAreaInfo_ != null)
            {
                // Changes only the label text. Whether the occupancy row is visible is left as it
                // is.
                roomJoinMember.text = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomJoinNum + "/" + eventAreaInfo_.joinMax;
            }
        }

        // ====================================================================
        //! @brief 作成者情報の初期化
        // ====================================================================
        private void SetCreaterInfo(string name, string Uuid, bool online = false, bool userMute = false, bool official = false)
        {
            // Fills the creator block. CheckProfile later reads the UUID back from createrUUID.
            createrName.text = name;
            createrUUID.text = Uuid;
            if (createrThumbnailImage)
            {
                // A loading sprite is shown at once. The real icon request is stored in
                // afterOpenAnimationCallback instead of being started here.
                createrThumbnailImage.sprite = ThumbnailManager.Instance.GetLoadingImage("user");
                afterOpenAnimationCallback = () => ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.User, Uuid, createrThumbnailImage, "user");
            }

            // Each badge is optional in the prefab, and a missing reference is skipped.
            if (onlineObj)
            {
                onlineObj.SetActive(online);
            }

            if (userMuteObj)
            {
                userMuteObj.SetActive(userMute);
            }

            if (officialObj)
            {
                officialObj.SetActive(official);
            }
        }

        // ====================================================================
        //! @brief パスワードの確認
        // ====================================================================
        private void CheckRoomPassword()
        {
            // With a password required, admission waits for the input popup's OK button. Otherwise
            // OnAdmission runs at once with a null password, so AdmissionAsync closes every popup
            // and waits for them before it goes on.
            if (roomInfo_.needPassword == true)
            {
                PopupCommonInput popupPassword = (PopupCommonInput)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Common_input");
                popupPassword.Initialize(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_1"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_2"),
                    new PopupCommonInput.Param(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                        () => { OnAdmission(popupPassword.GetInputString()); },
                        true),
                    new PopupCommonInput.Param(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
                        () =>
                        {
                            if (isFocusClose)
                            {
                                PopupManager.Instance.CloseAllPopup();
                            }
                        },
                        true)
                );
                // The input accepts integer numbers only, so any password typed here is numeric.
                popupPassword.SetInputContentType(InputField.ContentType.IntegerNumber);
                popupPassword.AddIntegerPlus();
                // The room's own creator sees the stored password already filled in and locked,
                // and only needs to press OK.
                if (roomInfo_.characterId == SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterId)
                {
                    popupPassword.SetInputString(roomInfo_.roomPassword);
                    popupPassword.SetInputInteractable(false);
                }
            }
            else
            {
                // No password, so the null path of AdmissionAsync runs.
                OnAdmission();
            }
        }

        // ====================================================================
        //! @brief 確認ポップアップ表示
        // ====================================================================
        private void ConfirmationJoin()
        {
            // The action is built and invoked at once, so confirmation runs during this call.
            UnityAction action = () =>
            {
                switch (mAdmissionType)
                {
                    // Every state except TicketHave goes straight to the password check.
                    default:
                        CheckRoomPassword();
                        break;
                    case AdmissionType.TicketHave:
                        // Ticket holders confirm first. Only the confirm button goes on to
                        // CheckRoomPassword, and the second button is given no parameters.
                        Common2ButtonPopup popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button");
                        popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_areadetail_2_1"),
                                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_areadetail_2_2"),
                                        new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_areadetail_2_3"),
                                            CheckRoomPassword, true), null, 1000);
                        break;
                }
            };

            action.Invoke();
        }

        // ====================================================================
        //! @brief アバター選択
        // ====================================================================
        private void SelectAvatar()
        {
            // The remembered avatar comes from save data when the app started normally, or from
            // the direct link's event data otherwise.
            var eventTicketInfo = SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo;
            string binaryCode = string.Empty;
            if (UniversalDeepLinkManager.IsDefaultStart)
            {
                // The save key is project id plus URL type plus event id, under the character
                // UUID. It must match the key written after a pick below, or the remembered avatar
                // is never found.
                binaryCode = SaveDataManager.GetString_UserData(
                   SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid,
                   AppConfig.projectId + WebRequestManager.URLtype.ToString() + eventTicketInfo.eventId);
            }
            else
            {
                binaryCode = SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.GetDirectLinkAllowEventData.avatarBinaryCode;
            }
            // A remembered code that resolves skips the picker entirely.
            var selectData = GetAvatarData(binaryCode);
            if (selectData != null)
            {
                selectData_ = selectData;
                // InvisibleAvatar is true only when the avatar's binary code equals this fixed
                // code.
                SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.InvisibleAvatar = selectData_.avatarInfo.binaryCode == "avt_99999999-9999-9999-9999-999999999999";
                ConfirmationJoin();
                return;
            }

            // Otherwise the avatar picker opens for this area. Its callback gets the chosen cell,
            // or null when the picker is dismissed.
            PopupAvatarListView popupAvtarListView = (PopupAvatarListView)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AvatarListViewPopup");
            popupAvtarListView.Initialize2(eventAreaInfo_, (NodeAvatarGridScrollData selectData) =>
            {
                // The default custom avatar must pass the direct-link check before it is accepted.
                // The other choices proceed at once.
                if (selectData != null && selectData.avatarType == PopupAvatarListView.AvatarType.DefaultAvatarCustom)
                {
                    // The join goes on only inside this check's callback. If the callback never
                    // runs, nothing further happens.
                    SingletonMonoBehaviour<MainScene>.Instance.CheckDirectLinkDefaultAvatarCustomRequest(() =>
                    {
                        selectData_ = selectData;
                        SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.InvisibleAvatar = selectData_.avatarInfo.binaryCode == "avt_99999999-9999-9999-9999-999999999999";
                        ConfirmationJoin();

                        // The pick is saved after ConfirmationJoin starts, under the same key
                        // SelectAvatar reads, so the next visit to this event uses it without the
                        // picker.
                        switch (selectData.avatarType)
                        {
                            case PopupAvatarListView.AvatarType.DefaultAvatarCustom:
                                // Stores the literal "DefaultAvatarCustom" instead of a binary
                                // code. GetAvatarData recognises that literal on the next lookup.
                                SaveDataManager.SetString_UserData(
                                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid,
                                    AppConfig.projectId + WebRequestManager.URLtype.ToString() + eventTicketInfo.eventId,
                                    "DefaultAvatarCustom");
                                break;

                            default:
                                // Every other type is saved under its avatar binary code.
                                SaveDataManager.SetString_UserData(
                                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid,
                                    AppConfig.projectId + WebRequestManager.URLtype.ToString() + eventTicketInfo.eventId,
                                    selectData.avatarInfo.binaryCode);
                                break;
                        }
                    }, true);
                }
                else
                {
                    // The selection is stored even when null, which clears any earlier choice.
                    selectData_ = selectData;
                    if (selectData != null)
                    {
                        SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.InvisibleAvatar = selectData_.avatarInfo.binaryCode == "avt_99999999-9999-9999-9999-999999999999";
                        ConfirmationJoin();

                        switch (selectData.avatarType)
                        {
                            case PopupAvatarListView.AvatarType.DefaultAvatarCustom:
                                SaveDataManager.SetString_UserData(
                                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid,
                                    AppConfig.projectId + WebRequestManager.URLtype.ToString() + eventTicketInfo.eventId,
                                    "DefaultAvatarCustom");
                                break;

                            default:
                                SaveDataManager.SetString_UserData(
                                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid,
                                    AppConfig.projectId + WebRequestManager.URLtype.ToString() + eventTicketInfo.eventId,
                                    selectData.avatarInfo.binaryCode);
                                break;
                        }
                    }
                    else
                    {
                        // A null selection means the picker was dismissed. When isFocusClose is
                        // set, the whole popup stack closes instead of returning here.
                        if (isFocusClose)
                        {
                            PopupManager.Instance.CloseAllPopup();
                        }
                    }
                }
            });
        }

        // ====================================================================
        //! @brief 入場するためのボタン設定
        // ====================================================================
        private void SetAddmissionButton(AdmissionType type)
        {
            // Defaults to the plain enter label in white, and only the listed states change that.
            // For example, TicketBuy keeps white with a purchase label, while Full keeps the enter
            // label but turns gray.
            string text = "入る";
            Color color = Color.white;
            switch (type)
            {
                case AdmissionType.TicketBuy:
                    text = "チケットを購入する";
                    break;
                case AdmissionType.LotteryReception:
                    text = "抽選に参加する";
                    break;
                case AdmissionType.LotteryDuring:
                    text = "抽選中";
                    break;
                case AdmissionType.Full:
                case AdmissionType.Close:
                case AdmissionType.TicketUnSold:
                case AdmissionType.TicketSoldOut:
                case AdmissionType.LottryEnd:
                    color = Color.gray;
                    break;
            }

            // The button must have a child Text and an Image on itself.
            goButton.GetComponentInChildren<Text>().text = text;
            goButton.GetComponent<Image>().color = color;
        }

        // ====================================================================
        //! @brief 入場の実行処理
        // ====================================================================
        private void OnAdmission(string password = null)
        {
            // Runs on MainScene rather than on this popup. CloseAllPopup inside the coroutine may
            // deactivate this object, and a coroutine started here would then stop with it.
            SingletonMonoBehaviour<MainScene>.Instance.StartCoroutine(AdmissionAsync(password));
        }

        /// <summary>
        /// Full admission sequence: close popups, apply and load the chosen avatar, freeze gravity,
        /// then leave and rejoin or join directly. It does nothing past the popup wait unless
        /// IW_Bridge exists.
        /// </summary>
        public IEnumerator AdmissionAsync(string password = null)
        {
            if (password == null)
            {
                PopupManager.Instance.CloseAllPopup();

                // Waits until every page is gone and no popup animation is running before the
                // avatar work starts. Without this wait, the teardown and reload would overlap the
                // closing popups. This step runs only when no password was passed. The password
                // path comes from the input popup's OK button, and that popup closes itself.
                while (PopupManager.Instance.IsExistsPage() || PopupManager.Instance.PopupAnimation)
                {
                    yield return null;
                }
            }

            // Without IW_Bridge the coroutine ends after the popup wait, and no join happens.
            if (SingletonMonoBehaviour<IW_Bridge>.Instance)
            {
                // With VRoid enabled, the loader is reset before any avatar change.
                if (AppConfig.VRoidEnabled)
                {
                    SingletonMonoBehaviour<VRoidLoader>.Instance.Reset();
                }
                // オブジェクト削除 ←消さないと落ちる可能性あり

                if (selectData_ != null)
                {
                    // ロードエリアでアバター処理
                    ProfilePopup profilePopup = MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile) as ProfilePopup;
                    // The Profile menu object must be a ProfilePopup, because its preview control
                    // is used directly. The preview gets the chosen avatar before the
                    // type-specific steps.
                    profilePopup.previewAvatarControl.SetOriginalAvatar(selectData_.avatarInfo);

                    switch (selectData_.avatarType)
                    {
                        case PopupAvatarListView.AvatarType.Preset:
                        case PopupAvatarListView.AvatarType.VRM:
                        case PopupAvatarListView.AvatarType.Area:
                        case PopupAvatarListView.AvatarType.InvisibleAvatar:
                            // Preset, VRM, area and invisible avatars clear both the VRoid and the
                            // VRC slot, so only AreaAvatarInfo drives the next load.
                            SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.VroidAvatarInfo = null;
                            SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.VrcAvatarInfo = null;
                            bool isCompleted = false;
                            // AreaAvatarInfo is set before SaveAndApply starts.
                            SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AreaAvatarInfo = selectData_.avatarInfo;

                            // SaveAndApply reports completion only through its callback. The loop
                            // below polls that flag once per frame. If the callback never fires,
                            // this coroutine stays parked here and the join never happens.
                            profilePopup.previewAvatarControl.SaveAndApply(selectData_.avatarType, null, () =>
                            {
                                isCompleted = true;
                            });
                            while (!isCompleted)
                            {
                                yield return null;
                            }
                            break;
                        case PopupAvatarListView.AvatarType.VRoid:
                        case PopupAvatarListView.AvatarType.VRoidFavorite:
                        case PopupAvatarListView.AvatarType.VRoidPreset:
                            // VRoid types clear only the VRC slot and go on without waiting for
                            // any request.
                            SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.VrcAvatarInfo = null;
                            SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.VroidAvatarInfo = selectData_.avatarInfo;
                            break;
                        case PopupAvatarListView.AvatarType.Vrc:
                            // A VRC avatar clears only the VRoid slot and goes on without waiting.
                            SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.VroidAvatarInfo = null;
                            SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.VrcAvatarInfo = selectData_.avatarInfo;
                            break;
                        // The default custom avatar clears the VRoid and VRC slots and the
                        // original avatar info as well, so none of them can override it on reload.
                        case PopupAvatarListView.AvatarType.DefaultAvatarCustom:
                            SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.VroidAvatarInfo = null;
                            SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.VrcAvatarInfo = null;
                            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.SetOriginalAvatarInfo(null);
                            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.saveDataSlotNum = 1;
                            bool isCompletedRequest = false;
                            // Same polling pattern as above: the join waits for the last-avatar
                            // update request to call back. Slot 1 is set on LoginInfo just before
                            // the request, and the request is also given 1.
                            DefaultAvatarContainer.LastAvatarUpdate.Request(string.Empty, 1, string.Empty, () =>
                            {
                                isCompletedRequest = true;
                            });
                            while (!isCompletedRequest)
                            {
                                yield return null;
                            }
                            break;
                    }

                    // The old avatar is destroyed and pending VRoid requests are cleared only
                    // after the avatar info fields above are set. LoadAvatarCoroutine then builds
                    // from those fields, so this order must stay.
                    SingletonMonoBehaviour<MoveManager>.Instance.DestroyAvatar();
                    VRoidLoader.ClearAllRequest();
                    // Yielding on the nested coroutine makes the room join below wait until the
                    // new avatar has finished loading.
                    yield return SingletonMonoBehaviour<MainScene>.Instance.StartCoroutine(
                        SingletonMonoBehaviour<MainScene>.Instance.LoadAvatarCoroutine()
                    );
                }

                // Gravity updates are turned off before leaving or joining, whether or not the
                // avatar changed.
                SingletonMonoBehaviour<MoveManager>.Instance.SetGravityUpdate(false);

                // Falls back to an empty RoomInfo so Join always receives an object, even when
                // neither initializer has run.
                var roomInfo = new RoomInfo();
                if (roomInfo_ != null)
                {
                    roomInfo = roomInfo_;
                }
                var eventTicketInfo = SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo;
                // event_id is null when there is no event ticket info.
                var event_id = eventTicketInfo?.eventId.ToString();

                //** 空であればそのまま行く
                if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomName != null)
                {
                    if (AppConfig.flowType == AppConfig.FlowType.Ticket)
                    {
                        // In the ticket flow, the target event area is recorded before leaving so
                        // the room manager knows where the move is heading.
                        SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo = eventAreaInfo_;
                    }
                    // A non-null current room name goes through LeaveRoom, which passes the same
                    // arguments on to JoinRoom.
                    LeaveRoom(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomName, roomInfo, event_id, password);
                }
                else
                {
                    // With no current room name, the join is direct.
                    JoinRoom(roomInfo, event_id, password);
                }
            }
            // The join calls above start the move. This last yield does not wait for it to finish.
            yield return null;
        }

        /// <summary>
        /// Any other error code falls back to the default failure handling.
        /// </summary>
        private void TicketApiErrorHandring(int error, ErrorContainer container)
        {
            // すでにチケットがある場合の処理(buyボタンが押された時のエラー処理となる)
            if (error == -22105)
            {
                // This error code clears the queued web requests instead of running the default
                // failure handling.
                SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
            }
            else
            {
                WebRequestManager.DefaultFailureHandling(error, container);
            }
        }

        // ====================================================================
        //! @brief 閉じる処理
        // ====================================================================
        private void Cancel()
        {
            // Closes only this popup, through the base Close.
            Close();
        }

        // ====================================================================
        //! @brief アバター情報を取得
        // ====================================================================
        private NodeAvatarGridScrollData GetAvatarData(string binaryCode)
        {
            // Null or empty codes resolve to nothing, so a missing save entry sends the user to
            // the picker.
            if (string.IsNullOrEmpty(binaryCode))
            {
                return null;
            }

            // Avatars resolve only for the three listed project ids in the ticket flow. Every
            // other case returns null.
            switch (AppConfig.projectId)
            {
                case AppConfig.ProjectId.Discord:
                case AppConfig.ProjectId.Life:
                case AppConfig.ProjectId.Chemistry:
                    // The lookup order is the created VRC avatar, then the literal
                    // DefaultAvatarCustom, then this area's event avatars. The first match wins.
                    if (AppConfig.flowType == AppConfig.FlowType.Ticket)
                    {
                        // VRCアバターのチェック
                        if (SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.CreatedVrcAvatarInfo != null
                        && binaryCode == SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.CreatedVrcAvatarInfo.RelationId)
                        {
                            // A code equal to the created VRC avatar's RelationId gives a VRC
                            // entry with a localized name and that RelationId as its code.
                            var data = new NodeAvatarGridScrollData();
                            AvatarInfo avatarInfo = new AvatarInfo();
                            avatarInfo.binaryName = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_vrc_create_menu_avatar_name");
                            avatarInfo.binaryCode = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.CreatedVrcAvatarInfo.RelationId;
                            avatarInfo.avatarType = 8;
                            data.avatarInfo = avatarInfo;
                            data.id = 0;
                            data.avatarType = PopupAvatarListView.AvatarType.Vrc;
                            data.mSelectCellDlg = null;

                            return data;
                        }
                        else if (binaryCode == "DefaultAvatarCustom")
                        {
                            // The literal maps to the fixed custom code from
                            // DefaultAvatarContainer, so the saved string is a marker and not
                            // itself a binary code.
                            var data = new NodeAvatarGridScrollData();
                            AvatarInfo avatarInfo = new AvatarInfo();
                            avatarInfo.binaryName = "デフォルトアバター";
                            avatarInfo.binaryCode = DefaultAvatarContainer.CUSTOM_AVT_BINARY_CODE;
                            avatarInfo.avatarType = 9;
                            data.avatarInfo = avatarInfo;
                            data.id = 0;
                            data.avatarType = PopupAvatarListView.AvatarType.DefaultAvatarCustom;
                            data.mSelectCellDlg = null;

                            return data;
                        }
                        else if (eventAreaInfo_ != null)
                        {
                            // Searches only this area's own avatar list. A saved code that this
                            // area does not offer returns null.
                            foreach (var eventAvatarInfo in eventAreaInfo_.eventAvatarInfos)
                            {
                                if (binaryCode == eventAvatarInfo.binaryCode)
                                {
                                    var data = new NodeAvatarGridScrollData();
                                    AvatarInfo avatarInfo = new AvatarInfo();
                                    avatarInfo.binaryName = eventAvatarInfo.name;
                                    avatarInfo.binaryCode = eventAvatarInfo.binaryCode;
                                    avatarInfo.binaryPath = eventAvatarInfo.binaryPath;
                                    avatarInfo.binaryVersion = eventAvatarInfo.binaryVersion;
                                    // characterId is converted to a string for AvatarInfo.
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
                                    data.avatarInfo = avatarInfo;
                                    data.id = 0;
                                    data.avatarType = PopupAvatarListView.AvatarType.Area;
                                    data.mSelectCellDlg = null;

                                    return data;
                                }
                            }
                        }
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Admission states. GoWorld acts only on Admission and TicketHave, and SetAddmissionButton
        /// gives the others a different label or gray color.
        /// </summary>
        private enum AdmissionType
        {
            /// <summary>入場可能</summary>
            Admission,

            /// <summary>満室</summary>
            Full,

            /// <summary>イベント時間外</summary>
            Close,

            /// <summary>チケット購入</summary>
            TicketBuy,

            /// <summary>チケット発売前</summary>
            TicketUnSold,

            /// <summary>チケット完売</summary>
            TicketSoldOut,

            /// <summary>チケット所持</summary>
            TicketHave,

            /// <summary>抽選受付</summary>
            LotteryReception,

            /// <summary>抽選中</summary>
            LotteryDuring,

            /// <summary>抽選終了</summary>
            LottryEnd,
        }
    }
}
