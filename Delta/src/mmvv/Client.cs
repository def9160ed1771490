using System;
using System.Runtime.InteropServices;

namespace mmvv
{
    /// <summary>
    /// Packs the voice engine's requests into records for send_func and unpacks the voice server's
    /// records for ClientReceiver. Fields are little endian (MrsGen); a byte array is a u32 length
    /// and its bytes; a ResultCode is 4 bytes.
    ///
    /// Client to server (payload type: fields):
    ///   1 ping: u32 seq, u64 ts_ms, u32 last_rtt_ms
    ///   2 join: bytes room_id, bytes app_user_id, u32 app_user_int_id, u8 flags, bytes app_data
    ///   3 leave: -
    ///   4 config: bytes text ("name value")
    ///   5 set_app_data: bytes app_data
    ///   6 nearcast, 7 echoback, 8 othercast: u16 seqnum, u16 seqnum_sub, u16 video_width,
    ///     u16 video_height, bytes data (nearcast sends width and height 0)
    ///   9 request_user_list: -
    ///   10 get_mic, 11 put_mic: u8 index
    ///   12 request_mic_holder_list: -
    ///   13 block_user_uid: u32 user_id
    ///   14 block_user_app_id: bytes app_user_id
    ///   21 update_position: i32 x, i32 y, i32 z (10 cm units)
    /// Server to client:
    ///   32 pong: u32 seq, u64 ts_ms
    ///   33 join_result: u32 user_id, ResultCode result
    ///   34 cast: u32 sender_user_id, u32 sender_app_int_id, i16 mag10cm, u16 seqnum,
    ///      u16 seqnum_sub, u16 video_width, u16 video_height, u8 options, bytes data
    ///   35 position_changed: u32 user_id, u32 app_int_id, i32 x, i32 y, i32 z
    ///   36 mic_holder_list: u32 count, then per holder u32 user_id, bytes app_user_id
    ///   37 count_result: bytes app_uid, u32 member_num
    ///   38 user_joined, 40 user_list_entry, 41 app_data_updated: u32 user_id, bytes app_user_id,
    ///      u32 app_int_id, bytes app_data
    ///   39 user_left: u32 user_id, bytes app_user_id, u32 app_int_id
    ///   42 nearcast_circle_change: u32 circle, u32 ratio (thousandths)
    /// </summary>
    public class Client
    {
        /// <summary>
        /// Transport hook every send_ method calls with (connection, options, payload type,
        /// buffer, used length). It must be assigned before any send_ call.
        /// </summary>
        public static Mrs3.MrsSendRecordFunction send_func;

        /// <summary>
        /// Reads fields in order; once a field does not fit, ok turns false and every later read
        /// gives a default.
        /// </summary>
        class Reader
        {
            readonly byte[] buf;
            uint ofs;
            public bool ok = true;

            public Reader(byte[] buf) { this.buf = buf; }

            bool Take(uint n)
            {
                if (!ok || n > buf.Length - ofs) { ok = false; return false; }
                return true;
            }

            public byte U8() { if (!Take(1)) return 0; var v = MrsGen.get_u8(buf, ofs); ofs += 1; return v; }
            public ushort U16() { if (!Take(2)) return 0; var v = MrsGen.get_u16(buf, ofs); ofs += 2; return v; }
            public short I16() { return (short)U16(); }
            public uint U32() { if (!Take(4)) return 0; var v = MrsGen.get_u32(buf, ofs); ofs += 4; return v; }
            public int I32() { return (int)U32(); }
            public ulong U64() { if (!Take(8)) return 0; var v = MrsGen.get_u64(buf, ofs); ofs += 8; return v; }

            public byte[] Bytes()
            {
                uint len = U32();
                if (!Take(len)) return null;
                var v = new byte[len];
                Buffer.BlockCopy(buf, (int)ofs, v, 0, (int)len);
                ofs += len;
                return v;
            }
        }

