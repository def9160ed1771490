// Stand-in for the transport core of the native network middleware that the classes Mrs and Mrs3
// bind: one connection ("link") to a host and port over TCP, UDP or WebSocket that carries records.
// Socket work runs on a thread per link; what arrives is queued and handed to the owner's callbacks
// only in Pump (the middleware's update call), on the thread that calls it.
//
// Wire format (little endian), the same on every transport:
//   record = u16 payload_type, u16 options, u32 seqnum, u32 payload_len, payload bytes
// TCP: records back to back on the stream; seqnum counts the sender's records from 1.
// WS:  ws://host:port/, one record per binary message.
// UDP: one datagram = u8 flags, record [, u32 CRC-32 of all bytes before it when flags bit 0 is set].
//   Control records (payload_len 0): 0xFFF0 connect (client, repeated every 250 ms until answered),
//   0xFFF1 accept (server), 0xFFF2 ack (seqnum = the record acknowledged), 0xFFF3 close.
//   A record sent without the UNRELIABLE option (2) gets a seqnum from 1 up: the receiver acks it and
//   delivers such records in seqnum order; the sender repeats it every 100 ms until acked.
//   A record with UNRELIABLE carries seqnum 0 and is delivered as it comes, never acked or repeated.
// TCP_AND_UDP: a TCP link plus a UDP socket bound to the TCP socket's local address and port that
//   sends to the same host and port: records with UNRELIABLE go over it as single datagrams
//   (seqnum 0); the server knows the link by the datagram's source, the TCP peer's address.
//   Datagrams the server sends to that address are delivered as records of the link.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading;

namespace MrsCore
{
    internal enum LinkKind { Tcp, Udp, Ws, TcpAndUdp }

    internal enum LinkError { ConnectFailed, ConnectTimeout, ReadFailed, WriteFailed, PeerLimit }

    internal sealed class Link
    {
        public const ushort Unreliable = 2;
        const ushort TypeConnect = 0xFFF0, TypeAccept = 0xFFF1, TypeAck = 0xFFF2, TypeClose = 0xFFF3;
        const int HeaderSize = 12;
        const int ResendMs = 100, MaxTries = 50;

        public readonly long Id;
        readonly LinkKind kind;
        readonly string host;
        readonly int port;
        readonly int timeoutMs;

        public int ReadBufMax = 16 * 1024 * 1024;
        public int SendQueueMax = 4096;
        public bool Crc32;
        public int SocketBufferSize;

        public Action Connected, Disconnected;
        public Action<LinkError> Error;
        public Action<uint, ushort, ushort, byte[]> Record;

        enum Ev { Connected, Record, Error, Disconnected }

        sealed class Event
        {
            public Ev Kind;
            public LinkError Error;
            public uint Seq;
            public ushort Options, Type;
            public byte[] Data;
        }

        sealed class Pending
        {
            public byte[] Datagram;
            public DateTime SentAt;
            public int Tries;
        }

        readonly Queue<Event> events = new Queue<Event>();
        readonly Dictionary<uint, Pending> unacked = new Dictionary<uint, Pending>();
        readonly SortedDictionary<uint, Event> early = new SortedDictionary<uint, Event>();
        readonly object stateLock = new object();
        readonly object sendLock = new object();
        uint sendSeq, nextRecvSeq = 1;

        // 0 connecting, 1 open, 2 closed
        volatile int state;
        TcpClient tcp;
        Stream stream;
        UdpClient udp;
        ClientWebSocket ws;

        public Link(long id, LinkKind kind, string host, int port, int timeoutMs)
        {
            Id = id;
            this.kind = kind;
            this.host = host;
            this.port = port;
            this.timeoutMs = timeoutMs;
        }

        public bool IsOpen { get { return state == 1; } }

        /// <summary>Closed and every queued event handed out: the owner may forget the link.</summary>
        public bool Finished { get { lock (events) return state == 2 && events.Count == 0; } }

        public void Start()
        {
            new Thread(Run) { IsBackground = true, Name = "mrs link " + Id }.Start();
        }

        /// <summary>Ends a link that never starts, reporting why.</summary>
        public void Refuse(LinkError error)
        {
            state = 2;
            Push(new Event { Kind = Ev.Error, Error = error });
        }

        /// <summary>&gt; 0 when len bytes can be sent now, 0 while connecting or the send queue is full, &lt; 0 when closed.</summary>
        public int Writable(int len)
        {
            if (state == 2) return -1;
            if (state == 0) return 0;
            lock (unacked) return unacked.Count < SendQueueMax && len <= ReadBufMax ? 1 : 0;
        }

