// Stand-in for the C# binding "Mrs" of the native network middleware used by the realtime client
// (IWDummyClient, ClientReceiver, IWClientVoice derive from it): connections by IntPtr handle,
// records with options and payload type, callbacks run from mrs_update. The work is done by
// MrsCore.Link (see MrsLink.cs for the wire format).
using System;
using System.Runtime.InteropServices;
using MrsCore;
using UnityEngine;

public class Mrs : MonoBehaviour
{
    public enum MrsConnectionType
    {
        MRS_CONNECTION_TYPE_NONE,
        MRS_CONNECTION_TYPE_TCP,
        MRS_CONNECTION_TYPE_UDP,
        MRS_CONNECTION_TYPE_WS,
        MRS_CONNECTION_TYPE_TCP_AND_UDP,
    }

    public enum MrsConnectionError
    {
        MRS_CONNECT_ERROR,
        MRS_CONNECT_TIMEOUT,
        MRS_READ_ERROR,
        MRS_WRITE_ERROR,
        MRS_PEER_LIMIT,
    }

    public delegate void MrsConnectCallback(IntPtr connection, IntPtr connection_data);

    public delegate void MrsDisconnectCallback(IntPtr connection, IntPtr connection_data);

    public delegate void MrsErrorCallback(IntPtr connection, IntPtr connection_data, MrsConnectionError status);

    public delegate void MrsReadRecordCallback(IntPtr connection, IntPtr connection_data, uint seqnum, ushort options, ushort payload_type, IntPtr payload, uint payload_len);

    static readonly LinkTable links = new LinkTable();
    static bool crc32Enabled;
    static int sendqSize = 4096;

    public static bool mrs_initialize()
    {
        return true;
    }

    /// <summary>Runs the callbacks of everything that happened on every connection since the last call.</summary>
    public static void mrs_update()
    {
        links.Pump();
    }

    public static void mrs_finalize()
    {
        links.CloseAll();
    }

    /// <summary>UDP datagrams carry and check a CRC-32.</summary>
    public static void mrs_mru_set_crc32_enabled(bool enabled)
    {
        crc32Enabled = enabled;
    }

    /// <summary>Connections beyond this count fail with MRS_PEER_LIMIT.</summary>
    public static void mrs_mru_set_client_peer_limit(int limit)
    {
        links.PeerLimit = limit;
    }

    /// <summary>Reliable UDP records waiting for their ack, per connection; a full queue refuses writes.</summary>
    public static void mrs_mru_set_sendq_size(int size)
    {
        sendqSize = size;
    }

    public static IntPtr mrs_connect(MrsConnectionType type, string addr, ushort port, uint timeout_msec)
    {
        LinkKind? kind = null;
        switch (type)
        {
            case MrsConnectionType.MRS_CONNECTION_TYPE_TCP: kind = LinkKind.Tcp; break;
            case MrsConnectionType.MRS_CONNECTION_TYPE_UDP: kind = LinkKind.Udp; break;
            case MrsConnectionType.MRS_CONNECTION_TYPE_WS: kind = LinkKind.Ws; break;
            case MrsConnectionType.MRS_CONNECTION_TYPE_TCP_AND_UDP: kind = LinkKind.TcpAndUdp; break;
        }
        var link = links.Add(kind, addr, port, (int)Math.Min(timeout_msec, int.MaxValue), l =>
        {
            l.Crc32 = crc32Enabled;
            l.SendQueueMax = sendqSize;
        });
        return new IntPtr(link.Id);
    }

    public static void mrs_set_connect_callback(IntPtr connection, MrsConnectCallback callback)
    {
        var link = links.Get(connection.ToInt64());
        if (link != null) link.Connected = () => callback(connection, IntPtr.Zero);
    }

    public static void mrs_set_disconnect_callback(IntPtr connection, MrsDisconnectCallback callback)
    {
        var link = links.Get(connection.ToInt64());
        if (link != null) link.Disconnected = () => callback(connection, IntPtr.Zero);
    }

    public static void mrs_set_error_callback(IntPtr connection, MrsErrorCallback callback)
    {
        var link = links.Get(connection.ToInt64());
        if (link != null) link.Error = e => callback(connection, IntPtr.Zero, (MrsConnectionError)e);
    }

    /// <summary>The payload is pinned for the callback only.</summary>
    public static void mrs_set_read_record_callback(IntPtr connection, MrsReadRecordCallback callback)
    {
        var link = links.Get(connection.ToInt64());
        if (link == null) return;
        link.Record = (seq, options, type, data) =>
        {
            if (data.Length == 0)
            {
                callback(connection, IntPtr.Zero, seq, options, type, IntPtr.Zero, 0);
                return;
            }
            var pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                callback(connection, IntPtr.Zero, seq, options, type, pin.AddrOfPinnedObject(), (uint)data.Length);
            }
            finally
            {
                pin.Free();
            }
        };
    }

    /// <summary>Sends payload[0..payload_len) as one record; false when the connection is not open or cannot take it.</summary>
    public static bool mrs_write_record(IntPtr connection, ushort options, ushort payload_type, byte[] payload, uint payload_len)
    {
        var link = links.Get(connection.ToInt64());
        return link != null && link.Send(options, payload_type, payload, payload_len);
    }

    /// <summary>Closes the connection; its disconnect callback runs from the next mrs_update when it was connected.</summary>
    public static void mrs_close(IntPtr connection)
    {
        links.Get(connection.ToInt64())?.Close();
    }

    public static bool mrs_connection_is_connected(IntPtr connection)
    {
        var link = links.Get(connection.ToInt64());
        return link != null && link.IsOpen;
    }

    /// <summary>A record longer than size bytes ends the connection with MRS_READ_ERROR.</summary>
    public static void mrs_connection_set_readbuf_max_size(IntPtr connection, int size)
    {
        var link = links.Get(connection.ToInt64());
        if (link != null) link.ReadBufMax = size;
    }
}
