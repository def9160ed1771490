/*
 * Wraps a voice and video chat engine manager in a scene-persistent Unity singleton. Start picks
 * the server host and initialises the engine manager, audio settings and audio controllers. While
 * logged in, Update runs due delayed connections and gathers avatar positions once a second. It
 * then walks every engine keyed by connection-type name to sync participants, positions and
 * arrival flags, and finally runs the speaking and muted-speech checks. FixedUpdate drives the
 * engine manager. Login must succeed before connections are useful, because it loads room
 * distances and pushes audio settings into static engine fields. Connection types cross to the
 * engine manager as strings taken from a table indexed by the enum value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using UnityEngine;
using UnityEngine.Events;
using mmvv;

using Delta.Core.GameTime;
using Delta.Avatar;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Core.Language;
using Delta.Sound;
using Delta.Device;
using Delta.Ui;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.World;
using Delta.VtClient;
using Delta.Network.WebRequest;
using Delta.Webview;
using Delta.Network.RealTime;
using Delta.Network.Container;
using Delta.Core.Utility;

namespace Delta.Core.Utility
{
    /// <summary>
    /// Singleton front end that every caller goes through; each public method maps the typed
    /// ConnectionType onto the string keys the engine manager uses, and most return a neutral value
    /// when the engine manager was never created.
    /// </summary>
    public class MMVVServiceManager : SingletonMonoBehaviour<MMVVServiceManager>
    {
        #region"## 定義"
        /// <summary>
        /// The numeric value of each member indexes connectionTypeString, so adding, removing or
        /// reordering members must be mirrored in that array; None is 0 and WebCameraForShare is
        /// 10.
        /// </summary>
        public enum ConnectionType
        {
            None,
            Normal,
            Echo,
            LoudspeakerWorld,
            LoudspeakerArea,
            PrivateWorld,
            PrivateArea,
            ImageDistributionEcho,
            ImageDistribution,
            WebCameraForChat,
            WebCameraForShare,
        }
        /// <summary>
        /// Eleven names, one per enum member and in the same order; these strings are the keys of
        /// mmvvEngineManager_.mmvvEngines and the values pushed and read back on the
        /// transmitting-type stack.
        /// </summary>
        private static readonly string[] connectionTypeString = {
            "None", "Normal", "Echo", "LoudspeakerWorld", "LoudspeakerArea",
            "PrivateWorld", "PrivateArea", "ImageDistributionEcho", "ImageDistribution",
            "WebCameraForChat", "WebCameraForShare"
        };
        /// <summary>
        /// Casts the enum to its index. An out-of-range value such as (ConnectionType)11 returns an
        /// empty string instead of throwing.
        /// </summary>
        public string GetConnectionTypeString(ConnectionType type)
        {
            if ((int)type < 0 || (int)type >= connectionTypeString.Length) return "";
            return connectionTypeString[(int)type];
        }
        /// <summary>
        /// Linear scan that returns the position of the first exact, case-sensitive match as the
        /// enum. For example "Echo" sits at index 2 and yields ConnectionType.Echo. A null or
        /// unknown name falls through to None.
        /// </summary>
        public ConnectionType ParseConnectionType(string typeName)
        {
            int iType = 0;
            foreach (string s in connectionTypeString)
            {
                if (s == typeName) return ((ConnectionType)iType);
                ++iType;
            }
            return ConnectionType.None;
        }

        /// <summary>
        /// Indexes the serialized mmvvAudioControllers array; Login assigns loudspeaker types to
        /// element 0 and the ordinary transmission types to element 1.
        /// </summary>
        public enum MMVVAudioControllerId
        {
            Loudspeaker     = 0,
            Transmission    = 1,
        }

        /// <summary>
        /// Raised only from Update, and only for PrivateWorld, ImageDistribution and the two
        /// web-camera types, when an engine's members list and its participants list disagree.
        /// </summary>
        public delegate void ParticipantStatusChangedHandler(string roomId, uint appUserIntId);
        public event ParticipantStatusChangedHandler OnParticipantAddedEvent;
        public event ParticipantStatusChangedHandler OnParticipantRemovedEvent;
        #endregion
        #region"## サーバ情報"
        //環境ごとのサーバ情報
        private bool applicationQuitted_                                = false;
        /// <summary>
        /// Fallback server table for every connection type except Normal: one row holding the same
        /// port over MRU and TCP transports.
        /// </summary>
        private readonly ServerInfo[,]                serverInfos1_    = new ServerInfo[,]
        {
            {new ServerInfo("null", 3478, Mrs3.MrsConnectionType.MRU), new ServerInfo("null", 3478, Mrs3.MrsConnectionType.TCP)}
        };
        /// <summary>
        /// Fallback server table used only for Normal, with two rows of MRU/TCP pairs on different
        /// ports.
        /// </summary>
        private readonly ServerInfo[,]                serverInfos2_    = new ServerInfo[,]
        {
            {new ServerInfo("null", 3479, Mrs3.MrsConnectionType.MRU), new ServerInfo("null", 3479, Mrs3.MrsConnectionType.TCP)},
            {new ServerInfo("null", 3480, Mrs3.MrsConnectionType.MRU), new ServerInfo("null", 3480, Mrs3.MrsConnectionType.TCP)}
        };
        /// <summary>
        /// Per-type overrides keyed by the enum's ToString name; Login and Logout both clear it, so
        /// SetServerInfos must be called after Login to affect later connections.
        /// </summary>
        private Dictionary<string, ServerInfo[,]> serverInfoDic_ = new Dictionary<string, ServerInfo[,]>();

        //開発、本番のURL
        private const string ServerIp_Dev = "203.0.113.10";
        private const string ServerIp_Product = "voice-server.example";
        #endregion
        #region"## 共通"
        /// <summary>
        /// Last own-avatar position seen by the one-second check; Logout resets it to zero so the
        /// next session treats any non-zero position as a move.
        /// </summary>
        private Vector3             prevAvatarPosition_                = Vector3.zero;
        /// <summary>
        /// Pending flag meaning the own position still has to reach a nearcast engine. It starts
        /// true so the first logged-in frame sends a position, is raised on every detected move,
        /// and is cleared after the first successful Update3DPosition.
        /// </summary>
        private bool                isUpdate3DPosition_                = true;
        /// <summary>
        /// Gates the once-per-second work in Update; it is reset each time it fires.
        /// </summary>
        private TimeMeasurer        updateTimeMeasurer_         = new TimeMeasurer(false);  //関数実行用1秒タイマー
        private const float         UpdateTimeSec = 1f;       //関数実行用タイマー毎秒
        private MMVVEngineManager   mmvvEngineManager_                  = null;   //エンジンマネージャー
        [SerializeField][EnumNamedArray(typeof(MMVVAudioControllerId))]
        private MMVVAudioController[]   mmvvAudioControllers                   = null;		//オーディオコントローラ
        /// <summary>
        /// Created in Start only when voice chat is enabled; Login and ConnectAsync read its
        /// distances and codec settings.
        /// </summary>
        private MMVVAudioParam          mmvvAudioParam_                        = null;			//オーディオ設定（名前だけ引数に）
        /// <summary>
        /// State of the speaking detector: 0 is silent, 1 is a candidate after a loud frame, and 2
        /// is confirmed speaking.
        /// </summary>
        private int                 speakPhase_                     = 0;	//スピーキング確認用フェイズ
        /// <summary>
        /// In phase 1 this is the 0.25-second window for the next loud frame. In phase 2 it is the
        /// 2-second silence timeout.
        /// </summary>
        private float              speakTimer1_                    = 0.0f;	//スピーキング確認用タイマー
        /// <summary>
        /// In phase 1 this counts down 0.5 seconds of sustained sound; any frame below the
        /// threshold restarts it.
        /// </summary>
        private float              speakTimer2_                    = 0.0f;	//スピーキング確認用タイマー
        /// <summary>
        /// Accumulates frame time and is zeroed whenever a loud frame starts or extends a candidate
        /// phase.
        /// </summary>
        private float               speakElapsedTimeSec_            = 0;    // 計測したスピーキング時間を格納する用の変数
        private bool                isSpeaking_                     = false;    //スピーキング状態
        /// <summary>
        /// Becomes true once the muted-speech warning has actually been shown, which stops further
        /// checks. Turning mute on again or logging in re-arms it.
        /// </summary>
        private bool                isVocalizationOnce             = false;      //発声確認完了されている場合はtrue
        private const float             VocalizationCheckDurationTime  = 2.0f;      //発声しているか判定する時間
        private float              vocalizationCheckDurationTimer_            = 0.0f;        //発声時間計測用
        /// <summary>
        /// Number of silent frames still tolerated before the vocalization timer is reset; each
        /// frame with sound reloads it to 4.
        /// </summary>
        private int                 vocalizationCheckDurationTimerResetSkipCounter_ = 0;        //発声計測リセットを無視する数（常時誤作動中のマイクではリセットできないため）
        private const float             VocalizationCheckMessageDisplayTime = 5.0f;        //トーストの表示時間
        /// <summary>
        /// Id returned by the toast manager for the last warning, so that unmuting can take that
        /// toast down.
        /// </summary>
        private long                vocalizationCheckShowId_ = 0;             //トーストのShowIdメモリ
        /// <summary>
        /// Mirrors is3dVoiceDisabled; ConnectAsync reads it when configuring a Normal connection.
        /// </summary>
        private bool                is3dVoiceDisabled_ = false;                // 3D空間内の音声をOFFにするならtrue

        /// <summary>
        /// When this stack reports zero, Update enables mic polling. Otherwise polling is off
        /// unless a loudspeaker or echo connection forces it back on.
        /// </summary>
        private Delta.Device.KeyStacker _inputVolumeAdjustmentStacker = new Delta.Device.KeyStacker();// 入力音声にかける係数を減衰させて入力を抑えないようにするためのスタック
        public Delta.Device.KeyStacker InputVolumeAdjustmentStacker => _inputVolumeAdjustmentStacker;
        #endregion
        #region"## アクセサ(property)"
        public MMVVAudioParam mmvvAudioParam {
            get { return mmvvAudioParam_; }
        }
        #endregion
        #region"## システム"
        /// <summary>
        /// Does nothing to the engine when voice chat is disabled, which leaves mmvvEngineManager_
        /// null; every guarded method then becomes a no-op.
        /// </summary>
        void Start()
        {
            //VoiceChat起動
            if (AppConfig.VoiceChatEnabled)
            {
                //エンジンマネージャー初期化
                string serverIp = System.Environment.GetEnvironmentVariable("DELTA_VOICE_SERVER") ?? (WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.Release ? ServerIp_Product : ServerIp_Dev);
				// The environment variable on the line above takes precedence; without it the
				// Release URL type selects the production host and any other type selects the
				// development host.
				mmvvEngineManager_ = MMVVEngineManager.Instance;
                mmvvEngineManager_.Initialize(serverIp);
                // Unsubscribed in OnDestroy; every transmission change re-sends the user's voice
                // chat state.
                mmvvEngineManager_.OnTransmissionChangedEvent += OnTransmissionChanged;

                //オーディオ設定生成
                mmvvAudioParam_ = new MMVVAudioParam();

                //MMVVAudioController初期化
                if (mmvvAudioControllers != null)
                {
                    // The controllers are initialised here once, and Login later reassigns only
                    // their connection types.
                    for (int i = 0; i < mmvvAudioControllers.Length; ++i)
                    {
                        MMVVAudioController mmvvAudioController = mmvvAudioControllers[i];
                        if (mmvvAudioController != null)
                        {
                            mmvvAudioController.Initialize();
                        }
                    }
                }

            }
            // シーン遷移で消さないようにする
            DontDestroyOnLoad(this);
        }
        /// <summary>
        /// Tears down only what Start created. Logout runs before the handler is removed and the
        /// engine manager is destroyed, so the server session ends while the manager is still
        /// alive.
        /// </summary>
        void OnDestroy()
        {
            if (mmvvEngineManager_ != null)
            {
                Logout();
                mmvvEngineManager_.OnTransmissionChangedEvent -= OnTransmissionChanged;
                mmvvEngineManager_.Destroy();
            }
        }
        void Update()
        {
            // No per-frame voice work, including delayed connections and speaking checks, happens
            // until the engine manager reports LoggedIn.
            if (mmvvEngineManager_ != null && mmvvEngineManager_.loginState == MMVVEngineManager.LoginState.LoggedIn)
            {
                //接続遅延処理
                UpdateDelayConnectInfo();

                //１秒タイマー
                bool isCallPerSec       = false;
                bool isCallLocationInfo = false;
                // Fires at most once per second; it also decides when other avatars' locations are
                // gathered and when arrival flags are recomputed.
                if (updateTimeMeasurer_.HasPassed(UpdateTimeSec))
                {
                    updateTimeMeasurer_.Reset();

                    isCallPerSec            = true;
                    isCallLocationInfo      = true;

                    //自分の座標
                    if (SingletonMonoBehaviour<NetworkPlayerManager>.HasInstance)
                    {
                        MunObjSync obj = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar;
                        if (obj != null && obj.transform != null)
                        {
                            // The flag is raised only on an actual change, so a standing avatar
                            // does not resend its position.
                            if (prevAvatarPosition_ != obj.transform.position)
                            {
                                prevAvatarPosition_ = obj.transform.position;
                                isUpdate3DPosition_ = true;
                            }
                        }
                    }

                }

                //自分以外の座標
                Dictionary<uint, MMVVEngine.LocationInfo> locationInfos = null;
                // Produced only on the one-second frame, the same frame that runs the distance
                // check below. That call also hands the dictionary to every engine.
                if (isCallLocationInfo) locationInfos = UpdateLocationInfos();

                // Mic polling follows the input adjustment stack, but the loudspeaker branch and
                // the Echo engine below can force it back on in the same frame.
                if (InputVolumeAdjustmentStacker.IsZero()) { mmvvEngineManager_.pollMicEnabled = true; }
                else {mmvvEngineManager_.pollMicEnabled = false; }

                //伝達中の接続タイプを取得（拡声器の場合はスタックから取得）
                MMVVServiceManager.ConnectionType loudspeakerType = GetConnectionTypeOfTransmitting();
                // While a loudspeaker is transmitting, the type used for the distance check
                // becomes the one on top of the stack, which GetMic pushed before switching, and
                // the mic is always polled.
                if (loudspeakerType == ConnectionType.LoudspeakerWorld || loudspeakerType == ConnectionType.LoudspeakerArea)
                {
                    loudspeakerType = PeekStackTransmittingConnectionType();
                    mmvvEngineManager_.pollMicEnabled = true;
                }


                //接続タイプ毎
                foreach (KeyValuePair<string, MMVVEngine> pair in mmvvEngineManager_.mmvvEngines)
                {
                    MMVVEngine mmvvEngine = pair.Value;
                    if (mmvvEngine != null)
                    {
                        // Keys that match no enum name parse to None and only reach
                        // UpdateListenerPosition.
                        ConnectionType cType = ParseConnectionType(pair.Key);

                        //エコーの場合はマイク入力を有効にする
                        if (cType == ConnectionType.Echo) { mmvvEngineManager_.pollMicEnabled = true; continue; }

                        //プライベート特有処理
                        if (cType == ConnectionType.PrivateWorld
                            || cType == ConnectionType.ImageDistribution
                            || cType == ConnectionType.WebCameraForChat
                            || cType == ConnectionType.WebCameraForShare)
                        {
                            //参加者一覧に入っていないメンバー
                            foreach (var member in mmvvEngine.members)
                            {
                                // Adds members missing from participants and raises
                                // OnParticipantAddedEvent for each one, before the removal pass
                                // below.
                                if (!mmvvEngine.participants.Contains(member.appUserIntId))
                                {
                                    mmvvEngine.participants.Add(member.appUserIntId);
                                    if (OnParticipantAddedEvent != null) OnParticipantAddedEvent(mmvvEngine.appRoomId, member.appUserIntId);
                                }
                            }
                            //参加者一覧に存在しないメンバー
                            for (int i = mmvvEngine.participants.Count - 1; i >= 0; --i)
                            {
                                uint participant = mmvvEngine.participants[i];
                                if (mmvvEngine.members.Find(x => participant == x.appUserIntId) == null)
                                {
                                    mmvvEngine.participants.RemoveAt(i);
                                    if (OnParticipantRemovedEvent != null) OnParticipantRemovedEvent(mmvvEngine.appRoomId, participant);
                                }
                            }
                        }

                        //3D音声/近傍通話、および配信専用プライベートチャットは、座標を更新する
                        if (   cType == ConnectionType.Normal
                            || cType == ConnectionType.PrivateWorld
                            || cType == ConnectionType.PrivateArea
                            )
                        {
                            // The flag is shared across engines: the first Normal or private
                            // engine whose position update succeeds clears it, so the remaining
                            // ones in that pass wait for the next move.
                            if (isUpdate3DPosition_ == true)
                            {
                                if (Update3DPosition(cType) == true) isUpdate3DPosition_ = false;
                            }
                        }

                        //リスナー座標の更新
                        UpdateListenerPosition(cType);

                        //１秒毎
                        if (isCallPerSec == true)
                        {
                            //３Ｄ音声、かつ、現在の伝達タイプと、入力をしているチャンネルが一致する場合のみ、距離判定を行う
                            if (cType == loudspeakerType && cType == ConnectionType.Normal)
                            {
                                Delta.Avatar.OtherAvatarManager otherAvatarmanager = SingletonMonoBehaviour<OtherAvatarManager>.Instance;
                                foreach (var member in mmvvEngine.members)
                                {
                                    if (locationInfos != null && locationInfos.ContainsKey(member.appUserIntId))
                                    {
                                        float distance = locationInfos[member.appUserIntId].distance;
                                        bool oldHasArrived = member.hasArrived;
                                        // A member counts as arrived when strictly closer than the
                                        // engine's audibleDistance. The arrival time is stamped
                                        // only on the false-to-true transition, and members with
                                        // no location entry are marked not arrived.
                                        member.hasArrived = (distance < mmvvEngine.audibleDistance);          //audibleDistanceメートル内にいるか？
                                        if(oldHasArrived == false && member.hasArrived == true )
                                        {
                                            member.arrivalTime = SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime();
                                        }
                                    }
                                    else
                                    {
                                        member.hasArrived = false;
                                    }
                                }
                            }

                            // 伝達中のプライベートチャットでは、全員が到着した扱いとする
                            if (mmvvEngine.IsTransmitting())
                            {
                                if( cType == ConnectionType.PrivateWorld || cType == ConnectionType.PrivateArea )
                                {
                                    foreach (var member in mmvvEngine.members)
                                    {
                                        if( member.hasArrived == false )
                                        {
                                            member.arrivalTime = SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime();
                                        }
                                        member.hasArrived = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // 音声ゲージ用のスピーキング確認
                UpdateSpeakingCheck();

                // ミュート時の発声チェック
                UpdateVocalizationCheck();
            }
        }
        /// <summary>
        /// Engine processing follows the fixed physics step and, like Update, runs only while
        /// logged in.
        /// </summary>
        void FixedUpdate()
        {
            if (mmvvEngineManager_ != null && mmvvEngineManager_.loginState == MMVVEngineManager.LoginState.LoggedIn)
            {
                mmvvEngineManager_.Update();
            }
        }

        /// <summary>
        /// 接続先環境に合わせてサーバIPを更新する
        /// </summary>
        public void UpdateServerIp()
        {
            if(mmvvEngineManager_ != null)
            {
                string serverIp = System.Environment.GetEnvironmentVariable("DELTA_VOICE_SERVER") ?? (WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.Release ? ServerIp_Product : ServerIp_Dev);
                mmvvEngineManager_.serverIp = serverIp;
                
            }
        }

        /// <summary>
        /// 発声確認
        /// </summary>
        private void UpdateSpeakingCheck()
        {
            if (mmvvEngineManager_ == null)
            {
                return;
            }

            // Reads the energy with the input threshold and volume control off, and the
            // send-disabled flag on.
            float energy = mmvvEngineManager_.AudioEnergySelf(false, false, true);
            //音量設定「0」の場合は、動いていない判定とする
            MMVVServiceManager.ConnectionType connectionType = GetConnectionTypeOfTransmitting();
            MMVVEngine engine = GetMMVVEngine(connectionType);
            // A transmitting engine whose mic level multiplier is zero counts as silent whatever
            // the raw energy is.
            if (engine != null && engine.micLevelMultiplier == 0.0f)
            {
                energy = 0;
            }


            //説明　エネルギーdbから発声判定
            // しきい値を超える（声を出す）と発声状態になり、下回る（声を発さない）を続けると未発声状態に変わる

            speakElapsedTimeSec_ += Time.deltaTime;
            // 発声状態が未発声だった場合
            if (speakPhase_ == 0)
            {
                // A single frame above 0.04 arms the candidate phase with a 0.25 s window for more
                // sound and a 0.5 s sustain requirement.
                if (energy > 0.04f)
                {
                    speakElapsedTimeSec_ = 0;

                    speakTimer1_ = 0.25f;
                    speakTimer2_ = 0.5f;

                    speakPhase_ = 1;
                }
            }
            // 発声状態が発声中だった場合
            else if(speakPhase_ == 1)
            {
                // If 0.25 s pass without a frame above 0.04, the detector drops back to silent.
                speakTimer1_ -= Time.deltaTime;
                if(speakTimer1_ < 0.0f)
                {
                    speakTimer1_ = 0.0f;
                    speakPhase_ = 0;
                }
                else
                {
                    if(energy > 0.04f)
                    {
                        speakElapsedTimeSec_ = 0;

                        speakTimer1_ = 0.25f;
                        speakPhase_ = 1;
                    }
                }

                // The speaking state is confirmed only after 0.5 s with no frame below 0.04. At 60
                // fps that is about 30 consecutive frames, and energy exactly 0.04 neither extends
                // nor breaks it.
                speakTimer2_ -= Time.deltaTime;
                if(speakTimer2_ < 0.0f)
                {
                    speakTimer1_ = 2.0f;
                    speakTimer2_ = 0.0f;
                    speakPhase_ = 2;
                    isSpeaking_ = true;
                    return;
                }
                else
                {
                    if(energy < 0.04f)
                    {
                        speakTimer2_ = 0.5f;
                    }
                }
            }
            else
            {
                // Once speaking, any positive energy holds the state, and only 2 s of zero energy
                // end it.
                speakTimer1_ -= Time.deltaTime;

                if( energy > 0.0f)
                {
                    speakTimer1_ = 2.0f;
                }

                if(speakTimer1_ < 0.0f)
                {
                    speakTimer1_ = 0.0f;
                    speakPhase_ = 0;
                    isSpeaking_ = false;
                }
            }
        }

        /// <summary>
        /// Warns a user who speaks while muted or with mic sensitivity at 0. The check runs only
        /// until the warning has been shown.
        /// </summary>
        private void UpdateVocalizationCheck()
        {
            if (GetMicIsMute() || AppConfig.Instance.soundVolumeMicSensitive == 0)
            {
                if (!isVocalizationOnce)
                {
                    // Uses the thresholded energy, so sound below the input threshold does not
                    // count as speech.
                    if (AudioEnergySelf(true, false, true) > 0)
                    {
                        vocalizationCheckDurationTimer_ += Time.deltaTime;
                        // Only time with sound accumulates. After more than 2 s of it the timer
                        // restarts and one of the two warnings is attempted.
                        if (vocalizationCheckDurationTimer_ > VocalizationCheckDurationTime)
                        {
                            vocalizationCheckDurationTimer_ = 0;

                            // ミュート状態でトースト発火
                            if (GetMicIsMute())
                            {
                                // This display can decline on busy screens without setting
                                // isVocalizationOnce, in which case the check carries on and tries
                                // again after a further 2 s of sound.
                                VocalizationCheckMessageDisplay();
                            }
                            else if (AppConfig.Instance.soundVolumeMicSensitive == 0)
                            {
                                vocalizationCheckShowId_ = ToastMessageManager.Instance.Show(
                                    ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_sound_volume_mic_sensitive_zero"),
                                    VocalizationCheckMessageDisplayTime);
                            }
                        }
                        else
                        {
                            // Each frame with sound that does not yet complete the 2 s reloads
                            // four frames of tolerance for silence.
                            vocalizationCheckDurationTimerResetSkipCounter_ = 4;    // 監視時間を押し上げてしまったとき用の無視カウンタリセット
                        }
                    }
                    else
                    {
                        // A silent frame first spends the tolerance. The timer resets only after
                        // more than four consecutive silent frames, which keeps a constantly noisy
                        // mic from resetting it.
                        if (vocalizationCheckDurationTimerResetSkipCounter_ > 0)
                        {
                            --vocalizationCheckDurationTimerResetSkipCounter_;   // 常時検出してしまう誤作動マイクへの対応

                        }
                        else
                        {
                            vocalizationCheckDurationTimer_ = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the muted-speech toast unless some full-screen or modal UI is active;
        /// isVocalizationOnce is set only when none of the early returns below is taken.
        /// </summary>
        private void VocalizationCheckMessageDisplay()
        {

            if (Delta.Ui.GameMenu.MainMenu.HasInstance)
            {
                if (Delta.Ui.GameMenu.MainMenu.Instance.GameMenu != null)
                {
                    if (Delta.Ui.GameMenu.MainMenu.Instance.GameMenu.isActiveAndEnabled)
                    {
                        return;
                    }
                }
            }
            if (PopupManager.HasInstance)
            {
                if (PopupManager.Instance.GetPopup() != null)
                {
                    // ポップアップ表示中は発火しない（自分がホストとして共有中のコンテンツ共有ポップアップを除く）
                    if (PopupManager.Instance.GetPopup().keyName == "ShareContentsPopup")
                    {
                        // The share-contents popup lets the toast through only when the user is
                        // sharing, is the share host and has a content parameter. Every other open
                        // popup blocks it.
                        if (!ShareContentManager.Instance.IsSharing()
                            || !ShareContentManager.Instance.IsShareHostByMySelf()
                            || !ShareContentManager.Instance.IsSharingContentParam())
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }

            // GimmickCameraUIが表示中は発火しない
            if (IW_Bridge.HasInstance)
            {
                if (IW_Bridge.Instance.GetSelectedGimmickCamera() != null)
                {
                    return;
                }
            }

            // 撮影モード中は発火しない
            if (CameraModeManager.HasInstance)
            {
                if (CameraModeManager.CurrentCameraMode == CameraMode.Photo)
                {
                    return;
                }
            }
            if (CameraModeManager.HasInstance)
            {
                if (CameraModeManager.CurrentCameraMode == CameraMode.CaldatraPhoto)
                {
                    return;
                }
            }

            // Webview表示中は発火しない
            if (WebviewControl.HasInstance)
            {
                if (WebviewControl.Instance.GetFullSizeWebview())
                {
                    return;
                }
            }

            // WSフルサイズ表示中は発火しない
            if (VideoSelector.fullsizeScreen != null)
            {
                return;
            }

            // Set before the device switch, so on devices other than Pc and Smartphone the warning
            // is marked done without a toast appearing.
            isVocalizationOnce = true;

            // Cloud gaming takes priority over the device type and has its own message.
            if (AppConfig.IsCloudGaming)
            {
                vocalizationCheckShowId_ = ToastMessageManager.Instance.Show(
                    ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_cloudgaming_sound_volume_mic_mute"),
                    VocalizationCheckMessageDisplayTime);
                return;
            }

            switch (DeviceTypeManager.Instance.device)
            {
                case DeviceTypeManager.Device.Pc:
                    vocalizationCheckShowId_ = ToastMessageManager.Instance.Show(
                        ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_win_sound_volume_mic_mute"),
                        VocalizationCheckMessageDisplayTime);
                    break;
                case DeviceTypeManager.Device.Smartphone:
                    vocalizationCheckShowId_ = ToastMessageManager.Instance.Show(
                        ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_smartphone_sound_volume_mic_mute"),
                        VocalizationCheckMessageDisplayTime);
                    break;
            }
        }


        void OnApplicationQuit()
        {
            applicationQuitted_ = true;
        }
        //伝達状態が変化したとき
        private void OnTransmissionChanged(string type, string alias)
        {
            SingletonMonoBehaviour<UserInfoManager>.Instance.SendVoiceChatState(null);
        }
        #endregion

        #region"## 処理-共通"

		/// <summary>
		/// Setting the value updates an existing Normal engine immediately; a Normal connection
		/// made later picks it up from ConnectAsync.
		/// </summary>
		public bool is3dVoiceDisabled
        {
            get { return is3dVoiceDisabled_; }
            set {
                is3dVoiceDisabled_ = value;
                MMVVEngine mmvvEngine = GetMMVVEngine(ConnectionType.Normal);
                if( mmvvEngine != null ) { mmvvEngine.sendVoiceDataDisabled = is3dVoiceDisabled_; }
            }
        }

        /// <summary>
        /// Returns false when voice chat is disabled, either id is null or empty, or the server
        /// login fails. Only a successful login resets the controllers, server overrides, speaking
        /// and vocalization state, and the static engine audio settings.
        /// </summary>
        public bool Login(String character_uuid, String room_uuid)
        {
            if (!AppConfig.VoiceChatEnabled) return false;

            //パラメータチェック
            if (string.IsNullOrEmpty(character_uuid) || string.IsNullOrEmpty(room_uuid)) return false;

            //サーバにログインする
            if (mmvvEngineManager_.Login(character_uuid, room_uuid))
            {
                //ログイン成功
                RoomInfo roomInfo = RoomInfoManager.Instance.roomInfo;
                // Without room info the previous audible and conversational distances stay in
                // place.
                if (roomInfo != null)
                {
                    mmvvAudioParam.audibleDistance = roomInfo.audibleDistance;
                    mmvvAudioParam.conversationalDistance = roomInfo.conversationalDistance;
                }

                //MMVVAudioController初期化
                if (mmvvAudioControllers != null)
                {
                    for (int i = 0; i < mmvvAudioControllers.Length; ++i)
                    {
                        MMVVAudioController mmvvAudioController = mmvvAudioControllers[i];
                        if (mmvvAudioController != null)
                        {
                            mmvvAudioController.ClearConnectionTypes();
                            // Element 0 receives the loudspeaker types in connectionTypes1 and
                            // element 1 the ordinary transmission types in connectionTypes2. Any
                            // other element is only cleared.
                            if (i == (int)MMVVAudioControllerId.Loudspeaker)
                            {
                                mmvvAudioController.connectionTypes1.Add(ConnectionType.LoudspeakerWorld);
                                mmvvAudioController.connectionTypes1.Add(ConnectionType.LoudspeakerArea);
                            }
                            else if (i == (int)MMVVAudioControllerId.Transmission)
                            {
                                mmvvAudioController.connectionTypes2.Add(ConnectionType.Normal);
                                mmvvAudioController.connectionTypes2.Add(ConnectionType.Echo);
                                mmvvAudioController.connectionTypes2.Add(ConnectionType.PrivateWorld);
                                mmvvAudioController.connectionTypes2.Add(ConnectionType.PrivateArea);
                            }
                        }
                    }
                }

                //サーバ情報リセット
                ClearServerInfos();

                //スピーキング確認用に変数を初期化
                speakPhase_ = 0;
				speakTimer1_ = 0;
				speakTimer2_ = 0;
                isSpeaking_ = false;

                isVocalizationOnce = false;
                vocalizationCheckDurationTimer_ = 0;
                vocalizationCheckShowId_ = 0;

                // オーディオ設定をエンジンに反映
                MMVVEngine.micFrequency = mmvvAudioParam.micFrequency;
                MMVVEngine.opusDelay = mmvvAudioParam.opusDelay;
                MMVVEngine.samplingRate = mmvvAudioParam.samplingRate;


                return true;
            }
            else
            {
                //ログイン失敗
                return false;
            }
        }
        /// <summary>
        /// Resets position tracking, server overrides and any pending mic change before logging
        /// out. Delayed connections and the mute stack are left alone; DisconnectAll clears those.
        /// </summary>
        public void Logout()
        {
            if (!AppConfig.VoiceChatEnabled) return;

            prevAvatarPosition_ = Vector3.zero;
            isUpdate3DPosition_ = true;

            ClearServerInfos();
            StopMicDeviceChangeAsync();

            if (mmvvEngineManager_ != null)
            {
                mmvvEngineManager_.Logout();
            }
        }



        #endregion
        #region"## 処理-伝達"
        // 伝送中伝送タイプ（音声、映像）の処理
        public void PushStackTransmittingConnectionType(ConnectionType type = ConnectionType.None)
        {
            if (mmvvEngineManager_ != null)
            {
                mmvvEngineManager_.PushStackTransmittingConnectionType((type == ConnectionType.None ? null : GetConnectionTypeString(type)));
            }
        }
        public void PopStackTransmittingConnectionType()
        {
            if (mmvvEngineManager_ != null)
            {
                mmvvEngineManager_.PopStackTransmittingConnectionType();
            }
        }
        /// <summary>
        /// Returns None when there is no engine manager or the top of the stack is null or empty.
        /// </summary>
        public ConnectionType PeekStackTransmittingConnectionType()
        {
            ConnectionType connectionType = ConnectionType.None;
            if (mmvvEngineManager_ != null)
            {
                string typeName = mmvvEngineManager_.PeekStackTransmittingConnectionType();
                if (!string.IsNullOrEmpty(typeName))
                {
                    connectionType = ParseConnectionType(typeName);
                }
            }
            return connectionType;
        }

        public ConnectionType GetLoudspeakerType(bool isWorldChannel)
        {
            return (isWorldChannel ? ConnectionType.LoudspeakerWorld : ConnectionType.LoudspeakerArea);
        }

        /// <summary>
        /// The engine is keyed by the type's table name plus the alias; without an engine manager
        /// nothing is created and null is returned.
        /// </summary>
        public MMVVEngine CreateMMVVEngine(ConnectionType type, string alias, MMVVEngine.UseMode useMode, ServerInfo[,] serverInfos)
        {
            if (mmvvEngineManager_ == null) return null;
            return mmvvEngineManager_.CreateMMVVEngine(GetConnectionTypeString(type), alias, useMode, serverInfos);
        }
        public MMVVEngine GetMMVVEngine(ConnectionType type, string alias = null)
        {
            if (mmvvEngineManager_ == null) return null;
            return mmvvEngineManager_.GetMMVVEngine(GetConnectionTypeString(type), alias);
        }
        public void RemoveMMVVEngine(ConnectionType type, string alias = null)
        {
            if (mmvvEngineManager_ != null)
            {
                mmvvEngineManager_.RemoveMMVVEngine(GetConnectionTypeString(type), alias);
            }
        }
        public MMVVEngine GetLoudspeakerMMVVEngine(bool isWorldChannel)
        {
            return GetMMVVEngine(GetLoudspeakerType(isWorldChannel));
        }
        /// <summary>
        /// An override set with SetServerInfos wins. Otherwise Normal gets the two-row table and
        /// every other type the one-row table, and those shared arrays are returned as they are.
        /// </summary>
        private ServerInfo[,] GetServerInfos(ConnectionType connectionType)
        {
            if (serverInfoDic_ != null)
            {
                string typeName = connectionType.ToString();
                if (serverInfoDic_.ContainsKey(typeName))
                {
                    return serverInfoDic_[typeName];
                }
            }

            return (connectionType == ConnectionType.Normal ? serverInfos2_ : serverInfos1_);
        }
        private void ClearServerInfos()
        {
            if (serverInfoDic_ != null)
            {
                serverInfoDic_.Clear();
            }
        }
        /// <summary>
        /// Replaces any earlier override for the same type and lasts only until the next Login or
        /// Logout.
        /// </summary>
        public void SetServerInfos(ConnectionType connectionType, ServerInfo[,] serverInfos)
        {
            if (serverInfoDic_ != null)
            {
                string typeName = connectionType.ToString();
                if (serverInfoDic_.ContainsKey(typeName)) { serverInfoDic_.Remove(typeName); }
                serverInfoDic_.Add(typeName, serverInfos);
            }
        }

        //ルームメンバー参照
        public RoomMember GetRoomMember(ConnectionType type, string alias, string character_uuid)
        {
            if (mmvvEngineManager_ == null) return null;
            return mmvvEngineManager_.GetRoomMember(GetConnectionTypeString(type), alias, (uint)character_uuid.GetHashCode());
        }
        public RoomMember GetRoomMember(ConnectionType type, string character_uuid)
        {
            return GetRoomMember(type, null, character_uuid);
        }
        #endregion"## 処理-伝達"
        #region"## 処理-プライベートルーム"
        /// <summary>
        /// Builds "{URL type}-{room uuid}" and appends "-{channelId}" when one is given. For
        /// example, Release, room "r1" and channel "c" give "Release-r1-c".
        /// </summary>
        public string MakeChannelName(string channelId = null)
        {
            string channelName;
            if (string.IsNullOrEmpty(channelId))
            {
                channelName = string.Format("{0}-{1}", WebRequestManager.URLtype.ToString(), mmvvEngineManager_.room_uuid);
            }
            else
            {
                channelName = string.Format("{0}-{1}-{2}", WebRequestManager.URLtype.ToString(), mmvvEngineManager_.room_uuid, channelId);
            }
            return channelName;
        }
        /// <summary>
        /// Connects in two steps. If no mic device is selected yet, it first waits for
        /// SetupMicrophone; it then builds connection properties for the type and hands everything
        /// to the engine manager.
        /// </summary>
        private IEnumerator ConnectAsync(ConnectionType type, string alias, string roomId, bool transmission, UnityAction onJoinCallback
            , UnityAction micHolderUpdateCallback = null
            , UnityAction afterRegistrationCallback = null
            )
        {
            if (!AppConfig.VoiceChatEnabled) yield break;

            if (string.IsNullOrEmpty(MMVVEngineManager.selectMicDeviceName))
            {
                yield return SetupMicrophone();
            }

            MMVVEngineManager.ConnectProperties prop = new MMVVEngineManager.ConnectProperties();
            // The distances come from the audio parameters at the moment the coroutine runs,
            // meaning the values the last Login copied from room info.
            prop.audibleDistance = mmvvAudioParam.audibleDistance;
            prop.conversationalDistance = mmvvAudioParam.conversationalDistance;
            prop.serverInfos = GetServerInfos(type);
            switch (type)
            {
                // Normal is the only type with distance attenuation and the only one that honours
                // is3dVoiceDisabled.
                case ConnectionType.Normal:
                    prop.useMode = MMVVEngine.UseMode.Sound;
                    prop.castMode = MMVVEngine.CastMode.NEARCAST;
                    prop.enableMemberEvents = true;
                    prop.distanceAttenuationEnabled = true;
                    prop.recvCastVoiceEnabled = true;
                    prop.listenerPlaybackMethod = MMVVEngine.PlaybackMethod.Stereo;
                    prop.sendVoiceDataDisabled = is3dVoiceDisabled;
                    break;
                case ConnectionType.Echo:
                    prop.useMode = MMVVEngine.UseMode.Sound;
                    prop.castMode = MMVVEngine.CastMode.ECHOBACK;
                    prop.distanceAttenuationEnabled = false;
                    prop.recvCastVoiceEnabled = true;
                    prop.listenerPlaybackMethod = MMVVEngine.PlaybackMethod.Monaural;
                    break;
                case ConnectionType.ImageDistributionEcho:
                    prop.useMode = MMVVEngine.UseMode.Video;
                    prop.castMode = MMVVEngine.CastMode.ECHOBACK;
                    prop.distanceAttenuationEnabled = false;
                    prop.recvCastVoiceEnabled = true;
                    prop.listenerPlaybackMethod = MMVVEngine.PlaybackMethod.Monaural;
                    break;
                case ConnectionType.LoudspeakerWorld:
                    prop.useMode = MMVVEngine.UseMode.Sound;
                    prop.castMode = MMVVEngine.CastMode.OTHERCAST;
                    prop.distanceAttenuationEnabled = false;
                    prop.recvCastVoiceEnabled = true;
                    prop.listenerPlaybackMethod = MMVVEngine.PlaybackMethod.Monaural;
                    break;
                case ConnectionType.LoudspeakerArea:
                    prop.useMode = MMVVEngine.UseMode.Sound;
                    prop.castMode = MMVVEngine.CastMode.OTHERCAST;
                    prop.enableMemberEvents = true;
                    prop.distanceAttenuationEnabled = false;
                    prop.recvCastVoiceEnabled = true;
                    prop.listenerPlaybackMethod = MMVVEngine.PlaybackMethod.Monaural;
                    break;
                // The private types use nearcast with the distance check skipped, so everyone in
                // the room is heard without attenuation.
                case ConnectionType.PrivateWorld:
                    prop.useMode = MMVVEngine.UseMode.Sound;
                    prop.castMode = MMVVEngine.CastMode.NEARCAST;
                    prop.enableMemberEvents = true;
                    prop.skipNearcastDistanceCheck = true;
                    prop.distanceAttenuationEnabled = false;
                    prop.recvCastVoiceEnabled = true;
                    prop.listenerPlaybackMethod = MMVVEngine.PlaybackMethod.Stereo;
                    break;
                case ConnectionType.PrivateArea:
                    prop.useMode = MMVVEngine.UseMode.Sound;
                    prop.castMode = MMVVEngine.CastMode.NEARCAST;
                    prop.enableMemberEvents = true;
                    prop.skipNearcastDistanceCheck = true;
                    prop.distanceAttenuationEnabled = false;
                    prop.recvCastVoiceEnabled = true;
                    prop.listenerPlaybackMethod = MMVVEngine.PlaybackMethod.Stereo;
                    break;
                // The video types fall through to one shared case; they receive no cast voice and,
                // like the other typed cases, raise member events.
                case ConnectionType.ImageDistribution:
                case ConnectionType.WebCameraForChat:       // 接続特性として、WebCameraForChatはImageDistributionと同じプライベートルームの対応として良い
                case ConnectionType.WebCameraForShare:      // 接続特性として、WebCameraForShareはImageDistributionと同じプライベートルームの対応として良い
                    prop.useMode = MMVVEngine.UseMode.Video;
                    prop.castMode = MMVVEngine.CastMode.OTHERCAST;
                    prop.enableMemberEvents = true;
                    prop.distanceAttenuationEnabled = false;
                    prop.recvCastVoiceEnabled = false;
                    prop.listenerPlaybackMethod = MMVVEngine.PlaybackMethod.Monaural;
                    break;
            }
            mmvvEngineManager_.Connect(GetConnectionTypeString(type), alias, roomId, transmission, prop, onJoinCallback
                , micHolderUpdateCallback
                , afterRegistrationCallback
            );
        }

        /// <summary>
        /// Returns at once; the connection starts inside a coroutine and may be delayed by a frame
        /// of microphone setup, and the callbacks go to the engine manager.
        /// </summary>
        public void Connect(ConnectionType type, string roomId, bool transmission, UnityAction onJoinCallback
            , UnityAction micHolderUpdateCallback = null
            , UnityAction afterRegistrationCallback = null
        )
        {
            StartCoroutine(ConnectAsync(type, null, roomId, transmission, onJoinCallback
                , micHolderUpdateCallback
                , afterRegistrationCallback
            ));
        }
        public void Connect(ConnectionType type, string alias, string roomId, bool transmission, UnityAction onJoinCallback
            , UnityAction micHolderUpdateCallback = null
            , UnityAction afterRegistrationCallback = null
        )
        {
            StartCoroutine(ConnectAsync(type, alias, roomId, transmission, onJoinCallback
                , micHolderUpdateCallback
                , afterRegistrationCallback
            ));
        }
        /// <summary>
        /// Pending delayed connections are cleared first, so Update cannot reconnect anything
        /// afterwards; the saved mute states are dropped as well.
        /// </summary>
        public void DisconnectAll()
        {
            //遅延接続情報をクリア
            ClearDelayConnectInfo();

            if (mmvvEngineManager_ != null)
            {
                mmvvEngineManager_.DisconnectAll();
            }

            //ミュート状態をクリア
            ClearMuteState();
        }
        /// <summary>
        /// Also cancels a pending delayed connection with the same type and alias, so a queued
        /// connect does not follow the disconnect.
        /// </summary>
        public void Disconnect(ConnectionType type, string alias = null)
        {
            //遅延接続情報を削除
            RemoveDelayConnectInfo(type, alias);

            if (mmvvEngineManager_ != null)
            {
                mmvvEngineManager_.Disconnect(GetConnectionTypeString(type), alias);
            }
        }
        public void Disconnect(bool isWorldChannel)
        {
            Disconnect(GetLoudspeakerType(isWorldChannel));
        }
        /// <summary>
        /// Requires the JOIN_SUCCESS state. A null or empty roomId accepts any room, while any
        /// other value must equal the engine's appRoomId.
        /// </summary>
        public bool IsConnected(ConnectionType type, string alias, string roomId)
        {
            MMVVEngine mmvvEngine = GetMMVVEngine(type, alias);
            if (string.IsNullOrEmpty(roomId))
            {
                return (mmvvEngine != null && mmvvEngine.CompareState(MMVVEngine.State.JOIN_SUCCESS));
            }
            else
            {
                return (mmvvEngine != null && mmvvEngine.CompareState(MMVVEngine.State.JOIN_SUCCESS) && mmvvEngine.appRoomId == roomId);
            }
        }
        public bool IsConnected(ConnectionType type, string alias)
        {
            return IsConnected(type, alias, null);
        }
        public bool IsConnected(ConnectionType type)
        {
            return IsConnected(type, null, null);
        }
        public bool IsConnected(bool isWorldChannel)
        {
            return IsConnected(GetLoudspeakerType(isWorldChannel));
        }

        /// <summary>
        /// One queued connect request; Update counts delayTimeSec down and then starts ConnectAsync
        /// with the stored arguments.
        /// </summary>
        private class DelayConnectInfo
        {
            public ConnectionType type;
            public string alias;
            public string roomId;
            public bool transmission;
            public UnityAction onJoinCallback;
            public UnityAction micHolderUpdateCallback;
            public UnityAction afterRegistrationCallback;
            public float delayTimeSec;
            public DelayConnectInfo(ConnectionType type, string alias, string roomId, bool transmission, UnityAction onJoinCallback
                , UnityAction micHolderUpdateCallback
                , UnityAction afterRegistrationCallback
                , float delayTimeSec
            ) {
                this.type = type;
                this.alias = alias;
                this.roomId = roomId;
                this.transmission = transmission;
                this.onJoinCallback = onJoinCallback;
                this.micHolderUpdateCallback = micHolderUpdateCallback;
                this.afterRegistrationCallback = afterRegistrationCallback;
                this.delayTimeSec = delayTimeSec;
            }
        }
        private List<DelayConnectInfo> delayConnectInfos_ = new List<DelayConnectInfo>();
        /// <summary>
        /// Keeps at most one pending entry per type and alias pair, so a newer request replaces the
        /// older one along with its delay and callbacks.
        /// </summary>
        public void DelayConnect(ConnectionType type, string alias, string roomId, bool transmission, UnityAction onJoinCallback, 
            UnityAction micHolderUpdateCallback, UnityAction afterRegistrationCallback, float delayTimeSec)
        {
            RemoveDelayConnectInfo(type, alias);
            delayConnectInfos_.Add(new DelayConnectInfo(type, alias, roomId, transmission, onJoinCallback, micHolderUpdateCallback, afterRegistrationCallback, delayTimeSec));
        }
        public void DelayConnect(ConnectionType type, string roomId, bool transmission, UnityAction onJoinCallback,
            UnityAction micHolderUpdateCallback, UnityAction afterRegistrationCallback, float delayTimeSec)
        {
            RemoveDelayConnectInfo(type);
            delayConnectInfos_.Add(new DelayConnectInfo(type, null, roomId, transmission, onJoinCallback, micHolderUpdateCallback, afterRegistrationCallback, delayTimeSec));
        }
        public bool IsExistDelayConnectInfo(ConnectionType type, string alias = null)
        {
            // Alias comparison is string equality, so a null alias matches only entries queued
            // with a null alias.
            return delayConnectInfos_.Find(x => type == x.type && alias == x.alias) != null;
        }
        private void RemoveDelayConnectInfo(ConnectionType type, string alias = null)
        {
            DelayConnectInfo info = delayConnectInfos_.Find(x => type == x.type && alias == x.alias);
            if (info != null)
            {
                delayConnectInfos_.Remove(info);
            }
        }
        private void ClearDelayConnectInfo()
        {
            delayConnectInfos_.Clear();
        }
        /// <summary>
        /// Called only from a logged-in Update, so countdowns pause while logged out. The walk runs
        /// backwards because due entries are removed in the loop.
        /// </summary>
        private void UpdateDelayConnectInfo()
        {
            for (int i = delayConnectInfos_.Count - 1; i >= 0; --i)
            {
                DelayConnectInfo info = delayConnectInfos_[i];
                if (info != null)
                {
                    info.delayTimeSec -= Time.deltaTime;
                    // Fires once the remaining time drops strictly below zero. A zero delay
                    // therefore fires on the first logged-in frame, and 1.0 s at 60 fps takes
                    // about 61 frames.
                    if (info.delayTimeSec < 0)
                    {
                        delayConnectInfos_.RemoveAt(i);
                        StartCoroutine(ConnectAsync(info.type, info.alias, info.roomId, info.transmission, info.onJoinCallback,info.micHolderUpdateCallback,info.afterRegistrationCallback));
                    }
                }
            }
        }
        #endregion"## プライベートルーム"
        #region"## 処理-マイク関連"
        //伝達
        public void SetTransmission(ConnectionType type, string alias = null)
        {
            if (mmvvEngineManager_ != null)
            {
                mmvvEngineManager_.SetTransmission(GetConnectionTypeString(type), alias);
            }
        }
        public bool IsTransmitting(ConnectionType type, string alias = null)
        {
            if (mmvvEngineManager_ == null) return false;
            return mmvvEngineManager_.IsTransmitting(GetConnectionTypeString(type), alias);
        }
        /// <summary>
        /// Returns None when there is no engine manager or no transmitting type is reported.
        /// </summary>
        public ConnectionType GetConnectionTypeOfTransmitting()
        {
            ConnectionType connectionType = ConnectionType.None;
            if (mmvvEngineManager_ != null)
            {
                string typeName = mmvvEngineManager_.GetConnectionTypeOfTransmitting();
                if (!string.IsNullOrEmpty(typeName))
                {
                    connectionType = ParseConnectionType(typeName);
                }
            }
            return connectionType;
        }

        /// <summary>
        /// Waits one frame, then copies the device the sound device manager is currently using into
        /// the static selection that ConnectAsync and GetMic check.
        /// </summary>
        private static IEnumerator SetupMicrophone()
        {
            UnityEngine.Debug.Log("Start SetupMicrophone");

            yield return null;

            MMVVEngineManager.selectMicDeviceName = SoundDeviceChangeManager.Instance.getNowPlayingMicDevice;

            UnityEngine.Debug.Log("MMVVServiceManager.SetupMicrophone: selected microphone device name:" + MMVVEngineManager.selectMicDeviceName);
        }
        /// <summary>
        /// Re-opens the current mic device by forcing a device change, and only while logged in
        /// with a current device known.
        /// </summary>
        public void RestartMicDevice(string text)
        {
            if (mmvvEngineManager_ != null && mmvvEngineManager_.loginState == MMVVEngineManager.LoginState.LoggedIn
                && !string.IsNullOrEmpty(MMVVEngine.currentMicDevice))
            {
                SetMicDeviceChange(MMVVEngine.currentMicDevice, true);
            }
        }

        public void SetMicDeviceChange(string deviceName,
            bool force = false,
            UnityAction callback = null
            )
        {
            // 前回選択したマイクと同じなら何もしない
            if (!force && MMVVEngineManager.selectMicDeviceName == deviceName) return;

            MMVVEngineManager.selectMicDeviceName = deviceName;

            // An empty device name means mute: every engine stops transmitting before the device
            // restarts.
            if (string.IsNullOrEmpty(deviceName))//ミュート時
            {
                if(mmvvEngineManager_ != null)
                {
                    foreach (MMVVEngine engine in mmvvEngineManager_.mmvvEngines.Values)
                    {
                        if (engine != null) { engine.transmission = false; }
                    }
                }
            }
            // Stopping first ensures only one change coroutine runs, so the latest selection wins.
            StopMicDeviceChangeAsync();
            StartMicDeviceChangeAsync(deviceName, callback);
        }
        Coroutine micDeviceChangeAsyncCoroutine_ = null;
        const float MicDeviceChangeWaitTime = 1.0f;
        //マイクデバイス変更を非同期で継続する
        void StopMicDeviceChangeAsync()
        {
            if (micDeviceChangeAsyncCoroutine_ != null)
            {
                StopCoroutine(micDeviceChangeAsyncCoroutine_);
                micDeviceChangeAsyncCoroutine_ = null;
            }
        }
        void StartMicDeviceChangeAsync(string deviceName,
            UnityAction callback = null
            )
        {
            micDeviceChangeAsyncCoroutine_ = StartCoroutine(MicDeviceChangeAsync( deviceName, callback));

        }
        
        /// <summary>
        /// Closes the mic device, waits one second of scaled game time, then opens the new one and
        /// runs the callback. If the coroutine is stopped during the wait, the restart and the
        /// callback do not run.
        /// </summary>
        IEnumerator MicDeviceChangeAsync( string deviceName,
            UnityAction callback = null )
        {
            //一時停止
            MMVVEngine.EndMicDevice();

            //少し待つ
            yield return new WaitForSeconds(MicDeviceChangeWaitTime);

            //再開
            MMVVEngine.StartMicDevice(deviceName);

            if (callback != null) callback();
        }

        public void SetInputThreshold(float value)
        {
            if (mmvvEngineManager_ != null)
            {
                mmvvEngineManager_.SetInputThreshold(value);
            }
        }

        public void UpdateMicLevel(ConnectionType type, string alias = null)
        {
            if (mmvvEngineManager_ != null)
            {
                mmvvEngineManager_.UpdateMicLevel(GetConnectionTypeString(type), alias);
            }
        }

        public void SetMicLevel(float ratio)
        {
            if (mmvvEngineManager_ != null)
            {
                mmvvEngineManager_.SetMicLevel(ratio);
            }
        }
        
        
        
        /// <summary>
        /// Unmuting clears the warning toast and the vocalization timer. Muting re-arms the warning
        /// so it can be shown again.
        /// </summary>
        public void SetMicIsMute(bool micIsMute)
        {
            if (mmvvEngineManager_ != null)
            {
                mmvvEngineManager_.SetMicIsMute(micIsMute);
            }

            if (micIsMute == false)
            {
                //ミュート解除の時に発声したか確認関係の変数をリセット
                ToastMessageManager.Instance.Clear(vocalizationCheckShowId_);
                vocalizationCheckDurationTimer_ = 0.0f;
                vocalizationCheckShowId_ = 0;
            }
            else
            {
                if (isVocalizationOnce)
                {
                    isVocalizationOnce = false;
                }
            }
        }
        public bool GetMicIsMute()
        {
            if (mmvvEngineManager_ == null) return false;
            return mmvvEngineManager_.GetMicIsMute();
        }

        /// <summary>
        /// Saved mute states. PopMuteState restores through SetMicIsMute, so restoring also has the
        /// toast side effects, and popping an empty stack does nothing.
        /// </summary>
        private Stack<bool> stackMuteState_ = new Stack<bool>();
        public void PushMuteState()
        {
            stackMuteState_.Push(GetMicIsMute());
        }
        public void PopMuteState()
        {
            if (stackMuteState_.Count > 0)
            {
                SetMicIsMute(stackMuteState_.Pop());
            }
        }
        public void ClearMuteState()
        {
            stackMuteState_.Clear();
        }

        //マイク制御（注意：選択したマイクがない場合は動作しません）
        /// <summary>拡声器のデバイスを利用開始する</summary>
        public void GetMic(int micIndex, bool isWorldChannel)
        {
            if (string.IsNullOrEmpty(MMVVEngineManager.selectMicDeviceName) == true)
            {
                return;
            }

            MMVVEngine loudspeakerMMVVEngine = GetLoudspeakerMMVVEngine(isWorldChannel);
            if (loudspeakerMMVVEngine == null) return;

            //伝達中でなければ現在の伝達タイプを退避して拡声器に切り替える
            if (!loudspeakerMMVVEngine.IsTransmitting())
            {
                PushStackTransmittingConnectionType(ConnectionType.None);
                SetTransmission(GetLoudspeakerType(isWorldChannel));
            }

            // The slot index is cast to byte, so callers must pass values from 0 to 255.
            loudspeakerMMVVEngine.GetMic((byte)micIndex);
        }
        /// <summary>拡声器のデバイスを利用終了する</summary>
        public void PutMic(int micIndex, bool isWorldChannel)
        {
            MMVVEngine loudspeakerMMVVEngine = GetLoudspeakerMMVVEngine(isWorldChannel);
            if (loudspeakerMMVVEngine == null) return;

            loudspeakerMMVVEngine.PutMic((byte)micIndex);

            //現在伝達中のタイプだった場合は差し戻す
            if (loudspeakerMMVVEngine.IsTransmitting())
            {
                PopStackTransmittingConnectionType();
            }
        }
        /// <summary>指定の拡声器チャンネルのマイクが使用者を持つか</summary>
        public bool MicIsUsed(int micIndex, bool isWorldChannel)
        {
            MMVVEngine loudspeakerMMVVEngine = GetLoudspeakerMMVVEngine(isWorldChannel);
            // The index is bounds-checked against micHolders, and a user_id of 0 marks a free
            // slot.
            return(   loudspeakerMMVVEngine != null
                   && 0 <= micIndex && micIndex < loudspeakerMMVVEngine.micHolders.Length
                   && loudspeakerMMVVEngine.micHolders[micIndex].user_id != 0
                   );
        }
        /// <summary>指定キャラクターUUIDがマイク使用権を持つか</summary>
        public bool HasMic(string characterUuid, bool isWorldChannel)
        {
            MMVVEngine loudspeakerMMVVEngine = GetLoudspeakerMMVVEngine(isWorldChannel);
            return (loudspeakerMMVVEngine != null && loudspeakerMMVVEngine.HasMic(characterUuid));
        }
        /// <summary>指定キャラクターUUIDがマイク使用権を持つチャンネルを探す</summary>
        public int FindMicHolder(string characterUuid, bool isWorldChannel)
        {
            MMVVEngine loudspeakerMMVVEngine = GetLoudspeakerMMVVEngine(isWorldChannel);
            // Returns -1 when the loudspeaker engine does not exist; otherwise the engine's own
            // search result is passed through.
            if (loudspeakerMMVVEngine == null) return -1;
            return loudspeakerMMVVEngine.FindMicHolder(characterUuid);
        }
        /// <summary>指定の拡声器チャンネルの使用者のキャラクターUUIDを取得する</summary>
        public string GetMicOwnerCharacterUuid(int micIndex, bool isWorldChannel)
        {
            MMVVEngine loudspeakerMMVVEngine = GetLoudspeakerMMVVEngine(isWorldChannel);
            if (loudspeakerMMVVEngine == null) return "";

            return loudspeakerMMVVEngine.GetMicOwnerCharacterUuid(micIndex);
        }

        #endregion
        #region"## 処理-距離計算"
        //自分の座標更新（サーバ側で他クライアントに座標を反映させるのに使用）
        private bool Update3DPosition(ConnectionType type, string alias = null)
        {
            bool isSuccess = false;
            if (!AppConfig.VoiceChatEnabled){ return isSuccess;}

            MMVVEngine mmvvEngine = GetMMVVEngine(type, alias);
            if (mmvvEngine != null && mmvvEngine.castMode == MMVVEngine.CastMode.NEARCAST)
            {
                if (SingletonMonoBehaviour<NetworkPlayerManager>.HasInstance)
                {
                    MunObjSync obj = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar;
                    if (obj != null && obj.transform != null)
                    {
                        isSuccess = mmvvEngine.SetCurrentPosition(obj.transform.position);
                    }
                }
            }

            return isSuccess;
        }

        //リスナー更新
        void UpdateListenerPosition(ConnectionType type)
        {
            if (!AppConfig.VoiceChatEnabled){ return ;}
            
            MMVVEngine mmvvEngine = GetMMVVEngine(type);
            if (mmvvEngine != null)
            {
                Vector3 position = Vector3.zero;
                Vector3 direction = Vector3.zero;
                if (SingletonMonoBehaviour<Delta.Device.DeviceTypeManager>.HasInstance)
                {
                    Camera camera = SingletonMonoBehaviour<Delta.Device.DeviceTypeManager>.Instance.Camera_;
                    if (camera != null)
                    {
                        position = camera.transform.position;
                        // The Vector3 becomes a Vector4 with w = 0, so translation is ignored and
                        // the result is the camera's forward axis, normalized to remove scale.
                        direction = (camera.transform.localToWorldMatrix * new Vector3(0, 0, 1)).normalized;
                    }
                }

                mmvvEngine.SetListenerPosition(position, direction);
            }
        }
        //座標差分算出
        public Dictionary<uint, MMVVEngine.LocationInfo> UpdateLocationInfos()
        {
            Dictionary<uint, MMVVEngine.LocationInfo> locationInfos = new Dictionary<uint, MMVVEngine.LocationInfo>();

            if (SingletonMonoBehaviour<OtherAvatarManager>.HasInstance)
            {
                OtherPlayerList otherList = SingletonMonoBehaviour<OtherAvatarManager>.Instance.OtherList;
                if (otherList != null)
                {
                    foreach (KeyValuePair<string, OtherPlayer> pair in otherList.UserDic)
                    {
                        OtherPlayer otherPlayer = pair.Value;
                        // Unity's object truth test also rejects destroyed players or sync
                        // objects.
                        if ((otherPlayer) && (otherPlayer.SyncObj))
                        {
                            int hashCode = otherPlayer.SyncObj.CharacterID.GetHashCode();
                            // When two ids hash to the same uint, the first player found keeps the
                            // entry.
                            if (!locationInfos.ContainsKey((uint)hashCode))
                            {
                                locationInfos.Add((uint)hashCode
                                        , new MMVVEngine.LocationInfo(otherPlayer.Position, otherPlayer.distance));
                            }
                        }
                    }

                    if (mmvvEngineManager_ != null)
                    {
                        foreach (MMVVEngine mmvvEngine in mmvvEngineManager_.mmvvEngines.Values)
                        {
                            if (mmvvEngine != null)
                            {
                                mmvvEngine.SetLocationInfos(locationInfos);
                            }
                        }
                    }
                }
            }

            return locationInfos;
        }

        #endregion
        #region"## 処理-ローカルミュート"
        public void LocalMute(string character_uuid, bool mute)
        {
            if (mmvvEngineManager_ != null)
            {
                mmvvEngineManager_.LocalMute(character_uuid, mute);
            }
        }
        public bool IsExistLocalMuteUser(string character_uuid)
        {
            if (mmvvEngineManager_ == null) return false;
            return mmvvEngineManager_.IsExistLocalMuteUser(character_uuid);
        }
        /// <summary>
        /// Empties the engine manager's local mute list directly, without a per-user call.
        /// </summary>
        public void LocalMuteClear()
        {
            if (mmvvEngineManager_ == null) return;
            mmvvEngineManager_.localMuteUsers.Clear();
        }
        #endregion
        #region"## 処理-音声取得制御"
        /// <summary>
        /// Applies the volume to every element of the serialized controller array.
        /// </summary>
        public void SetOutputVolume(float volume)
        {
            //再生オーディオコントローラにボリューム設定
            for (int i = 0; i < mmvvAudioControllers.Length; i++)
            {
                MMVVAudioController AudioController = mmvvAudioControllers[i];
                AudioController.SetOutputVolume(volume);
            }
        }
        #endregion

        #region"## 処理-音声エネルギー取得"
        /// <summary>
        /// Value of the detector in UpdateSpeakingCheck, which changes only while logged in.
        /// </summary>
        public bool IsSpeaking()
        {
            return isSpeaking_;
        }

        public float AudioEnergySelfRaw()
        {
            if (mmvvEngineManager_ == null) return 0;
            return mmvvEngineManager_.AudioEnergySelfRaw();
        }

        public float AudioEnergySelf(bool enableInputThreshold = true, bool enableVolumeControl = true, bool enableSendVoiceDataDisabled = true)
        {
            if (mmvvEngineManager_ == null) return 0;
            return mmvvEngineManager_.AudioEnergySelf(enableInputThreshold, enableVolumeControl, enableSendVoiceDataDisabled);
        }
        /// <summary>
        /// A null or empty UUID queries user id 0; otherwise the id is the UUID's hash as uint,
        /// matching GetRoomMember.
        /// </summary>
        public float AudioEnergy(ConnectionType type, string character_uuid = null)
        {
            if (mmvvEngineManager_ == null) return 0;
            uint user_id = 0;
            if (!string.IsNullOrEmpty(character_uuid))
            {
                user_id = (uint)character_uuid.GetHashCode();
            }
            return mmvvEngineManager_.AudioEnergy(GetConnectionTypeString(type), user_id);
        }
        #endregion"## 処理-音声エネルギー取得"
        #region"## 処理-音声データ送信制御"
        //受信バッファクリア
        public void ClearRecvBuffer(ConnectionType type, string alias = null)
        {
            MMVVEngine mmvvEngine = GetMMVVEngine(type, alias);
            if (mmvvEngine != null)
            {
                mmvvEngine.ClearRecvBuffer();
            }
        }
        /// <summary>
        /// Clears the receive buffer of every engine the manager holds, skipping null entries.
        /// </summary>
        public void ClearRecvBufferAll()
        {
            if (mmvvEngineManager_ != null)
            {
                foreach (MMVVEngine mmvvEngine in mmvvEngineManager_.mmvvEngines.Values)
                {
                    if (mmvvEngine != null)
                    {
                        mmvvEngine.ClearRecvBuffer();
                    }
                }
            }
        }
        #endregion

    }
}
