using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using iw;
using static Mrs;
using Delta.Network;
using PelnoTia;
using PelnoTia.VoiceChat;
using Delta.Avatar.Animation;
using Delta.DummyClient;

public class DummyTest : MonoBehaviour
{
    /// <summary>
    /// Sibling client component; every connect, join, leave and nearcast call goes through it.
    /// </summary>
    private IWDummyClient Dummy;
    private DummyAccountLogin accountLogins;
    private DummyJsonData dummyJson;
    private DummyGUI dummyGUI;

    /// <summary>
    /// Units that reached OnConnect, in connect order. OnDisConnect removes them; Update scans them
    /// in Default mode and leaves them all when the GUI drops the connection.
    /// </summary>
    private List<IWDummyClient.DummyUnit> units = new List<IWDummyClient.DummyUnit>();
    /// <summary>
    /// Links each locally created sync object to its per-unit data. Only objects in here are moved,
    /// sent each frame, or have nearcasts forwarded.
    /// </summary>
    private Dictionary<Delta.Network.RealTime.MunObjSync, DummyInfo> mapping = new Dictionary<Delta.Network.RealTime.MunObjSync, DummyInfo>();

    /// <summary>
    /// Frames counted in the current window; FPS receives the count once more than a second of real
    /// time has passed.
    /// </summary>
    private int fpsCount = 0;
    private float lastFPSTime = 0.0f;
    public int FPS { get; private set; }

    /// <summary>
    /// Speed is world units added per frame in TrafficTest, not scaled by frame time; RotateSpeed
    /// is degrees per frame for the camera object. Both come from -s= and -r=.
    /// </summary>
    public float Speed { get; set; }
    public float RotateSpeed { get; set; }

    /// <summary>
    /// Corners of a cube visited in order and wrapping around. Each is scaled by
    /// IWClient.FarDistance * 1.5 around a dummy's initPos, so y changes as well as x and z.
    /// </summary>
    private Vector3[] RoutePoints = new Vector3[8] {
        new Vector3(1.0f,1.0f,1.0f),
        new Vector3(1.0f,1.0f,-1.0f),
        new Vector3(-1.0f,1.0f,-1.0f),
        new Vector3(-1.0f,1.0f,1.0f),
        new Vector3(-1.0f,-1.0f,1.0f),
        new Vector3(1.0f,-1.0f,1.0f),
        new Vector3(1.0f,-1.0f,-1.0f),
        new Vector3(-1.0f,-1.0f,-1.0f)
    };


    /// <summary>
    /// Start replaces this with HostProtocol from the ServerSettings resource.
    /// </summary>
    private Mrs.MrsConnectionType ConnectType = Mrs.MrsConnectionType.MRS_CONNECTION_TYPE_TCP_AND_UDP;

    /// <summary>
    /// User ID to current action. OnConnect adds each entry as None and OnDisConnect removes it.
    /// Update starts a new action only on None, and ActionState stops once the entry is gone.
    /// </summary>
    private Dictionary<ulong, ActionType> dummyActions = new Dictionary<ulong, ActionType>();
    /// <summary>
    /// Becomes true after ServerConnect has issued every connect. Update clears it when the GUI
    /// connect flag is turned off.
    /// </summary>
    public bool isConnection { get; private set; }
    /// <summary>
    /// initialConnection marks that a first full pass finished; reconnectFlag keeps Update from
    /// starting a second ServerConnect while one is still waiting.
    /// </summary>
    private bool initialConnection = false;
    private bool reconnectFlag = false;
    /// <summary>
    /// True only when every configured dummy has joined.
    /// </summary>
    public bool inRoom { get; private set; }

    /// <summary>
    /// Holds TrafficTest movement until the last dummy has joined.
    /// </summary>
    private bool movestart = false;
    /// <summary>
    /// Count of OnJoinedRoom callbacks. It indexes loginDatas and userNames, offsets generated user
    /// and room IDs and picks the grid slot. It only reaches settingData.num if every join in order
    /// succeeds.
    /// </summary>
    public int joinCount = 0;

    /// <summary>
    /// Default wanders randomly; TrafficTest follows the zig-zag route. Batch mode always uses
    /// TrafficTest.
    /// </summary>
    public enum DummyMode
    {
        Default = 0,
        TrafficTest = 1,
    }
    public DummyMode Mode { get; set; }

