/*
 * Runs three kinds of image streams over MMVV connections: the chat webcam with one video channel
 * per voice connection, webcam shares shown on named viewing objects, and a monitor screen. Share
 * state sits in Info objects keyed by the uint hash of a character UUID, and chat channels sit in
 * ConnectionInfo entries. Setup and Finish methods wrap their ImageDistributionManager work in
 * SetThreadPause(true) and SetThreadPause(false). Received frames go under
 * ImageDistributionManager.locker to ViewingControllers, which are created on the
 * SynchronizationContext captured in Initialize. Update rebinds cast engines, prunes dead viewers
 * and every three seconds rebuilds shares whose engine is gone.
 */
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.GameMenu.VoiceChat;
using Delta.VtClient.Gimmick;
using Delta.Network.RealTime;
using mmvv;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Linq;
using System.Threading;

namespace ImageDistribution
{
    public class ImageDistributionServiceManager : SingletonMonoBehaviour<ImageDistributionServiceManager>
    {
        /// <summary>
        /// When true, CreateShareWebCameraInfo, FinishWebCameraForShareSender and
        /// GetViewingControllerForShare replace the real character UUID or sender id with
        /// DummyUUID. Every share then maps to one dictionary key and one viewing controller,
        /// whichever user sent it.
        /// </summary>
        public static bool DebugAppUserIntIdEnabled = false;

        /// <summary>
        /// Substitute character UUID, used only while DebugAppUserIntIdEnabled is set. Its hash,
        /// cast to uint, becomes the share key in place of the real sender's.
        /// </summary>
        public const string DummyUUID = "";

        /// <summary>
        /// Upper bound on forChatViewingControllers. GetViewingControllerForChat creates no
        /// controller once the list holds 20, so frames from any further chat sender are dropped
        /// until an entry is pruned or removed.
        /// </summary>
        const int ForChatViewingControllerMax = 20;
        /// <summary>
        /// Upper bound on forShareViewingControllers. GetViewingControllerForShare refuses a fifth
        /// controller, so frames from a fifth concurrent share sender go nowhere.
        /// </summary>
        const int ForShareViewingControllerMax = 4;
        /// <summary>
        /// Set by Initialize and cleared by Destroy. It keeps the participant event subscriptions
        /// paired, and UpdateControl does nothing until it is set.
        /// </summary>
        bool initialized_ = false;
        /// <summary>
        /// While true, GimmickContentShareCameraPlay and GimmickContentShareCameraStop return
        /// without any web request, and share setup shows the black debug frames. Every public Play
        /// and Stop entry point sets it back to false.
        /// </summary>
        bool debugShareFrameEnabled = false;
        /// <summary>
        /// Assigned in WorldJoinSetUp and cleared in WorldLeave. The chat and monitor receive
        /// callbacks test it for null, so their frames are ignored outside a world session.
        /// </summary>
        VoiceChatInfoManager voiceChatInfoManager_ = null;
        /// <summary>
        /// Cached in Initialize. Nearly every Setup, Finish and receive path dereferences it, so
        /// these need Initialize, which Start runs, to have happened first.
        /// </summary>
        ImageDistributionManager imageDistributionManager_ = null;

        /// <summary>
        /// Pairs a voice connection type with the chat video channel opened for it. ConnectForChat
        /// adds an entry only when the lookup by voice type finds none, so each voice type has at
        /// most one entry through that path.
        /// </summary>
        public class ConnectionInfo
        {
            public MMVVServiceManager.ConnectionType voiceConnectionType = MMVVServiceManager.ConnectionType.None;
            public MMVVServiceManager.ConnectionType videoConnectionType = MMVVServiceManager.ConnectionType.None;
            /// <summary>
            /// Eight hex digits taken from the hash of the voice room id. It is passed to
            /// GetMMVVEngine, Connect and Disconnect to tell one chat video channel from another of
            /// the same type.
            /// </summary>
            public string videoConnectionAlias = null;

            public void Reset()
            {
                voiceConnectionType = MMVVServiceManager.ConnectionType.None;
                videoConnectionType = MMVVServiceManager.ConnectionType.None;
                videoConnectionAlias = null;
                roomId = "";
            }

            /// <summary>
            /// Holds the channel name produced by MakeChannelName, not the voice room id.
            /// OnParticipantRemoved and GetViewingControllerForChat compare MMVV room ids against
            /// this value.
            /// </summary>
            public string roomId = "";
        }
        /// <summary>
        /// Chat video channels for the current world. The list is emptied by WorldJoinSetUp and
        /// FinishWebCameraForChat, and lookups return the first match or null.
        /// </summary>
        List<ConnectionInfo> connectionInfos_ = new List<ConnectionInfo>();

        /// <summary>
        /// State of one image stream: whether this client sends it, receives it, or both, and which
        /// MMVV channel it uses. The chat camera, each webcam share and the monitor screen each
        /// have their own instance.
        /// </summary>
        public class Info
        {
            // 参照し合うのでクラス内変数
            bool senderEnabled_ = false;
            bool receiverEnabled_ = false;

            public MMVVServiceManager.ConnectionType connectionType = MMVVServiceManager.ConnectionType.None;
            public string connectionAlias = null;
            public string roomId = "";

            public ImageDistributionManager.ShareWebCameraInfo shareWebCameraInfo = null;

            /// <summary>
            /// True while either flag is set. A share sender sets both flags, because
            /// SetupWebCameraForShareSender ends by calling SetupWebCameraForShareReceiver on the
            /// same entry.
            /// </summary>
            public bool enabled
            {
                get { return (senderEnabled || receiverEnabled); }
            }

            public bool senderEnabled
            {
                get { return senderEnabled_; }
                set
                {
                    senderEnabled_ = value;
                }
            }

            public bool receiverEnabled
            {
                get { return receiverEnabled_; }
                set
                {
                    receiverEnabled_ = value;
                }
            }

            /// <summary>
            /// Returns every field to its default. FinishWebCameraForShareReceiver removes the
            /// entry from the dictionary before calling this, so no stale share stays reachable by
            /// key.
            /// </summary>
            public void Reset()
            {
                senderEnabled = false;
                receiverEnabled = false;
                connectionType = MMVVServiceManager.ConnectionType.None;
                connectionAlias = null;
                roomId = "";

                shareWebCameraInfo = null;
            }
        }
        /// <summary>
        /// Only senderEnabled is ever set on this instance here. Its enabled state decides whether
        /// UpdateControl binds the cast controller to a chat video engine.
        /// </summary>
        Info infoWebCameraForChat_ = new Info();
        /// <summary>
        /// Share streams keyed by the sender's app user int id. The string overloads derive that
        /// key as (uint)uuid.GetHashCode(), so string-keyed and uint-keyed calls agree for the same
        /// UUID.
        /// </summary>
        Dictionary<uint, Info> infoWebCameraForShares_ = new Dictionary<uint, Info>();
        /// <summary>
        /// Monitor screen state. SetupMonitorScreen sets both flags together, and
        /// FinishMonitorScreen resets them.
        /// </summary>
        Info infoMonitorScreen_ = new Info();

        /// <summary>
        /// Displayed WebCamImage objects keyed by app user int id. The chat sender, chat receivers
        /// and the monitor screen share this map, and FinishMonitorScreen empties all of it.
        /// </summary>
        Dictionary<uint, WebCamImage> webCamImages_ = new Dictionary<uint, WebCamImage>();

        /// <summary>
        /// Paces the share retry check in UpdateControl. It is reset each time the check runs.
        /// </summary>
        Delta.Core.Utility.TimeMeasurer updateTimeMeasurer_ = new Delta.Core.Utility.TimeMeasurer();

        /// <summary>
        /// The retry check runs at most once per three seconds. Engine rebinding and viewer pruning
        /// still run on every frame.
        /// </summary>
        const float UpdateTimeSec = 3.0f;

        /// <summary>
        /// Parent for every instantiated WebCamImage and hidden in Initialize. When it is null, no
        /// chat images or chat viewing controllers are created.
        /// </summary>
        [SerializeField]
        GameObject stack;

        /// <summary>
        /// Prefab for chat and monitor images. Chat sender setup reads a WebCamImage component from
        /// it, so the prefab needs one.
        /// </summary>
        [SerializeField]
        public GameObject webCamImagePrefab;

        /// <summary>
        /// Monitor screen list. It starts hidden, opens when SetupMonitorScreen gets no root, and
        /// webCameraViewButton toggles it.
        /// </summary>
        [SerializeField]
        ScrollRect scrollView;

        /// <summary>
        /// Shown only while the monitor screen is running. Each click flips the active state of
        /// scrollView.
        /// </summary>
        [SerializeField]
        Button webCameraViewButton;

        /// <summary>
        /// Debug frame pair, shown by share setup only when debugShareFrameEnabled is true.
        /// </summary>
        [SerializeField]
        GameObject shareFrame;
        [SerializeField]
        GameObject shareFrameSrcScreen;
        [SerializeField]
        GameObject shareFrameDesScreen;

        /// <summary>
        /// Shown by UpdateControlDebug only while a room is entered, the game menu is inactive and
        /// the HUD shortcut is closed.
        /// </summary>
        [SerializeField]
        GameObject functionFrame;

        /// <summary>
        /// Names the entries of functionButtons in the inspector. Its order lines up with the F1 to
        /// F12 table in OnClickFunction.
        /// </summary>
        public enum FunctionId
        {
            F1,
            F2,
            F3,
            F4,
            F5,
            F6,
            F7,
            F8,
            F9,
            F10,
            F11,
            F12,
        }
        [SerializeField]
        [EnumNamedArray(typeof(FunctionId))]
        Button[] functionButtons;
        /// <summary>
        /// Key presses injected by the on-screen function buttons. GetKeyDown counts them as
        /// pressed until ClearKeyDowns empties the list, so they can last longer than one frame.
        /// </summary>
        List<KeyCode> keyDowns_ = new List<KeyCode>();
        public void ClearKeyDowns()
        {
            if (keyDowns_ != null)
            {
                keyDowns_.Clear();
            }
        }
        /// <summary>
        /// Maps a 1-based button id to a function key. For example, id 3 reads codeTbl[2], which is
        /// F3. Ids 0, 13 and negatives are ignored.
        /// </summary>
        public void OnClickFunction(int id)
        {
            KeyCode[] codeTbl = {
                KeyCode.F1,
                KeyCode.F2,
                KeyCode.F3,
                KeyCode.F4,
                KeyCode.F5,
                KeyCode.F6,
                KeyCode.F7,
                KeyCode.F8,
                KeyCode.F9,
                KeyCode.F10,
                KeyCode.F11,
                KeyCode.F12,
            };
            if ((id >= 1) && (id <= 12))
            {
                KeyCode keyCode = codeTbl[id - 1];
                if (keyDowns_ != null)
                {
                    keyDowns_.Add(keyCode);
                }
            }
        }

