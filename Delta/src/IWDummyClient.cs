/*
 * Drives many simulated connections from one component. ConnectServer opens a connection, and
 * on_connect wraps it in a DummyUnit stored in the shared static map. The send methods take a unit
 * and forward the request through Client. Replies arrive through the ClientReceiver hooks wired in
 * Awake. Each hook looks its unit up by connection handle and re-raises the event through the
 * public static delegates. Update pumps the native layer every frame and lets every unit send its
 * periodic ping. inRoom gates most sends: a successful join result sets it, and removal of the
 * unit's own player entity clears it.
 */
using System;
using System.Collections.Generic;
using AOT;
using IwSdk.Component.Gimmick;
using iw;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Network.RealTime;
using System.Linq;

public class IWDummyClient : Mrs {
    public delegate void MrsDelegate(DummyUnit unit);

    public delegate void MrsErrorDelegate(DummyUnit unit, MrsConnectionError error);

    public delegate void MrsUpdateDelegate(DummyUnit unit, ulong server_eid, ushort offset, byte[] data);

    public delegate void MrsPositionDelegate(DummyUnit unit, ulong server_eid, int x, int y, int z);

    public delegate void JoinFailDelegate(DummyUnit unit, ResultCode code);

    public delegate void OtherRoomDelegate(DummyUnit unit, ulong user_id);

    public delegate void HolderDelegate(DummyUnit unit, ulong server_eid, ulong holder_eid);

    public delegate void EntityCreateDelegate(DummyUnit unit, ulong server_eid, double create_time, ushort len);

    public delegate void EntityRemoveDelegate(DummyUnit unit, ulong server_eid);

    public static MrsDelegate OnConnect;
    public static MrsDelegate OnDisConnect;
    public static MrsDelegate OnJoinRoom;
    public static MrsDelegate OnLeftRoom;
    public static MrsErrorDelegate OnError;
    public static JoinFailDelegate OnJoinRoomFailed;
    public static OtherRoomDelegate OnOtherJoinRoom;
    public static OtherRoomDelegate OnOtherDisconnected;
    public static MrsUpdateDelegate OnEntityUpdate;
    public static MrsPositionDelegate OnEntityPosition;
    public static HolderDelegate OnHolder;
    public static EntityCreateDelegate OnEntityCreate;
    public static EntityRemoveDelegate OnEntityRemove;

    /// <summary>
    /// The map is static and keyed by native connection handle, so all instances share it. Entries
    /// are added only in on_connect and removed in on_disconnect or OnDestroy.
    /// </summary>
    private static Dictionary<IntPtr, DummyUnit> connections = new Dictionary<IntPtr, DummyUnit>();

    public static Dictionary<IntPtr, DummyUnit> Connections {
        get { return connections; }
    }

    /// <summary>
    /// Holds the player entity of whichever unit joined successfully most recently, so with several
    /// units only the last one is kept.
    /// </summary>
    public ulong ActorEntityID { get; private set; }

    /// <summary>
    /// Averages the round-trip pings of all units in seconds, counting units still at 0 before
    /// their first pong. Pings of 0.1 and 0.3 give 0.2, and with no units the result is 0.
    /// </summary>
    public static double AvgPing {
        get { return Connections.Count > 0 ? connections.Values.Select(c => c.Ping).Average() : 0; }
    }

    public static double MaxPing {
        get { return Connections.Count > 0 ? connections.Values.Select(c => c.Ping).Max() : 0; }
    }

    private void Awake() {
        // The receive hooks are bound to this instance before the native layer is initialized and
        // before any connection exists.
        Client.write_func = Mrs.mrs_write_record;
        ClientReceiver.join_result = join_result;
        ClientReceiver.join_notify = join_notify;
        ClientReceiver.leave_notify = leave_notify;
        ClientReceiver.entity_remove_notify = entity_remove_notify;
        ClientReceiver.entity_update = entity_update;
        ClientReceiver.entity_position = entity_position;
        ClientReceiver.entity_holder = entity_holder;
        ClientReceiver.entity_create_result = entity_create_result;
        ClientReceiver.pong = pong;

        mrs_initialize();

        //@format:off
        mrs_mru_set_crc32_enabled(true);
        mrs_mru_set_client_peer_limit(1000);
        mrs_mru_set_sendq_size(2048);
        //@format:on
    }

    private void Update() {
        // Pumps the native layer first, then gives every unit a chance to ping; SendPing limits
        // its own rate.
        mrs_update();
        foreach (var i in Connections.Values) {
            i.SendPing();
        }
    }

    private void OnDestroy() {
        mrs_finalize();
        connections.Clear();
    }