    private class DummyInfo
    {
        /// <summary>
        /// The unit is also the key used to find its info when sending an emote.
        /// </summary>
        public IWDummyClient.DummyUnit unit;
        public GameObject EmoteObj;
        public GameObject CameraObj;
        /// <summary>
        /// initPos is the centre of the route, moveDir the per-frame step direction, and
        /// DestinationIndex the current RoutePoints target, starting at 0.
        /// </summary>
        public Vector3 initPos;
        public Vector3 moveDir;
        public int DestinationIndex;
    }
    /// <summary>
    /// None means idle and ready for a new action. Update only ever picks Move or Wait, but
    /// ActionState also handles Emotion.
    /// </summary>
    public enum ActionType
    {
        Wait,
        Move,
        Emotion,
        None,
    };


    /// <summary>
    /// Animator parameter hashes sent once per dummy in OnJoinedRoom.
    /// </summary>
    private const int walkAnimationHash = 1189052916;
    private const int jumpAnimationHash = 125937960;
    private const int runAnimationHash = 1748754976;
    private const int chairAnimationHash = -1799700313;

    //ショートカット起動用引数
    private class ServerAddr
    {
        /// <summary>
        /// Filled from -ip= and -p=, or from each entry of -l=.
        /// </summary>
        public string IP;
        public int Port;
    }

    /// <summary>
    /// Set when -av= supplies the avatar directly.
    /// </summary>
    public bool SkipWeb { get; private set; }
    /// <summary>
    /// Decides room IDs in OnConnect, chosen by the integer after -m= (0, 1 or 2 in declaration
    /// order).
    /// </summary>
    private enum BatchMode
    {
        Default = 0,
        TenPerWorld,
        OneManWorld,
    }

    private class BatchSetting
    {
        /// <summary>
        /// Server is the single fallback address; a non-empty List takes priority and is used
        /// round-robin.
        /// </summary>
        public ServerAddr Server = new ServerAddr();
        public List<ServerAddr> List = new List<ServerAddr>();

        /// <summary>
        /// Dummy n gets user ID startUserID + n, and the same value as its token.
        /// </summary>
        public ulong startUserID = 100000000;
        public ulong WorldID = 1;
        public int Num;
        public BatchMode Mode;

        /// <summary>
        /// VoicePeriod is the voice prefab's frame size converted to seconds.
        /// </summary>
        public bool Voice;
        public float VoicePeriod;

    };
    private BatchSetting batchSetting = new BatchSetting();