        /// <summary>
        /// Stored camera selections. Only the share one is read here: the retry in UpdateControl
        /// copies its device, index, size and flip. Chat sender setup clears it, which stops that
        /// retry from resending.
        /// </summary>
        Transform setupWebCameraRoot_ = null;
        WebCameraController.SelectedWebCameraInfo setupSelectedWebCameraInfoForChat_ = null;
        WebCameraController.SelectedWebCameraInfo setupSelectedWebCameraInfoForShare_ = null;

        /// <summary>
        /// Captured in Initialize from the thread that runs Start. Receive callbacks post
        /// controller creation here because it instantiates GameObjects.
        /// </summary>
        SynchronizationContext SyncContext;

        public void ClearConnectionInfos()
        {
            if (connectionInfos_ != null)
            {
                connectionInfos_.Clear();
            }
        }

        /// <summary>
        /// Matches on the voice type only. With no entry for the type, it returns null.
        /// </summary>
        public ConnectionInfo GetConnectionInfoFromConnectionType(MMVVServiceManager.ConnectionType voiceConnectionType)
        {
            return connectionInfos_.Find(s => (s.voiceConnectionType == voiceConnectionType));
        }
        public ConnectionInfo GetConnectionInfoFromRoomId(string roomId)
        {
            return connectionInfos_.Find(s => (s.roomId == roomId));
        }

        public bool IsChatWebCamEnabled() { return ((infoWebCameraForChat_ != null) && infoWebCameraForChat_.enabled) ; }
        public bool IsChatWebCamSenderEnabled() { return ((infoWebCameraForChat_ != null) && infoWebCameraForChat_.senderEnabled); }
        
