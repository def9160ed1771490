using iw;
using PelnoTia;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Core.Test;
using Delta.Core.Language;
using Delta.Core.GameTime;
using Delta.Avatar;
using Delta.Avatar.Default;
using Delta.Avatar.Animation;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.VoiceChat;
using Delta.Ui.World;
using Delta.Device;
using Delta.PrivateSpeakArea;
using Delta.VtClient;
using Delta.ShopifyEC;
using Delta.EditMode;
using Delta.WaitingLine;
using Delta.Sound;
using Delta.SpeechToText;
using Delta.Network.WebRequest;
using Delta.Network.Thumbnail;
using System;
using System.Globalization;
using System.Linq;
using ImageDistribution;
using Delta.Network.Container;

namespace Delta.Network.RealTime
{
    /// <summary>
    /// フロンティアネットワーク制御クラス
    /// </summary>
    public class FrontierNetworkManager : MonoBehaviour
    {
        public static FrontierNetworkManager Instance;
        /// <summary> PelnoTiaサーバー接続情報 </summary>
        [SerializeField] private bool networkJoin; // true でインターネット接続状態
        private PelnoTia.ServerSettings serverSettings;

        private RealtimeConst.CONNECTION_TYPE currentConnectionType;
        /// <summary> 再接続中のダイアログ </summary>
        PopupBase reconnectingDialog = null;
        private string oldRoomName = "";

        public string joinSpawnObjName = "";

        /// <summary>
        /// 呼ばれるタイミング
        /// </summary>
        void Start()
        {
            Instance = this;
            serverSettings = Resources.Load("ServerSettings") as PelnoTia.ServerSettings;
            // Metaverse Router
            IWClient.OnConnect += OnConnect;         // 接続成功時に呼ばれる
            IWClient.OnDisConnect += OnDisConnect;   // 切断成功時に呼ばれる
            IWClient.OnError += OnError;             // 接続失敗時に呼ばれる
            IWClient.OnInvalidDisconnected += OnInvalidDisconnected; // 不正パケットによる切断時に呼ばれる
            IWClient.OnJoinRoom += OnJoinedRoom;    // ワールドルーム入室成功時に呼ばれる
            IWClient.OnLeftRoom += OnLeftRoom;      // ワールドルーム不正切断に呼ばれる
            IWClient.OnJoinRoomFailed += OnJoinRoomFailed; // ワールドルーム入室失敗時に呼ばれる
            IWClient.OnOtherDisconnected += OnOtherDisconnected; // 別の人IDが入室した際に呼ばれる
            IWClient.OnOtherJoinRoom += OnOtherJoinRoom; // 既に存在したユーザーIDが接続時に呼ばれる
            IWClient.OnConnectionNotFound += OnConnectionNotFound; // ポートを変えてリトライ
            IWClient.OnRecconectTry += OnReconnectTry;
        }

        private void OnDestroy()
        {
            IWClient.OnConnect -= OnConnect;
            IWClient.OnDisConnect -= OnDisConnect;
            IWClient.OnError -= OnError;
            IWClient.OnInvalidDisconnected -= OnInvalidDisconnected;
            IWClient.OnJoinRoom -= OnJoinedRoom;
            IWClient.OnLeftRoom -= OnLeftRoom;
            IWClient.OnJoinRoomFailed -= OnJoinRoomFailed;
            IWClient.OnOtherDisconnected -= OnOtherDisconnected;
            IWClient.OnOtherJoinRoom -= OnOtherJoinRoom;
            IWClient.OnConnectionNotFound -= OnConnectionNotFound;
            IWClient.OnRecconectTry -= OnReconnectTry;
        }

        /// <summary> デバック用文字 </summary>
        void SetDebugLogString(string s)
        {
            if (!DebugOutText.Instance.SetText(s, 400))
            {
                Debug.Log(s);
            }
        }

        /// <summary>
        /// スタンバイ(ログイン時)処理
        /// </summary>
        public void Standby()
        {
            if (!networkJoin) { return; }
            Server_Join(RealtimeConst.CONNECTION_TYPE.Normal);
        }