    /// <summary>
    /// Caches sibling components; only in batch mode are arguments parsed. Each argument takes the
    /// first branch whose key it contains. Its value is read with a fixed-length Substring, so the
    /// key must start the argument: "-n=20" gives Substring(3) "20". A malformed number throws from
    /// Parse and ends the rest of Awake.
    /// </summary>
    private void Awake()
    {
        accountLogins = GetComponent<DummyAccountLogin>();
        dummyJson = GetComponent<DummyJsonData>();
        dummyGUI = GetComponent<DummyGUI>();

        if (Application.isBatchMode)
        {
            // Batch runs are paced by a 60 fps target instead of vsync.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 60;
            Mode = DummyMode.TrafficTest;

            string[] param = System.Environment.GetCommandLineArgs();
            for (int i = 0; i < param.Length; i++)
            {
                string str = param[i];
                if (str.Contains("-m="))
                {
                    batchSetting.Mode = (BatchMode)int.Parse(str.Substring(3));
                    System.Console.WriteLine("Batch Mode: " + batchSetting.Mode);
                }
                else if (str.Contains("-n="))
                {
                    batchSetting.Num = int.Parse(str.Substring(3));
                    // Also written into settingData so ServerConnect's loop and the join counters
                    // use the same count.
                    dummyJson.settingData.num = batchSetting.Num;
                    System.Console.WriteLine("Num: " + dummyJson.settingData.num);
                }
                else if (str.Contains("-v="))
                {
                    batchSetting.Voice = true;
                    // Reads FrameSizeMs from the voice prefab (for example 20 ms becomes 0.02 s).
                    // The value after -v= is the byte length of voiceData.
                    var mcom = (Resources.Load("Mun/munobj vc") as GameObject).GetComponent<NormerelVoice>();
                    batchSetting.VoicePeriod = (int)mcom.FrameSizeMs / 1000f;
                    voiceData = new byte[int.Parse(str.Substring(3))];
                    System.Console.WriteLine("Voice : " + batchSetting.VoicePeriod + " s: " + voiceData.Length);
                }
                else if (str.Contains("-w="))
                {
                    batchSetting.WorldID = ulong.Parse(str.Substring(3));
                    System.Console.WriteLine("World: " + batchSetting.WorldID);
                }
                else if (str.Contains("-ip="))
                {
                    batchSetting.Server.IP = str.Substring(4);
                    System.Console.WriteLine("IP: " + batchSetting.Server.IP);
                }
                else if (str.Contains("-p="))
                {
                    batchSetting.Server.Port = int.Parse(str.Substring(3));
                    System.Console.WriteLine("Port: " + batchSetting.Server.Port);
                }
                else if (str.Contains("-l="))
                {
                    // Clearing first makes a later -l= replace an earlier one rather than append
                    // to it.
                    batchSetting.List.Clear();
                    // Format is host:port pairs joined by '-', for example "-l=a:7000-b:7001"
                    // giving two entries. An entry without ':' throws on addr[1].
                    var data = str.Substring(3).Split('-');
                    for (int j = 0; j < data.Length; j++)
                    {
                        var addr = data[j].Split(':');
                        batchSetting.List.Add(new ServerAddr() { IP = addr[0], Port = int.Parse(addr[1]) });
                    }
                    System.Console.WriteLine("List: " + batchSetting.List.Count);
                }
                else if (str.Contains("-s="))
                {
                    Speed = float.Parse(str.Substring(3));
                    System.Console.WriteLine("Speed: " + Speed);
                }
                else if (str.Contains("-r="))
                {
                    RotateSpeed = float.Parse(str.Substring(3));
                    System.Console.WriteLine("RotateSpeed: " + RotateSpeed);
                }
                else if (str.Contains("-g="))
                {
                    dummyJson.settingData.spawnGridSize = float.Parse(str.Substring(3));
                    System.Console.WriteLine("Grid: " + dummyJson.settingData.spawnGridSize);
                }
                else if (str.Contains("-sp="))
                {
                    // Expects three comma-separated floats, as in "-sp=0,0,10".
                    var sp = str.Substring(4).Split(',');
                    dummyJson.settingData.spawnPoint = new Vector3(
                        float.Parse(sp[0]),
                        float.Parse(sp[1]),
                        float.Parse(sp[2])
                        );
                    System.Console.WriteLine("Start Point: " + dummyJson.settingData.spawnPoint);
                }
                else if (str.Contains("-web="))
                {
                    Delta.Network.WebRequest.WebRequestManager.SetReviewUrl(str.Substring(5));
                    System.Console.WriteLine("Web: " + Delta.Network.WebRequest.WebRequestManager.URL);
                }
                else if (str.Contains("-av="))
                {
                    SkipWeb = true;
                    // Format is code,version; the version must parse as an int.
                    var sp = str.Substring(4).Split(',');
                    accountLogins.OriginalAvatar = new Delta.Network.Container.AvatarInfo()
                    {
                        binaryCode = sp[0],
                        binaryVersion = int.Parse(sp[1]),
                    };
                    System.Console.WriteLine("Avatar: " + accountLogins.OriginalAvatar.binaryCode + " v: " + accountLogins.OriginalAvatar.binaryVersion);
                }
            }
        }
    }

    /// <summary>
    /// The ServerSettings resource must exist, or conf is null here. Events are static, so
    /// OnDestroy must remove the same handlers.
    /// </summary>
    private void Start()
    {
        var conf = Resources.Load("ServerSettings") as PelnoTia.ServerSettings;
        ConnectType = conf.HostProtocol;

        Dummy = GetComponent<IWDummyClient>();
        IWDummyClient.OnConnect += OnConnect;
        IWDummyClient.OnDisConnect += OnDisConnect;
        IWDummyClient.OnError += OnError;
        IWDummyClient.OnJoinRoom += OnJoinedRoom;
        IWDummyClient.OnLeftRoom += OnLeftRoom;
        IWDummyClient.OnJoinRoomFailed += OnJoinRoomFailed;

        // Fires for every MunObjSync; DummyNearcast filters to this component's own objects.
        Delta.Network.RealTime.MunObjSync.OnNearcast += DummyNearcast;

        StartCoroutine(ServerConnect());
    }