    public class DummyUnit {
        /// <summary>
        /// Real time of the last ping sent. Because it starts at 0, no ping goes out before 5
        /// seconds of real time have passed, not even the one from join_result.
        /// </summary>
        private double lastPing;
        /// <summary>
        /// Round-trip time in seconds taken from the latest pong; it stays 0 until one arrives.
        /// </summary>
        private double pingValue;

        public DummyUnit(IntPtr co) {
            conn = co;
        }

        public IntPtr conn { get; private set; }

        public bool isConnect {
            get { return mrs_connection_is_connected(conn); }
        }

        public bool inRoom { get; set; }

        public ulong UserID { get; set; }

        public ulong PlayerEntityID { get; set; }

        public double Ping {
            get => pingValue;
        }

        public MunObjSync Sync { get; set; }
        
        /// <summary>
        /// Sends at most one ping every 5 seconds, and only while in a room. The current real time
        /// goes with it, and the pong later hands that value back as sendTime.
        /// </summary>
        public void SendPing() {
            var c = Time.realtimeSinceStartup;
            if (inRoom && c - lastPing > 5)  {
                Client.send_ping(conn, 6, c);
                lastPing = c;
            }
        }

        /// <summary>
        /// Ping is the current real time minus the echoed send time. A ping sent at 12.0 and
        /// answered at 12.08 gives 0.08 seconds; current_time is not used here.
        /// </summary>
        public void RecievePong(float sendTime, double current_time) {
            pingValue = Time.realtimeSinceStartup - sendTime;
        }
    }

    public void ConnectServer(MrsConnectionType type, string addr, ushort port, uint timeout_msec) {
        // No unit exists yet. It is created in on_connect, and callers receive it through
        // OnConnect rather than from this method.
        var c = mrs_connect(type, addr, port, timeout_msec);
        mrs_set_connect_callback(c, on_connect);
        mrs_set_read_record_callback(c, Client.readRecordCallback);
        mrs_set_error_callback(c, on_error);
        mrs_set_disconnect_callback(c, on_disconnect);
    }

    public void Disconnect(DummyUnit unit) {
        if (unit != null) {
            mrs_close(unit.conn);
        }
    }

    [MonoPInvokeCallback(typeof(MrsConnectCallback))]
    private static void on_connect(IntPtr connection, IntPtr connection_data) {
        mrs_connection_set_readbuf_max_size(connection, 9000000);
        var unit = new DummyUnit(connection);
        // Dictionary.Add throws if this handle is already in the map.
        connections.Add(connection, unit);
        if (OnConnect != null) OnConnect(unit);
    }

    [MonoPInvokeCallback(typeof(MrsDisconnectCallback))]
    private static void on_disconnect(IntPtr connection, IntPtr connection_data) {
        // OnDisConnect still receives the unit before it is removed from the map; unknown handles
        // are ignored.
        if (connections.ContainsKey(connection)) {
            if (OnDisConnect != null) OnDisConnect(connections[connection]);
            connections.Remove(connection);
        }
    }

    [MonoPInvokeCallback(typeof(MrsErrorCallback))]
    private static void on_error(IntPtr connection, IntPtr connection_data, MrsConnectionError status) {
        if (connections.ContainsKey(connection))
            if (OnError != null)
                OnError(connections[connection], status);
    }

    public void Join(DummyUnit unit, ulong worldId, ulong userId, ulong accessKey, ushort sync_offset, ushort max_len) {
        if (unit != null) {
            // If the unit is already in a room, a leave is sent first. UserID is stored before the
            // request and reset to 0 by join_result if the join fails. inRoom turns true only when
            // join_result reports success.
            if (unit.inRoom) Leave(unit);
            unit.UserID = userId;
            Client.send_join(unit.conn, worldId, userId, accessKey, sync_offset, max_len);
        }
    }

    public void Leave(DummyUnit unit, bool disconnect = false) {
        if (unit != null) {
            // The disconnect flag is sent as byte 1 or 0. inRoom is not changed here.
            Client.send_leave(unit.conn, (byte) (disconnect ? 1 : 0));
        }
    }

    public void EntityNearcastPosition(DummyUnit unit, ulong eid, Transform t, ushort offset, float pf, byte[] data, bool broadcast = false) {
        if (unit != null && unit.inRoom) {
            // The transform is converted to integer coordinates before sending, and the payload
            // size is logged per offset in DummyBatchLog. Outside a room nothing is sent or
            // logged.
            int x = 0, y = 0, z = 0;
            IW_GimmickSynchronize.ConvertNearcastPosition(t, ref x, ref y, ref z);
            Client.send_entity_nearcast_pos(unit.conn, eid, x, y, z, offset, pf, (byte) (broadcast ? 1 : 0), data);
            DummyBatchLog.Instance.AddRecord(eid, offset, data.Length);
        }
    }

