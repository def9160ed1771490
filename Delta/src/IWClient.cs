using System;
using System.Collections.Generic;
using AOT;
using iw;
using IwSdk.Component.Gimmick;
using UnityEngine;
using Delta.Network.RealTime;

/// <summary>
/// The app's one connection to the realtime server: connect, join a world room, send entity
/// updates and chat through iw.Client, and hand what ClientReceiver decodes to the static events.
/// Host and ports come from the caller (FrontierNetworkManager reads them from ServerSettings or
/// the login).
/// </summary>
public class IWClient : Mrs {
    /// <summary>
    /// Where another position lies from ours: within NearDistance, within FarDistance, or beyond.
    /// </summary>
    public enum NearcastPosition {
        Inside,
        OutsideNear,
        OutsideFar,
    }

    /// <summary>
    /// Text chat body, sent as JSON through TextChat and Whisper.
    /// </summary>
    [Serializable]
    public class TextChatMessage {
        public string uuid;
        public string text;
        public string to_uuid;
        public string send_uuid;
        public string to_name;
        public string my_name;
        public bool isSystemMessage;
        public bool isBehaviorMessage;

        public TextChatMessage() {}
        public TextChatMessage(string uuid, string text, string to_uuid, string send_uuid, string to_name, string my_name, bool isSystemMessage, bool isBehaviorMessage) {
            this.uuid = uuid;
            this.text = text;
            this.to_uuid = to_uuid;
            this.send_uuid = send_uuid;
            this.to_name = to_name;
            this.my_name = my_name;
            this.isSystemMessage = isSystemMessage;
            this.isBehaviorMessage = isBehaviorMessage;
        }
    }

    /// <summary>
    /// One connection attempt of ConnectServer, one per port, in the order of the ports.
    /// </summary>
    public class ConnectionState {
        public PortData port;
        public RealtimeConst.CONNECTION_STATE state;
        public IntPtr conn;
    }

    public static Action OnConnect;
    public static Action OnDisConnect;
    public static Action<MrsConnectionError> OnError;
    /// <summary>
    /// The server's records could not be read (MRS_READ_ERROR), or reconnecting gave up.
    /// </summary>
    public static Action OnInvalidDisconnected;
    public static Action OnJoinRoom;
    /// <summary>
    /// The server removed our player entity while we were in the room.
    /// </summary>
    public static Action OnLeftRoom;
    public static Action<ResultCode> OnJoinRoomFailed;
    public static Action<ulong> OnOtherDisconnected;
    public static Action<ulong> OnOtherJoinRoom;
    /// <summary>
    /// No port of a ConnectServer call could be reached.
    /// </summary>
    public static Action OnConnectionNotFound;
    /// <summary>
    /// A reconnect after an unexpected disconnect starts; the argument counts the tries from 0.
    /// </summary>
    public static Action<uint> OnRecconectTry;
    public static Action<ulong, ulong> OnHolder;
    public static Action<ulong, ushort, byte[]> OnEntityUpdate;
    public static Action<ulong, int, int, int> OnEntityPosition;
    public static Action<ulong, ulong, ulong, int, byte[]> OnEntityQuery;
    public static Action<ulong, ulong, ushort, byte[]> OnUnicastResult;
    public static Action<ulong, double, ushort> OnEntityCreate;
    public static Action<ulong> OnEntityRemove;
    public static Action<ushort, byte[]> OnSysMsg;
    public static Action<ulong, ClientReceiver.ChannelType, string> OnChat;
    public static Action<ClientReceiver.ChannelType, byte, byte> OnChatLimit;

    /// <summary>
    /// Records and payload bytes read and written since the counters were last cleared
    /// (DebugInformation2 clears them every second).
    /// </summary>
    public static uint mrsReadRecordNum;
    public static uint mrsReadRecordSize;
    public static uint mrsWriteRecordNum;
    public static uint mrsWriteRecordSize;