    private void OnDestroy()
    {
        IWDummyClient.OnConnect -= OnConnect;
        IWDummyClient.OnDisConnect -= OnDisConnect;
        IWDummyClient.OnError -= OnError;
        IWDummyClient.OnJoinRoom -= OnJoinedRoom;
        IWDummyClient.OnLeftRoom -= OnLeftRoom;
        IWDummyClient.OnJoinRoomFailed -= OnJoinRoomFailed;

        Delta.Network.RealTime.MunObjSync.OnNearcast -= DummyNearcast;
    }

    /// <summary>
    /// Forwards a nearcast only for sync objects in mapping, as its owning unit. update_pos picks
    /// the variant that also sends the sync's transform.
    /// </summary>
    private void DummyNearcast(Delta.Network.RealTime.MunObjSync sync, ushort offset, float pf, byte[] data, bool update_pos, bool broadcast)
    {
        if (mapping.ContainsKey(sync))
        {
            if (update_pos)
            {
                Dummy.EntityNearcastPosition(mapping[sync].unit, sync.EntityID, sync.transform, offset, pf, data, broadcast);
            }
            else
            {
                Dummy.EntityNearcast(mapping[sync].unit, sync.EntityID, offset, pf, data, broadcast);
            }
        }
    }


    /// <summary>
    /// Per frame: refresh inRoom, handle GUI disconnect or reconnect outside batch mode, move
    /// dummies by mode, send sync RPCs for all of them, then update FPS.
    /// </summary>
    private void Update()
    {
        inRoom = dummyJson ? (joinCount == dummyJson.settingData.num) : false;

        if (!Application.isBatchMode && dummyJson && accountLogins)
        {
            // Turning the GUI flag off leaves every unit and resets the counters. The units list
            // itself is not cleared here.
            if (!dummyGUI.mrsConnectFlag && isConnection)
            {
                for (int i = 0; i < units.Count; i++)
                {
                    Dummy.Leave(units[i], true);
                }
                joinCount = 0;
                isConnection = false;
            }
            else if (dummyGUI.mrsConnectFlag && joinCount == 0 && initialConnection && !reconnectFlag)
            {
                StartCoroutine(ServerConnect());
                reconnectFlag = true;
            }
        }

        float time = Time.realtimeSinceStartup;
        {

            switch (Mode)
            {
                case DummyMode.Default:
                    {

                        for (int i = 0; i < units.Count; i++)
                        {
                            if (units[i].inRoom)
                            {
                                // Only idle units whose action entry still exists get a new
                                // action.
                                if (dummyJson && dummyActions.ContainsKey(units[i].UserID) && dummyActions[units[i].UserID] == ActionType.None)
                                {
                                    // Integer Random.Range(1, 100) returns 1 to 99, so Move is
                                    // chosen for 50 of 99 values.
                                    if (Random.Range(1, 100) <= 50)
                                    {
                                        StartCoroutine(ActionState(units[i], ActionType.Move));
                                    }
                                    else
                                    {
                                        StartCoroutine(ActionState(units[i], ActionType.Wait));
                                    }

                                }
                            }
                        }
                        break;
                    }
                case DummyMode.TrafficTest:
                    if (movestart)
                    {
                        foreach (var item in mapping)
                        {
                            // The first leg uses RoutePoints[0] unnormalised (length about 1.73),
                            // so that leg steps faster than Speed.
                            item.Key.transform.position += item.Value.moveDir * Speed;

                            //ジグザグ
                            var c = item.Value.initPos + RoutePoints[item.Value.DestinationIndex] * IWClient.FarDistance * 1.5f;
                            // Within twice the step length of the target corner, the dummy
                            // retargets to the next corner (7 wraps to 0) and aims moveDir at it.
                            // With Speed 0.1 the switch radius is 0.2.
                            if (Vector3.Distance(item.Key.transform.position, c) < Speed * 2)
                            {
                                item.Value.DestinationIndex = (item.Value.DestinationIndex + 1) % RoutePoints.Length;
                                c = item.Value.initPos + RoutePoints[item.Value.DestinationIndex] * IWClient.FarDistance * 1.5f;
                                item.Value.moveDir = (c - item.Key.transform.position).normalized;
                            }

                            // The camera child spins so the IK sync below reports a turning head.
                            item.Value.CameraObj.transform.Rotate(Vector3.up, RotateSpeed);
                        }
                    }
                    break;
            }

            {
                // Runs in both modes: each mapped object sends its transform at the configured
                // height as Walk, plus its camera child as the IK source.
                foreach (var item in mapping)
                {
                    item.Key.RpcSend_TransformSync(item.Key.transform, dummyJson.settingData.height, Delta.Network.RealTime.MunObjSync.MoveType.Walk, null, false);
                    item.Key.RpcSend_IKSync(item.Value.CameraObj.transform, null, null, null, null, false);
                }
            }
        }


        // Example: 58 frames before the window passes one second sets FPS to 58.
        fpsCount++;
        if (time - lastFPSTime > 1.0f)
        {
            FPS = fpsCount;

            fpsCount = 0;
            lastFPSTime = time;
        }
    }