    public void EntityNearcast(DummyUnit unit, ulong eid, ushort offset, float pf, byte[] data, bool broadcast = false) {
        if (unit != null && unit.inRoom) {
            Client.send_entity_nearcast(unit.conn, eid, offset, pf, (byte) (broadcast ? 1 : 0), data);
            DummyBatchLog.Instance.AddRecord(eid, offset, data.Length);
        }
    }

    public void SetEntityHolder(DummyUnit unit, ulong eid) {
        if (unit != null && unit.inRoom) {
            Client.send_entity_set_holder(unit.conn, eid);
        }
    }

    public void ReleaseHolder(DummyUnit unit, ulong eid) {
        if (unit != null && unit.inRoom) {
            Client.send_entity_release_holder(unit.conn, eid);
        }
    }

    public void CreateEntity(DummyUnit unit, float lifetime, int x, int y, int z, byte[] data, ushort max_len, bool logout_destroy = false) {
        if (unit != null && unit.inRoom) {
            // The server's reply arrives in entity_create_result, carrying the new entity ID.
            // logout_destroy is sent as byte 1 or 0.
            Client.send_entity_create(unit.conn, lifetime, x, y, z, data, max_len, (byte) (logout_destroy ? 1 : 0));
        }
    }

    public void RemoveEntity(DummyUnit unit, ulong eid) {
        if (unit != null && unit.inRoom) {
            Client.send_entity_remove(unit.conn, eid);
        }
    }

    // --- Receive -------------------------------------------------------
    private void join_result(IntPtr co, ResultCode result_code, ulong entity_id) {
        // Every receive hook except pong indexes the map directly, so it relies on on_connect
        // having registered the handle. On success the unit enters the room, records its player
        // entity and tries to ping.
        var unit = connections[co];
        if (result_code == ResultCode.RESULTCODE_SUCCESS) {
            unit.inRoom = true;
            unit.PlayerEntityID = entity_id;
            ActorEntityID = entity_id;
            unit.SendPing();
            if (OnJoinRoom != null) OnJoinRoom(unit);
        } else {
            unit.UserID = 0;
            if (OnJoinRoomFailed != null) OnJoinRoomFailed(unit, result_code);
        }
    }

    private void join_notify(IntPtr co, ulong user_id) {
        var unit = connections[co];
        if (OnOtherJoinRoom != null) OnOtherJoinRoom(unit, user_id);
    }

    private void leave_notify(IntPtr co, ulong user_id) {
        var unit = connections[co];
        if (OnOtherDisconnected != null) OnOtherDisconnected(unit, user_id);
    }

    private void entity_update(IntPtr co, ulong server_eid, ushort offset, byte[] data) {
        var unit = connections[co];
        if (OnEntityUpdate != null) OnEntityUpdate(unit, server_eid, offset, data);
    }

    private void entity_position(IntPtr co, ulong server_eid, int x, int y, int z) {
        var unit = connections[co];
        if (OnEntityPosition != null) OnEntityPosition(unit, server_eid, x, y, z);
    }

    private void entity_holder(IntPtr co, ulong server_eid, ulong holder_eid) {
        var unit = connections[co];
        if (OnHolder != null) OnHolder(unit, server_eid, holder_eid);
    }

    private void entity_create_result(IntPtr co, ulong server_eid, double create_time, ushort len) {
        var unit = connections[co];
        if (OnEntityCreate != null) OnEntityCreate(unit, server_eid, create_time, len);
    }

    private void entity_remove_notify(IntPtr co, ulong server_eid) {
        var unit = connections[co];
        // Removal of the unit's own player entity means it has left the room. inRoom clears,
        // OnLeftRoom fires and the connection is closed. OnEntityRemove is raised afterwards in
        // either case.
        if (server_eid == unit.PlayerEntityID) {
            unit.inRoom = false;
            if (OnLeftRoom != null)
                OnLeftRoom(unit);
            mrs_close(co);
        }

        if (OnEntityRemove != null)  OnEntityRemove(unit, server_eid);
    }

    private void pong(IntPtr co, float sendTime, double current_time) {
        // Server time is updated from every pong, even one whose connection is no longer in the
        // map.
        IWTime.UpdateServerTime(current_time);
        if (connections.ContainsKey(co)) {
            connections[co].RecievePong(sendTime, current_time);
        }
    }

    private void OnApplicationQuit() {
        // On quit, every unit sends a leave with the disconnect flag set.
        foreach (var i in connections.Values) {
            Leave(i, true);
        }
    }
}
