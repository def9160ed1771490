// Stand-in for the C# binding "Mrs3" of the native network middleware used by the voice/video
// engine (mmvv.MMVVEngine): contexts, connections by long id over TCP, WebSocket or reliable UDP
// ("MRU"), records with option bits and payload type, callbacks run from mrs_update. The work is
// done by MrsCore.Link (see MrsLink.cs for the wire format).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MrsCore;

public static class Mrs3
{
    public enum MrsConnectionType
    {
        NONE,
        TCP,
        WS,
        MRU,
    }

    public enum MrsErrorCode
    {
        CONNECT_FAILED,
        CONNECT_TIMEOUT,
        READ_FAILED,
        WRITE_FAILED,
        PEER_LIMIT,
    }

    public delegate void MrsConnectCallback(long conn);

    public delegate void MrsDisconnectCallback(long conn);

    public delegate void MrsErrorCallback(long conn, MrsErrorCode code);

    public delegate void MrsReadRecordCallback(long conn, byte options, ushort payload_type, IntPtr payload, uint payload_len);

    public delegate bool MrsSendRecordFunction(long conn, byte options, ushort payload_type, byte[] payload, uint payload_len);

    static readonly Dictionary<long, LinkTable> contexts = new Dictionary<long, LinkTable>();
    static long lastContext;

    public static bool mrs_initialize()
    {
        return true;
    }

    /// <summary>A context holding at most max_connections connections (0: no limit).</summary>
    public static long mrs_context_create(int max_connections, int flags)
    {
        lock (contexts)
        {
            var table = new LinkTable();
            if (max_connections > 0) table.PeerLimit = max_connections;
            contexts[++lastContext] = table;
            return lastContext;
        }
    }

    /// <summary>Runs the callbacks of everything that happened on every connection since the last call.</summary>
    public static void mrs_update()
    {
        foreach (var table in Tables()) table.Pump();
    }

    public static void mrs_finalize()
    {
        foreach (var table in Tables()) table.CloseAll();
        lock (contexts) contexts.Clear();
    }

    /// <summary>Starts a connection (-1 for an unknown context); the socket buffers are sized from send_buf_size and recv_buf_size, and a record longer than recv_buf_size ends it.</summary>
    public static long mrs_connect(long context, int type, string addr, ushort port, int timeout_msec, int send_buf_size, int recv_buf_size)
    {
        LinkTable table;
        lock (contexts)
        {
            if (!contexts.TryGetValue(context, out table)) return -1;
        }
        LinkKind? kind = null;
        switch ((MrsConnectionType)type)
        {
            case MrsConnectionType.TCP: kind = LinkKind.Tcp; break;
            case MrsConnectionType.WS: kind = LinkKind.Ws; break;
            case MrsConnectionType.MRU: kind = LinkKind.Udp; break;
        }
        return table.Add(kind, addr, port, timeout_msec, l =>
        {
            l.SocketBufferSize = Math.Max(send_buf_size, recv_buf_size);
            if (recv_buf_size > 0) l.ReadBufMax = recv_buf_size;
        }).Id;
    }

    public static void mrs_set_connect_callback(long conn, MrsConnectCallback callback)
    {
        var link = Find(conn);
        if (link != null) link.Connected = () => callback(conn);
    }

    public static void mrs_set_disconnect_callback(long conn, MrsDisconnectCallback callback)
    {
        var link = Find(conn);
        if (link != null) link.Disconnected = () => callback(conn);
    }

    public static void mrs_set_error_callback(long conn, MrsErrorCallback callback)
    {
        var link = Find(conn);
        if (link != null) link.Error = e => callback(conn, (MrsErrorCode)e);
    }

    /// <summary>The payload is pinned for the callback only.</summary>
    public static void mrs_set_read_record_callback(long conn, MrsReadRecordCallback callback)
    {
        var link = Find(conn);
        if (link == null) return;
        link.Record = (seq, options, type, data) =>
        {
            if (data.Length == 0)
            {
                callback(conn, (byte)options, type, IntPtr.Zero, 0);
                return;
            }
            var pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                callback(conn, (byte)options, type, pin.AddrOfPinnedObject(), (uint)data.Length);
            }
            finally
            {
                pin.Free();
            }
        };
    }

    /// <summary>&gt; 0 when len bytes can be sent now, 0 while connecting or the send queue is full, &lt; 0 for a closed or unknown connection.</summary>
    public static int mrs_connection_is_writable(long conn, int len)
    {
        var link = Find(conn);
        return link == null ? -1 : link.Writable(len);
    }

    public static bool mrs_send_record(long conn, byte options, ushort payload_type, byte[] payload, uint payload_len)
    {
        var link = Find(conn);
        return link != null && link.Send(options, payload_type, payload, payload_len);
    }

    /// <summary>Closes the connection; its disconnect callback runs from the next mrs_update when it was connected.</summary>
    public static void mrs_connection_close(long conn)
    {
        Find(conn)?.Close();
    }

    static LinkTable[] Tables()
    {
        lock (contexts)
        {
            var all = new LinkTable[contexts.Count];
            contexts.Values.CopyTo(all, 0);
            return all;
        }
    }

    static Link Find(long conn)
    {
        foreach (var table in Tables())
        {
            var link = table.Get(conn);
            if (link != null) return link;
        }
        return null;
    }
}