    /// <summary>
    /// Chooses room, user and token for the unit being joined. Batch mode derives them from
    /// batchSetting and joinCount; otherwise they come from loginDatas[joinCount]. Example
    /// TenPerWorld, WorldID 1, joinCount 23: room 1 + 2 + 1 = 4, user 100000023. joinCount only
    /// advances in OnJoinedRoom, so it still names this unit here.
    /// </summary>
    private void OnConnect(IWDummyClient.DummyUnit unit)
    {
        System.Console.WriteLine("OnConnect: " + unit.conn.ToString());

        ulong room_id = 1;
        ulong user_id = 1;
        ulong token = 1;
        if (Application.isBatchMode)
        {
            switch (batchSetting.Mode)
            {
                case BatchMode.Default:
                    room_id = batchSetting.WorldID;
                    break;
                case BatchMode.OneManWorld:
                    room_id = batchSetting.WorldID + (ulong)(joinCount + 1);
                    break;
                case BatchMode.TenPerWorld:
                    room_id = batchSetting.WorldID + (ulong)((joinCount / 10) + 1);
                    break;
            }
            user_id = batchSetting.startUserID + (ulong)joinCount;
            token = user_id;
        }
        else
        {
            // Goes through ToString so any numeric roomId type parses to ulong.
            room_id = ulong.Parse(accountLogins.SelectRoom.roomId.ToString());
            user_id = (ulong)accountLogins.loginDatas[joinCount].characterId;
            token = accountLogins.loginDatas[joinCount].accessKey;
        }
        Dummy.Join(unit, room_id, user_id, token, 172, 867);

        // Dictionary.Add throws if this user ID is already tracked.
        dummyActions.Add(user_id, ActionType.None);
        units.Add(unit);
    }

    /// <summary>
    /// Removing the action entry makes this unit's ActionState stop at its next check.
    /// SingleOrDefault throws if two mapped objects share the entity ID.
    /// </summary>
    private void OnDisConnect(IWDummyClient.DummyUnit unit)
    {
        System.Console.WriteLine("OnDisConnect: " + unit.conn.ToString());

        dummyActions.Remove(unit.UserID);
        units.Remove(unit);
        var obj = mapping.Keys.SingleOrDefault(k => k.EntityID == unit.PlayerEntityID);
        if (obj)
        {
            mapping.Remove(obj);
            Destroy(obj.gameObject);
        }
    }