    /// <summary>
    /// Nearcast ranges in meters; the room's settings replace them on join.
    /// </summary>
    public static float NearDistance = 10f;
    public static float FarDistance = 20f;

    /// <summary>
    /// World check mode: every gimmick counts as held by us.
    /// </summary>
    public static bool isWorldCheck = false;

    const float PingInterval = 5f;
    const uint ReconnectMax = 3;
    const float ReconnectWait = 2f;

    private static IWClient instance;

    /// <summary>
    /// The client, created on first use and kept across scenes.
    /// </summary>
    public static IWClient Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType<IWClient>();
                if (instance == null) {
                    var go = new GameObject("IWClient");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<IWClient>();
                }
            }
            return instance;
        }
    }

    public static bool InstanceExist {
        get { return instance != null; }
    }

    /// <summary>
    /// Voice side of the connection, when the client's object carries one.
    /// </summary>
    public static IWClientVoice Voice { get; private set; }

    public List<ConnectionState> connectionList = new List<ConnectionState>();

    private IntPtr conn = IntPtr.Zero;
    private PortData[] lastPorts;
    private string lastHost;
    private uint lastTimeout;
    private bool closing;
    private bool invalidRead;
    private bool reconnecting;
    private uint reconnectTry;
    private float reconnectAt = -1;
    private float lastPing;

    public bool isConnect {
        get { return conn != IntPtr.Zero && mrs_connection_is_connected(conn); }
    }

    public bool inRoom { get; private set; }

    public ulong PlayerEntityID { get; private set; }

    public ulong UserID { get; private set; }

    public ulong CurrentChatUserID { get; set; }

    /// <summary>
    /// Round trip of the last ping in seconds, 0 until a pong arrives.
    /// </summary>
    public double Ping { get; private set; }

    private void Awake() {
        if (instance != null && instance != this) {
            Destroy(this);
            return;
        }
        instance = this;
        Voice = GetComponent<IWClientVoice>();

        Client.write_func = write_record;
        ClientReceiver.join_result = join_result;
        ClientReceiver.join_notify = join_notify;
        ClientReceiver.leave_notify = leave_notify;
        ClientReceiver.entity_remove_notify = entity_remove_notify;
        ClientReceiver.entity_update = entity_update;
        ClientReceiver.entity_position = entity_position;
        ClientReceiver.entity_holder = entity_holder;
        ClientReceiver.entity_create_result = entity_create_result;
        ClientReceiver.entity_query = entity_query;
        ClientReceiver.unicast_result = unicast_result;
        ClientReceiver.sys_msg = sys_msg;
        ClientReceiver.pong = pong;

        mrs_initialize();
    }

    private void Update() {
        mrs_update();
        if (reconnecting && reconnectAt >= 0 && Time.realtimeSinceStartup >= reconnectAt) {
            reconnectAt = -1;
            OnRecconectTry?.Invoke(reconnectTry);
            Open(lastPorts, lastHost, lastTimeout);
        }
        if (inRoom && Time.realtimeSinceStartup - lastPing > PingInterval) {
            SendPing();
        }
    }

    private void OnDestroy() {
        if (instance != this) return;
        CloseAll();
        instance = null;
        Voice = null;
    }

    /// <summary>
    /// Connects to host on every port at once; the first to connect is kept and the others are
    /// closed. When none connects, OnConnectionNotFound is called.
    /// </summary>
    public void ConnectServer(PortData[] ports, string host, uint timeout_msec) {
        reconnecting = false;
        lastPorts = ports;
        lastHost = host;
        lastTimeout = timeout_msec;
        Open(ports, host, timeout_msec);
    }

    private void Open(PortData[] ports, string host, uint timeout_msec) {
        CloseAll();
        closing = false;
        invalidRead = false;
        foreach (var p in ports) {
            var c = mrs_connect(p.type, host, p.port, timeout_msec);
            connectionList.Add(new ConnectionState { port = p, state = RealtimeConst.CONNECTION_STATE.CONNECTING, conn = c });
            mrs_set_connect_callback(c, on_connect);
            mrs_set_read_record_callback(c, on_read_record);
            mrs_set_error_callback(c, on_error);
            mrs_set_disconnect_callback(c, on_disconnect);
        }
    }

    /// <summary>
    /// Closes the connection and any attempt still connecting; OnDisConnect follows from the next
    /// update when a connection was open.
    /// </summary>
    public void Disconnect() {
        reconnecting = false;
        CloseAll();
    }

    private void CloseAll() {
        closing = true;
        foreach (var c in connectionList) {
            mrs_close(c.conn);
        }
        connectionList.Clear();
    }

    public void Join(ulong worldId, ulong userId, ulong accessKey) {
        if (!isConnect) return;
        UserID = userId;
        // The player entity carries the avatar's synced block from FULL_SYNC_SIZE up to MAX_.
        Client.send_join(conn, worldId, userId, accessKey, (ushort)MunObjSync.NearcastType.FULL_SYNC_SIZE, (ushort)MunObjSync.NearcastType.MAX_);
    }

    /// <summary>
    /// inRoom drops when the server removes our player entity.
    /// </summary>
    public void Leave(bool disconnect) {
        if (!isConnect) return;
        Client.send_leave(conn, (byte)(disconnect ? 1 : 0));
    }

    public void EntityNearcastPosition(ulong eid, Transform t, ushort offset, float pf, byte[] data, bool broadcast = false) {
        if (!inRoom) return;
        int x = 0, y = 0, z = 0;
        IW_GimmickSynchronize.ConvertNearcastPosition(t, ref x, ref y, ref z);
        Client.send_entity_nearcast_pos(conn, eid, x, y, z, offset, pf, (byte)(broadcast ? 1 : 0), data);
    }

    public void EntityNearcast(ulong eid, ushort offset, float pf, byte[] data, bool broadcast = false) {
        if (!inRoom) return;
        Client.send_entity_nearcast(conn, eid, offset, pf, (byte)(broadcast ? 1 : 0), data);
    }

    public void UserUnicast(ulong userID, ushort offset, byte[] data) {
        if (!inRoom) return;
        Client.send_user_unicast(conn, userID, offset, data);
    }

    public void SetEntityHolder(ulong eid) {
        if (!inRoom) return;
        Client.send_entity_set_holder(conn, eid);
    }

    public void ReleaseHolder(ulong eid) {
        if (!inRoom) return;
        Client.send_entity_release_holder(conn, eid);
    }

    /// <summary>
    /// The server assigns the entity id and reports it through OnEntityCreate.
    /// </summary>
    public void CreateEntity(float lifetime, int x, int y, int z, byte[] data, ushort max_len, bool logout_destroy = false) {
        if (!inRoom) return;
        Client.send_entity_create(conn, lifetime, x, y, z, data, max_len, (byte)(logout_destroy ? 1 : 0));
    }

    public void RemoveEntity(ulong eid) {
        if (!inRoom) return;
        Client.send_entity_remove(conn, eid);
    }

    /// <summary>
    /// The answer comes through OnEntityQuery.
    /// </summary>
    public void QueryEntity(ulong eid) {
        if (!inRoom) return;
        Client.send_entity_query(conn, eid);
    }

    public void QueryEntityByUUID(ulong uuid) {
        if (!inRoom) return;
        Client.send_uuid_query(conn, uuid);
    }

    /// <summary>
    /// Sends chat text to the channel; eventall sends it to every parallel world of the event.
    /// </summary>
    public void TextChat(ClientReceiver.ChannelType type, string text, byte isSendAllParallelWorld, bool eventall) {
        if (!inRoom) return;
        var data = MrsGen.UTF8.GetBytes(text);
        if (eventall) {
            Client.send_text_chat_event_all(conn, (byte)type, data);
        } else {
            Client.send_text_chat(conn, (byte)type, data, isSendAllParallelWorld);
        }
    }

    public void Whisper(ulong userID, string text) {
        if (!inRoom) return;
        Client.send_whisper(conn, userID, MrsGen.UTF8.GetBytes(text));
    }

    public void OnPersonalVoiceFail() {
        CurrentChatUserID = 0;
    }

    public void OnPersonalVoiceStop() {
        CurrentChatUserID = 0;
        Voice?.ChannelEnd(ClientReceiver.ChannelType.C_PERSONAL);
    }

    /// <summary>
    /// The nearcast area is a square around us: the larger of the x and z distances.
    /// </summary>
    public static float ComputeNearcastDistance(Vector3 a, Vector3 b) {
        return Mathf.Max(Mathf.Abs(a.x - b.x), Mathf.Abs(a.z - b.z));
    }

    /// <summary>
    /// True while the server relays other's updates to us (within FarDistance).
    /// </summary>
    public static bool InsideNearcastRange(Vector3 self, Vector3 other) {
        return ComputeNearcastDistance(self, other) < FarDistance;
    }

    public static NearcastPosition GetNearcastPosition(Vector3 self, Vector3 other) {
        var d = ComputeNearcastDistance(self, other);
        if (d < NearDistance) return NearcastPosition.Inside;
        if (d < FarDistance) return NearcastPosition.OutsideNear;
        return NearcastPosition.OutsideFar;
    }

    private void SendPing() {
        lastPing = Time.realtimeSinceStartup;
        Client.send_ping(conn, 6, lastPing);
    }

    private ConnectionState Find(IntPtr c) {
        foreach (var s in connectionList) {
            if (s.conn == c) return s;
        }
        return null;
    }

    [MonoPInvokeCallback(typeof(MrsGen.WriteRecordDelegate))]
    private static bool write_record(IntPtr connection, ushort options, ushort payload_type, byte[] payload, uint payload_len) {
        mrsWriteRecordNum++;
        mrsWriteRecordSize += payload_len;
        return mrs_write_record(connection, options, payload_type, payload, payload_len);
    }

    [MonoPInvokeCallback(typeof(MrsReadRecordCallback))]
    private static void on_read_record(IntPtr connection, IntPtr connection_data, uint seqnum, ushort options, ushort payload_type, IntPtr payload, uint payload_len) {
        mrsReadRecordNum++;
        mrsReadRecordSize += payload_len;
        Client.readRecordCallback(connection, connection_data, seqnum, options, payload_type, payload, payload_len);
    }

    [MonoPInvokeCallback(typeof(MrsConnectCallback))]
    private static void on_connect(IntPtr connection, IntPtr connection_data) {
        var self = instance;
        var s = self != null ? self.Find(connection) : null;
        if (s == null) {
            mrs_close(connection);
            return;
        }
        if (self.conn != IntPtr.Zero) {
            // Another port connected first.
            s.state = RealtimeConst.CONNECTION_STATE.FAILED;
            mrs_close(connection);
            return;
        }
        s.state = RealtimeConst.CONNECTION_STATE.SUCCEEDED;
        self.conn = connection;
        self.reconnecting = false;
        self.reconnectTry = 0;
        mrs_connection_set_readbuf_max_size(connection, 9000000);
        foreach (var other in self.connectionList) {
            if (other != s && other.state == RealtimeConst.CONNECTION_STATE.CONNECTING) {
                other.state = RealtimeConst.CONNECTION_STATE.FAILED;
                mrs_close(other.conn);
            }
        }
        OnConnect?.Invoke();
    }

    [MonoPInvokeCallback(typeof(MrsErrorCallback))]
    private static void on_error(IntPtr connection, IntPtr connection_data, MrsConnectionError status) {
        var self = instance;
        var s = self != null ? self.Find(connection) : null;
        if (s == null) return;
        if (connection == self.conn) {
            if (status == MrsConnectionError.MRS_READ_ERROR) self.invalidRead = true;
            OnError?.Invoke(status);
            return;
        }
        if (s.state != RealtimeConst.CONNECTION_STATE.CONNECTING) return;
        s.state = RealtimeConst.CONNECTION_STATE.FAILED;
        OnError?.Invoke(status);
        if (self.conn != IntPtr.Zero) return;
        foreach (var other in self.connectionList) {
            if (other.state == RealtimeConst.CONNECTION_STATE.CONNECTING) return;
        }
        // Every port failed.
        if (self.reconnecting && ++self.reconnectTry < ReconnectMax) {
            self.reconnectAt = Time.realtimeSinceStartup + ReconnectWait;
            return;
        }
        self.reconnecting = false;
        OnConnectionNotFound?.Invoke();
    }

    [MonoPInvokeCallback(typeof(MrsDisconnectCallback))]
    private static void on_disconnect(IntPtr connection, IntPtr connection_data) {
        var self = instance;
        if (self == null || connection != self.conn) return;
        bool wasInRoom = self.inRoom;
        self.conn = IntPtr.Zero;
        self.inRoom = false;
        self.PlayerEntityID = 0;
        OnDisConnect?.Invoke();
        if (self.invalidRead) {
            OnInvalidDisconnected?.Invoke();
        } else if (!self.closing && wasInRoom) {
            // Lost while in a room: connect again to the same host and ports.
            self.reconnecting = true;
            self.reconnectTry = 0;
            self.reconnectAt = Time.realtimeSinceStartup;
        }
    }

    // --- Receive -------------------------------------------------------
    private void join_result(IntPtr co, ResultCode result_code, ulong entity_id) {
        if (co != conn) return;
        if (result_code == ResultCode.RESULTCODE_SUCCESS) {
            inRoom = true;
            PlayerEntityID = entity_id;
            SendPing();
            OnJoinRoom?.Invoke();
        } else {
            UserID = 0;
            OnJoinRoomFailed?.Invoke(result_code);
        }
    }

    private void join_notify(IntPtr co, ulong user_id) {
        OnOtherJoinRoom?.Invoke(user_id);
    }

    private void leave_notify(IntPtr co, ulong user_id) {
        OnOtherDisconnected?.Invoke(user_id);
    }

    private void entity_update(IntPtr co, ulong server_eid, ushort offset, byte[] data) {
        OnEntityUpdate?.Invoke(server_eid, offset, data);
    }

    private void entity_position(IntPtr co, ulong server_eid, int x, int y, int z) {
        OnEntityPosition?.Invoke(server_eid, x, y, z);
    }

    private void entity_holder(IntPtr co, ulong server_eid, ulong holder_eid) {
        OnHolder?.Invoke(server_eid, holder_eid);
    }

    private void entity_create_result(IntPtr co, ulong server_eid, double create_time, ushort len) {
        OnEntityCreate?.Invoke(server_eid, create_time, len);
    }

    private void entity_query(IntPtr co, ulong server_eid, ulong uuid, ulong holder_eid, int et, byte[] data) {
        OnEntityQuery?.Invoke(server_eid, uuid, holder_eid, et, data);
    }

    private void unicast_result(IntPtr co, ulong from_user_id, ulong from_entity_id, ushort offset, byte[] data) {
        OnUnicastResult?.Invoke(from_user_id, from_entity_id, offset, data);
    }

    private void sys_msg(IntPtr co, ushort type, byte[] data) {
        OnSysMsg?.Invoke(type, data);
    }

    private void entity_remove_notify(IntPtr co, ulong server_eid) {
        if (inRoom && server_eid == PlayerEntityID) {
            inRoom = false;
            OnLeftRoom?.Invoke();
        }
        OnEntityRemove?.Invoke(server_eid);
    }

    private void pong(IntPtr co, float sendTime, double current_time) {
        IWTime.UpdateServerTime(current_time);
        if (co == conn) {
            Ping = Time.realtimeSinceStartup - sendTime;
        }
    }
}