        /// <summary>
        /// Writes fields into a buffer that grows as needed.
        /// </summary>
        class Writer
        {
            public byte[] buf = new byte[64];
            public uint len;

            void Room(int n)
            {
                if (len + n <= buf.Length) return;
                Array.Resize(ref buf, Math.Max(buf.Length * 2, (int)len + n));
            }

            public Writer U8(byte v) { Room(1); MrsGen.set_u8(buf, len, v); len += 1; return this; }
            public Writer U16(ushort v) { Room(2); MrsGen.set_u16(buf, len, v); len += 2; return this; }
            public Writer U32(uint v) { Room(4); MrsGen.set_u32(buf, len, v); len += 4; return this; }
            public Writer I32(int v) { return U32((uint)v); }
            public Writer U64(ulong v) { Room(8); MrsGen.set_u64(buf, len, v); len += 8; return this; }

            public Writer Bytes(byte[] v)
            {
                int n = v == null ? 0 : v.Length;
                U32((uint)n);
                Room(n);
                if (n > 0) Buffer.BlockCopy(v, 0, buf, (int)len, n);
                len += (uint)n;
                return this;
            }
        }

        static bool Send(long conn, ushort payload_type, Writer w)
        {
            return send_func(conn, 0, payload_type, w.buf, w.len);
        }

        [AOT.MonoPInvokeCallback(typeof(Mrs3.MrsReadRecordCallback))]
        public static void readRecordCallback(long conn, byte optbits, ushort payload_type, IntPtr payload, uint payload_len)
        {
            var data = new byte[payload_len];
            if (payload != IntPtr.Zero && payload_len > 0)
            {
                Marshal.Copy(payload, data, 0, (int)payload_len);
            }
            var r = new Reader(data);
            // A record whose fields do not fit is dropped without calling its handler.
            switch (payload_type)
            {
                case 32:
                {
                    uint seq = r.U32();
                    ulong ts = r.U64();
                    if (r.ok) ClientReceiver.recv_pong(conn, seq, ts);
                    break;
                }
                case 33:
                {
                    uint userId = r.U32();
                    var result = (ResultCode)r.I32();
                    if (r.ok) ClientReceiver.recv_join_result(conn, userId, result);
                    break;
                }
                case 34:
                {
                    uint sender = r.U32();
                    uint senderIntId = r.U32();
                    short mag10cm = r.I16();
                    ushort seqnum = r.U16();
                    ushort seqnumSub = r.U16();
                    ushort width = r.U16();
                    ushort height = r.U16();
                    byte options = r.U8();
                    byte[] bytes = r.Bytes();
                    if (r.ok) ClientReceiver.recv_cast(conn, sender, senderIntId, mag10cm, seqnum, seqnumSub, width, height, options, bytes);
                    break;
                }
                case 35:
                {
                    uint userId = r.U32();
                    uint intId = r.U32();
                    int x = r.I32();
                    int y = r.I32();
                    int z = r.I32();
                    if (r.ok) ClientReceiver.recv_position_changed(conn, userId, intId, x, y, z);
                    break;
                }
                case 36:
                {
                    uint count = r.U32();
                    // Each holder takes at least 8 bytes.
                    if (!r.ok || count > payload_len / 8) return;
                    var holders = new MicHolder[count];
                    for (uint i = 0; i < count; i++)
                    {
                        holders[i] = new MicHolder { user_id = r.U32(), app_user_id = r.Bytes() };
                    }
                    if (r.ok) ClientReceiver.recv_mic_holder_list(conn, holders);
                    break;
                }
                case 37:
                {
                    byte[] appUid = r.Bytes();
                    uint num = r.U32();
                    if (r.ok) ClientReceiver.recv_count_result(conn, appUid, num);
                    break;
                }
                case 38:
                case 40:
                case 41:
                {
                    uint userId = r.U32();
                    byte[] appUserId = r.Bytes();
                    uint intId = r.U32();
                    byte[] appData = r.Bytes();
                    if (!r.ok) return;
                    if (payload_type == 38) ClientReceiver.recv_user_joined(conn, userId, appUserId, intId, appData);
                    else if (payload_type == 40) ClientReceiver.recv_user_list_entry(conn, userId, appUserId, intId, appData);
                    else ClientReceiver.recv_app_data_updated(conn, userId, appUserId, intId, appData);
                    break;
                }
                case 39:
                {
                    uint userId = r.U32();
                    byte[] appUserId = r.Bytes();
                    uint intId = r.U32();
                    if (r.ok) ClientReceiver.recv_user_left(conn, userId, appUserId, intId);
                    break;
                }
                case 42:
                {
                    uint circle = r.U32();
                    uint ratio = r.U32();
                    if (r.ok) ClientReceiver.recv_nearcast_circle_change(conn, circle, ratio);
                    break;
                }
                default:
                    Console.WriteLine("invalid payload_type:{0:d}", payload_type);
                    break;
            }
        }