    private void OnJoinedRoom(IWDummyClient.DummyUnit unit)
    {
        System.Console.WriteLine("OnJoinedRoom user: " + unit.UserID + " entity: " + unit.PlayerEntityID);

        //MunObjSyncの作成
        var sync = (Instantiate(Resources.Load("Mun/munobj vc"), Vector3.zero, Quaternion.identity) as GameObject).GetComponent<Delta.Network.RealTime.MunObjSync>();
        sync.EntityID = unit.PlayerEntityID;
        sync.EntityType = Delta.Network.RealTime.MunObjSync.ENTITY_TYPE.OtherPlayerCharacter;

        {
            var info = new DummyInfo();
            info.unit = unit;
            unit.Sync = sync;

            // Default scatters dummies uniformly within ±spawnThreshold on x and z around
            // spawnPoint, with a random yaw.
            if (Mode == DummyMode.Default)
            {
                info.initPos = dummyJson.settingData.spawnPoint;
                info.initPos.x = Random.Range(dummyJson.settingData.spawnPoint.x - dummyJson.settingData.spawnThreshold, dummyJson.settingData.spawnPoint.x + dummyJson.settingData.spawnThreshold);
                info.initPos.z = Random.Range(dummyJson.settingData.spawnPoint.z - dummyJson.settingData.spawnThreshold, dummyJson.settingData.spawnPoint.z + dummyJson.settingData.spawnThreshold);
                sync.transform.rotation = Quaternion.Euler(0, Random.Range(0, 360), 0);
            }
            else
            {
                // TrafficTest lays dummies on a square grid: div = ceil(sqrt(num)). joinCount /
                // div picks the x row and joinCount % div the z column, for example num 10 gives
                // div 4, and joinCount 5 lands one cell along both x and z.
                var div = Mathf.CeilToInt(Mathf.Sqrt(dummyJson.settingData.num));
                info.initPos = new Vector3(dummyJson.settingData.spawnGridSize * (joinCount / div) + dummyJson.settingData.spawnPoint.x,
                                            dummyJson.settingData.spawnPoint.y,
                                            dummyJson.settingData.spawnGridSize * (joinCount % div) + dummyJson.settingData.spawnPoint.z);

                info.moveDir = RoutePoints[info.DestinationIndex];
            }

            sync.transform.position = info.initPos;
            // The object stays inactive; Update and ActionState still read and move its transform.
            sync.gameObject.SetActive(false);

            //感情表出位置
            info.EmoteObj = new GameObject("Emote");
            // Emote anchor sits 0.4 above the configured height and, parented, follows the body.
            info.EmoteObj.transform.position = sync.transform.position + new Vector3(0, dummyJson.settingData.height + 0.4f, 0);
            info.EmoteObj.transform.parent = sync.transform;

            //カメラ同期用のオブジェクト
            info.CameraObj = new GameObject("Camera");
            info.CameraObj.transform.position = sync.transform.position + new Vector3(0, dummyJson.settingData.height, 0);
            info.CameraObj.transform.parent = sync.transform;

            mapping.Add(sync, info);
        }

        //アバター描画
        sync.RpcSend_CharacterCreate(accountLogins.OriginalAvatar.binaryVersion, accountLogins.OriginalAvatar.binaryCode, "", 0, "");

        //ステータス
        sync.RpcSend_MicIcon(false);
        // Shows the camera icon on and the mic icon off for every dummy.
        sync.RpcSend_CamIcon(true);

        //ユーザ情報通知
        if (Application.isBatchMode)
        {
            // Batch dummies get names built from joinCount; otherwise names come from the login
            // data at the same index.
            sync.RpcSend_CharacterInfo("dummy_guid" + joinCount, "Dummy" + joinCount, "comment", (int)unit.UserID);
        }
        else
        {
            sync.RpcSend_CharacterInfo(accountLogins.loginDatas[joinCount].characterUuid, accountLogins.userNames[joinCount], "comment", (int)unit.UserID);
        }

        // Values pair by position with the parameters: jump false, run false, walk 1, chair false.
        sync.RpcSend_MotionParams(
            new AnimationParameter[]
            {
                new AnimationParameter(jumpAnimationHash, AnimationParameter.Type.Bool, true),
                new AnimationParameter(runAnimationHash, AnimationParameter.Type.Bool, true),
                new AnimationParameter(walkAnimationHash, AnimationParameter.Type.Int, true),
                new AnimationParameter(chairAnimationHash, AnimationParameter.Type.Bool, true)
            },
            new object[] { false, false, 1, false });

        // Incrementing releases ServerConnect's wait for the next connect; movement starts once
        // the configured number has joined.
        joinCount++;
        movestart = (joinCount == dummyJson.settingData.num);
    }

    /// <summary>
    /// Only logged; units and mapping are left unchanged.
    /// </summary>
    private void OnLeftRoom(IWDummyClient.DummyUnit unit)
    {
        Debug.Log("OnLeftRoom: " + unit.UserID);
    }

    private void OnError(IWDummyClient.DummyUnit unit, Mrs.MrsConnectionError error)
    {
        Debug.Log("OnError: " + unit.conn.ToString() + " code: " + error);
    }

    private void OnJoinRoomFailed(IWDummyClient.DummyUnit unit, ResultCode code)
    {
        Debug.Log("OnJoinRoomFailed: " + unit.conn.ToString() + " code: " + code);
    }