        /// <summary>
        /// 接続処理
        /// </summary>
        public void Connection(string name, int num = 20)
        {
            Debug.Log("FrontierNetworkManager.Connection");
            Debug.Log("FrontierNetworkManager.networkJoin " + networkJoin);
            if (!networkJoin) { return; }
            Debug.Log("FrontierNetworkManager.IWClient.isConnect " + IWClient.Instance.isConnect);
            if (!IWClient.Instance.isConnect)
            {
                oldRoomName = name;
                Server_Join(RealtimeConst.CONNECTION_TYPE.Normal);
            }
            else
            {
                if (!Room_Join(name, num))
                {
                    Server_StateConnect();
                }
            }
        }

        /// <summary>
        /// 切断処理
        /// </summary>
        public void DisConnection()
        {
            Debug.Log("FrontierNetworkManager.Disconnection");
            if (!networkJoin) { return; }
            Room_DisConect();
            Server_Disconnect();

            AnimationEventManager.Instance.StopAllApplauseSe();
            LoudSpeakerVoiceChatManager.Instance.WorldLeave();
            FacePictureLoader.Instance.WorldLeave();
            ImageDistributionServiceManager.Instance.WorldLeave();
            joinedRoom_ = false;
        }


        /// サーバー処理

        /// <summary>
        /// サーバーに接続開始する処理
        /// </summary>
        private void Server_Join(RealtimeConst.CONNECTION_TYPE connectionType = RealtimeConst.CONNECTION_TYPE.Normal)
        {
            currentConnectionType = connectionType;

            Debug.Log("src port : " + currentConnectionType.ToString());

            var mrsConnectionType = serverSettings.HostProtocol;

            // サーバに接続
            string host = serverSettings.HostType == HostType.SELFHOST ? serverSettings.SelfServerAddress : UserInfoManager.Instance.UserInfo.LoginInfo.accessHost;
            if (serverSettings.HostType != HostType.SELFHOST
                && currentConnectionType != RealtimeConst.CONNECTION_TYPE.Normal
                && !string.IsNullOrEmpty(UserInfoManager.Instance.UserInfo.LoginInfo.accessWsHost))
            {
                host = UserInfoManager.Instance.UserInfo.LoginInfo.accessWsHost;
            }
            ushort portNum = serverSettings.HostType == HostType.SELFHOST ? serverSettings.SelfServerPort : ushort.Parse(UserInfoManager.Instance.UserInfo.LoginInfo.accessPort);

            //UDPとTCPの場合ポートが違うので。
            PortData[] ports = null;
            Debug.Log("Connect " + serverSettings.HostType);
            if (currentConnectionType ==
                RealtimeConst.CONNECTION_TYPE.Normal)
            {
                ports = new[]{
                new PortData()
                {
                    port=portNum,
                    type=mrsConnectionType
                }};
            }
            else
            {
                ports = ConnectionData.connectionPorts[currentConnectionType];
            }
            Debug.Log("FrontierNetworkManager.Server_Connect");
            IWClient.Instance.ConnectServer(ports, host, serverSettings.TimeOutTime);
            SetDebugLogString("_Realtime_ ServerJoin");
        }

        /// <summary>
        /// サーバーから切断処理
        /// </summary>
        public void Server_Disconnect()
        {
            Debug.Log("FrontierNetworkManager.Server_Disconnect");
            Debug.Log("FrontierNetworkManager.IWClient.isConnect " + IWClient.Instance.isConnect);
            if (!IWClient.Instance.isConnect) { return; }
            IWClient.Instance.Disconnect();
            SetDebugLogString("_Realtime_ ServerDisconnect");
        }

        /// <summary>
        /// サーバーへの再接続処理
        /// </summary>
        void Server_StateConnect()
        {
            if (IWClient.Instance.isConnect) { Server_Disconnect(); }
            Server_Join(RealtimeConst.CONNECTION_TYPE.Normal);
        }

        /// ルーム処理

        /// <summary>
        /// ルームに入室する処理
        /// </summary>
        bool Room_Join(string name, int num = 20)
        {
            if (!IWClient.Instance.isConnect) { return false; }

            //既に入っている場合
            if (IWClient.Instance.inRoom)
            {
                if (oldRoomName == name) { return true; }
                oldRoomName = name;
                Server_StateConnect();
                return true;
            }

            oldRoomName = name;

            var worldId = ulong.Parse(oldRoomName);
            var characterId = (ulong)UserInfoManager.Instance.UserInfo.LoginInfo.characterId;
            var accessKey = UserInfoManager.Instance.UserInfo.LoginInfo.accessKey;
            IWClient.Instance.Join(worldId, characterId, accessKey);
            return true;
        }