        public bool Send(ushort options, ushort type, byte[] payload, uint len)
        {
            if (state != 1 || len > (payload == null ? 0 : payload.Length)) return false;
            bool datagram = kind == LinkKind.Udp || (kind == LinkKind.TcpAndUdp && udp != null && (options & Unreliable) != 0);
            try
            {
                lock (sendLock)
                {
                    if (!datagram)
                    {
                        var f = Frame(0, type, options, ++sendSeq, payload, len);
                        if (kind == LinkKind.Ws)
                            ws.SendAsync(new ArraySegment<byte>(f), WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
                        else
                            stream.Write(f, 0, f.Length);
                        return true;
                    }
                    uint seq = 0;
                    if (kind == LinkKind.Udp && (options & Unreliable) == 0)
                    {
                        lock (unacked)
                        {
                            if (unacked.Count >= SendQueueMax) return false;
                            seq = ++sendSeq;
                        }
                    }
                    var d = Datagram(type, options, seq, payload, len);
                    if (seq != 0) lock (unacked) unacked[seq] = new Pending { Datagram = d, SentAt = DateTime.UtcNow };
                    try { udp.Send(d, d.Length); }
                    catch (SocketException) { return seq != 0; }
                    return true;
                }
            }
            catch (Exception)
            {
                Fail(LinkError.WriteFailed);
                return false;
            }
        }

        public void Close()
        {
            bool wasOpen;
            lock (stateLock)
            {
                if (state == 2) return;
                wasOpen = state == 1;
                if (wasOpen && kind == LinkKind.Udp) SendControl(TypeClose, 0);
                state = 2;
            }
            CloseSockets();
            if (wasOpen) Push(new Event { Kind = Ev.Disconnected });
        }

        /// <summary>Hands queued events to the callbacks, on the calling thread.</summary>
        public void Pump()
        {
            while (true)
            {
                Event e;
                lock (events)
                {
                    if (events.Count == 0) return;
                    e = events.Dequeue();
                }
                switch (e.Kind)
                {
                    case Ev.Connected: Connected?.Invoke(); break;
                    case Ev.Record: Record?.Invoke(e.Seq, e.Options, e.Type, e.Data); break;
                    case Ev.Error: Error?.Invoke(e.Error); break;
                    case Ev.Disconnected: Disconnected?.Invoke(); break;
                }
            }
        }

        void Run()
        {
            try
            {
                if (kind == LinkKind.Udp) RunUdp();
                else if (kind == LinkKind.Ws) RunWs();
                else RunTcp();
            }
            catch (Exception) when (state == 2) { }
            catch (Exception)
            {
                Fail(state == 0 ? LinkError.ConnectFailed : LinkError.ReadFailed);
            }
        }

        void RunTcp()
        {
            tcp = new TcpClient { NoDelay = true };
            if (SocketBufferSize > 0) tcp.SendBufferSize = tcp.ReceiveBufferSize = SocketBufferSize;
            var ar = tcp.BeginConnect(host, port, null, null);
            if (!ar.AsyncWaitHandle.WaitOne(timeoutMs))
            {
                Fail(LinkError.ConnectTimeout);
                return;
            }
            tcp.EndConnect(ar);
            stream = tcp.GetStream();
            if (kind == LinkKind.TcpAndUdp) OpenSideUdp();
            Open();
            var head = new byte[HeaderSize];
            while (true)
            {
                if (!ReadFull(head, HeaderSize)) break;
                uint len = U32(head, 8);
                if (len > ReadBufMax)
                {
                    Fail(LinkError.ReadFailed);
                    return;
                }
                var data = new byte[len];
                if (!ReadFull(data, (int)len)) break;
                Deliver(U32(head, 4), U16(head, 2), U16(head, 0), data);
            }
            PeerClosed();
        }

        bool ReadFull(byte[] buf, int len)
        {
            for (int got = 0; got < len;)
            {
                int n = stream.Read(buf, got, len - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }

        void OpenSideUdp()
        {
            try
            {
                var local = (IPEndPoint)tcp.Client.LocalEndPoint;
                udp = new UdpClient(new IPEndPoint(local.Address, local.Port));
                udp.Connect((IPEndPoint)tcp.Client.RemoteEndPoint);
            }
            catch (SocketException)
            {
                udp = null;
                return;
            }
            new Thread(() =>
            {
                while (state != 2)
                {
                    try
                    {
                        IPEndPoint from = null;
                        byte[] d = udp.Receive(ref from);
                        if (Unwrap(d, out ushort type, out ushort options, out uint seq, out byte[] payload) && type < TypeConnect)
                            Deliver(seq, options, type, payload);
                    }
                    catch (SocketException) { }
                    catch (ObjectDisposedException) { return; }
                }
            }) { IsBackground = true }.Start();
        }

        void RunUdp()
        {
            udp = new UdpClient();
            if (SocketBufferSize > 0) udp.Client.ReceiveBufferSize = udp.Client.SendBufferSize = SocketBufferSize;
            udp.Connect(host, port);
            udp.Client.ReceiveTimeout = ResendMs;
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            var lastConnect = DateTime.MinValue;
            while (state != 2)
            {
                var now = DateTime.UtcNow;
                if (state == 0)
                {
                    if (now > deadline)
                    {
                        Fail(LinkError.ConnectTimeout);
                        return;
                    }
                    if ((now - lastConnect).TotalMilliseconds >= 250)
                    {
                        SendControl(TypeConnect, 0);
                        lastConnect = now;
                    }
                }
                else if (!Resend(now))
                {
                    Fail(LinkError.WriteFailed);
                    return;
                }
                byte[] d;
                try
                {
                    IPEndPoint from = null;
                    d = udp.Receive(ref from);
                }
                catch (SocketException)
                {
                    continue;
                }
                OnDatagram(d);
            }
        }

        bool Resend(DateTime now)
        {
            lock (unacked)
            {
                foreach (var p in unacked.Values)
                {
                    if ((now - p.SentAt).TotalMilliseconds < ResendMs) continue;
                    if (++p.Tries > MaxTries) return false;
                    p.SentAt = now;
                    try { udp.Send(p.Datagram, p.Datagram.Length); }
                    catch (SocketException) { }
                }
            }
            return true;
        }

        void OnDatagram(byte[] d)
        {
            if (!Unwrap(d, out ushort type, out ushort options, out uint seq, out byte[] payload)) return;
            switch (type)
            {
                case TypeAccept:
                    if (state == 0) Open();
                    return;
                case TypeAck:
                    lock (unacked) unacked.Remove(seq);
                    return;
                case TypeClose:
                    PeerClosed();
                    return;
                case TypeConnect:
                    return;
            }
            if (state != 1) return;
            if (seq == 0)
            {
                Deliver(seq, options, type, payload);
                return;
            }
            SendControl(TypeAck, seq);
            lock (events)
            {
                if (seq < nextRecvSeq || early.ContainsKey(seq)) return;
                early[seq] = new Event { Kind = Ev.Record, Seq = seq, Options = options, Type = type, Data = payload };
                while (early.TryGetValue(nextRecvSeq, out var e))
                {
                    early.Remove(nextRecvSeq++);
                    events.Enqueue(e);
                }
            }
        }

        void RunWs()
        {
            ws = new ClientWebSocket();
            using (var cts = new CancellationTokenSource(timeoutMs))
            {
                try
                {
                    ws.ConnectAsync(new Uri("ws://" + host + ":" + port + "/"), cts.Token).Wait();
                }
                catch (AggregateException)
                {
                    Fail(cts.IsCancellationRequested ? LinkError.ConnectTimeout : LinkError.ConnectFailed);
                    return;
                }
            }
            Open();
            var buf = new byte[64 * 1024];
            var msg = new MemoryStream();
            while (true)
            {
                var r = ws.ReceiveAsync(new ArraySegment<byte>(buf), CancellationToken.None).Result;
                if (r.MessageType == WebSocketMessageType.Close) break;
                msg.Write(buf, 0, r.Count);
                if (msg.Length > (long)ReadBufMax + HeaderSize)
                {
                    Fail(LinkError.ReadFailed);
                    return;
                }
                if (!r.EndOfMessage) continue;
                var m = msg.ToArray();
                msg.SetLength(0);
                if (m.Length < HeaderSize || U32(m, 8) != m.Length - HeaderSize)
                {
                    Fail(LinkError.ReadFailed);
                    return;
                }
                var data = new byte[m.Length - HeaderSize];
                Buffer.BlockCopy(m, HeaderSize, data, 0, data.Length);
                Deliver(U32(m, 4), U16(m, 2), U16(m, 0), data);
            }
            PeerClosed();
        }

        void Open()
        {
            lock (stateLock)
            {
                if (state != 0) return;
                state = 1;
            }
            Push(new Event { Kind = Ev.Connected });
        }

        void Deliver(uint seq, ushort options, ushort type, byte[] data)
        {
            Push(new Event { Kind = Ev.Record, Seq = seq, Options = options, Type = type, Data = data });
        }

        void Fail(LinkError error)
        {
            bool wasOpen;
            lock (stateLock)
            {
                if (state == 2) return;
                wasOpen = state == 1;
                // The events go in before the link is marked finished, so the pump cannot drop it first.
                Push(new Event { Kind = Ev.Error, Error = error });
                if (wasOpen) Push(new Event { Kind = Ev.Disconnected });
                state = 2;
            }
            CloseSockets();
        }

        void PeerClosed()
        {
            bool wasOpen;
            lock (stateLock)
            {
                if (state == 2) return;
                wasOpen = state == 1;
                Push(wasOpen ? new Event { Kind = Ev.Disconnected } : new Event { Kind = Ev.Error, Error = LinkError.ConnectFailed });
                state = 2;
            }
            CloseSockets();
        }

        void Push(Event e)
        {
            lock (events) events.Enqueue(e);
        }

        void CloseSockets()
        {
            try { stream?.Close(); } catch (Exception) { }
            try { tcp?.Close(); } catch (Exception) { }
            try { udp?.Close(); } catch (Exception) { }
            try { ws?.Abort(); } catch (Exception) { }
        }

        void SendControl(ushort type, uint seq)
        {
            var d = Datagram(type, 0, seq, null, 0);
            try { udp.Send(d, d.Length); }
            catch (Exception) { }
        }

        byte[] Datagram(ushort type, ushort options, uint seq, byte[] payload, uint len)
        {
            var d = Frame(1, type, options, seq, payload, len, Crc32 ? 4 : 0);
            if (Crc32)
            {
                d[0] = 1;
                Put32(d, d.Length - 4, Crc(d, d.Length - 4));
            }
            return d;
        }

        static byte[] Frame(int at, ushort type, ushort options, uint seq, byte[] payload, uint len, int tail = 0)
        {
            var f = new byte[at + HeaderSize + len + tail];
            f[at] = (byte)type;
            f[at + 1] = (byte)(type >> 8);
            f[at + 2] = (byte)options;
            f[at + 3] = (byte)(options >> 8);
            Put32(f, at + 4, seq);
            Put32(f, at + 8, len);
            if (len > 0) Buffer.BlockCopy(payload, 0, f, at + HeaderSize, (int)len);
            return f;
        }

        static bool Unwrap(byte[] d, out ushort type, out ushort options, out uint seq, out byte[] payload)
        {
            type = options = 0;
            seq = 0;
            payload = null;
            int end = d.Length;
            if (end < 1 + HeaderSize) return false;
            if ((d[0] & 1) != 0)
            {
                end -= 4;
                if (end < 1 + HeaderSize || Crc(d, end) != U32(d, end)) return false;
            }
            type = U16(d, 1);
            options = U16(d, 3);
            seq = U32(d, 5);
            if (U32(d, 9) != end - 1 - HeaderSize) return false;
            payload = new byte[end - 1 - HeaderSize];
            Buffer.BlockCopy(d, 1 + HeaderSize, payload, 0, payload.Length);
            return true;
        }

        static ushort U16(byte[] b, int at) { return (ushort)(b[at] | b[at + 1] << 8); }

        static uint U32(byte[] b, int at) { return (uint)(b[at] | b[at + 1] << 8 | b[at + 2] << 16 | b[at + 3] << 24); }

        static void Put32(byte[] b, int at, uint v)
        {
            b[at] = (byte)v;
            b[at + 1] = (byte)(v >> 8);
            b[at + 2] = (byte)(v >> 16);
            b[at + 3] = (byte)(v >> 24);
        }

        /// <summary>CRC-32 (the reflected 0xEDB88320 polynomial) of the first len bytes.</summary>
        static uint Crc(byte[] b, int len)
        {
            uint c = 0xFFFFFFFF;
            for (int i = 0; i < len; i++)
            {
                c ^= b[i];
                for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320 & (uint)-(int)(c & 1));
            }
            return ~c;
        }
    }

    /// <summary>The links of one middleware binding, by id, pumped together.</summary>
    internal sealed class LinkTable
    {
        static long lastId;
        readonly Dictionary<long, Link> links = new Dictionary<long, Link>();
        public int PeerLimit = int.MaxValue;

        /// <summary>A link that is started, or refused when kind is null or the peer limit is reached.</summary>
        public Link Add(LinkKind? kind, string host, int port, int timeoutMs, Action<Link> setup = null)
        {
            var link = new Link(Interlocked.Increment(ref lastId), kind ?? LinkKind.Tcp, host, port, timeoutMs);
            setup?.Invoke(link);
            bool full;
            lock (links)
            {
                full = links.Count >= PeerLimit;
                links[link.Id] = link;
            }
            if (kind == null) link.Refuse(LinkError.ConnectFailed);
            else if (full) link.Refuse(LinkError.PeerLimit);
            else link.Start();
            return link;
        }

        public Link Get(long id)
        {
            lock (links) return links.TryGetValue(id, out var l) ? l : null;
        }

        public void Pump()
        {
            Link[] all;
            lock (links)
            {
                all = new Link[links.Count];
                links.Values.CopyTo(all, 0);
            }
            foreach (var l in all)
            {
                l.Pump();
                if (l.Finished) lock (links) links.Remove(l.Id);
            }
        }

        public void CloseAll()
        {
            Link[] all;
            lock (links)
            {
                all = new Link[links.Count];
                links.Values.CopyTo(all, 0);
                links.Clear();
            }
            foreach (var l in all) l.Close();
        }
    }
}
