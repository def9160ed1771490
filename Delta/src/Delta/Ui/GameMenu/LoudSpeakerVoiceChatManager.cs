/*
 * Runs loudspeaker voice chat, in which a few users are heard by everyone on a room-wide channel
 * or on the channel of the loudspeaker area they stand in. WorldJoinSetUp and OnEnterArea start
 * the Setup coroutine. It waits until the character and room UUIDs are known, then connects the
 * voice service and the image distribution service to a channel whose name is built from the room
 * UUID, the connection type and, for areas, the area id. The held mic is tracked in holdMicIndex
 * and holdMicAreaId. GetMic and ReceiveGrantMic set them, and PutMic, ReleaseMic, OnExitArea and
 * WorldLeave clear them. Update refreshes the mic indicator and host button every three seconds,
 * and on every frame reconnects the area channel if its engine is missing.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using IwSdk.Component.Area;
using IwSdk.Common.Constant;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Avatar;
using Delta.Avatar.Animation;
using Delta.Network.RealTime;
using Delta.Ui.Common;
using Delta.Ui.GameMenu.VoiceChat;
using ImageDistribution;
using Delta.VtClient;

namespace Delta.Ui.GameMenu
{
    public class LoudSpeakerVoiceChatManager : SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>
    {
        /// <summary>
        /// Set by Setup's wait loop. GetMic, PutMic and ReleaseMicFromNetworkDisconnection compare
        /// or use it to tell whether the local user owns a mic.
        /// </summary>
        string currentCharacterUuid = "";
        /// <summary>
        /// Prefix of every channel name that Setup and Update build. WorldLeave clears it.
        /// </summary>
        string currentRoomUuid = "";
        /// <summary>
        /// Id of the loudspeaker area the user is in, or -1 when in no area. FindAvailableMicIndex
        /// and SendGrantMic treat -1 as the world channel.
        /// </summary>
        int currentAreaId = -1;
        /// <summary>
        /// Area id recorded when a mic is taken. -1 means the world channel, an area id means that
        /// area's channel, and -2 means no mic is held. Release code passes holdMicAreaId == -1 as
        /// the world flag.
        /// </summary>
        int holdMicAreaId = -2;
        /// <summary>
        /// Slot index of the mic the local user holds, or -1 when none. Leave, exit and release
        /// code check it before putting the mic back.
        /// </summary>
        int holdMicIndex = -1;
        /// <summary>
        /// Limits the status block at the top of Update to one run per UpdateTimeSec. OnExitArea
        /// sets its force flag.
        /// </summary>
        TimeMeasurer updateTimeMeasurer_ = new TimeMeasurer();
        MMVVServiceManager mmvvServiceManager = null;
        /// <summary>
        /// Decides whether OnJoinChannel enables the loudspeaker buttons. Setup sets it only for
        /// hosts, and ReceiveGrantMic sets it for any grantee. Releasing recomputes it as host
        /// authority plus a selected mic device.
        /// </summary>
        bool canUseMic = false;
        /// <summary>
        /// Makes the one-time part of Setup (state reset, area lookup, UUID wait) run once per
        /// world join. WorldLeave clears it so the next join repeats that part.
        /// </summary>
        bool isSetupCompleted = false;
        /// <summary>
        /// Loudspeaker areas of the current world, read once in Setup. A non-empty array puts the
        /// manager in area mode, where the world channel is never joined. It is null before Setup
        /// and after WorldLeave.
        /// </summary>
        IW_LoudSpeakerArea[] areas = null;
        const float UpdateTimeSec = 3.0f;
        /// <summary>
        /// Slot count for world-only mode. Only the Max member is read, giving 3.
        /// </summary>
        enum LoudSpeakWorldMicIndex
        {
            LoudSpeakMicWorld0 = 0,
            LoudSpeakMicWorld1 = 1,
            LoudSpeakMicWorld2 = 2,
            LoudSpeakMicWorldMax = 3,
        }
        /// <summary>
        /// Slot count for area mode. Only the Max member is read, which also gives 3.
        /// </summary>
        enum LoudSpeakerAreaMicIndex
        {
            LoudSpeakMicArea0 = 0,
            LoudSpeakMicArea1 = 1,
            LoudSpeakMicArea2 = 2,
            LoudSpeakMicAreaMax = 3,
        }
        /// <summary>
        /// Fetches MMVVServiceManager.Instance on first access and caches it in the backing field.
        /// </summary>
        MMVVServiceManager MmvvServiceManager
        {
            get
            {
                if (mmvvServiceManager == null)
                {
                    mmvvServiceManager = MMVVServiceManager.Instance;
                }
                return mmvvServiceManager;
            }
        }
        public bool loudSpeakerAreaGimmickEnable { get; set; }
        /// <summary>
        /// True once Setup has found at least one area. Update passes !IsEnabledLoudspeakerArea as
        /// the world-channel flag to HasMic and MicIsUsed, so in area mode they query the area
        /// channel.
        /// </summary>
        public bool IsEnabledLoudspeakerArea => areas != null && areas.Length > 0;
        /// <summary>
        /// Number of slots Update scans for the host button. Both enums give 3, so either branch
        /// yields the same count.
        /// </summary>
        public int LoudspeakMicMax
        {
            get
            {
                if (!IsEnabledLoudspeakerArea)
                {
                    // ワールドのみなら3ch
                    return (int)LoudSpeakWorldMicIndex.LoudSpeakMicWorldMax;
                }
                return (int)LoudSpeakerAreaMicIndex.LoudSpeakMicAreaMax;
            }
        }
        /// <summary>
        /// Coroutine shared by world join and area entry. The first call after a join initialises
        /// state and waits for the UUIDs. Later calls skip straight to connecting. Example: room
        /// "R1" gives the world channel "R1_LoudspeakerWorld", and area 5 gives
        /// "R1_LoudspeakerArea_5", since enum ToString returns the member name.
        /// </summary>
        IEnumerator Setup(MMVVServiceManager.ConnectionType connectionType, IW_LoudSpeakerArea area = null)
        {
            // Recomputed on every call, so entering an area resets canUseMic to host authority
            // even after a grant.
            canUseMic = UserInfoManager.Instance.userRoomAuthority == IW_AuthorityType.HOST;
            if (!isSetupCompleted)
            {
                isSetupCompleted = true;
                currentAreaId = -1; holdMicAreaId = -2; holdMicIndex = -1;
                // Read before the wait loop, so the early exit at the world branch below can
                // inspect it.
                areas = IW_Bridge.Instance.BridgeGimmick.GetLoudSpeakerArea();
                // Yields one frame per pass until both UUIDs are non-empty, logging them each
                // pass. Every channel name depends on the room UUID, and mic ownership checks
                // depend on the character UUID.
                do
                {
                    currentCharacterUuid = UserInfoManager.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";
                    currentRoomUuid = RoomInfoManager.Instance.roomInfo.roomUuid ?? "";

                    UnityEngine.Debug.Log($"LoudSpeaker Current Character Uuid: {currentCharacterUuid}");
                    UnityEngine.Debug.Log($"LoudSpeaker Current Room Uuid: {currentRoomUuid}");

                    yield return null;
                } while (string.IsNullOrEmpty(currentCharacterUuid) || string.IsNullOrEmpty(currentRoomUuid));
            }

            if (connectionType == MMVVServiceManager.ConnectionType.LoudspeakerWorld)
            {
                // In area mode the world channel is not joined, so the coroutine ends without
                // connecting anything.
                if (areas.Length > 0)
                {
                    yield break;
                }
                string channelInfo = $"{currentRoomUuid}_{MMVVServiceManager.ConnectionType.LoudspeakerWorld.ToString()}";
                MmvvServiceManager.Connect(MMVVServiceManager.ConnectionType.LoudspeakerWorld, channelInfo, false, OnJoinChannel, UpdateMicStatus, null);
                ImageDistributionServiceManager.Instance.ConnectForChat(MMVVServiceManager.ConnectionType.LoudspeakerWorld, channelInfo);
            }
            else if (connectionType == MMVVServiceManager.ConnectionType.LoudspeakerArea)
            {
                // area must be non-null here; OnEnterArea always supplies it for this type.
                // currentAreaId is set before connecting so Update's reconnect and
                // FindAvailableMicIndex see the area.
                currentAreaId = area.Id;
                string channelInfo = $"{currentRoomUuid}_{MMVVServiceManager.ConnectionType.LoudspeakerArea.ToString()}_{currentAreaId}";
                MmvvServiceManager.Connect(MMVVServiceManager.ConnectionType.LoudspeakerArea, channelInfo, false, OnJoinChannel, UpdateMicStatus, null);
                ImageDistributionServiceManager.Instance.ConnectForChat(MMVVServiceManager.ConnectionType.LoudspeakerArea, channelInfo);
            }
        }
        /// <summary>
        /// Gives back any held mic and disconnects both connections when this singleton is
        /// destroyed.
        /// </summary>
        void OnDestroy()
        {
            WorldLeave();
        }
        void Update()
        {
            // Only this first block is throttled to three seconds. The area reconnect check after
            // it runs every frame.
            if (updateTimeMeasurer_.HasPassed(UpdateTimeSec))
            {
                updateTimeMeasurer_.Reset();
                // Needs an entered room and a logged-in voice engine. Otherwise the refresh is
                // skipped until the next interval.
                if (RoomInfoManager.HasInstance && RoomInfoManager.Instance.IsEnteredRoom)
                {
                    MMVVServiceManager mmvvServiceManager = MMVVServiceManager.Instance;
                    if (mmvv.MMVVEngineManager.Instance.loginState == mmvv.MMVVEngineManager.LoginState.LoggedIn)
                    {
                        string characterUuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                        // Asks whether the local character holds a mic on the channel of the
                        // current mode. An unknown character becomes an empty UUID.
                        bool hasMic = mmvvServiceManager.HasMic(characterUuid, !IsEnabledLoudspeakerArea);
                        if (hasMic)
                        {
                            // VoiceChatManager による変更が適用されてしまうと
                            // 話し声が届かないと思われるため、このように処理している。
                            MMVVServiceManager.ConnectionType connectionTypeOfTransmitting = mmvvServiceManager.GetConnectionTypeOfTransmitting();
                            // Echo is left untouched. When the type now transmitting differs from
                            // the loudspeaker type while the loudspeaker type sits on top of the
                            // transmitting-type stack, the top is popped. The current type is
                            // pushed in its place, and the voice chat state is sent again.
                            if (connectionTypeOfTransmitting != MMVVServiceManager.ConnectionType.Echo)
                            {
                                MMVVServiceManager.ConnectionType loudSpeakerType = IsEnabledLoudspeakerArea ? MMVVServiceManager.ConnectionType.LoudspeakerArea : MMVVServiceManager.ConnectionType.LoudspeakerWorld;
                                if (connectionTypeOfTransmitting != loudSpeakerType)
                                {
                                    if (mmvvServiceManager.PeekStackTransmittingConnectionType() == loudSpeakerType)
                                    {
                                        mmvvServiceManager.PopStackTransmittingConnectionType();
                                        mmvvServiceManager.PushStackTransmittingConnectionType(connectionTypeOfTransmitting);
                                        UserInfoManager.Instance.SendVoiceChatState();
                                    }
                                }
                            }
                        }
                        // Host only: scans slots 0 to LoudspeakMicMax-1, stops at the first used
                        // one, and passes whether any slot is in use to the loudspeaker button.
                        if (UserInfoManager.Instance.userRoomAuthority == IW_AuthorityType.HOST)
                        {
                            bool isAnyMicUsed = false;
                            for (int loudSpeakerMicIndex = 0; loudSpeakerMicIndex < LoudspeakMicMax; ++loudSpeakerMicIndex)
                            {
                                if (MMVVServiceManager.Instance.MicIsUsed(loudSpeakerMicIndex, !IsEnabledLoudspeakerArea))
                                {
                                    isAnyMicUsed = true;
                                    break;
                                }
                            }
                            MainMenu.Instance.Top.ChangeColliderLoudspeakerButton(isAnyMicUsed);
                        }

                        // Runs for every logged-in user, host or not, so the mic indicator follows
                        // HasMic.
                        VoiceChatInfoManager.Instance.voiceChatSwitcherLoudspeaker.SetHasMic(hasMic);
                    }
                }
            }
            if (areas != null && areas.Length > 0)
            {
                // Nothing is reconnected while voice chat is off or outside every area, which
                // OnExitArea marks with -1.
                if (!AppConfig.VoiceChatEnabled || currentAreaId < 0)
                {
                    // ボイスチャット無効、またはエリアに入っていないときは何もしない
                    return;
                }
                // If the area connection has no engine, reconnects with the same channel name that
                // Setup built for currentAreaId.
                if (MmvvServiceManager.GetMMVVEngine(MMVVServiceManager.ConnectionType.LoudspeakerArea) == null)
                {
                    string channelInfo = $"{currentRoomUuid}_{MMVVServiceManager.ConnectionType.LoudspeakerArea.ToString()}_{currentAreaId}";
                    MmvvServiceManager.Connect(MMVVServiceManager.ConnectionType.LoudspeakerArea, channelInfo, false, OnJoinChannel, UpdateMicStatus, null);
                    ImageDistributionServiceManager.Instance.ConnectForChat(MMVVServiceManager.ConnectionType.LoudspeakerArea, channelInfo);
                }
            }
        }
        /// <summary>
        /// The loudspeaker button is shown only to hosts and starts non-interactable until
        /// OnJoinChannel enables it. This button state is applied even when voice chat is disabled,
        /// and only the Setup start is skipped.
        /// </summary>
        public void WorldJoinSetUp()
        {
            MainMenu.Instance.Top.GetColliderLoudspeakerButton().gameObject.SetActive(
                UserInfoManager.Instance.userRoomAuthority == IW_AuthorityType.HOST);
            MainMenu.Instance.Top.GetColliderLoudspeakerButton().interactable = false;

            if (!AppConfig.VoiceChatEnabled)
            {
                return;
            }

            StartCoroutine(Setup(MMVVServiceManager.ConnectionType.LoudspeakerWorld));
        }
        /// <summary>
        /// Returns any held mic to the channel recorded in holdMicAreaId, then calls Disconnect
        /// with true and with false. It resets the state so the next WorldJoinSetUp runs the full
        /// Setup again. It is also called from OnDestroy.
        /// </summary>
        public void WorldLeave()
        {
            if (MMVVServiceManager.HasInstance)
            {
                if (holdMicIndex != -1)
                {
                    MmvvServiceManager.PutMic(holdMicIndex, holdMicAreaId == -1);
                }
                MmvvServiceManager.Disconnect(true);
                MmvvServiceManager.Disconnect(false);
            }
            currentRoomUuid = "";
            currentAreaId = -1; holdMicAreaId = -2; holdMicIndex = -1;
            canUseMic = false;
            isSetupCompleted = false;
            areas = null;
        }
        /// <summary>
        /// Negative area ids are ignored. After a world join Setup skips its initialisation and
        /// connects straight to the area channel.
        /// </summary>
        public void OnEnterArea(IW_LoudSpeakerArea area)
        {
            if (!AppConfig.VoiceChatEnabled || area.Id < 0)
            {
                return;
            }

            StartCoroutine(Setup(MMVVServiceManager.ConnectionType.LoudspeakerArea, area));
        }
        /// <summary>
        /// When a mic is held, it is put back on the area channel, the raised-hand text is cleared,
        /// and the mic is muted through the mic switcher button if it is not already muted. The
        /// area voice and image connections are then closed, state is reset so Update stops
        /// reconnecting, and the loudspeaker buttons are disabled.
        /// </summary>
        public void OnExitArea(int areaId)
        {
            if (holdMicIndex != -1)
            {
                MmvvServiceManager.PutMic(holdMicIndex, false);
                string characterUuid = UserInfoManager.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";
                NetworkPlayerManager.Instance.SelfAvatar.RpcSend_RaisedHandText(characterUuid, false);

                //現在ミュートしていない場合のみマイクのミュートONを呼び出す
                if (!MMVVServiceManager.Instance.GetMicIsMute())
                {
                    VoiceChatInfoManager.Instance.voiceChatSwitcherMic.OnClickButton();
                }
            }
            MmvvServiceManager.Disconnect(false);
            ImageDistributionServiceManager.Instance.DisconnectForChat(MMVVServiceManager.ConnectionType.LoudspeakerArea);
            currentAreaId = -1; holdMicAreaId = -2; holdMicIndex = -1;

            MainMenu.Instance.Top.GetColliderLoudspeakerButton().interactable = false;

            //拡声マイクのボタンを非アクティブにする
            VoiceChatInfoManager.Instance.voiceChatSwitcherLoudspeaker.SetButtonDisable(true);

            VoiceChatInfoManager.Instance.UpdateUserList(true);
            updateTimeMeasurer_.force = true;
        }
        /// <summary>
        /// Join callback passed to Connect. Buttons are enabled only when canUseMic is true,
        /// meaning a host or a grantee.
        /// </summary>
        void OnJoinChannel()
        {
            if (!canUseMic)
            {
                return;
            }
            MainMenu.Instance.Top.GetColliderLoudspeakerButton().interactable = true;

            //拡声マイクのボタンを使用可能状態にする
            VoiceChatInfoManager.Instance.voiceChatSwitcherLoudspeaker.SetButtonDisable(false);
        }
        /// <summary>
        /// Passed to Connect as the mic status callback. It has no body, so those notifications
        /// change nothing here.
        /// </summary>
        void UpdateMicStatus()
        {
        }
        /// <summary>
        /// World-channel form of GetMic.
        /// </summary>
        public void GetMic_World(int micIndex)
        {
            GetMic(micIndex, true);
        }
        /// <summary>
        /// Area-channel form of GetMic.
        /// </summary>
        public void GetMic_Area(int micIndex)
        {
            GetMic(micIndex, false);
        }
        /// <summary>
        /// Opens a confirm popup. The checks run when OK is pressed, not when the popup opens, so
        /// slot changes made while it is open are still caught.
        /// </summary>
        public void GetMic(int micIndex, bool isWorldChannel)
        {
            Common2ButtonPopup common2ButtonPopup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button");
            common2ButtonPopup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_2"),
                new Common2ButtonPopup.Param(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                    () => {
                        // A user may hold only one mic. Holding one on either the world or the
                        // area channel refuses the request.
                        if (MmvvServiceManager.HasMic(currentCharacterUuid, true) ||
                            MmvvServiceManager.HasMic(currentCharacterUuid, false)) {
                            PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
                            popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"),
                                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_3"),
                                null, null, true);
                        }else if (micIndex < 0 || MmvvServiceManager.MicIsUsed(micIndex, isWorldChannel)) {
                            PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
                            popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"),
                                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_4"),
                                null, null, true); 
                        }else {
                            // The hold is recorded before taking the mic so leave, exit and
                            // release code can return it. Outside any area this stores -1, meaning
                            // the world channel.
                            holdMicAreaId = currentAreaId;
                            holdMicIndex = micIndex;
                            MmvvServiceManager.GetMic(micIndex, isWorldChannel);
                            //拡声マイクON時にシステムメッセージ送信
                            AnimationEventManager.Instance.nodeTextChatInput.SystemMessage("さんが拡声マイクを使用中です");
                            //マイクがミュート中ならミュートを解除
                            if (MMVVServiceManager.Instance.GetMicIsMute())
                            {
                                VoiceChatInfoManager.Instance.voiceChatSwitcherMic.OnClickButton();
                            }
                            VoiceChatInfoManager.Instance.SetCameraSharingButtonInLocationWhereCameraSharingIsDisabled(true);
                            //挙手を下す
                            string myuuid = UserInfoManager.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";
                            // Resets the avatar animator's EmoteSpeed to 1.0 and broadcasts that
                            // the raised-hand text is off.
                            UserInfoManager.Instance.AvatarInfo.AvatarParameter.AnimationManager.AvatarAnimator.SetFloat("EmoteSpeed", 1.0f);
                            NetworkPlayerManager.Instance.SelfAvatar.RpcSend_RaisedHandText(myuuid, false);
                        }
                    },
                    true, "se_common_ok"
                ),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, "se_common_cancel"),
                1000
            );
        }
        public void PutMic_World(int micIndex)
        {
            PutMic(micIndex, true);
        }
        public void PutMic_Area(int micIndex)
        {
            PutMic(micIndex, false);
        }
        /// <summary>
        /// Looks up the slot owner and their display name, which stays empty when there is no owner
        /// or they are not in the room. The popup text depends on whether the local user is the
        /// owner. Example: the local user "A" owning the slot releases it directly, and anyone else
        /// only sends a release request naming "A".
        /// </summary>
        public void PutMic(int micIndex, bool isWorldChannel)
        {
            string micOwnerName = "";
            string micOwnerUuid = MmvvServiceManager.GetMicOwnerCharacterUuid(micIndex, isWorldChannel);
            if (!string.IsNullOrEmpty(micOwnerUuid))
            {
                Delta.Network.Container.RoomUserinfo roomUserinfo = RoomInfoManager.Instance.GetRoomUserinfo(micOwnerUuid);
                if (roomUserinfo != null)
                {
                    micOwnerName = roomUserinfo.name;
                }
            }

            Common2ButtonPopup common2ButtonPopup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button");
            common2ButtonPopup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"),
                (currentCharacterUuid == micOwnerUuid) ?
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_2_1")
                : string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_2_2"), micOwnerName),
                new Common2ButtonPopup.Param(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                    () => {
                        if (currentCharacterUuid == micOwnerUuid) {
                            MmvvServiceManager.PutMic(micIndex, isWorldChannel);
                            NetworkPlayerManager.Instance.SelfAvatar.RpcSend_LoudSpeakerVoiceChatRelease(micOwnerUuid);
                            // After giving the mic back, canUseMic stays true only for a host with
                            // a selected mic device.
                            canUseMic = (mmvv.MMVVEngineManager.selectMicDeviceName != null) && (UserInfoManager.Instance.userRoomAuthority == IW_AuthorityType.HOST);
                            holdMicAreaId = -2; holdMicIndex = -1;
                        }else{
                            NetworkPlayerManager.Instance.SelfAvatar.RpcSend_LoudSpeakerVoiceChatRelease(micOwnerUuid);
                        }
                    },
                    true, "se_common_ok"
                ),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, "se_common_cancel"),
                1000
            );
        }
        /// <summary>
        /// Returns the first free slot among 0, 1 and 2: on the world channel when outside every
        /// area, otherwise on the area channel. Returns -1 when all three are used. Example: slots
        /// 0 and 1 used gives 2. It reads the cached field, so MmvvServiceManager must have been
        /// accessed before.
        /// </summary>
        public int FindAvailableMicIndex()
        {
            if(currentAreaId == -1)
            {
                // ワールドチャンネル
                if (!mmvvServiceManager.MicIsUsed(0, true))
                {
                    return 0;
                }
                if (!mmvvServiceManager.MicIsUsed(1, true))
                {
                    return 1;
                }
                if (!mmvvServiceManager.MicIsUsed(2, true))
                {
                    return 2;
                }
            }
            else
            {
                if (!mmvvServiceManager.MicIsUsed(0, false))
                {
                    return 0;
                }
                if (!mmvvServiceManager.MicIsUsed(1, false))
                {
                    return 1;
                }
                if (!mmvvServiceManager.MicIsUsed(2, false))
                {
                    return 2;
                }
            }
            return -1;
        }

        /// <summary>
        /// Host-side grant. It refuses with a popup and returns false in three cases: outside every
        /// area in area mode, the target already left the room, or no free slot. Otherwise it sends
        /// the grant RPC and returns true. When currentAreaId is -1 it reads areas.Length, so Setup
        /// must have run.
        /// </summary>
        public bool SendGrantMic(string characterUuid, bool isRaisedHand = false)
        {
            if (currentAreaId == -1 && areas.Length > 0)
            {
                //エリアに入っている場合はエリア内拡声からの付与
                PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
                popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_3_1"),
                    null, null, true);
                return false;
            }
            bool existUser = RoomInfoManager.Instance.IsExistJoinUser(characterUuid);
            if (!existUser)
            {
                //ユーザーが既に退室している場合は付与できない
                PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);
                popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_3_2"),
                    null, null, true);
                return false;
            }
            // The slot is chosen when the grant is sent. The receiver checks it again, since it
            // may be taken before the grant arrives.
            int grant_index = FindAvailableMicIndex();
            if (grant_index == -1)
            {
                //付与しようとしたら空きがなくなっていた場合は付与できない
                PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);
                popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_3_3"),
                    null, null, true);
                return false;
            }
            string myuuid = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
            // currentAreaId travels with the grant so the receiver can refuse it if it is in a
            // different area.
            NetworkPlayerManager.Instance.SelfAvatar.RpcSend_LoudSpeakerVoiceChatGrant(characterUuid, myuuid, grant_index, currentAreaId, isRaisedHand);
            return true;
        }

        /// <summary>
        /// Grantee side. A grant is ignored silently when no mic device is selected or a mic is
        /// already held. A different area or an occupied slot shows a popup. Otherwise the mic is
        /// taken at once with level 0, and a popup asks to confirm.
        /// </summary>
        public void ReceiveGrantMic(int micIndex, int areaId, string from_uuid, bool raisedHandEnable)
        {
            if ((mmvv.MMVVEngineManager.selectMicDeviceName == null) || (holdMicIndex != -1))
            {
                return;
            }
            if(currentAreaId != areaId)
            {
                //付与が届いた時点で存在しているエリアと付与のエリアが異なる
                PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
                popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_4_1"),
                    null, null, true);
            }
            else if (MmvvServiceManager.MicIsUsed(micIndex, areaId == -1))
            {
                // 拡声マイクが埋まっているとき
                PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
                popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_4_2"),
                    () => { Debug.Log("拡声マイクに空きがないため\n使用できませんでした。"); }, null, true);
            }
            else
            {
                // A kept raised hand is stopped: EmoteSpeed is reset and isPlayRaisedHands cleared
                // before the granter's raised-hand flag is broadcast.
                if (AnimationEventManager.Instance.raisedHandsKeep == true)
                {
                    // 挙手使用中
                    UserInfoManager.Instance.AvatarInfo.AvatarParameter.AnimationManager.AvatarAnimator.SetFloat("EmoteSpeed", 1.0f);
                    AnimationEventManager.Instance.isPlayRaisedHands = false;
                }
                string myuuid = UserInfoManager.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";
                NetworkPlayerManager.Instance.SelfAvatar.RpcSend_RaisedHandText(myuuid, raisedHandEnable);

                bool isWorldChannel = (areaId == -1);
                // Set even for non-hosts so the join callback and buttons treat the grantee as a
                // mic user.
                canUseMic = true;
                holdMicAreaId = currentAreaId; holdMicIndex = micIndex;
                MmvvServiceManager.GetMic(micIndex, isWorldChannel);
                // The mic is held but silent until OK raises the level.
                MmvvServiceManager.SetMicLevel(0.0f);

                Common2ButtonPopup common2ButtonPopup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button");
                string grantoruuid = from_uuid;
                common2ButtonPopup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_hostfunctionpopup_2_2"),
                    string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("運営から拡声マイクが付与されました。\nOKを押すとマイクがONになり、エリア内の全ての\nユーザーにあなたの声が届きます。")),
                    new Common2ButtonPopup.Param(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                        () => {
                            NetworkPlayerManager.Instance.SelfAvatar.RpcSend_LoudSpeakerVoiceChatMessage(myuuid, grantoruuid);
                            //マイクがミュート中ならミュートを解除
                            MmvvServiceManager.SetMicLevel(AppConfig.Instance.soundVolumeMicSensitive / 100f);
                            if (MMVVServiceManager.Instance.GetMicIsMute())
                            {
                                VoiceChatInfoManager.Instance.voiceChatSwitcherMic.OnClickButton();
                            }
                            VoiceChatInfoManager.Instance.SetCameraSharingButtonInLocationWhereCameraSharingIsDisabled(true);
                        },
                        true, "se_common_ok"
                    ),
                    new Common2ButtonPopup.Param(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
                        () => {
                            // Cancel only notifies the granter; it does not change the held mic or
                            // its level.
                            NetworkPlayerManager.Instance.SelfAvatar.RpcSend_LoudSpeakerVoiceChatCancelMessage(myuuid, grantoruuid);
                        },
                        true, "se_common_cancel"
                    ),
                    1000
                );
            }
        }
        /// <summary>
        /// Puts the held mic back on the channel recorded in holdMicAreaId, recomputes canUseMic,
        /// and clears the hold. When nothing is held, only canUseMic and the hold fields change.
        /// </summary>
        public void ReleaseMic()
        {
            bool isWorldChannel = holdMicAreaId == -1;
            if (holdMicIndex != -1)
            {
                MmvvServiceManager.PutMic(holdMicIndex, isWorldChannel);
            }
            canUseMic = (mmvv.MMVVEngineManager.selectMicDeviceName != null) && (UserInfoManager.Instance.userRoomAuthority == IW_AuthorityType.HOST);
            holdMicAreaId = -2; holdMicIndex = -1;
        }
        /// <summary>
        /// Handles a release sent by the owner or a host. It mutes the mic if live, resets camera
        /// sharing, shows a notice, then releases the mic. It does not check that a mic is held.
        /// </summary>
        public void ReceiveReleaseMic()
        {
            if (!MMVVServiceManager.Instance.GetMicIsMute())
            {
                VoiceChatInfoManager.Instance.voiceChatSwitcherMic.OnClickButton();
            }
            VoiceChatInfoManager.Instance.SetCameraSharingButtonInLocationWhereCameraSharingIsDisabled(false);
            PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
            popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_5_1"),
                null, null, true);
            ReleaseMic();
        }
        /// <summary>
        /// Release after a network disconnection. Muting, camera reset and webcam handling happen
        /// only when a mic is held, but ReleaseMic always runs.
        /// </summary>
        public void ReleaseMicFromNetworkDisconnection()
        {
            if (holdMicIndex != -1)
            {
                if (!MMVVServiceManager.Instance.GetMicIsMute())
                {
                    VoiceChatInfoManager.Instance.voiceChatSwitcherMic.OnClickButton();
                }

                VoiceChatInfoManager.Instance.SetCameraSharingButtonInLocationWhereCameraSharingIsDisabled(false);

                // ログイン情報が残っている場合
                if (!string.IsNullOrEmpty(currentCharacterUuid) &&
                    !ImageDistributionServiceManager.Instance.RemoveWebCamRelatedForChat(currentCharacterUuid, true))
                {
                    WebCamImage webCamImage = ImageDistributionServiceManager.Instance.GetWebCamImage(currentCharacterUuid);
                    VoiceChatInfoManager.Instance.SetWebCamImage(currentCharacterUuid, webCamImage);
                }
            }
            ReleaseMic();
        }
    }
}