        /// <summary>
        /// ルーム退出処理
        /// </summary>
        void Room_DisConect()
        {
            if (!IWClient.Instance.inRoom) { return; }
            IWClient.Instance.Leave(false);
        }

        /// <summary>
        /// 接続失敗コールバック
        /// </summary>
        public void OnError(Mrs.MrsConnectionError error)
        {
            SetDebugLogString("_Realtime_ Server Connected Failed: " + error);
        }

        /// <summary>
        /// 再接続コールバック
        /// </summary>
        private void OnReconnectTry(uint tryNum)
        {
            if (tryNum == 0 && reconnectingDialog == null)
            {
                var popup = (Common0ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_0Button", isIndependence: false);
                popup.Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_frontiernetworkmanager_1_1"), ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_frontiernetworkmanager_1_2"), CloseReconnectDialog);
                reconnectingDialog = popup;
            }
        }

        private void CloseReconnectDialog()
        {
            // ダイアログを無効にしているだけでオブジェクトは破棄していない一時的な対応
            reconnectingDialog = null;
        }

        /// <summary>
        /// 切断コールバック（不正接続など）
        /// </summary>
        void OnInvalidDisconnected()
        {
            MMVVServiceManager.Instance.Logout();

            // 不正切断発生
            ErrorPopup error;
            if(AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                string msgA = "";
                string msgB = "";

                msgA += "サーバーとの接続が切断されました。" + "\n" + "\n";

                msgA += "社内ネットワークを利用している場合は" + "\n";
                msgA += "このアプリが対応していない可能性があるため" + "\n";
                msgA += "直接インターネットに接続するPC（自宅PCなど）や" + "\n";
                msgA += "スマートフォンでアクセスしてください。" + "\n";
                msgA += "\n";
                msgA += "社内ネットワークの設定変更ができる場合は" + "\n";
                msgA += "下記のボタンをクリックして設定内容をご確認ください。";

                msgB += "もしくは、PocketWiFiやテザリング、家庭用ルータなど、" + "\n";
                msgB += "接続制限なくインターネットに繋がる回線でお試し下さい。";
                error = ErrorPopup.CreateTypeLocaliz(msgA, msgB, "ネットワーク設定", "https://network-guide.example/event/network/network.pdf", "ERROR");
            }
            else
            {
                error = ErrorPopup.CreateTypeLocaliz("text_system_error_frontiernetworkmanager_1", "ERROR");
            }
            error.ContinueButtonSetting(
                roomJoin =>
                {
                    WebRequestManager.Instance.ClearRequests();

                    StartCoroutine(CloseAllPopup());
                },
                title =>
                {
                    WebRequestManager.Instance.ClearRequests();
                });
        }