    /// <summary>
    /// Waits until login, the GUI connect flag and all components are ready and no connection is
    /// active. It then issues one connect per configured dummy, waiting after each until joinCount
    /// changes, so only one join is in flight. That wait has no time limit of its own.
    /// </summary>
    System.Collections.IEnumerator ServerConnect()
    {
        yield return new WaitUntil(() =>
            {
                return accountLogins && accountLogins.loginFlag && !isConnection && dummyGUI && dummyGUI.mrsConnectFlag && dummyJson;
            });

        for (int i = 0; i < dummyJson.settingData.num; i++)
        {
            var check = joinCount;
            if (Application.isBatchMode)
            {
                // Round-robin over the list: with three servers, joinCount 4 uses entry 1.
                if (batchSetting.List.Count > 0)
                {
                    Dummy.ConnectServer(ConnectType, batchSetting.List[joinCount % batchSetting.List.Count].IP,
                        (ushort)batchSetting.List[joinCount % batchSetting.List.Count].Port, 20000u);
                }
                else
                {
                    Dummy.ConnectServer(ConnectType, batchSetting.Server.IP, (ushort)batchSetting.Server.Port, 20000u);
                }
            }
            else
            {
                // Outside batch mode host, port string and timeout all come from the account data
                // and settings; batch uses a fixed 20000.
                Dummy.ConnectServer(ConnectType, accountLogins.loginDatas[joinCount].accessHost, ushort.Parse(accountLogins.loginDatas[joinCount].accessPort), dummyJson.settingData.timeout_msec);
            }
            yield return new WaitUntil(() =>
            {
                return check != joinCount;
            });
        }
        isConnection = true;

        initialConnection = true;
        // Clearing this lets Update schedule another reconnect later.
        if (reconnectFlag)
        {
            reconnectFlag = false;
        }
    }

    private byte[] voiceData;
    private float lastVoiceTime = 0;

    /// <summary>
    /// Marks the unit busy with actionType, plays it out, then marks it None so Update can pick
    /// again. Every point where the unit's action entry may have vanished exits early.
    /// </summary>
    System.Collections.IEnumerator ActionState(IWDummyClient.DummyUnit unit, ActionType actionType)
    {
        if (!dummyActions.ContainsKey(unit.UserID))
        {
            yield break;
        }

        dummyActions[unit.UserID] = actionType;

        switch (actionType)
        {
            case ActionType.Wait:
                yield return new WaitForSeconds(15);
                break;
            case ActionType.Move:
                {
                    // Faces a random yaw, then targets a point 1.5 units ahead on that heading.
                    unit.Sync.transform.rotation = Quaternion.Euler(0, Random.Range(0, 360), 0);

                    Quaternion rot = Quaternion.Euler(new Vector3(0, unit.Sync.transform.eulerAngles.y, 0));
                    Vector3 endPos = ((rot * Vector3.forward).normalized * 1.5f) + unit.Sync.transform.position;

                    float timer = 0;
                    float ratio = 0;
                    // ratio = timer / 3 clamped to 1. Each frame lerps from the current position
                    // by ratio, so the dummy eases in and lands on endPos after about three
                    // seconds. Example: ratio 0.5 closes half the remaining gap. The last pass
                    // skips the yield so the loop ends at once.
                    while (ratio != 1)
                    {
                        if (!dummyActions.ContainsKey(unit.UserID))
                        {
                            yield break;
                        }

                        timer += Time.deltaTime;
                        ratio = timer / 3;
                        if (ratio >= 1.0f)
                        {
                            ratio = 1;
                        }

                        unit.Sync.transform.position = Vector3.Lerp(unit.Sync.transform.position, endPos, ratio);

                        if (ratio != 1)
                        {
                            yield return null;
                        }
                    }
                    yield return new WaitForSeconds(3);
                }
                break;
            case ActionType.Emotion:
                {
                    // Integer Range with max 2 yields 0 or 1.
                    int set = Random.Range(0, 2);
                    var res = mapping.Values.SingleOrDefault(v => v.unit == unit);
                    if (res != null)
                    {
                        unit.Sync.RpcSend_EmoteAction(set, 2, res.EmoteObj.transform);
                    }
                }
                yield return new WaitForSeconds(6);
                break;
        }

        // Skips the reset if the unit disconnected during the action.
        if (!dummyActions.ContainsKey(unit.UserID))
        {
            yield break;
        }

        dummyActions[unit.UserID] = ActionType.None;
    }
}