        /// <summary>
        /// Global switch for chat cameras: the app config flag and the event ticket's camera flag
        /// must both be on.
        /// </summary>
        public bool IsUseWebCameraForChat()
        {
            if (AppConfig.WebCameraForChatEnabled && SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.isUseCamera)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Adds the per-type flag on top of the global switch. Any type other than the three listed
        /// returns false.
        /// </summary>
        public bool IsUseWebCameraForChat(VoiceChatType type)
        {
            if (AppConfig.WebCameraForChatEnabled && SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.isUseCamera)
            {
                switch (type)
                {
                    case VoiceChatType.OpenVoiceChat: return AppConfig.WebCameraForOpenVoiceChatEnabled;
                    case VoiceChatType.PrivateVoiceChat: return AppConfig.WebCameraForPrivateVoiceChatEnabled;
                    case VoiceChatType.AreaVoiceChat: return AppConfig.WebCameraForAreaVoiceChatEnabled;
                }
            }
            return false;
        }
        /// <summary>
        /// Decides whether the connection behind a user's voice chat info allows chat video. A
        /// loudspeaker primary connection falls back to the secondary one. Normal needs the current
        /// type to be OpenVoiceChat, and PrivateArea needs AreaVoiceChat. PrivateWorld only needs
        /// the private flag, whatever the current type. An unknown uuid returns false.
        /// </summary>
        public bool IsUseWebCameraForChat(string uuid)
        {
            if (IsUseWebCameraForChat())
            {
                VoiceChatType type = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.currentType;
                VoiceChatInfo info = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.GetVoiceChatInfo(uuid);
                if (info != null)
                {
                    MMVVServiceManager.ConnectionType connectionType = info.primary_connectionType;
                    if ((connectionType == MMVVServiceManager.ConnectionType.LoudspeakerWorld) || (connectionType == MMVVServiceManager.ConnectionType.LoudspeakerArea))
                    {
                        connectionType = info.secondary_connectionType;
                    }
                    switch (connectionType)
                    {
                        case MMVVServiceManager.ConnectionType.Normal:
                            {
                                if ((type == VoiceChatType.OpenVoiceChat) && IsUseWebCameraForChat(type))
                                {
                                    return true;
                                }
                            }
                            break;
                        case MMVVServiceManager.ConnectionType.PrivateArea:
                            {
                                if ((type == VoiceChatType.AreaVoiceChat) && IsUseWebCameraForChat(type))
                                {
                                    return true;
                                }
                            }
                            break;
                        case MMVVServiceManager.ConnectionType.PrivateWorld:
                            {
                                if (IsUseWebCameraForChat(VoiceChatType.PrivateVoiceChat))
                                {
                                    return true;
                                }
                            }
                            break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Drops any entry already under the key and stores a fresh Info, so earlier flags and
        /// channel data are discarded, not merged. It returns null only when the dictionary itself
        /// is null.
        /// </summary>
        Info CreateInfoWebCameraForShare(uint senderAppUserIntId)
        {
            Info retValue = null;
            if (infoWebCameraForShares_ != null)
            {
                if (infoWebCameraForShares_.ContainsKey(senderAppUserIntId))
                {
                    infoWebCameraForShares_.Remove(senderAppUserIntId);
                }
                retValue = new Info();
                infoWebCameraForShares_.Add(senderAppUserIntId, retValue);
            }
            return retValue;
        }
        /// <summary>
        /// The key is the UUID's string hash reinterpreted as uint, the same mapping used by the
        /// other string overloads and by CreateShareWebCameraInfo.
        /// </summary>
        Info CreateInfoWebCameraForShare(string senderCharacterUUID)
        {
            return CreateInfoWebCameraForShare((uint)(senderCharacterUUID.GetHashCode()));
        }

        Info GetInfoWebCameraForShare(uint senderAppUserIntId)
        {
            Info info = null;
            if (infoWebCameraForShares_ != null)
            {
                if (infoWebCameraForShares_.ContainsKey(senderAppUserIntId))
                {
                    info = infoWebCameraForShares_[senderAppUserIntId];
                }
            }
            return info;
        }
        Info GetInfoWebCameraForShare(string senderCharacterUUID)
        {
            return GetInfoWebCameraForShare((uint)(senderCharacterUUID.GetHashCode()));
        }
        /// <summary>
        /// Matches by GameObject name, not by reference. Two viewing objects with the same name
        /// resolve to the first matching entry in dictionary order.
        /// </summary>
        Info GetInfoWebCameraForShare(GameObject viewingObject)
        {
            if ((viewingObject != null) && (infoWebCameraForShares_ != null))
            {
                foreach (Info info in infoWebCameraForShares_.Values)
                {
                    if ((info.shareWebCameraInfo != null) &&
                        (info.shareWebCameraInfo.viewingObject.name == viewingObject.name))
                    {
                        return info;
                    }
                }
            }
            return null;
        }

        void RemoveInfoWebCameraForShare(uint senderAppUserIntId)
        {
            if (infoWebCameraForShares_ != null)
            {
                if (infoWebCameraForShares_.ContainsKey(senderAppUserIntId))
                {
                    infoWebCameraForShares_.Remove(senderAppUserIntId);
                }
            }
        }
        void RemoveInfoWebCameraForShare(string senderCharacterUUID)
        {
            RemoveInfoWebCameraForShare((uint)(senderCharacterUUID.GetHashCode()));
        }

        /// <summary>
        /// DontDestroyOnLoad keeps this manager and its event subscriptions alive across scene
        /// loads.
        /// </summary>
        void Start()
        {
            Initialize();
            DontDestroyOnLoad(this);
        }

        /// <summary>
        /// With reconnect, only the chat channel list is cleared. The stored camera selections, the
        /// sequence-number hook and the cached VoiceChatInfoManager stay as they are.
        /// </summary>
        public void WorldJoinSetUp(bool reconnect = false)
        {
            ClearConnectionInfos();
            if (reconnect)
            {
                return;
            }

            setupWebCameraRoot_ = null;
            setupSelectedWebCameraInfoForChat_ = null;
            setupSelectedWebCameraInfoForShare_ = null;

            // Lets MMVVEngineManager ask this manager, through SetSeqNumOvertaking, whether a
            // share viewer has passed a voice sequence number. WorldLeave detaches it again.
            MMVVEngineManager.Instance.SetSeqNumOvertaking = this.SetSeqNumOvertaking;

            voiceChatInfoManager_ = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance;
        }

        /// <summary>
        /// The own chat sender is stopped before the chat channels are torn down. Share values are
        /// copied first because both Finish paths remove entries from infoWebCameraForShares_.
        /// </summary>
        public void WorldLeave()
        {
            FinishWebCameraForChatSender();
            FinishWebCameraForChat();

            if ((infoWebCameraForShares_ != null) && (infoWebCameraForShares_.Count > 0))
            {
                List<Info> tmpInfo = new List<Info>(infoWebCameraForShares_.Values);
                foreach (Info info in tmpInfo)
                {
                    // The sender branch calls the parameterless overload, which finishes the local
                    // user's entry. That is the entry reached here, since senderEnabled is set
                    // only by the local sender setup.
                    if (info.senderEnabled)
                    {
                        FinishWebCameraForShareSender();
                    }
                    else if (info.receiverEnabled)
                    {
                        FinishWebCameraForShareReceiver(info);
                    }
                }
            }

            MMVVEngineManager.Instance.SetSeqNumOvertaking = null;

            voiceChatInfoManager_ = null;
        }

        /// <summary>
        /// With checkUseWebCameraForChat false, the user's wipe entry, viewing controller and image
        /// are removed unconditionally. With it true, they are removed only when
        /// IsUseWebCameraForChat(uuid) no longer allows chat video. It returns true when removal
        /// happened, and false for a null or empty uuid.
        /// </summary>
        public bool RemoveWebCamRelatedForChat(string uuid, bool checkUseWebCameraForChat)
        {
            if (!string.IsNullOrEmpty(uuid))
            {
                if (!checkUseWebCameraForChat || (checkUseWebCameraForChat && (!IsUseWebCameraForChat(uuid))))
                {
                    SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.RemoveUser(uuid);
                    SingletonMonoBehaviour<ImageDistributionManager>.Instance.RemoveForChatViewingController(uuid);
                    SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.RemoveWebCamImage(uuid);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs once until Destroy clears initialized_. It hooks participant events only when an
        /// MMVVServiceManager exists at that moment, and a manager created later is not subscribed.
        /// </summary>
        public void Initialize()
        {
            if (!initialized_)
            {
                imageDistributionManager_ = SingletonMonoBehaviour<ImageDistributionManager>.Instance;

                if (SingletonMonoBehaviour<MMVVServiceManager>.HasInstance)
                {
                    MMVVServiceManager instance = SingletonMonoBehaviour<MMVVServiceManager>.Instance;
                    if (instance != null)
                    {
                        instance.OnParticipantAddedEvent += this.OnParticipantAdded;
                        instance.OnParticipantRemovedEvent += this.OnParticipantRemoved;
                    }
                }

                if (scrollView != null)
                {
                    scrollView.gameObject.SetActive(false);
                }
                if (webCameraViewButton != null)
                {
                    webCameraViewButton.gameObject.SetActive(false);
                    // Each click inverts the active state of scrollView, so the button opens and
                    // closes the monitor list.
                    webCameraViewButton.onClick.AddListener(() =>
                    {
                        if (scrollView != null)
                        {
                            scrollView.gameObject.SetActive(!scrollView.gameObject.activeSelf);
                        }
                    });
                }

                if (shareFrame != null)
                {
                    shareFrame.SetActive(false);
                }
                if (functionFrame != null)
                {
                    functionFrame.SetActive(false);
                }

                if (stack != null)
                {
                    stack.SetActive(false);
                }

                // Captured here so the receive callbacks have a context to post to. Without
                // Initialize it stays null, and those posts would fail.
                SyncContext = SynchronizationContext.Current;

                initialized_ = true;
            }
        }

        /// <summary>
        /// This parameterless method only undoes Initialize's event subscriptions and allows
        /// Initialize to run again. Calls with an argument elsewhere in the class still resolve to
        /// UnityEngine.Object.Destroy.
        /// </summary>
        public void Destroy()
        {
            if (initialized_)
            {
                if (SingletonMonoBehaviour<MMVVServiceManager>.HasInstance)
                {
                    MMVVServiceManager instance = SingletonMonoBehaviour<MMVVServiceManager>.Instance;
                    if (instance != null)
                    {
                        instance.OnParticipantAddedEvent -= this.OnParticipantAdded;
                        instance.OnParticipantRemovedEvent -= this.OnParticipantRemoved;
                    }
                }

                initialized_ = false;
            }
        }

        private void Update()
        {
            UpdateControl();
        }

        /// <summary>
        /// Shows functionFrame only while a room is entered, the game menu is not active and the
        /// HUD shortcut state is Close. The login-state branch does nothing.
        /// </summary>
        void UpdateControlDebug()
        {
            if (!AppConfig.WebCameraForChatEnabled &&
                !AppConfig.WebCameraForShareEnabled &&
                !AppConfig.MonitorScreenShareEnabled)
            {
                return;
            }

            if (initialized_)
            {
                if (functionFrame != null)
                {
                    bool flag = false;
                    if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance &&
                        SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                    {
                        flag = !MainMenu.HasInstance || !MainMenu.Instance.GameMenu.gameObject.activeSelf;
                        if (flag)
                        {
                            flag = (MainMenu.Instance.Bottom.GetShortCutState() == HUDBottom.ShortCutInfo.State.Close);
                        }
                    }
                    if (functionFrame.activeSelf != flag)
                    {
                        functionFrame.SetActive(flag);
                    }
                }

                if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance &&
                    SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                {
                    MMVVEngineManager.LoginState loginState = MMVVEngineManager.Instance.loginState;
                    if (loginState == MMVVEngineManager.LoginState.LoggedIn)
                    {
                        // nop
                    }
                }
            }
        }
        /// <summary>
        /// Nothing runs while all three features are disabled in AppConfig or before Initialize.
        /// The throttled part rebuilds broken shares, and the per-frame part rebinds the cast
        /// controller's engines and prunes chat viewers.
        /// </summary>
        void UpdateControl()
        {
            if (!AppConfig.WebCameraForChatEnabled &&
                !AppConfig.WebCameraForShareEnabled &&
                !AppConfig.MonitorScreenShareEnabled)
            {
                return;
            }

            if (initialized_)
            {
                if (updateTimeMeasurer_.HasPassed(UpdateTimeSec))
                {
                    updateTimeMeasurer_.Reset();

                    MMVVServiceManager mmvvServiceManager = SingletonMonoBehaviour<MMVVServiceManager>.Instance;
                    if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance &&
                        SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom &&
                        (MMVVEngineManager.Instance.loginState == MMVVEngineManager.LoginState.LoggedIn))
                    {
                        // Shares are collected first and rebuilt afterwards, because Finish
                        // removes dictionary entries and Setup adds them, and neither may happen
                        // while the values are being enumerated.
                        List<Info> retryInfos = new List<Info>();
                        foreach (Info info in infoWebCameraForShares_.Values)
                        {
                            if (info.enabled)
                            {
                                // An enabled share whose channel no longer resolves to an engine
                                // counts as dropped and is queued for a rebuild.
                                MMVVEngine mmvvEngine = mmvvServiceManager.GetMMVVEngine(info.connectionType, info.connectionAlias);
                                if (mmvvEngine == null)
                                {
                                    retryInfos.Add(info);
                                }
                            }
                        }
                        foreach (ImageDistributionServiceManager.Info info in retryInfos)
                        {
                            if (info.senderEnabled)
                            {
                                // 自分の画角配信のリトライ
                                ImageDistributionManager.ShareWebCameraInfo newInfo = new ImageDistributionManager.ShareWebCameraInfo(info.shareWebCameraInfo);
                                // Copies the stored camera selection with no texture and no colour
                                // buffer. The rebuilt sender then starts from the device settings
                                // instead of reusing old objects.
                                // setupSelectedWebCameraInfoForShare_ has to be non-null here.
                                WebCameraController.SelectedWebCameraInfo newCamInfo = new WebCameraController.SelectedWebCameraInfo();
                                newCamInfo.webCamTexture = null;
                                newCamInfo.webCamDevice = setupSelectedWebCameraInfoForShare_.webCamDevice;
                                newCamInfo.webCamIndex = setupSelectedWebCameraInfoForShare_.webCamIndex;
                                newCamInfo.textureWidth = setupSelectedWebCameraInfoForShare_.textureWidth;
                                newCamInfo.textureHeight = setupSelectedWebCameraInfoForShare_.textureHeight;
                                newCamInfo.webCamColor = null;
                                newCamInfo.flip = setupSelectedWebCameraInfoForShare_.flip;
                                // The finish comes first because it removes the Info under the
                                // same key. SetupWebCameraForShareSender then creates a new one
                                // once the server accepts the play request.
                                FinishWebCameraForShareSender();
                                SetupWebCameraForShareSender(newInfo, newCamInfo);
                            }
                            else if (info.receiverEnabled)
                            {
                                // 相手側画角受信のリトライ
                                ImageDistributionManager.ShareWebCameraInfo newInfo = new ImageDistributionManager.ShareWebCameraInfo(info.shareWebCameraInfo);
                                // Removes the dropped entry and reconnects from a copy of its
                                // share info. The copy is taken before Reset clears the original.
                                FinishWebCameraForShareReceiver(info);
                                SetupWebCameraForShareReceiver(newInfo);
                            }
                        }
                    }
                }

                if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance &&
                    SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom &&
                    (MMVVEngineManager.Instance.loginState == MMVVEngineManager.LoginState.LoggedIn))
                {
                    {
                        MMVVServiceManager mmvvServiceManager = SingletonMonoBehaviour<MMVVServiceManager>.Instance;
                        // The voice connection the local user currently transmits on. It selects
                        // the chat video channel and the voice engine bound for share sending.
                        MMVVServiceManager.ConnectionType voiceConnectionTypeForVC = mmvvServiceManager.GetConnectionTypeOfTransmitting();

                        {
                            MMVVEngine mmvvEngine = null;
                            MMVVServiceManager.ConnectionType videoConnectionType = MMVVServiceManager.ConnectionType.None;
                            string videoConnectionAlias = null;
                            // The chat cast engine is rebound only while the chat Info is enabled
                            // and a ConnectionInfo exists for the transmitting voice type. The
                            // engine may be null until Connect completes, and it is assigned even
                            // then.
                            if (infoWebCameraForChat_.enabled)
                            {
                                ConnectionInfo connectionInfo = GetConnectionInfoFromConnectionType(voiceConnectionTypeForVC);
                                if (connectionInfo != null)
                                {
                                    videoConnectionType = connectionInfo.videoConnectionType;
                                    videoConnectionAlias = connectionInfo.videoConnectionAlias;
                                }
                            }
                            if (videoConnectionType != MMVVServiceManager.ConnectionType.None)
                            {
                                mmvvEngine = mmvvServiceManager.GetMMVVEngine(videoConnectionType, videoConnectionAlias);
                                if (imageDistributionManager_.castController.mmvvEngine != mmvvEngine)
                                {
                                    imageDistributionManager_.castController.mmvvEngine = mmvvEngine;
                                }
                            }
                        }
                        // For each share this client sends, the cast controller gets the voice
                        // engine as mmvvEngineForVC and the share channel engine as mmvvEngine.
                        // Both are assigned only when they differ.
                        foreach (Info info in infoWebCameraForShares_.Values)
                        {
                            if (info.senderEnabled)
                            {
                                {
                                    MMVVEngine mmvvEngine = null;
                                    if (info.connectionType != MMVVServiceManager.ConnectionType.None)
                                    {
                                        mmvvEngine = mmvvServiceManager.GetMMVVEngine(voiceConnectionTypeForVC, null);
                                        if (imageDistributionManager_.castController.mmvvEngineForVC != mmvvEngine)
                                        {
                                            imageDistributionManager_.castController.mmvvEngineForVC = mmvvEngine;
                                        }
                                        mmvvEngine = mmvvServiceManager.GetMMVVEngine(info.connectionType, info.connectionAlias);
                                        if (imageDistributionManager_.castController.mmvvEngine != mmvvEngine)
                                        {
                                            imageDistributionManager_.castController.mmvvEngine = mmvvEngine;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Pruning takes the same lock as the receive callbacks, which add controllers
                    // to this list. The loop runs backwards so a removal does not skip the next
                    // element.
                    lock (ImageDistributionManager.locker)
                    {
                        // vcのビューワの監視
                        List<ViewingController> viewingControllers = imageDistributionManager_.forChatViewingControllers;
                        if (viewingControllers != null)
                        {
                            for (int i = viewingControllers.Count - 1; i >= 0; i--)
                            {
                                ViewingController viewingController = viewingControllers[i];
                                // A destroyed Unity Image compares equal to null, so this catches
                                // viewers whose display object has been destroyed.
                                if ((viewingController.image == null))
                                {
                                    viewingControllers.Remove(viewingController);
                                    viewingController.Destroy();
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the first call does anything while the sender is on. Choosing the chat camera
        /// ends the user's own camera share and forgets its selection, so the share retry path
        /// has nothing to resend.
        /// </summary>
        public void SetupWebCameraForChatSender(Transform root, WebCameraController.SelectedWebCameraInfo selectedWebCameraInfo = null)
        {
            if (!infoWebCameraForChat_.senderEnabled)
            {
                // The flag is set before any other work, so a repeated call made during setup
                // returns at once.
                infoWebCameraForChat_.senderEnabled = true;

                SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraEnabled = true;

                setupWebCameraRoot_ = root;
                setupSelectedWebCameraInfoForChat_ = selectedWebCameraInfo;
                setupSelectedWebCameraInfoForShare_ = null;
                // The own camera share is stopped here, so the device serves only the chat camera
                // from this point.
                FinishWebCameraForShareSender();

                // The distribution thread is paused while the cast controller and the webcam
                // controller are reconfigured, then resumed at the end of the method.
                imageDistributionManager_.SetThreadPause(true);
                imageDistributionManager_.Setup(CastController.UseMode.Chat, 0);
                imageDistributionManager_.webCameraController.Initialize(WebCameraController.UsedType.Chat, selectedWebCameraInfo);

                if ((stack != null) && (webCamImagePrefab != null))
                {
                    string uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                    // The key is the hash of the own character UUID, matching
                    // GetWebCamImage(string) and RemoveWebCamImage(string). Any older own image is
                    // destroyed first.
                    uint appUserIntId = ((uint)uuid.GetHashCode());
                    RemoveWebCamImage(appUserIntId);

                    GameObject newObject = Instantiate(webCamImagePrefab, stack.transform, false);
                    WebCamImage webCamImage = newObject.GetComponent<WebCamImage>();
                    // selectedWebCameraInfo is dereferenced here, so this branch needs a non-null
                    // selection whenever stack and the prefab are set.
                    webCamImage.Initialize(selectedWebCameraInfo.textureWidth, selectedWebCameraInfo.textureHeight, SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.selfPlayerVoiceChatInfo, false);
                    newObject.SetActive(true);

                    SingletonMonoBehaviour<ImageDistributionManager>.Instance.webCameraController.SetSrcViewObject(newObject);
                    SingletonMonoBehaviour<ImageDistributionManager>.Instance.webCameraController.CreateTexture();
                    AddWebCamImage(appUserIntId, webCamImage);

                    // With a webCameraSize of zero, or loudspeaker mode, the own image goes to the
                    // wipe list. Otherwise it is handed to VoiceChatInfoManager to display.
                    if (((int)SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraSize == 0) ||
                        (webCamImage.voiceChatInfo.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker))
                    {
                        SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.AddUser(uuid);
                    }
                    else
                    {
                        SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.SetWebCamImage(appUserIntId, webCamImage);
                    }
                }

                imageDistributionManager_.SetThreadPause(false);
            }
        }

        /// <summary>
        /// Does nothing unless the chat sender is on. The source view object is destroyed before
        /// the chat sender state is reset.
        /// </summary>
        public void FinishWebCameraForChatSender()
        {
            if (infoWebCameraForChat_.senderEnabled)
            {
                infoWebCameraForChat_.senderEnabled = false;

                SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraEnabled = false;

                imageDistributionManager_.SetThreadPause(true);
                imageDistributionManager_.webCameraController.DestroySrcViewObject();
                imageDistributionManager_.ResetForChatSender();
                imageDistributionManager_.SetThreadPause(false);
            }
        }

        /// <summary>
        /// Tears down chat video reception: wipe users, every chat video channel and every
        /// WebCamImage in the map, the own image included. Reset at the end also clears
        /// senderEnabled without the sender teardown, so callers that are sending call
        /// FinishWebCameraForChatSender first, as WorldLeave does.
        /// </summary>
        public void FinishWebCameraForChat()
        {
            imageDistributionManager_.SetThreadPause(true);

            SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.RemoveUsers(null);

            if (connectionInfos_ != null)
            {
                foreach (ConnectionInfo connectionInfo in connectionInfos_)
                {
                    SingletonMonoBehaviour<MMVVServiceManager>.Instance.Disconnect(connectionInfo.videoConnectionType, connectionInfo.videoConnectionAlias);
                }
                connectionInfos_.Clear();
            }
            RemoveWebCamImages(null);

            imageDistributionManager_.ResetForChatReceiver();
            imageDistributionManager_.SetThreadPause(false);

            infoWebCameraForChat_.Reset();
        }

        /// <summary>
        /// Connects only when no engine exists yet for the channel. The receive callback is
        /// attached in the completion callback, so frames that arrive before it are not routed
        /// here. An existing engine keeps whatever callback it already has.
        /// </summary>
        void ConnectForChat(ConnectionInfo connectionInfo)
        {
            if (connectionInfo != null)
            {
                imageDistributionManager_.SetThreadPause(true);
                MMVVEngine mmvvEngine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(connectionInfo.videoConnectionType, connectionInfo.videoConnectionAlias);
                if (mmvvEngine == null)
                {
                    SingletonMonoBehaviour<MMVVServiceManager>.Instance.Connect(connectionInfo.videoConnectionType, connectionInfo.videoConnectionAlias, connectionInfo.roomId, false, () =>
                    {
                        mmvvEngine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(connectionInfo.videoConnectionType, connectionInfo.videoConnectionAlias);
                        if (mmvvEngine != null)
                        {
                            mmvvEngine.RecvDataCallback = RecvDataWebCameraForChat;
                        }
                    });
                }
                imageDistributionManager_.SetThreadPause(false);
            }
        }
        /// <summary>
        /// Skips voice types whose chat camera flag is off. It opens a channel only the first time
        /// a voice type is seen, and later calls with a new roomId for the same type change
        /// nothing.
        /// </summary>
        public void ConnectForChat(MMVVServiceManager.ConnectionType voiceConnectionType, string roomId)
        {
            if (!IsUseWebCameraForChat())
            {
                return;
            }
            if (!AppConfig.WebCameraForOpenVoiceChatEnabled && (voiceConnectionType == MMVVServiceManager.ConnectionType.Normal))
            {
                return;
            }
            if (!AppConfig.WebCameraForPrivateVoiceChatEnabled && (voiceConnectionType == MMVVServiceManager.ConnectionType.PrivateWorld))
            {
                return;
            }
            if (!AppConfig.WebCameraForAreaVoiceChatEnabled && (voiceConnectionType == MMVVServiceManager.ConnectionType.PrivateArea))
            {
                return;
            }

            ConnectionInfo connectionInfo = GetConnectionInfoFromConnectionType(voiceConnectionType);
            if (connectionInfo == null)
            {
                connectionInfo = new ConnectionInfo();
                connectionInfo.voiceConnectionType = voiceConnectionType;
                connectionInfo.videoConnectionType = MMVVServiceManager.ConnectionType.WebCameraForChat;
                // The alias is the room id's hash as eight hex digits. A hash of 0x1A2B3C4D gives
                // "1A2B3C4D" and a hash of -1 gives "FFFFFFFF", so clients in the same voice room
                // derive the same channel name, WebCameraForChat+ followed by the alias.
                connectionInfo.videoConnectionAlias = roomId.GetHashCode().ToString("X8");
                connectionInfo.roomId = SingletonMonoBehaviour<MMVVServiceManager>.Instance.MakeChannelName(string.Format("WebCameraForChat+{0}", connectionInfo.videoConnectionAlias));
                connectionInfos_.Add(connectionInfo);

                ConnectForChat(connectionInfo);
            }
        }
        /// <summary>
        /// Closes the chat video channel for a voice type and forgets it. For LoudspeakerArea it
        /// also removes the image, viewer and wipe entry of every chat viewer whose sender has
        /// voice chat info on that type.
        /// </summary>
        public void DisconnectForChat(MMVVServiceManager.ConnectionType voiceConnectionType)
        {
            ConnectionInfo connectionInfo = GetConnectionInfoFromConnectionType(voiceConnectionType);
            if (connectionInfo != null)
            {
                SingletonMonoBehaviour<MMVVServiceManager>.Instance.Disconnect(connectionInfo.videoConnectionType, connectionInfo.videoConnectionAlias);
                connectionInfos_.Remove(connectionInfo);

                if (voiceConnectionType == MMVVServiceManager.ConnectionType.LoudspeakerArea)
                {
                    // Matching controllers are collected first, so the removals happen after the
                    // scan of forChatViewingControllers has finished.
                    List<ViewingController> tmpViewingControllers = new List<ViewingController>();
                    List<ViewingController> viewingControllers = imageDistributionManager_.forChatViewingControllers;
                    if (viewingControllers != null)
                    {
                        foreach (ViewingController viewingController in viewingControllers)
                        {
                            VoiceChatInfo voiceChatInfo = (SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.GetVoiceChatInfo(viewingController.senderAppUserIntId, voiceConnectionType));
                            if (voiceChatInfo != null)
                            {
                                tmpViewingControllers.Add(viewingController);
                            }
                        }

                        foreach (ViewingController viewingController in tmpViewingControllers)
                        {
                            RemoveWebCamImage(viewingController.senderAppUserIntId);
                            imageDistributionManager_.RemoveForChatViewingController(viewingController);
                            SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.RemoveUser(viewingController.senderAppUserIntId);
                        }
                    }
                    SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.SetCameraSharingButtonInLocationWhereCameraSharingIsDisabled(false);
                }
            }
        }

        /// <summary>
        /// A null selection does nothing. Local setup happens only in the callback, which runs
        /// after the server accepts the play request. The same callback is skipped while
        /// debugShareFrameEnabled is true.
        /// </summary>
        public void SetupWebCameraForShareSender(ImageDistributionManager.ShareWebCameraInfo shareWebCameraInfo, WebCameraController.SelectedWebCameraInfo selectedWebCameraInfo)
        {
            if (selectedWebCameraInfo != null)
            {
                GimmickContentShareCameraPlay(shareWebCameraInfo, selectedWebCameraInfo, () =>
                {
                    Info infoWebCameraForShare = GetInfoWebCameraForShare(shareWebCameraInfo.senderAppUserIntId);
                    if (infoWebCameraForShare == null)
                    {
                        infoWebCameraForShare = CreateInfoWebCameraForShare(shareWebCameraInfo.senderAppUserIntId);
                    }

                    // Remembers the selection for the retry in UpdateControl and forgets the chat
                    // selection.
                    setupSelectedWebCameraInfoForChat_ = null;
                    setupSelectedWebCameraInfoForShare_ = selectedWebCameraInfo;

                    infoWebCameraForShare.senderEnabled = true;

                    imageDistributionManager_.SetThreadPause(true);
                    imageDistributionManager_.Setup(CastController.UseMode.Share, selectedWebCameraInfo.bitrate);
                    imageDistributionManager_.webCameraController.Initialize(WebCameraController.UsedType.Share, selectedWebCameraInfo);
                    imageDistributionManager_.webCameraController.SetSrcViewObject(shareWebCameraInfo.viewingObject);
                    imageDistributionManager_.SetThreadPause(false);

                    // The sender also joins its own share channel as a receiver. Its Info
                    // therefore has both flags set, and its own stream is shown on the viewing
                    // object.
                    SetupWebCameraForShareReceiver(shareWebCameraInfo);
                });
            }
        }

        /// <summary>
        /// Reuses or creates the Info for the sender and joins the share channel derived from the
        /// sender id. A null argument does nothing.
        /// </summary>
        public void SetupWebCameraForShareReceiver(ImageDistributionManager.ShareWebCameraInfo shareWebCameraInfo)
        {
            if (shareWebCameraInfo != null)
            {
                Info infoWebCameraForShare = GetInfoWebCameraForShare(shareWebCameraInfo.senderAppUserIntId);
                if (infoWebCameraForShare == null)
                {
                    infoWebCameraForShare = CreateInfoWebCameraForShare(shareWebCameraInfo.senderAppUserIntId);
                }
                infoWebCameraForShare.receiverEnabled = true;
                infoWebCameraForShare.connectionType = MMVVServiceManager.ConnectionType.WebCameraForShare;
                // uint.GetHashCode yields the same bits as an int, so sender id 0x12345678 gives
                // the alias "12345678". The sender and every receiver compute the same channel
                // name, WebCameraForShare+ followed by the alias.
                infoWebCameraForShare.connectionAlias = shareWebCameraInfo.senderAppUserIntId.GetHashCode().ToString("X8");
                infoWebCameraForShare.roomId = SingletonMonoBehaviour<MMVVServiceManager>.Instance.MakeChannelName(string.Format("WebCameraForShare+{0}", infoWebCameraForShare.connectionAlias));
                // A copy is kept, so later changes to the caller's object do not affect this
                // entry.
                infoWebCameraForShare.shareWebCameraInfo = new ImageDistributionManager.ShareWebCameraInfo(shareWebCameraInfo);

                imageDistributionManager_.SetThreadPause(true);
                // Connects only when the engine is missing. The share receive callback is set once
                // Connect completes.
                MMVVEngine mmvvEngine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(infoWebCameraForShare.connectionType, infoWebCameraForShare.connectionAlias);
                if (mmvvEngine == null)
                {
                    SingletonMonoBehaviour<MMVVServiceManager>.Instance.Connect(infoWebCameraForShare.connectionType, infoWebCameraForShare.connectionAlias, infoWebCameraForShare.roomId, false, () =>
                    {
                        mmvvEngine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(infoWebCameraForShare.connectionType, infoWebCameraForShare.connectionAlias);
                        if (mmvvEngine != null)
                        {
                            mmvvEngine.RecvDataCallback = RecvDataWebCameraForShare;
                        }
                    });
                }
                imageDistributionManager_.SetThreadPause(false);

                // Takes the viewing object out of thumbnail on/off management while the stream is
                // shown. FinishWebCameraForShareReceiver passes false to undo it.
                IW_BridgeGimmick.instance.GetThumbnailOnOffManager().ThumbnailUnManageOnOff(shareWebCameraInfo.viewingObject, true);
                imageDistributionManager_.AddShareWebCameraInfo(shareWebCameraInfo);

                if (shareFrame != null)
                {
                    if (debugShareFrameEnabled)
                    {
                        TextureUtils.SetPixelFull(shareFrameSrcScreen.GetComponent<Image>().sprite.texture, Color.black, true);
                        TextureUtils.SetPixelFull(shareFrameDesScreen.GetComponent<Image>().sprite.texture, Color.black, true);
                        shareFrame.SetActive(true);
                    }
                    else
                    {
                        shareFrame.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Blackens and resets the sending side, then finishes the receiving side with a server
        /// stop request, which also sends the stop RPC on success. A null Info does nothing.
        /// </summary>
        public void FinishWebCameraForShareSender(Info infoWebCameraForShare)
        {
            if (infoWebCameraForShare != null)
            {
                imageDistributionManager_.SetThreadPause(true);
                imageDistributionManager_.webCameraController.SetPixelFull(Color.black);
                imageDistributionManager_.ResetForShareSender();
                imageDistributionManager_.SetThreadPause(false);
                FinishWebCameraForShareReceiver(infoWebCameraForShare, true);
            }
        }
        /// <summary>
        /// Finds the local user's share by their character UUID, or by DummyUUID in debug mode.
        /// With no such entry, nothing happens.
        /// </summary>
        public void FinishWebCameraForShareSender()
        {
            string senderCharacterUUID = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            if (ImageDistributionServiceManager.DebugAppUserIntIdEnabled)
            {
                senderCharacterUUID = ImageDistributionServiceManager.DummyUUID;
            }

            Info info = GetInfoWebCameraForShare(senderCharacterUUID);
            FinishWebCameraForShareSender(info);
        }

        /// <summary>
        /// infoWebCameraForShare and its shareWebCameraInfo have to be non-null here, since both
        /// are dereferenced. The stop request gets the share info object itself, so the Reset at
        /// the end does not affect the request.
        /// </summary>
        public void FinishWebCameraForShareReceiver(Info infoWebCameraForShare, bool callGimmickContentShareCameraStop = false)
        {
            if (callGimmickContentShareCameraStop)
            {
                GimmickContentShareCameraStop(infoWebCameraForShare.shareWebCameraInfo);
            }

            imageDistributionManager_.SetThreadPause(true);
            // The viewer is blackened before the reset, so the object does not keep showing the
            // last frame.
            ViewingController viewingController = imageDistributionManager_.GetForShareViewingController(infoWebCameraForShare.shareWebCameraInfo.senderAppUserIntId);
            if (viewingController != null)
            {
                viewingController.SetPixelFull(Color.black);
            }
            imageDistributionManager_.ResetForShareReceiver(infoWebCameraForShare.shareWebCameraInfo.senderAppUserIntId);
            imageDistributionManager_.SetThreadPause(false);

            IW_BridgeGimmick.instance.GetThumbnailOnOffManager().ThumbnailUnManageOnOff(infoWebCameraForShare.shareWebCameraInfo.viewingObject, false);
            // flip表示優先に戻す
            imageDistributionManager_.FlipShareCameraPlayerMenu(infoWebCameraForShare.shareWebCameraInfo.viewingObject, false);

            // The channel is closed, then the entry is removed from the dictionary and reset.
            // Later lookups by sender or viewing object then find nothing.
            SingletonMonoBehaviour<MMVVServiceManager>.Instance.Disconnect(infoWebCameraForShare.connectionType, infoWebCameraForShare.connectionAlias);
            RemoveInfoWebCameraForShare(infoWebCameraForShare.shareWebCameraInfo.senderAppUserIntId);
            infoWebCameraForShare.Reset();

            if (debugShareFrameEnabled)
            {
                if (shareFrame != null)
                {
                    shareFrame.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Runs only while the monitor controller is uninitialized, so repeated calls only set
        /// webCameraEnabled again. The cast controller is prepared for sending, and the
        /// ImageDistribution channel is joined with no alias.
        /// </summary>
        public void SetupMonitorScreen(Transform root = null)
        {
            SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraEnabled = true;

            MonitorScreenController monitorScreenController = imageDistributionManager_.monitorScreenController;
            if (!monitorScreenController.initialized)
            {
                imageDistributionManager_.SetThreadPause(true);
                imageDistributionManager_.castController.Initialize(CastController.UseMode.Share, 0); // 送信用の準備だけしておく
                monitorScreenController.Initialize();
                // With a root, the source view is instantiated under it. Without one, the scroll
                // list is shown instead further down.
                if ((root != null) && (webCamImagePrefab != null))
                {
                    GameObject viewObject = Instantiate(webCamImagePrefab, root, false);
                    monitorScreenController.SetSrcViewObject(viewObject);
                }
                imageDistributionManager_.SetThreadPause(false);

                infoMonitorScreen_.senderEnabled = true;
                infoMonitorScreen_.receiverEnabled = true;
                infoMonitorScreen_.connectionType = MMVVServiceManager.ConnectionType.ImageDistribution;
                infoMonitorScreen_.roomId = SingletonMonoBehaviour<MMVVServiceManager>.Instance.MakeChannelName("ImageDistribution");

                SingletonMonoBehaviour<MMVVServiceManager>.Instance.Connect(infoMonitorScreen_.connectionType, infoMonitorScreen_.roomId, false, () =>
                {
                    MMVVEngine mmvvEngine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(infoMonitorScreen_.connectionType, null);
                    if (mmvvEngine != null)
                    {
                        mmvvEngine.RecvDataCallback = RecvDataMonitorScreen;
                        // The cast controller prepared above sends the desktop on this connection.
                        imageDistributionManager_.castController.mmvvEngine = mmvvEngine;
                    }
                });

                if ((root == null) && (scrollView != null))
                {
                    scrollView.gameObject.SetActive(true);
                }

                if (webCameraViewButton != null)
                {
                    webCameraViewButton.gameObject.SetActive(true);
                }

            }
        }

        /// <summary>
        /// Works only while the monitor controller is initialized. It destroys every WebCamImage in
        /// the shared map, chat images included, and disconnects the ImageDistribution channel.
        /// </summary>
        public void FinishMonitorScreen()
        {
            SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraEnabled = false;

            MonitorScreenController monitorScreenController = imageDistributionManager_.monitorScreenController;
            if (monitorScreenController.initialized)
            {
                imageDistributionManager_.SetThreadPause(true);
                monitorScreenController.DestroySrcViewObject();

                if (webCamImages_ != null)
                {
                    foreach (WebCamImage webCamImage in webCamImages_.Values)
                    {
                        if (webCamImage != null)
                        {
                            Destroy(webCamImage.gameObject);
                        }
                    }
                    webCamImages_.Clear();
                }

                imageDistributionManager_.ResetForMonitorScreen();
                imageDistributionManager_.SetThreadPause(false);

                SingletonMonoBehaviour<MMVVServiceManager>.Instance.Disconnect(MMVVServiceManager.ConnectionType.ImageDistribution, null);

                if (scrollView != null)
                {
                    scrollView.gameObject.SetActive(false);
                }

                if (webCameraViewButton != null)
                {
                    webCameraViewButton.gameObject.SetActive(false);
                }

                infoMonitorScreen_.Reset();
            }
        }

        /// <summary>
        /// Only logs the event and changes no state.
        /// </summary>
        void OnParticipantAdded(string roomId, uint appUserIntId)
        {
            Debug.Log(string.Format("ImageDistributionSample: OnParticipantAdded: {0}: {1}", roomId, appUserIntId));
        }

        /// <summary>
        /// Reacts only to rooms that match a chat channel in connectionInfos_. The leaving user's
        /// chat image, viewer and wipe entry are removed, while share and monitor rooms are
        /// ignored.
        /// </summary>
        void OnParticipantRemoved(string roomId, uint appUserIntId)
        {
            Debug.Log(string.Format("ImageDistributionSample: OnParticipantRemoved: {0}: {1}", roomId, appUserIntId));

            ConnectionInfo connectionInfo = GetConnectionInfoFromRoomId(roomId);
            if (connectionInfo != null)
            {
                RemoveWebCamImage(appUserIntId);

                imageDistributionManager_.RemoveForChatViewingController(appUserIntId);
                SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.RemoveUser(appUserIntId);
            }
        }

        /// <summary>
        /// Empty payloads are dropped. An existing controller gets the frame under the lock without
        /// any creation. Otherwise creation, which instantiates GameObjects, is posted to
        /// SyncContext and the lookup is repeated there with ifNotFoundAdd true.
        /// </summary>
        void RecvDataWebCameraForChat(MMVVEngine mmvvEngine, byte[] data, ushort seqnum, ushort seqnum_sub, uint senderUserId, uint senderUserAppIntId)
        {
            if ((data == null) || (data.Length == 0))
            {
                return;
            }

            lock (ImageDistributionManager.locker)
            {
                if (voiceChatInfoManager_ != null)
                {
                    ViewingController viewingController = GetViewingControllerForChat(mmvvEngine, senderUserAppIntId, false);
                    if (viewingController != null)
                    {
                        viewingController.RecvData(data, seqnum, seqnum_sub);
                        return;
                    }
                }
            }

            // The posted callback keeps its own reference to data and the sequence numbers. If the
            // controller cannot be created there, this frame is dropped.
            SyncContext.Post(_ =>
            {
                lock (ImageDistributionManager.locker)
                {
                    if (voiceChatInfoManager_ != null)
                    {
                        ViewingController viewingController = GetViewingControllerForChat(mmvvEngine, senderUserAppIntId, true);
                        if (viewingController != null)
                        {
                            viewingController.RecvData(data, seqnum, seqnum_sub);
                        }
                    }
                }
            }, null);
        }

        /// <summary>
        /// Same two-step routing as the chat callback, but it does not check voiceChatInfoManager_,
        /// so share frames are handled outside a world session as well.
        /// </summary>
        void RecvDataWebCameraForShare(MMVVEngine mmvvEngine, byte[] data, ushort seqnum, ushort seqnum_sub, uint senderUserId, uint senderUserAppIntId)
        {
            if ((data == null) || (data.Length == 0))
            {
                return;
            }

            lock (ImageDistributionManager.locker)
            {
                ViewingController viewingController = GetViewingControllerForShare(senderUserAppIntId, false);
                if (viewingController != null)
                {
                    viewingController.RecvData(data, seqnum, seqnum_sub);
                    return;
                }
            }

            SyncContext.Post(_ =>
            {
                lock (ImageDistributionManager.locker)
                {
                    ViewingController viewingController = GetViewingControllerForShare(senderUserAppIntId, true);
                    if (viewingController != null)
                    {
                        viewingController.RecvData(data, seqnum, seqnum_sub);
                    }
                }
            }, null
                );
        }

        /// <summary>
        /// Monitor frames go through the chat viewing controllers. They are dropped while the voice
        /// chat manager is missing or webCameraSize is zero.
        /// </summary>
        private void RecvDataMonitorScreen(MMVVEngine mmvvEngine, byte[] data, ushort seqnum, ushort seqnum_sub, uint senderUserId, uint senderUserAppIntId)
        {
            if ((data == null) || (data.Length == 0))
            {
                return;
            }

            lock (ImageDistributionManager.locker)
            {
                if ((voiceChatInfoManager_ != null) && ((int)voiceChatInfoManager_.webCameraSize != 0))
                {
                    ViewingController viewingController = GetViewingControllerForChat(mmvvEngine, senderUserAppIntId, false);
                    if (viewingController != null)
                    {
                        viewingController.RecvData(data, seqnum, seqnum_sub);
                        return;
                    }
                }
            }

            SyncContext.Post(_ =>
            {
                lock (ImageDistributionManager.locker)
                {
                    if ((voiceChatInfoManager_ != null) && ((int)voiceChatInfoManager_.webCameraSize != 0))
                    {
                        ViewingController viewingController = GetViewingControllerForChat(mmvvEngine, senderUserAppIntId, true);
                        if (viewingController != null)
                        {
                            viewingController.RecvData(data, seqnum, seqnum_sub);
                        }
                    }
                }
            }, null);
        }

        /// <summary>
        /// Returns the live map rather than a copy, so callers see and can change the same entries.
        /// </summary>
        public Dictionary<uint, WebCamImage> webCamImages
        {
            get { return webCamImages_; }
        }

        public WebCamImage GetWebCamImage(uint appUserIntId)
        {
            WebCamImage webCamImage = null;
            if (webCamImages_ != null)
            {
                if (webCamImages_.ContainsKey(appUserIntId))
                {
                    webCamImage = webCamImages_[appUserIntId];
                }
            }
            return webCamImage;
        }
        /// <summary>
        /// A null or empty uuid returns null without a lookup. Otherwise the uuid is hashed to a
        /// uint key as elsewhere.
        /// </summary>
        public WebCamImage GetWebCamImage(string uuid)
        {
            if (!string.IsNullOrEmpty(uuid))
            {
                return GetWebCamImage((uint)uuid.GetHashCode());
            }
            return null;
        }

        /// <summary>
        /// RemoveWebCamImage runs first, destroying any previous image's GameObject and freeing the
        /// key, so Add never meets a duplicate key.
        /// </summary>
        public void AddWebCamImage(uint appUserIntId, WebCamImage webCamImage)
        {
            if (webCamImages_ != null)
            {
                RemoveWebCamImage(appUserIntId);
                webCamImages_.Add(appUserIntId, webCamImage);
            }
        }

        /// <summary>
        /// The GameObject is destroyed before the entry is removed. A null image still has its key
        /// removed.
        /// </summary>
        public void RemoveWebCamImage(uint appUserIntId)
        {
            if (webCamImages_ != null)
            {
                if (webCamImages_.ContainsKey(appUserIntId))
                {
                    WebCamImage webCamImage = webCamImages_[appUserIntId];
                    if (webCamImage != null)
                    {   
                        Destroy(webCamImage.gameObject);
                    }
                    webCamImages_.Remove(appUserIntId);
                }
            }
        }
        public void RemoveWebCamImage(string uuid)
        {
            if (!string.IsNullOrEmpty(uuid))
            {
                RemoveWebCamImage((uint)uuid.GetHashCode());
            }
        }

        /// <summary>
        /// A null ignore list removes everything. Ids are read from each image's voiceChatInfo, and
        /// keys are collected before removal because a dictionary cannot change while it is
        /// enumerated.
        /// </summary>
        public void RemoveWebCamImages(List<uint> ignoreAppUserIntIds = null)
        {
            if (webCamImages_ != null)
            {
                List<uint> tmpRemoveAppUserIntIds = new List<uint>();
                foreach (WebCamImage webCamImage in webCamImages_.Values)
                {
                    uint appUserIntId = webCamImage.voiceChatInfo.appUserIntId;
                    if ((ignoreAppUserIntIds == null) || (!ignoreAppUserIntIds.Contains(appUserIntId)))
                    {
                        if (webCamImage != null)
                        {
                            Destroy(webCamImage.gameObject);
                        }
                        tmpRemoveAppUserIntIds.Add(appUserIntId);
                    }
                }
                foreach (uint appUserIntId in tmpRemoveAppUserIntIds)
                {
                    webCamImages_.Remove(appUserIntId);
                }
            }
        }

        /// <summary>
        /// Reparents the image back under stack, with worldPositionStays false so it takes the
        /// stack's local layout. Missing keys and null images are ignored.
        /// </summary>
        public void MoveStackWebCamImage(uint appUserIntId)
        {
            if ((stack != null) && (webCamImages_ != null))
            {
                if (webCamImages_.ContainsKey(appUserIntId))
                {
                    WebCamImage webCamImage = webCamImages_[appUserIntId];
                    if (webCamImage != null)
                    {
                        webCamImage.transform.SetParent(stack.transform, false);
                    }
                }
            }
        }

        public void MoveStackWebCamImages()
        {
            if ((stack != null) && (webCamImages_ != null))
            {
                foreach (WebCamImage webCamImage in webCamImages_.Values)
                {
                    if (webCamImage != null)
                    {
                        webCamImage.transform.SetParent(stack.transform, false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the existing controller for the sender, or creates one only when allowed.
        /// Creation needs a free slot under the cap, self and sender voice chat info, and a
        /// matching room. The current type picks the voice connection, for example AreaVoiceChat
        /// gives PrivateArea, and its channel must equal the engine's appRoomId.
        /// </summary>
        ViewingController GetViewingControllerForChat(MMVVEngine mmvvEngine, uint senderAppUserIntId, bool ifNotFoundAdd = true)
        {
            ViewingController retValue = null;
            List<ViewingController> viewingControllers = imageDistributionManager_.forChatViewingControllers;
            if (viewingControllers != null)
            {
                retValue = viewingControllers.Find(s => (s.senderAppUserIntId == senderAppUserIntId));
                if (retValue == null)
                {
                    if (ifNotFoundAdd && (viewingControllers.Count < ForChatViewingControllerMax) && (stack != null) && (webCamImagePrefab != null))
                    {
                        VoiceChatInfo info = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.selfPlayerVoiceChatInfo;
                        if (info != null)
                        {
                            VoiceChatInfo voiceChatInfo = (SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.GetVoiceChatInfo(senderAppUserIntId));
                            if (voiceChatInfo != null)
                            {
                                MMVVServiceManager.ConnectionType voiceConnectionType = MMVVServiceManager.ConnectionType.None;
                                switch (SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.currentType)
                                {
                                    case VoiceChatType.OpenVoiceChat: voiceConnectionType = MMVVServiceManager.ConnectionType.Normal; break;
                                    case VoiceChatType.PrivateVoiceChat: voiceConnectionType = MMVVServiceManager.ConnectionType.PrivateWorld; break;
                                    case VoiceChatType.AreaVoiceChat: voiceConnectionType = MMVVServiceManager.ConnectionType.PrivateArea; break;
                                }
                                ConnectionInfo connectionInfo = GetConnectionInfoFromConnectionType(voiceConnectionType);
                                // && binds tighter than ||, so a sender in loudspeaker mode passes
                                // even without a ConnectionInfo. mmvvEngine is read only when
                                // connectionInfo is non-null.
                                if ((connectionInfo != null) && (connectionInfo.roomId == mmvvEngine.appRoomId) || voiceChatInfo.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
                                {
                                    RemoveWebCamImage(senderAppUserIntId);
                                    GameObject newObject = Instantiate(webCamImagePrefab, stack.transform, false);
                                    WebCamImage webCamImage = newObject.GetComponent<WebCamImage>();
                                    webCamImage.Initialize(voiceChatInfo);
                                    // The image starts inactive. Loudspeaker senders go only to
                                    // the wipe list, and the others are also handed to
                                    // VoiceChatInfoManager to display.
                                    newObject.SetActive(false);
                                    AddWebCamImage(senderAppUserIntId, webCamImage);

                                    retValue = new ViewingController();
                                    retValue.Initialize(senderAppUserIntId, webCamImage.image, new Vector2Int(voiceChatInfo.camResolutionWidth, voiceChatInfo.camResolutionHeight));
                                    viewingControllers.Add(retValue);

                                    if (voiceChatInfo.voiceChatMode != UserInfoManager.VoiceChatMode.Loudspeaker)
                                    {
                                        SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.SetWebCamImage(senderAppUserIntId, webCamImage);
                                    }

                                    SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.AddUser(senderAppUserIntId);
                                }
                            }
                        }
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Returns or creates the share viewer for a sender. Creation needs a free slot under the
        /// cap and a registered ShareWebCameraInfo with a viewing object. It uses the object's
        /// Image when present and its MeshRenderer otherwise.
        /// </summary>
        ViewingController GetViewingControllerForShare(uint senderAppUserIntId, bool ifNotFoundAdd = true)
        {
            if (ImageDistributionServiceManager.DebugAppUserIntIdEnabled)
            {
                senderAppUserIntId = (uint)(ImageDistributionServiceManager.DummyUUID.GetHashCode());
            }

            ViewingController retValue = null;
            List<ViewingController> viewingControllers = imageDistributionManager_.forShareViewingControllers;
            if (viewingControllers != null)
            {
                retValue = viewingControllers.Find(s => (s.senderAppUserIntId == senderAppUserIntId));
                if (retValue == null)
                {
                    if (ifNotFoundAdd && (viewingControllers.Count < ForShareViewingControllerMax))
                    {
                        ImageDistributionManager.ShareWebCameraInfo info = imageDistributionManager_.GetShareWebCameraInfo(senderAppUserIntId);
                        if ((info != null) && (info.viewingObject != null))
                        {
                            Vector3 viewObjScale = (info.viewingObject).transform.localScale;
                            // Only the sign of the y scale changes: a y of -2 with flip off
                            // becomes 2, and a y of 2 with flip on becomes -2.
                            viewObjScale.y = (info.flip ? (Mathf.Abs(viewObjScale.y) * -1) : Mathf.Abs(viewObjScale.y));
                            (info.viewingObject).transform.localScale = viewObjScale;
                            imageDistributionManager_.FlipShareCameraPlayerMenu(info.viewingObject, info.flip);

                            Image image = info.viewingObject.GetComponent<Image>();
                            if (image != null)
                            {
                                var imageFitter = info.viewingObject.GetComponent<AspectRatioFitter>();
                                if (imageFitter != null)
                                {
                                    imageFitter.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
                                    // The fitter keeps the stream's shape: a 1280 by 720 texture
                                    // gives a width-to-height ratio of about 1.78.
                                    imageFitter.aspectRatio = ((float)info.viewingTextureSize.x / (float)info.viewingTextureSize.y);
                                }

                                retValue = new ViewingController();
                                retValue.Initialize(senderAppUserIntId, image, info.viewingTextureSize);
                                viewingControllers.Add(retValue);
                            }
                            else
                            {
                                MeshRenderer meshRenderer = info.viewingObject.GetComponent<MeshRenderer>();
                                retValue = new ViewingController();
                                retValue.Initialize(senderAppUserIntId, meshRenderer, info.viewingTextureSize);
                                viewingControllers.Add(retValue);
                            }
                        }
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Opens the share camera setup popup for the viewing object and bitrate. Nothing happens
        /// while share sending is disabled in AppConfig.
        /// </summary>
        void SelectShareCamera(GameObject viewingObject, int bitrate)
        {
            if (!AppConfig.WebCameraForShareEnabled ||
                !AppConfig.WebCameraForShareSenderEnabled)
            {
                return;
            }

            SetupShareCameraPopup comp = (SetupShareCameraPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/Popup/SetupShareCameraPopup");
            comp.Initialize(viewingObject, SetupShareCameraPopup.Mode.Share, bitrate);
        }

        /// <summary>
        /// A key counts as pressed when Unity reports it down this frame or when an on-screen
        /// button injected it and it has not been cleared.
        /// </summary>
        bool GetKeyDown(KeyCode keyCode)
        {
            if (Input.GetKeyDown(keyCode))
            {
                return true;
            }
            if ((keyDowns_ != null) && keyDowns_.Contains(keyCode))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a share descriptor whose sender id is the uint hash of the UUID, or of DummyUUID
        /// in debug mode, matching the key used by the Info lookups.
        /// </summary>
        public ImageDistributionManager.ShareWebCameraInfo CreateShareWebCameraInfo(string character_uuid, GameObject viewingObject, int viewingTextureWidth, int viewingTextureHeight, bool flip)
        {
            if (ImageDistributionServiceManager.DebugAppUserIntIdEnabled)
            {
                character_uuid = ImageDistributionServiceManager.DummyUUID;
            }

            uint senderAppUserIntId = (uint)(character_uuid.GetHashCode());
            Vector2Int viewingTextureSize = new Vector2Int(viewingTextureWidth, viewingTextureHeight);
            return (new ImageDistributionManager.ShareWebCameraInfo(senderAppUserIntId, viewingObject, viewingTextureSize, flip));
        }

        public void PlayShareWebCamSender(GameObject viewingObject, int bitrate)
        {
            if (!AppConfig.WebCameraForShareEnabled ||
                !AppConfig.WebCameraForShareSenderEnabled)
            {
                return;
            }

            debugShareFrameEnabled = false;

            SelectShareCamera(viewingObject, bitrate);
        }

        /// <summary>
        /// Starts receiving only when no entry exists for that UUID's key, so an existing stream,
        /// whether sent or received, is left untouched.
        /// </summary>
        public void PlayShareWebCamReceiver(string character_uuid, GameObject viewingObject, int viewingTextureWidth, int viewingTextureHeight, bool flip)
        {
            if (!AppConfig.WebCameraForShareEnabled)
            {
                return;
            }

            debugShareFrameEnabled = false;

            Info info = GetInfoWebCameraForShare(character_uuid);
            if (info == null)
            {
                ImageDistributionManager.ShareWebCameraInfo shareWebCameraInfo = CreateShareWebCameraInfo(character_uuid, viewingObject, viewingTextureWidth, viewingTextureHeight, flip);
                SetupWebCameraForShareReceiver(shareWebCameraInfo);
            }
        }
        /// <summary>
        /// Asks the server about the share on this viewing object. Status 1 starts receiving with
        /// the server's resolution and flip, any other status does nothing, and a non-OK result
        /// shows an error popup.
        /// </summary>
        public void PlayShareWebCamReceiver(GameObject viewingObject)
        {
            if (!AppConfig.WebCameraForShareEnabled)
            {
                return;
            }

            RoomInfo roomInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo;
            // The room id is narrowed to int for the request data.
            int roomId = ((int)roomInfo.roomId);
            string gimmickName = viewingObject.name;
            BaseRequestData requestData = GimmickContentShareCameraStatusContainer.GetRequestData(roomId, gimmickName);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(GimmickContentShareCameraStatusContainer.URL, WebRequestManager.ReceiveType.Json, requestData, () =>
            {
                GimmickContentShareCameraStatusResponse response = GimmickContentShareCameraStatusContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                if (response.__bas.result == "OK")
                {
                    if (response.__dat.status == 1) // 配信中
                    {
                        string senderCharacterUUID = response.__dat.shareCharacterUuid;
                        Info info = GetInfoWebCameraForShare(senderCharacterUUID);
                        if (info == null)
                        {
                            debugShareFrameEnabled = false;
                            string character_uuid = response.__dat.shareCharacterUuid;
                            int resolutionWidth = response.__dat.resolutionWidth;
                            int resolutionHeight = response.__dat.resolutionHeight;
                            bool flip = (response.__dat.cameraFlip == 1);
                            ImageDistributionManager.ShareWebCameraInfo shareWebCameraInfo = CreateShareWebCameraInfo(character_uuid, viewingObject, resolutionWidth, resolutionHeight, flip);
                            SetupWebCameraForShareReceiver(shareWebCameraInfo);
                        }
                    }
                }
                else
                {
                    ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                }
            }
            );
        }

        /// <summary>
        /// Closes the share camera viewer when it shows this monitor. A sender entry is finished as
        /// a sender, and only a pure receiver uses the caller's choice of sending the server stop.
        /// </summary>
        public void StopShareWebCam(GameObject viewingObject, bool callGimmickContentShareCameraStop = false)
        {
            if (!AppConfig.WebCameraForShareEnabled)
            {
                return;
            }

            Info info = GetInfoWebCameraForShare(viewingObject);
            if (info != null)
            {
                debugShareFrameEnabled = false;
                // Askで、停止なら共有モニターを閉じる
                var comp = SingletonMonoBehaviour<ShareContentManager>.Instance.GetShareCameraContentViewer;
                if (comp != null)
                {
                    var monitorName = comp.GetMonitorName;
                    if (viewingObject.name == monitorName)
                    {
                        comp.OnClickedClose();
                    }
                }
                if (info.senderEnabled)
                {
                    FinishWebCameraForShareSender(info);
                }
                else if (info.receiverEnabled)
                {
                    FinishWebCameraForShareReceiver(info, callGimmickContentShareCameraStop);
                }
            }
        }
        /// <summary>
        /// Resolves the UUID to its viewing object and stops through the overload above, without a
        /// server stop request for receivers.
        /// </summary>
        public void StopShareWebCam(string senderCharacterUUID)
        {
            if (!AppConfig.WebCameraForShareEnabled)
            {
                return;
            }

            Info info = GetInfoWebCameraForShare(senderCharacterUUID);
            if ((info != null) && (info.shareWebCameraInfo != null))
            {
                StopShareWebCam(info.shareWebCameraInfo.viewingObject);
            }
        }

        /// <summary>
        /// True while this client sends or receives on the object, matched by name.
        /// </summary>
        public bool IsShareWebCamEnabled(GameObject viewingObject)
        {
            Info info = GetInfoWebCameraForShare(viewingObject);
            if ((info != null) && info.enabled)
            {
                return true;
            }
            return (false);
        }
        public bool IsShareWebCamSenderEnabled(GameObject viewingObject)
        {
            Info info = GetInfoWebCameraForShare(viewingObject);
            if ((info != null) && info.senderEnabled)
            {
                return true;
            }
            return (false);
        }
        /// <summary>
        /// True when any share entry has senderEnabled, whatever its viewing object.
        /// </summary>
        public bool IsShareWebCamSenderEnabled()
        {
            if ((infoWebCameraForShares_ != null) && (infoWebCameraForShares_.Count > 0))
            {
                foreach (Info info in infoWebCameraForShares_.Values)
                {
                    if (info.senderEnabled)
                    {
                        return true;
                    }
                }
            }
            return (false);
        }
        public bool IsShareWebCamReceiverEnabled(GameObject viewingObject)
        {
            Info info = GetInfoWebCameraForShare(viewingObject);
            if ((info != null) && info.receiverEnabled)
            {
                return true;
            }
            return (false);
        }

        /// <summary>
        /// Reports the share start to the server with the room, gimmick name, size and flip. On OK,
        /// local setup runs before the play RPC is sent. On a failed result or request, the
        /// selected camera's texture is stopped and a popup is shown.
        /// </summary>
        void GimmickContentShareCameraPlay(ImageDistributionManager.ShareWebCameraInfo shareWebCameraInfo, WebCameraController.SelectedWebCameraInfo selectedWebCameraInfo, UnityAction callbackFunc)
        {
            if (debugShareFrameEnabled)
            {
                return;
            }

            if(shareWebCameraInfo != null)
            {
                int roomId = ((int)SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId);
                string gimmickName = shareWebCameraInfo.viewingObject.name;
                int cameraWidth = shareWebCameraInfo.viewingTextureSize.x;
                int cameraHeight = shareWebCameraInfo.viewingTextureSize.y;
                int cameraFlip = (shareWebCameraInfo.flip ? 1 : 0);
                BaseRequestData requestData = GimmickContentShareCameraPlayContainer.GetRequestData(roomId, gimmickName, cameraWidth, cameraHeight, cameraFlip);
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(GimmickContentShareCameraPlayContainer.URL, WebRequestManager.ReceiveType.Json, requestData, () =>
                {
                    GimmickContentShareCameraPlayResponse response = GimmickContentShareCameraPlayContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    if (response.__bas.result == "OK")
                    {
                        // The callback runs before the RPC, so the local channel and Info exist
                        // before other clients are told.
                        callbackFunc?.Invoke();
                        string senderCharacterUUID = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                        SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_ShareCameraPlay(senderCharacterUUID, senderCharacterUUID, gimmickName, cameraWidth, cameraHeight, cameraFlip);
                    }
                    else
                    {
                        // カメラを停止
                        if (selectedWebCameraInfo != null)
                        {
                            if (selectedWebCameraInfo.webCamTexture != null)
                            {
                                selectedWebCameraInfo.webCamTexture.Stop();
                            }
                        }
                        ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                    }
                },
                (int errorCode, ErrorContainer container) =>
                {
                    // カメラを停止
                    if (selectedWebCameraInfo != null)
                    {
                        if (selectedWebCameraInfo.webCamTexture != null)
                        {
                            selectedWebCameraInfo.webCamTexture.Stop();
                        }
                    }
                    var comp = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                    comp.Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("確認"), "カメラ共有を開始できませんでした。");
                    // Marks the failure on WebRequestManager after the popup is opened.
                    SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
                }
                );
            }
        }

        /// <summary>
        /// Reports the share stop to the server. On OK, the stop RPC carries the local UUID and the
        /// sharing user's UUID, which is null when the sender is not found in the room.
        /// </summary>
        void GimmickContentShareCameraStop(ImageDistributionManager.ShareWebCameraInfo shareWebCameraInfo)
        {
            if (debugShareFrameEnabled)
            {
                return;
            }

            if (shareWebCameraInfo != null)
            {
                int roomId = ((int)SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId);
                string gimmickName = shareWebCameraInfo.viewingObject.name;
                BaseRequestData requestData = GimmickContentShareCameraStopContainer.GetRequestData(roomId, gimmickName);
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(GimmickContentShareCameraStopContainer.URL, WebRequestManager.ReceiveType.Json, requestData, () =>
                {
                    GimmickContentShareCameraStopResponse response = GimmickContentShareCameraStopContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    if (response.__bas.result == "OK")
                    {
                        RoomUserinfo roomUserInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(shareWebCameraInfo.senderAppUserIntId);
                        string sharingCharacterUuid = null;
                        if (roomUserInfo != null)
                        {
                            sharingCharacterUuid = roomUserInfo.characterUuid;
                        }
                        string senderCharacterUUID = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

                        if (NetworkPlayerManager.Instance.SelfAvatar != null)
                        {
                            NetworkPlayerManager.Instance.SelfAvatar.RpcSend_ShareCameraStop(senderCharacterUUID, sharingCharacterUuid, gimmickName);
                        }
                    }
                    else
                    {
                        ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                    }
                },
                (int errorCode, ErrorContainer container) =>
                {
                    var comp = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                    comp.Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("確認"), "カメラ共有を停止できませんでした。");
                    SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
                }
                );
            }
        }

        /// <summary>
        /// Forwards the full screen view object for the local sender's camera to the webcam
        /// controller.
        /// </summary>
        public void SetFullScreenViewObjectSender(GameObject fullScreenViewObject)
        {
            imageDistributionManager_.webCameraController.SetFullScreenViewObject(fullScreenViewObject);
        }

        /// <summary>
        /// Applies only to a receiving entry that has a live viewer. The stored flip is passed so
        /// the full screen view is oriented like the viewing object.
        /// </summary>
        public void SetFullScreenViewObjectReceiver(GameObject fullScreenViewObject, GameObject viewingObject)
        {
            Info info = GetInfoWebCameraForShare(viewingObject);
            if ((info != null) && (info.receiverEnabled) && (info.shareWebCameraInfo != null))
            {
                ViewingController viewingController = imageDistributionManager_.GetForShareViewingController(info.shareWebCameraInfo.senderAppUserIntId);
                if (viewingController != null)
                {
                    viewingController.SetFullScreenViewObject(fullScreenViewObject, info.shareWebCameraInfo.flip);
                }
            }
        }

        /// <summary>
        /// Hook set in WorldJoinSetUp. It returns the viewer's overtaking check for the share whose
        /// sender matches the speaker, and false when there is no match or that sender has no
        /// viewer.
        /// </summary>
        public bool SetSeqNumOvertaking(ulong speakerAppIntId, ushort seqnum_voice)
        {
            if (infoWebCameraForShares_ != null)
            {
                foreach (ImageDistributionServiceManager.Info info in infoWebCameraForShares_.Values)
                {
                    ImageDistributionManager.ShareWebCameraInfo shareWebCameraInfo = info.shareWebCameraInfo;
                    if (shareWebCameraInfo != null)
                    {
                        // The uint sender id is widened to ulong for the comparison.
                        if (shareWebCameraInfo.senderAppUserIntId == speakerAppIntId)
                        {
                            ViewingController viewingController = imageDistributionManager_.GetForShareViewingController(shareWebCameraInfo.senderAppUserIntId);
                            if (viewingController == null)
                            {
                                break;
                            }
                            return viewingController.CheckSeqNumOvertaking(seqnum_voice);
                        }
                    }
                }
            }
            return false;
        }
    }
}