        private IEnumerator CloseAllPopup()
        {
            PopupManager.Instance.CloseAllPopup();
            while (PopupManager.Instance.IsExistsPage())
            {
                yield return null;
            }
            string eventId = null;
            if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                var ticketInfo = UserInfoManager.Instance?.eventTicketInfo;
                eventId = ticketInfo != null ? ticketInfo.eventId.ToString() : null;
            }
            MenuInstance.Instance?.CloseMenu();
            RoomManager.Join(UserInfoManager.Instance.UserInfo.JoinRoomInfo, eventId, null,
                UserInfoManager.Instance.UserInfo.RoomPassword, null, true);
        }

        /// <summary> 接続コールバック </summary>
        public void OnConnect()
        {
            if (oldRoomName != "") { Room_Join(oldRoomName); }
            SetDebugLogString("_Realtime_ ServerConnected");
            return;
        }

        /// <summary> 切断コールバック </summary>
        public void OnDisConnect()
        {
            SetDebugLogString("_Realtime_ OnDisConnect");
            return;
        }
        bool joinedRoom_ = false;/*初回入室かどうか*/
        ///ルーム入室コールバック
        public void OnJoinedRoom()
        {
            Delta.Core.Utility.AppConfig.Instance.UpdateFrameRate(false);

            //サムネイルロード中断
            ThumbnailManager.Instance.AbortAllRequest();

            FacePictureLoader.Instance.WorldJoinSetUp();

            AttentionManager.Instance.WorldJoinSetUp(joinedRoom_);
            ImageDistributionServiceManager.Instance.WorldJoinSetUp(joinedRoom_);
            VoiceChatInfoManager.Instance.WorldJoinSetUp(joinedRoom_); // ワールド入室時は最初に「通常」にしたい
            PrivateTextChatManager.Instance.WorldJoinSetUp(joinedRoom_); // 自由チャットを開いていた場合に閉じるなど
            NetworkPlayerManager.Instance.CreateVcObj(joinedRoom_);

            //ユーザー情報更新
            UserInfoManager.Instance.GetMyProfileData(); // 先にTopメニュー開いてしまうと名前が正しくなくなる

            //ゲーム開始
            SetDebugLogString("_Realtime_ OnJoinedRoom");

            if (!joinedRoom_)
            {
                MainMenu.Instance.PileUp.OpenPileUpLeft(PileUpArea.Type.ChatLog, PileUpArea.UserListMode.Normal);
                MainMenu.Instance.Top.ChangeColliderLoudspeakerButton(false);
            }

            MMVVServiceManager.Instance.Login(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, RoomInfoManager.Instance.roomInfo.roomUuid);

            var roomAllowData = MoveManager.HasInstance ? MoveManager.Instance.roomAllowData : null;
            if (roomAllowData != null)
            {
#if !NO_MMVV_TEST
                try
                {
                    mmvv.ServerInfo[,] serverInfos;
                    if (roomAllowData.shareCameraServerInfo != null
                        && roomAllowData.shareCameraServerInfo is var si
                        && si.host != null && si.port != null && si.wsHost != null)
                    {
                        serverInfos = new mmvv.ServerInfo[1, 3];
                        serverInfos[0, 0] = new mmvv.ServerInfo(
                            si.host,
                            ushort.Parse(si.port),
                            Mrs3.MrsConnectionType.MRU);
                        serverInfos[0, 1] = new mmvv.ServerInfo(
                            si.host,
                            ushort.Parse(si.port),
                            Mrs3.MrsConnectionType.WS);
                        serverInfos[0, 2] = new mmvv.ServerInfo(
                            si.wsHost,
                            80,
                            Mrs3.MrsConnectionType.WS); // Windows用
                        MMVVServiceManager.Instance.SetServerInfos(MMVVServiceManager.ConnectionType.ImageDistributionEcho, serverInfos);
                        MMVVServiceManager.Instance.SetServerInfos(MMVVServiceManager.ConnectionType.ImageDistribution, serverInfos);
                        MMVVServiceManager.Instance.SetServerInfos(MMVVServiceManager.ConnectionType.WebCameraForChat, serverInfos);
                        MMVVServiceManager.Instance.SetServerInfos(MMVVServiceManager.ConnectionType.WebCameraForShare, serverInfos);
                    }
                    if (roomAllowData.loudspeakerVoiceChatServerInfos != null &&
                        roomAllowData.loudspeakerVoiceChatServerInfos.Length > 0)
                    {
                        serverInfos = new mmvv.ServerInfo[roomAllowData.loudspeakerVoiceChatServerInfos.Length, 3];
                        for (int i = 0; i < roomAllowData.loudspeakerVoiceChatServerInfos.Length; i++)
                        {
                            VoiceChatServerInfo s = roomAllowData.loudspeakerVoiceChatServerInfos[i];
                            serverInfos[i, 0] = new mmvv.ServerInfo(
                                s.host,
                                ushort.Parse(s.port),
                                Mrs3.MrsConnectionType.MRU);
                            serverInfos[i, 1] = new mmvv.ServerInfo(
                                s.host,
                                ushort.Parse(s.port),
                                Mrs3.MrsConnectionType.WS);
                            serverInfos[i, 2] = new mmvv.ServerInfo(
                                s.wsHost,
                                80,
                                Mrs3.MrsConnectionType.WS); // Windows用
                        }
                        MMVVServiceManager.Instance.SetServerInfos(MMVVServiceManager.ConnectionType.Echo, serverInfos);
                        MMVVServiceManager.Instance.SetServerInfos(MMVVServiceManager.ConnectionType.LoudspeakerWorld, serverInfos);
                        MMVVServiceManager.Instance.SetServerInfos(MMVVServiceManager.ConnectionType.LoudspeakerArea, serverInfos);
                    }
                    if (roomAllowData.pvcVoiceChatServerInfos != null &&
                        roomAllowData.pvcVoiceChatServerInfos.Length > 0)
                    {
                        serverInfos = new mmvv.ServerInfo[roomAllowData.pvcVoiceChatServerInfos.Length, 3];
                        for (int i = 0; i < roomAllowData.pvcVoiceChatServerInfos.Length; i++)
                        {
                            VoiceChatServerInfo s = roomAllowData.pvcVoiceChatServerInfos[i];
                            serverInfos[i, 0] = new mmvv.ServerInfo(
                                s.host,
                                ushort.Parse(s.port),
                                Mrs3.MrsConnectionType.MRU);
                            serverInfos[i, 1] = new mmvv.ServerInfo(
                                s.host,
                                ushort.Parse(s.port),
                                Mrs3.MrsConnectionType.WS);
                            serverInfos[i, 2] = new mmvv.ServerInfo(
                                s.wsHost,
                                80,
                                Mrs3.MrsConnectionType.WS); // Windows用
                        }
                        MMVVServiceManager.Instance.SetServerInfos(MMVVServiceManager.ConnectionType.PrivateWorld, serverInfos);
                        MMVVServiceManager.Instance.SetServerInfos(MMVVServiceManager.ConnectionType.PrivateArea, serverInfos);
                    }
                    if (roomAllowData.threeDVoiceChatServerInfos != null &&
                        roomAllowData.threeDVoiceChatServerInfos.Length > 0)
                    {
                        serverInfos = new mmvv.ServerInfo[roomAllowData.threeDVoiceChatServerInfos.Length, 3];
                        for (int i = 0; i < roomAllowData.threeDVoiceChatServerInfos.Length; i++)
                        {
                            VoiceChatServerInfo s = roomAllowData.threeDVoiceChatServerInfos[i];
                            serverInfos[i, 0] = new mmvv.ServerInfo(
                                s.host,
                                ushort.Parse(s.port),
                                Mrs3.MrsConnectionType.MRU);
                            serverInfos[i, 1] = new mmvv.ServerInfo(
                                s.host,
                                ushort.Parse(s.port),
                                Mrs3.MrsConnectionType.WS);
                            serverInfos[i, 2] = new mmvv.ServerInfo(
                                s.wsHost,
                                80,
                                Mrs3.MrsConnectionType.WS); // Windows用
                        }
                        MMVVServiceManager.Instance.SetServerInfos(MMVVServiceManager.ConnectionType.Normal, serverInfos);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
#endif
            }

            // アバターあるので、アバター更新
            UserInfoManager.Instance.UserAuthorityUpdate();

            // プライベートスピークエリア初期化
            PrivateSpeakAreaManager.Instance.Initialize();

            // 順番待ちエリア
            WaitingLineManager.Instance.WorldJoinSetUp();

            // ワールド入室時にチャットログと読み上げ情報を初期化
            UiRTDirectTextChatLog.Instance.WorldJoinSetUp(joinedRoom_);

            //(ノーマル)ボイスチャット状態初期化
            NormalVoiceChatManager.Instance.WorldJoinSetUp();
            LoudSpeakerVoiceChatManager.Instance.WorldJoinSetUp();

            // ユーザー移動管理
            UserBoothMoveManager.Instance.WorldJoinSetUp();

            //ShopifyEC.
            ShopifyECManager.Instance.WorldJoinSetUp();

            // サウンドデバイス
            SoundDeviceChangeManager.Instance.WorldJoinSetup();

            // 音声認識サービス
            SpeechToTextManager.Instance.Initialize();

            UserInfoManager.Instance.SendVoiceChatState(); // ボイスチャッの音声デバイス残し

            // RTKEditMode
            EditModeManager.Instance.WorldJoinSetUp();

            if (reconnectingDialog != null)
            {
                reconnectingDialog.Close();
                reconnectingDialog = null;
            }

            //入室したのでテキストチャットをサーバー接続中に
            var chatInputs = GameObject.FindObjectsOfType(typeof(NodeTextChatInput)) as NodeTextChatInput[];
            if (chatInputs != null && chatInputs.Length > 0)
            {
                for (int i = 0; i < chatInputs.Length; i++)
                {
                    chatInputs[i].setNotConect = false;
                }
            }

            NameCardTradeManager.Instance.Clear();

            // 共有ワールドのときはルーム名更新しないとアラートでワールド登録できなくなる
            RoomInfoManager.Instance.GetUserInfoFromAPI(success: null, failed: null, forceflag: true);


            if (AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                CallIntercomManager.Instance.Initialize();
            }
            // Event
            if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                // グレース期間終了時の特殊処理(チケット本人アバターのみ判定可能)
                if (!string.IsNullOrEmpty(UserInfoManager.Instance.eventTicketInfo.endDate))
                {
                    // APIはJSTで時間を返すため、現地時刻に変換
                    DateTime endJst = DateTime.ParseExact(
                        UserInfoManager.Instance.eventTicketInfo.endDate,
                        "yyyy-MM-dd HH:mm:ss",
                        CultureInfo.InvariantCulture);
                    DateTimeOffset end = TimeZoneInfo.ConvertTime(
                        new DateTimeOffset(endJst, GameTimeManager.Instance.TimeZoneInfo_JP.BaseUtcOffset),
                        TimeZoneInfo.Local);
                    DateTime now = GameTimeManager.GetDateTimeByUnixTime(GameTimeManager.Instance.GetGameUnixTime());
                    TimeSpan remainTime = end - now;
                    if (remainTime.Hours <= 0 && remainTime.Minutes <= 0 && remainTime.Seconds <= 0)
                    {
                        var okPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);
                        okPopup.Initialize(
                            ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                            ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_frontiernetworkmanager_2_1"),
                            () =>
                            {
                                Instance.DisConnection();
                                RoomInfoManager.Instance.roomInfo = null;
                                NetworkPlayerManager.Instance.DeleteVcObj();
                                UserInfoManager.Instance.ResetAvatarInfo();
                                IW_Bridge.Instance.UnloadScene();
                                MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Ticket, force: true);
                            },
                            null,
                            true);
                    }
                }

                if (joinSpawnObjName != "")
                {
                    var sceneName = SceneManager.Instance?.GetSceneContainObject(NetworkPlayerManager.Instance?.SelfAvatar?.gameObject) ?? "";
                    Transform myAvatarPos = MoveManager.Instance?.AvatarPosTransform;
                    Transform objTransform = null;
                    if (sceneName != "")
                    {
                        GameObject[] objs = (GameObject[])Resources.FindObjectsOfTypeAll(typeof(GameObject));
                        foreach (GameObject obj in objs)
                        {
                            if (joinSpawnObjName == obj.name && sceneName == SceneManager.Instance.GetSceneContainObject(obj))
                            {
                                objTransform = obj?.transform;
                                break;
                            }
                        }
                        if (myAvatarPos != null && objTransform != null)
                        {
                            myAvatarPos.position = objTransform.position;
                            myAvatarPos.rotation = objTransform.rotation;
                        }
                    }
                }
                joinSpawnObjName = "";
            }

            if (!iPhoneSpeaker.IsSupportedDevice)
            {
                if (ToastMessageManager.HasInstance)
                {
                    ToastMessageManager.Instance.Show("この端末ではイヤホンのご利用を推奨します。", 10f);
                }
            }

            joinedRoom_ = true;
        }

        /// <summary> ポートが開いてない時のコールバック </summary>
        public void OnConnectionNotFound()
        {
            //次のポートで再接続
            currentConnectionType++;
            if (currentConnectionType == RealtimeConst.CONNECTION_TYPE.MAX)
            {
                ErrorPopup.CreateTypeLocaliz("text_system_error_frontiernetworkmanager_1", "ERROR").ContinueButtonSetting(
                roomJoin =>
                {
                    WebRequestManager.Instance.ClearRequests();

                    StartCoroutine(CloseAllPopup());
                },
                title =>
                {
                    WebRequestManager.Instance.ClearRequests();
                });
            }
            else
            {
                Server_Join(currentConnectionType);
            }
        }

        /// <summary> ワールド入室失敗コールバック </summary>
        /// <param name="resCode">結果コード</param>
        public void OnJoinRoomFailed(ResultCode resCode)
        {
            SetDebugLogString("_Realtime_ OnJoinRoomFailed: " + resCode);
            if (resCode == ResultCode.RESULTCODE_NOT_ALLOWED ||
                resCode == ResultCode.RESULTCODE_WORLD_NOT_FOUND)
            {
                OnInvalidDisconnected();
            }
        }

        /// <summary> ワールド入出タイムアウト </summary>
        public void OnLeftRoom()
        {
            SetDebugLogString("_Realtime_ OnLeftRoom");
        }
        ///別のユーザーが切断する時に呼ばれる
        void OnOtherDisconnected(ulong user_id)
        {
            SetDebugLogString("OnOtherDisconnected: " + user_id);
        }

        ///既にルームにいたユーザーが接続してきた時に呼ばれる
        void OnOtherJoinRoom(ulong user_id)
        {
            SetDebugLogString("OnOtherJoinRoom: " + user_id);
        }
    }
}
