/*
 * Drives the voice chat overlay of the in-game menu. VoiceChatInfoManager's Update runs only while
 * a room is entered. It refreshes the network antenna once a second. Once logged in, it maps the
 * own transmitting connection type to a VoiceChatType, whose integer value indexes the parallel
 * frames, userLists, buttons, userListButtons and visibleButtons arrays. SetType and the
 * webCameraSize setter then refresh the list buttons, the selected user list and the show/hide
 * buttons. Per-user VoiceChatInfo objects are keyed by character uuid in voiceChatInfos_ and
 * re-evaluated every three seconds for channel participation, which adds or removes the user in
 * WipeVoiceChatUser. Initialize runs from Start, and WorldJoinSetUp either resets this state or
 * keeps it on a reconnect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ImageDistribution;
using Delta.Ui.GameMenu.VoiceChat;
using Delta.Core.Utility;
using Delta.Avatar;
using Delta.Network.RealTime;
using static Delta.Core.Utility.MMVVServiceManager;
using mmvv;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu.VoiceChat
{
    /// <summary>
    /// 通信状態表示
    /// </summary>
    [System.Serializable]
    public class NetworkAntenna
    {
        /// <summary>
        /// 通信状態の更新間隔
        /// </summary>
        private const float UpdateTimeSec = 1.0f;

        /// <summary>
        /// 通信状態の更新タイマー
        /// </summary>
        private TimeMeasurer updateTimeMeasurer_ = new TimeMeasurer();

        /// <summary>
        /// 表示物
        /// </summary>
        public GameObject parent;

        /// <summary>
        /// 枠
        /// </summary>
        public GameObject frame;

        /// <summary>
        /// アイコン１段目
        /// </summary>
        public GameObject icon_1;

        /// <summary>
        /// アイコン２段目
        /// </summary>
        public GameObject icon_2;

        /// <summary>
        /// アイコン３段目
        /// </summary>
        public GameObject icon_3;

        /// <summary>
        /// アイコン４段目
        /// </summary>
        public GameObject icon_4;

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            // Replacing the timer restarts the one-second interval, and the icons stay hidden
            // until the first Update after that interval picks one from the ping.
            updateTimeMeasurer_ = new TimeMeasurer();
            parent.SetActive(true);
            frame.SetActive(true);
            icon_1.SetActive(false);
            icon_2.SetActive(false);
            icon_3.SetActive(false);
            icon_4.SetActive(false);
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void Update()
        {
            // Throttles the ping check to once per UpdateTimeSec; Reset restarts the interval from
            // this frame, so checks are spaced at least one second apart rather than catching up.
            if (updateTimeMeasurer_ != null && updateTimeMeasurer_.HasPassed(UpdateTimeSec))
            {
                updateTimeMeasurer_.Reset();
                GameObject activeGo = null;
                // All four icons start as candidates to hide; the chosen icon is removed from this
                // list so the loop below turns off only the others.
                List<GameObject> noneActiveGos = new List<GameObject>();
                noneActiveGos.Add(icon_1);
                noneActiveGos.Add(icon_2);
                noneActiveGos.Add(icon_3);
                noneActiveGos.Add(icon_4);
                // The ping is multiplied by 1000 before the thresholds are compared; for example
                // 0.12 becomes 120, which is above 50 but not above 150, so icon_3 is lit.
                double Ping = (IWClient.Instance.Ping * 1000);
                // Bands from worst to best: above 1000 no icon, above 300 icon_1, above 150
                // icon_2, above 50 icon_3, above 0 icon_4. A value of 0 or below also leaves
                // activeGo null, so every icon is hidden in both extremes.
                if (Ping > 1000)
                {
                    activeGo = null;
                }
                else if (Ping > 300)
                {
                    activeGo = icon_1;
                }
                else if (Ping > 150)
                {
                    activeGo = icon_2;
                }
                else if (Ping > 50)
                {
                    activeGo = icon_3;
                }
                else if (Ping > 0)
                {
                    activeGo = icon_4;
                }
                if (activeGo != null)
                {
                    // The activeSelf checks here and in the loop skip SetActive calls for objects
                    // already in the wanted state.
                    if (!activeGo.activeSelf)
                    {
                        activeGo.SetActive(true);
                    }
                    noneActiveGos.Remove(activeGo);
                }
                foreach (var go in noneActiveGos)
                {
                    if (go.activeSelf)
                    {
                        go.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// ギミック編集マーク
    /// </summary>
    [System.Serializable]
    public class GimmickEditMark
    {
        /// <summary>
        /// 枠
        /// </summary>
        public GameObject frame;

        /// <summary>
        /// アイコン
        /// </summary>
        public GameObject icon;

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            // Both parts start hidden, and SetDispGimmickEditMark switches frame and icon
            // together, so after either call they are always in the same state.
            frame.SetActive(false);
            icon.SetActive(false);
        }

        /// <summary>
        /// 表示設定
        /// </summary>
        /// <param name="disp">表示するか</param>
        public void SetDispGimmickEditMark(bool disp)
        {
            frame.SetActive(disp);
            icon.SetActive(disp);
        }
    }

    /// <summary>
    /// UserListボタン
    /// </summary>
    [System.Serializable]
    public class UserListButton
    {
        /// <summary>
        /// Normal
        /// </summary>
        public UiColliderButton normal;

        /// <summary>
        /// Face
        /// </summary>
        public UiColliderButton face;
    }

    /// <summary>
    /// Visibleボタン
    /// </summary>
    [System.Serializable]
    public class VisibleButton
    {
        /// <summary>
        /// マイナスボタン
        /// </summary>
        public UiColliderButton minus;

        /// <summary>
        /// プラスボタン
        /// </summary>
        public UiColliderButton plus;
    }

    /// <summary>
    /// ボイスチャット情報マネージャー
    /// </summary>
    public class VoiceChatInfoManager : SingletonMonoBehaviour<VoiceChatInfoManager>
    {
        /// <summary>
        /// ウェブカメラカテゴリ
        /// </summary>
        public enum WebCameraSize
        {
            /// <summary>
            /// None makes UpdateUserListButton enable the normal list button; Normal or Max enables
            /// the face list button instead.
            /// </summary>
            None,
            Normal,
            Max,
        }

        [SerializeField]
        public GameObject parentFrame;

        /// <summary>
        /// 自分ユーザー
        /// </summary>
        [SerializeField]
        VoiceChatUser voiceChatUser;

        /// <summary>
        /// マイクのON・OFF
        /// </summary>
        [SerializeField]
        public VoiceChatSwitcherMic voiceChatSwitcherMic;

        /// <summary>
        /// ラウドスピーカーのON・OFF
        /// </summary>
        [SerializeField]
        public VoiceChatSwitcherLoudspeaker voiceChatSwitcherLoudspeaker;

        /// <summary>
        /// カメラのON・OFF
        /// </summary>
        [SerializeField]
        public VoiceChatSwitcherCam voiceChatSwitcherCam;

        /// <summary>
        /// ウェブカメラオブジェクト
        /// </summary>
        [SerializeField]
        public GameObject webCameraObject;

        /// <summary>
        /// フレーム
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(VoiceChatType))]
        GameObject[] frames;

        /// <summary>
        /// ユーザーリスト
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(VoiceChatType))]
        VoiceChatUserListBase[] userLists;

        /// <summary>
        /// ボタン
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(VoiceChatType))]
        GameObject[] buttons;

        /// <summary>
        /// UserListボタン
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(UserListButton))]
        UserListButton[] userListButtons;

        /// <summary>
        /// Visibleボタン
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(VisibleButton))]
        VisibleButton[] visibleButtons;

        /// <summary>
        /// 通信状態表示
        /// </summary>
        [SerializeField]
        NetworkAntenna networkAntenna;

        /// <summary>
        /// ギミック編集マーク
        /// </summary>
        [SerializeField]
        GimmickEditMark gimmickEditMark;

        /// <summary>
        /// Used only for PrivateVoiceChat: UpdateVisibleButton shows it while the user list is
        /// hidden and hides it while the list is shown.
        /// </summary>
        [SerializeField]
        GameObject privateVoiceChatFooterSpace;

        /// <summary>
        /// 初期化済み
        /// </summary>
        bool initialized_ = false;

        /// <summary>
        /// ボイスチャット情報
        /// </summary>
        Dictionary<string, VoiceChatInfo> voiceChatInfos_ = new Dictionary<string, VoiceChatInfo>();

        /// <summary>
        /// 自分のボイスチャット情報
        /// </summary>
        VoiceChatInfo selfPlayerVoiceChatInfo_ = null;

        /// <summary>
        /// ボイスチャット状態更新間隔（秒）
        /// </summary>
        private const float UpdateVoiceChatInfoTimeSec = 3.0f;

        /// <summary>
        /// ボイスチャット状態更新タイマー
        /// </summary>
        private TimeMeasurer updateVoiceChatInfoTimeMeasurer_ = new TimeMeasurer();

        bool forceUpdateUserList_ = false;

        /// <summary>
        /// 現在ボイスチャットの種類
        /// </summary>
        VoiceChatType currentType_ = VoiceChatType.None;

        /// <summary>
        /// エリアボイスチャットのアクティブ状態
        /// </summary>
        bool areaVoiceChatActive_ = false;

        /// <summary>
        /// ウェブカメラ有効
        /// </summary>
        bool webCameraEnabled_ = false;

        /// <summary>
        /// ウェブカメラ設定値
        /// </summary>
        WebCameraSize webCameraSize_ = WebCameraSize.None;

        /// <summary>
        /// ギミック編集マーク
        /// </summary>
        public GimmickEditMark gimmickEditMark_
        {
            get { return gimmickEditMark; }
        }

        /// <summary>
        /// 現在ボイスチャットの種類
        /// </summary>
        public VoiceChatType currentType
        {
            get { return currentType_; }
        }

        /// <summary>
        /// 初期化済み
        /// </summary>
        public bool initialized
        {
            get { return initialized_; }
        }

        /// <summary>
        /// セルフプレイヤーのボイスチャット情報
        /// </summary>
        public VoiceChatInfo selfPlayerVoiceChatInfo
        {
            get { return selfPlayerVoiceChatInfo_; }
        }

        /// <summary>
        /// 再読み込み強制.
        /// </summary>
        public bool forceUpdateUserList
        {
            get
            {
                return forceUpdateUserList_;
            }
            set
            {
                forceUpdateUserList_ = value;
            }

        }

        /// <summary>
        /// ウェブカメラ有効
        /// </summary>
        public bool webCameraEnabled
        {
            get
            {
                return webCameraEnabled_;
            }
            set
            {
                webCameraEnabled_ = value;
            }

        }

        /// <summary>
        /// ウェブカメラ設定値
        /// </summary>
        public WebCameraSize webCameraSize
        {
            get
            {
                return webCameraSize_;
            }
            set
            {
                // Refreshes only on an actual change. The list update is forced so the selected
                // list redraws for the new size, and each of the three refreshes does nothing
                // while currentType_ is None.
                if (webCameraSize_ != value)
                {
                    webCameraSize_ = value;
                    UpdateUserListButton();
                    UpdateUserList(true);
                    UpdateVisibleButton();
                }
            }

        }

        /// <summary>
        /// ワールド参加直後の処理
        /// </summary>
        public void WorldJoinSetUp(bool reconnect = false)
        {
            // The mic, loudspeaker and webcam objects are shown on every join; the camera switcher
            // and the per-type picture-in-picture buttons additionally require the webcam feature
            // in AppConfig and the matching flag on the event ticket info.
            webCameraObject.SetActive(true);
            voiceChatSwitcherMic.gameObject.SetActive(true);
            voiceChatSwitcherLoudspeaker.gameObject.SetActive(true);
            voiceChatSwitcherCam.gameObject.SetActive(AppConfig.WebCameraForChatEnabled && UserInfoManager.Instance.eventTicketInfo.isUseCamera);

            foreach (var button in buttons)
            {
                if (button != null)
                {
                    button.SetActive(AppConfig.WebCameraForChatEnabled && UserInfoManager.Instance.eventTicketInfo.isPicInPicList);
                }
            }

            // A reconnect keeps the current type, camera size, user lists and info dictionary, and
            // only lets the user panel and switchers run their reconnect setup.
            if (reconnect)
            {
                voiceChatUser.WorldJoinSetUp(reconnect);
                voiceChatSwitcherMic.WorldJoinSetUp(reconnect);
                voiceChatSwitcherLoudspeaker.WorldJoinSetUp(reconnect);
                voiceChatSwitcherCam.WorldJoinSetUp(reconnect);
            }
            else
            {
                // currentType_ is cleared before webCameraSize is reset, so the setter's refresh
                // calls see type None and leave the previous type's buttons and list as they are.
                currentType_ = VoiceChatType.None;
                webCameraSize = VoiceChatInfoManager.WebCameraSize.None;
                areaVoiceChatActive_ = false;
                // Each list drops its VoiceChatInfo references and data before the shared
                // dictionary and the self-player reference are cleared, so no list keeps entries
                // from the previous world.
                foreach (var userList in userLists)
                {
                    if (userList != null)
                    {
                        userList.ClearVoiceChatInfos();
                        userList.ClearData();
                    }
                }
                voiceChatInfos_.Clear();
                selfPlayerVoiceChatInfo_ = null;
                voiceChatUser.WorldJoinSetUp(reconnect);
                voiceChatSwitcherMic.WorldJoinSetUp(reconnect);
                voiceChatSwitcherLoudspeaker.WorldJoinSetUp(reconnect);
                voiceChatSwitcherCam.WorldJoinSetUp(reconnect);
                // With currentType_ already None this call changes nothing; the visibility buttons
                // are set again once Update picks a type through SetType.
                UpdateVisibleButton();
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            // The switchers and gimmick mark are initialized before initialized_ is set, so
            // callers polling initialized see true only after these calls return.
            voiceChatSwitcherMic.Initialize();
            voiceChatSwitcherLoudspeaker.Initialize();
            voiceChatSwitcherCam.Initialize();
            gimmickEditMark.Initialize();
            initialized_ = true;
        }

        /// <summary>
        /// Start
        /// </summary>
        void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Update
        /// </summary>
        void Update()
        {
            // Nothing here is refreshed until a RoomInfoManager exists and reports the room as
            // entered; the antenna keeps updating even before login completes.
            if (RoomInfoManager.HasInstance)
            {
                if (RoomInfoManager.Instance.IsEnteredRoom)
                {
                    if (networkAntenna != null)
                    {
                        networkAntenna.Update();
                    }
                    if (mmvv.MMVVEngineManager.Instance.loginState == mmvv.MMVVEngineManager.LoginState.LoggedIn)
                    {
                        // When the own voice goes to a loudspeaker connection, the stacked
                        // connection beneath it decides the type, so a loudspeaker broadcast does
                        // not change which list is shown.
                        ConnectionType transmittingConnectionType = MMVVServiceManager.Instance.GetConnectionTypeOfTransmitting();
                        if (transmittingConnectionType == ConnectionType.LoudspeakerWorld || transmittingConnectionType == ConnectionType.LoudspeakerArea)
                        {
                            transmittingConnectionType = MMVVServiceManager.Instance.PeekStackTransmittingConnectionType();
                        }
                        // Normal maps to area or open chat depending on the flag set through
                        // SetAreaVoiceChatActive; PrivateArea maps to area and PrivateWorld to
                        // private. Any other type leaves currentType_ unchanged.
                        if (transmittingConnectionType == ConnectionType.Normal)
                        {
                            if (areaVoiceChatActive_)
                            {
                                SetType(VoiceChatType.AreaVoiceChat);
                            }
                            else
                            {
                                SetType(VoiceChatType.OpenVoiceChat);
                            }
                        }
                        else if (transmittingConnectionType == ConnectionType.PrivateArea)
                        {
                            SetType(VoiceChatType.AreaVoiceChat);
                        }
                        else if (transmittingConnectionType == ConnectionType.PrivateWorld)
                        {
                            SetType(VoiceChatType.PrivateVoiceChat);
                        }
                        // Called every frame while logged in, but UpdateVoiceChatInfo throttles
                        // itself to one pass every three seconds.
                        UpdateVoiceChatInfo();
                    }
                }
            }
        }

        /// <summary>
        /// ボイスチャットの種類をセットする
        /// </summary>
        /// <param name="type">ボイスチャットの種類</param>
        void SetType(VoiceChatType type)
        {
            // Everything below runs only when the type changes, so the per-frame calls from Update
            // do no work while the type is stable.
            if (currentType_ != type)
            {
                currentType_ = type;
                for (int i = 0; i < frames.Length; ++i)
                {
                    // Only the frame whose index equals the type's integer value stays active;
                    // every other frame is hidden.
                    frames[i].SetActive(i == (int)currentType_);
                }
                // The bounds check skips a type without a list slot; the newly selected list is
                // refreshed with both flags set.
                if (((int)currentType_) < userLists.Length)
                {
                    userLists[(int)currentType_].UpdateUserList(true, true);
                }
                if (AppConfig.WebCameraForChatEnabled)
                {
                    if (UserInfoManager.Instance.eventTicketInfo.isPicInPicList)
                    {
                        // The new type's picture-in-picture buttons become interactable only where
                        // the webcam can be used for this type, and each animator is switched to
                        // the matching Normal or Disabled state so the look follows the
                        // interactable flag.
                        var enabled = ImageDistributionServiceManager.Instance.IsUseWebCameraForChat(type);
                        var buttonsInChildren = buttons[(int)type].GetComponentsInChildren<UnityEngine.UI.Button>();
                        var playNormal = enabled ? "Normal" : "Disabled";
                        foreach (var button in buttonsInChildren)
                        {
                            button.interactable = enabled;
                            button.animationTriggers.normalTrigger = playNormal;
                            button.animator.Play(playNormal);
                        }
                    }
                    if (UserInfoManager.Instance.eventTicketInfo.isUseCamera)
                    {
                        // An empty uuid is used when any link of the login info chain is null.
                        string characterUuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

                        // Camera sharing stays enabled when HasMic reports true for the own
                        // character, with the second argument true unless the loudspeaker area is
                        // enabled. Otherwise it falls back to whether the webcam is usable for the
                        // new type.
                        var enabled = MMVVServiceManager.Instance.HasMic(characterUuid,
                            !LoudSpeakerVoiceChatManager.Instance.IsEnabledLoudspeakerArea);
                        if (!enabled)
                        {
                            enabled = ImageDistributionServiceManager.Instance.IsUseWebCameraForChat(type);
                        }

                        SetCameraSharingButton(enabled);
                    }
                }
                // Runs after currentType_ has changed so both refreshes index the new type's
                // slots.
                UpdateUserListButton();
                UpdateVisibleButton();
            }
        }

        /// <summary>
        /// Enabling only unlocks the camera switcher. Disabling locks it, resets the camera size to
        /// None through the property, which refreshes the list buttons and the list, and if the
        /// camera is still on, clicks the switcher once so that it turns off.
        /// </summary>
        public void SetCameraSharingButton(bool enabled)
        {
            if (enabled)
            {
                voiceChatSwitcherCam.SetButtonDisable(false);
            }
            else
            {
                voiceChatSwitcherCam.SetButtonDisable(true);
                OnClickWebCameraSizeNone();
                if (!voiceChatSwitcherCam.mute)
                {
                    voiceChatSwitcherCam.OnClickButton();
                }
            }
        }

        /// <summary>
        /// 現在のボイスチャットの種類でウェブカメラが使えないロケーションにいる場合のみカメラ共有ボタンを設定する
        /// </summary>
        public void SetCameraSharingButtonInLocationWhereCameraSharingIsDisabled(bool enabled)
        {
            // Acts only where the current type cannot use the webcam; in other types the button
            // state chosen by SetType is left alone.
            if (AppConfig.WebCameraForChatEnabled
                && UserInfoManager.Instance.eventTicketInfo.isUseCamera
                && !ImageDistributionServiceManager.Instance.IsUseWebCameraForChat(currentType)
               )
            {
                SetCameraSharingButton(enabled);
            }
        }

        /// <summary>
        /// ボイスチャット情報の追加
        /// </summary>
        /// <param name="character_uuid">character_uuid</param>
        /// <param name="voiceChatInfo">ボイスチャット情報</param>
        public void AddVoiceChatInfo(string character_uuid, VoiceChatInfo voiceChatInfo)
        {
            // Null or empty uuids are ignored without a log or exception.
            if (!string.IsNullOrEmpty(character_uuid))
            {
                if (voiceChatInfos_.ContainsKey(character_uuid))
                {
                    // A replaced entry is flagged isDirty before it is dropped, so the old object
                    // carries that flag after losing its slot; removing first keeps Add from
                    // throwing on the duplicate key.
                    voiceChatInfos_[character_uuid].isDirty = true;
                    voiceChatInfos_.Remove(character_uuid);
                }
                voiceChatInfos_.Add(character_uuid, voiceChatInfo);
                // The self-player reference is overwritten only by an info marked isSelfPlayer;
                // adding another user's info leaves it unchanged.
                if (voiceChatInfo.isSelfPlayer)
                {
                    selfPlayerVoiceChatInfo_ = voiceChatInfo;
                }
            }
        }

        /// <summary>
        /// ボイスチャット状態取得
        /// </summary>
        /// <param name="character_uuid">character_uuid</param>
        /// <returns>ボイスチャット状態</returns>
        public VoiceChatInfo GetVoiceChatInfo(string character_uuid)
        {
            VoiceChatInfo ret = null;
            // Returns null for a null or empty uuid or an unknown key.
            if (!string.IsNullOrEmpty(character_uuid) && voiceChatInfos_.ContainsKey(character_uuid))
            {
                ret = voiceChatInfos_[character_uuid];
            }
            return ret;
        }

        /// <summary>
        /// ボイスチャット状態取得
        /// </summary>
        /// <param name="senderAppUserIntId">送信者のapp_user_int_id</param>
        /// <param name="connectionType">通信種別</param>
        /// <returns>ボイスチャット状態</returns>
        public VoiceChatInfo GetVoiceChatInfo(uint senderAppUserIntId, ConnectionType connectionType = MMVVServiceManager.ConnectionType.None)
        {
            VoiceChatInfo voiceChatInfo = null;
            // This is a linear scan. The id matches a key when the key's string hash code equals
            // the id reinterpreted as int, the same mapping that SetWebCamImage(string) uses.
            // ConnectionType.None accepts any primary connection; otherwise the first entry in
            // dictionary order whose hash and primary type both match is returned.
            foreach (var kv in voiceChatInfos_)
            {
                if (kv.Key.GetHashCode() == (int)senderAppUserIntId)
                {
                    if (connectionType == ConnectionType.None || connectionType == kv.Value.primary_connectionType)
                    {
                        voiceChatInfo = kv.Value;
                        break;
                    }
                }
            }
            return voiceChatInfo;
        }

        /// <summary>
        /// ユーザー名の更新
        /// </summary>
        /// <param name="character_uuid">character_uuid</param>
        /// <param name="character_name">キャラクター名</param>
        public void UpdateName(string character_uuid, string character_name)
        {
            // Renames the own user panel only when its uuid matches; the current type's list is
            // then force-refreshed whichever user was renamed.
            if (voiceChatUser != null && voiceChatUser.userBaseInfoDisplayController.uuid == character_uuid)
            {
                voiceChatUser.userBaseInfoDisplayController.Setup(character_name, character_uuid);
            }

            if (currentType_ != VoiceChatType.None)
            {
                userLists[(int)currentType_].UpdateUserList(true);
            }
        }

        /// <summary>
        /// ユーザーリストの更新
        /// </summary>
        /// <param name="force">強制更新</param>
        public void UpdateUserList(bool force = false)
        {
            // No list is touched while the type is None.
            if (currentType_ != VoiceChatType.None)
            {
                userLists[(int)currentType_].UpdateUserList(force);
            }
        }

        /// <summary>
        /// ユーザーリストボタンの更新
        /// </summary>
        private void UpdateUserListButton()
        {
            // Both guards must hold: the webcam must be usable for the current type and a type
            // must be selected. The normal and face buttons are then enabled exclusively: normal
            // for size None, face for Normal or Max.
            if (ImageDistributionServiceManager.Instance.IsUseWebCameraForChat(currentType) && currentType_ != VoiceChatType.None)
            {
                UserListButton userListButton = userListButtons[(int)currentType_];
                if (webCameraSize_ == WebCameraSize.None)
                {
                    userListButton.face.SetButtonEnabled(false);
                    userListButton.normal.SetButtonEnabled(true);
                }
                else
                {
                    userListButton.normal.SetButtonEnabled(false);
                    userListButton.face.SetButtonEnabled(true);
                }
            }
        }

        /// <summary>
        /// Visibleボタンの更新
        /// </summary>
        private void UpdateVisibleButton()
        {
            if (currentType_ != VoiceChatType.None)
            {
                VisibleButton visibleButton = visibleButtons[(int)currentType_];
                GameObject button = buttons[(int)currentType_];
                VoiceChatUserListBase userList = userLists[(int)currentType_];
                // The persisted visibility setting drives the pieces together. When the list is
                // visible, the minus button, the type's picture-in-picture button (subject to the
                // webcam feature and ticket flag) and the list's parent object are shown. When it
                // is hidden, the plus button is shown and the rest are hidden.
                if (AppConfig.Instance.visibleVoiceChatUserList)
                {
                    visibleButton.minus.gameObject.SetActive(true);
                    visibleButton.plus.gameObject.SetActive(false);
                    if (button != null)
                    {
                        button.SetActive(AppConfig.WebCameraForChatEnabled && UserInfoManager.Instance.eventTicketInfo.isPicInPicList);
                    }
                    userList.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    visibleButton.minus.gameObject.SetActive(false);
                    visibleButton.plus.gameObject.SetActive(true);
                    if (button != null)
                    {
                        button.SetActive(false);
                    }
                    userList.transform.parent.gameObject.SetActive(false);
                }
                // The footer spacer applies only to the private type and is shown exactly when the
                // list is hidden.
                if (currentType_ == VoiceChatType.PrivateVoiceChat)
                {
                    privateVoiceChatFooterSpace.SetActive(!AppConfig.Instance.visibleVoiceChatUserList);
                }
            }
        }

        /// <summary>
        /// 現在のボイスチャット種類で表示されているボイスチャット情報リストを取得する
        /// </summary>
        /// <returns>ボイスチャット情報リスト</returns>
        public List<VoiceChatInfo> GetVoiceChatInfos()
        {
            // Returns null rather than an empty list when no type is selected; otherwise the
            // current type's user list supplies the infos.
            if (currentType_ != VoiceChatType.None)
            {
                return userLists[(int)currentType_].GetVoiceChatInfos();
            }
            return null;
        }


        public void UpdateVoiceChatInfo()
        {
            // Runs once per UpdateVoiceChatInfoTimeSec. The own transmitting type, the loudspeaker
            // area engine and the parallel id are read once per pass and shared by all entries.
            if (updateVoiceChatInfoTimeMeasurer_.HasPassed(UpdateVoiceChatInfoTimeSec))
            {
                updateVoiceChatInfoTimeMeasurer_.Reset();
                ConnectionType connectionTypeTransmitting = MMVVServiceManager.Instance.GetConnectionTypeOfTransmitting();
                MMVVEngine mmvvEngineLoudSpeakersArea = MMVVServiceManager.Instance.GetMMVVEngine(ConnectionType.LoudspeakerArea);
                // parallelId falls back to 0 when there is no self avatar, which lets every entry
                // with a found room member count as a participant below.
                int parallelId = NetworkPlayerManager.Instance.SelfAvatar?.GetParallelId() ?? 0;
                foreach (var voiceChatInfo in voiceChatInfos_.Values)
                {
                    // The own entry is never re-evaluated here.
                    if (!voiceChatInfo.isSelfPlayer)
                    {
                        // base_connectionType is the primary connection unless that is a
                        // loudspeaker one, in which case the secondary is used; the cached
                        // roomMember is looked up on this base connection.
                        voiceChatInfo.base_connectionType = voiceChatInfo.primary_connectionType;
                        if (voiceChatInfo.base_connectionType == ConnectionType.LoudspeakerWorld ||
                            voiceChatInfo.base_connectionType == ConnectionType.LoudspeakerArea)
                        {
                            voiceChatInfo.base_connectionType = voiceChatInfo.secondary_connectionType;
                        }
                        voiceChatInfo.roomMember =
                            MMVVServiceManager.Instance.GetRoomMember(voiceChatInfo.base_connectionType,
                            voiceChatInfo.userBaseInfoDisplayController.uuid);
                        // remoteTransmittingConnectionType is the connection on which this user is
                        // then looked up as a room member; it stays None when no connection
                        // applies, which leads to the non-participant branch.
                        ConnectionType remoteTransmittingConnectionType = ConnectionType.None;
                        var connectionTypeReceiving = voiceChatInfo.primary_connectionType;
                        switch (connectionTypeReceiving)
                        {
                            // A world loudspeaker sender always counts as a participant and skips
                            // the member lookup below.
                            case ConnectionType.LoudspeakerWorld:
                                voiceChatInfo.isExistChannelParticipant = true;
                                UpdateWipeVoiceChatUser(voiceChatInfo);
                                continue;

                            case ConnectionType.LoudspeakerArea:
                                // If the own voice also goes to the loudspeaker area, the sender's
                                // secondary connection is checked; otherwise the loudspeaker area
                                // itself is checked, but only when its engine exists.
                                if (connectionTypeTransmitting == ConnectionType.LoudspeakerArea)
                                {
                                    remoteTransmittingConnectionType = voiceChatInfo.secondary_connectionType;
                                }
                                else if (mmvvEngineLoudSpeakersArea != null)
                                {
                                    remoteTransmittingConnectionType = ConnectionType.LoudspeakerArea;
                                }
                                break;

                            default:
                                // The own loudspeaker transmission is replaced by the stacked type
                                // beneath it. This reassigns the shared local, so entries later in
                                // the same pass, including ones in the LoudspeakerArea case, also
                                // see the stacked type.
                                if (connectionTypeTransmitting == ConnectionType.LoudspeakerWorld ||
                                    connectionTypeTransmitting == ConnectionType.LoudspeakerArea)
                                {
                                    connectionTypeTransmitting =
                                        MMVVServiceManager.Instance.PeekStackTransmittingConnectionType();
                                }
                                // A sender is looked up only when its primary connection equals
                                // the connection the own voice uses.
                                if (connectionTypeReceiving == connectionTypeTransmitting)
                                {
                                    remoteTransmittingConnectionType = connectionTypeTransmitting;
                                }
                                break;
                        }
                        RoomMember roomMember = null;
                        // When the types agree, the member already fetched for the base connection
                        // is reused instead of a second lookup.
                        if (remoteTransmittingConnectionType == voiceChatInfo.base_connectionType)
                        {
                            roomMember = voiceChatInfo.roomMember;
                        }
                        else if (remoteTransmittingConnectionType != ConnectionType.None)
                        {
                            roomMember =
                                MMVVServiceManager.Instance.GetRoomMember(remoteTransmittingConnectionType,
                                                                          voiceChatInfo.userBaseInfoDisplayController.uuid);
                        }
                        // A loudspeaker area sender found as a member counts as a participant
                        // regardless of its staff state, and the wipe list is then updated.
                        if (roomMember != null && connectionTypeReceiving == ConnectionType.LoudspeakerArea)
                        {
                            voiceChatInfo.isExistChannelParticipant = true;
                        }
                        else if (roomMember != null && (parallelId == 0 || !voiceChatInfo.isParallelStaff))
                        {
                            //隣室用スタッフでない場合は参加者と判定する
                            voiceChatInfo.isExistChannelParticipant = true;
                            // This branch continues without calling UpdateWipeVoiceChatUser, so
                            // the wipe membership of such an entry is not changed in this pass.
                            continue;
                        }
                        else
                        {
                            // Reached when no member was found, or when the user is parallel staff
                            // while the own avatar has a non-zero parallel id.
                            voiceChatInfo.isExistChannelParticipant = false;
                        }
                        UpdateWipeVoiceChatUser(voiceChatInfo);
                    }
                }
            }

        }

        /// <summary>
        /// Calls AddUser only for a participant not yet marked as added, and RemoveUser only for a
        /// non-participant still marked as added; any other combination does nothing.
        /// </summary>
        private void UpdateWipeVoiceChatUser(VoiceChatInfo voiceChatInfo)
        {
            if (voiceChatInfo.isExistChannelParticipant)
            {
                if (!voiceChatInfo.isAddedWipeVoiceChatUser)
                {
                    WipeVoiceChatUser.Instance.AddUser(voiceChatInfo.userBaseInfoDisplayController.uuid);
                }
            }
            else
            {
                if (voiceChatInfo.isAddedWipeVoiceChatUser)
                {
                    WipeVoiceChatUser.Instance.RemoveUser(voiceChatInfo.userBaseInfoDisplayController.uuid);
                }
            }
        }

        /// <summary>
        /// エリアボイスチャットのアクティブ状態を設定する
        /// </summary>
        /// <param name="active">アクティブ状態</param>
        public void SetAreaVoiceChatActive(bool active)
        {
            // Read by Update only while the own transmission resolves to ConnectionType.Normal,
            // where it chooses between area and open chat.
            areaVoiceChatActive_ = active;
        }

        /// <summary>
        /// Mic Mute を変更する
        /// </summary>
        public void OnClickMicMute()
        {
            if (voiceChatSwitcherMic != null)
            {
                voiceChatSwitcherMic.OnClickButton();
            }
        }

        /// <summary>
        /// ウェブカメラ画像を設定する
        /// </summary>
        /// <param name="appUserIntId">チャットユーザのapp_user_int_id</param>
        /// <param name="webCamImage">ウェブカメラ画像情報</param>
        public void SetWebCamImage(uint appUserIntId, WebCamImage webCamImage)
        {
            // Images are forwarded only to the current type's list; with type None they are
            // dropped.
            if (currentType_ != VoiceChatType.None)
            {
                userLists[(int)currentType_].SetWebCamImage(appUserIntId, webCamImage);
            }
        }

        /// <summary>
        /// ウェブカメラ画像を設定する
        /// </summary>
        /// <param name="uuid">チャットユーザのchararacter_uuid</param>
        /// <param name="webCamImage">ウェブカメラ画像情報</param>
        public void SetWebCamImage(string uuid, WebCamImage webCamImage)
        {
            if (!string.IsNullOrEmpty(uuid))
            {
                // The uuid's hash code is cast to uint and GetVoiceChatInfo(uint) casts it back to
                // int: for example, a hash of -5 becomes 4294967291, and in an unchecked context
                // that becomes -5 again, so the two lookups agree.
                SetWebCamImage((uint)uuid.GetHashCode(), webCamImage);
            }
        }

        /// <summary>
        /// ウェブカメラサイズをなしに設定する
        /// </summary>
        public void OnClickWebCameraSizeNone()
        {
            // Assigning through the property runs the setter, which refreshes the list buttons,
            // the list and the visibility buttons.
            if (webCameraSize != WebCameraSize.None)
            {
                webCameraSize = WebCameraSize.None;
            }
        }

        /// <summary>
        /// ウェブカメラサイズを通常に設定する
        /// </summary>
        public void OnClickWebCameraSizeNormal()
        {
            if (webCameraSize != WebCameraSize.Normal)
            {
                webCameraSize = WebCameraSize.Normal;
            }
        }

        /// <summary>
        /// ユーザーリスト非表示に設定する
        /// </summary>
        public void OnClickVisibleMinus()
        {
            // The choice is stored in AppConfig first, so UpdateVisibleButton reads the new value.
            AppConfig.Instance.SetVisibleVoiceChatUserList(false);
            UpdateVisibleButton();
        }

        /// <summary>
        /// ユーザーリスト表示に設定する
        /// </summary>
        public void OnClickVisiblePlus()
        {
            AppConfig.Instance.SetVisibleVoiceChatUserList(true);
            UpdateVisibleButton();
        }
    }
}