        public static bool send_ping(long conn, uint seq, ulong ts, uint last_rtt_ms)
        {
            return Send(conn, 1, new Writer().U32(seq).U64(ts).U32(last_rtt_ms));
        }

        public static bool send_join(long conn, byte[] room_id, byte[] app_user_id, uint app_user_int_id, byte flags, byte[] app_data)
        {
            return Send(conn, 2, new Writer().Bytes(room_id).Bytes(app_user_id).U32(app_user_int_id).U8(flags).Bytes(app_data));
        }

        public static bool send_leave(long conn)
        {
            return Send(conn, 3, new Writer());
        }

        public static bool send_config(long conn, byte[] config)
        {
            return Send(conn, 4, new Writer().Bytes(config));
        }

        public static bool send_set_app_data(long conn, byte[] app_data)
        {
            return Send(conn, 5, new Writer().Bytes(app_data));
        }

        public static bool send_nearcast(long conn, ushort seqnum, ushort seqnum_sub, byte[] data)
        {
            return Send(conn, 6, Cast(seqnum, seqnum_sub, 0, 0, data));
        }

        public static bool send_echoback(long conn, ushort seqnum, ushort seqnum_sub, ushort video_width, ushort video_height, byte[] data)
        {
            return Send(conn, 7, Cast(seqnum, seqnum_sub, video_width, video_height, data));
        }

        public static bool send_othercast(long conn, ushort seqnum, ushort seqnum_sub, ushort video_width, ushort video_height, byte[] data)
        {
            return Send(conn, 8, Cast(seqnum, seqnum_sub, video_width, video_height, data));
        }

        static Writer Cast(ushort seqnum, ushort seqnum_sub, ushort video_width, ushort video_height, byte[] data)
        {
            return new Writer().U16(seqnum).U16(seqnum_sub).U16(video_width).U16(video_height).Bytes(data);
        }

        public static bool send_request_user_list(long conn)
        {
            return Send(conn, 9, new Writer());
        }

        public static bool send_get_mic(long conn, byte index)
        {
            return Send(conn, 10, new Writer().U8(index));
        }

        public static bool send_put_mic(long conn, byte index)
        {
            return Send(conn, 11, new Writer().U8(index));
        }

        public static bool send_request_mic_holder_list(long conn)
        {
            return Send(conn, 12, new Writer());
        }

        public static bool send_block_user_uid(long conn, uint user_id)
        {
            return Send(conn, 13, new Writer().U32(user_id));
        }

        public static bool send_block_user_app_id(long conn, byte[] app_user_id)
        {
            return Send(conn, 14, new Writer().Bytes(app_user_id));
        }

        public static bool send_update_position(long conn, int x, int y, int z)
        {
            return Send(conn, 21, new Writer().I32(x).I32(y).I32(z));
        }
    }
}
