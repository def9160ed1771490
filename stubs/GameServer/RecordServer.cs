// Stand-in for the game's servers: the server side of the network middleware's record links, on one
// port of 127.0.0.1 over TCP and UDP (the wire format is the one of stubs/Mrs/MrsLink.cs):
//   record = u16 payload_type, u16 options, u32 seqnum, u32 payload_len, payload bytes (little endian)
// TCP: records back to back. UDP: u8 flags, record [, u32 CRC-32 when flags bit 0 is set]; control
// records 0xFFF0 connect, 0xFFF1 accept, 0xFFF2 ack, 0xFFF3 close; records without the UNRELIABLE
// option (2) carry a seqnum, are acked, delivered in order and sent again until acked.
// A datagram from the address of a TCP peer (a TCP_AND_UDP link) is a record of that TCP peer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameServer
{
    /// <summary>What a record server hands its records and closed links to.</summary>
    public interface IRecordHandler
    {
        void OnRecord(Peer peer, ushort type, ushort options, byte[] payload);
        void OnClosed(Peer peer);
    }

    /// <summary>One client link: TCP stream or UDP session.</summary>
    public abstract class Peer
    {
        static int lastId;
        public readonly int Id = Interlocked.Increment(ref lastId);
        public readonly IPEndPoint Remote;
        protected Peer(IPEndPoint remote) { Remote = remote; }
        public abstract void Send(ushort type, byte[] payload, ushort options = 0);
        public abstract void Close();
        public override string ToString() { return Remote.ToString(); }
    }

    public sealed class RecordServer
    {
        public const ushort Unreliable = 2;
        const ushort TypeConnect = 0xFFF0, TypeAccept = 0xFFF1, TypeAck = 0xFFF2, TypeClose = 0xFFF3;
        const int HeaderSize = 12, MaxPayload = 16 * 1024 * 1024;

        readonly IRecordHandler handler;
        readonly TcpListener tcp;
        readonly UdpClient udp;
        readonly Dictionary<string, TcpPeer> tcpPeers = new Dictionary<string, TcpPeer>();
        readonly Dictionary<string, UdpPeer> udpPeers = new Dictionary<string, UdpPeer>();
        volatile bool stopped;

        public int Port { get; private set; }

        /// <summary>Listens on 127.0.0.1:port (0: a free port) for TCP, and UDP on the same port.</summary>
        public RecordServer(int port, IRecordHandler handler)
        {
            this.handler = handler;
            tcp = new TcpListener(IPAddress.Loopback, port);
            tcp.Start();
            Port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            try { udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port)); }
            catch (SocketException)
            {
                tcp.Stop();
                throw;
            }
            new Thread(AcceptLoop) { IsBackground = true, Name = "tcp " + Port }.Start();
            new Thread(UdpLoop) { IsBackground = true, Name = "udp " + Port }.Start();
            new Thread(ResendLoop) { IsBackground = true, Name = "resend " + Port }.Start();
        }

        public void Stop()
        {
            stopped = true;
            try { tcp.Stop(); } catch (Exception) { }
            try { udp.Close(); } catch (Exception) { }
            List<Peer> all;
            lock (tcpPeers) all = new List<Peer>(tcpPeers.Values);
            lock (udpPeers) all.AddRange(udpPeers.Values);
            foreach (var p in all) p.Close();
        }

        void AcceptLoop()
        {
            while (!stopped)
            {
                TcpClient c;
                try { c = tcp.AcceptTcpClient(); }
                catch (Exception) { return; }
                c.NoDelay = true;
                var peer = new TcpPeer(this, c);
                lock (tcpPeers) tcpPeers[peer.Remote.ToString()] = peer;
                new Thread(() => ReadTcp(peer)) { IsBackground = true }.Start();
            }
        }

        void ReadTcp(TcpPeer peer)
        {
            var head = new byte[HeaderSize];
            try
            {
                while (ReadFull(peer.Stream, head, HeaderSize))
                {
                    uint len = U32(head, 8);
                    if (len > MaxPayload) break;
                    var data = new byte[len];
                    if (!ReadFull(peer.Stream, data, (int)len)) break;
                    Dispatch(peer, U16(head, 0), U16(head, 2), data);
                }
            }
            catch (Exception) { }
            peer.Close();
        }

        void Dispatch(Peer peer, ushort type, ushort options, byte[] data)
        {
            try { handler.OnRecord(peer, type, options, data); }
            catch (Exception e) { Console.WriteLine("record " + type + " from " + peer + " failed: " + e.Message); }
        }

        void Closed(Peer peer)
        {
            bool known;
            if (peer is TcpPeer) lock (tcpPeers) known = tcpPeers.Remove(peer.Remote.ToString());
            else lock (udpPeers) known = udpPeers.Remove(peer.Remote.ToString());
            if (known) handler.OnClosed(peer);
        }

        static bool ReadFull(Stream s, byte[] buf, int len)
        {
            for (int got = 0; got < len;)
            {
                int n = s.Read(buf, got, len - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }

        void UdpLoop()
        {
            while (!stopped)
            {
                IPEndPoint from = null;
                byte[] d;
                try { d = udp.Receive(ref from); }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { return; }
                bool crc;
                if (!Unwrap(d, out ushort type, out ushort options, out uint seq, out byte[] payload, out crc)) continue;
                string key = from.ToString();
                TcpPeer side;
                lock (tcpPeers) tcpPeers.TryGetValue(key, out side);
                if (side != null)
                {
                    if (type < TypeConnect) Dispatch(side, type, options, payload);
                    continue;
                }
                UdpPeer peer;
                lock (udpPeers)
                {
                    udpPeers.TryGetValue(key, out peer);
                    if (peer == null && type == TypeConnect)
                    {
                        peer = new UdpPeer(this, from, crc);
                        udpPeers[key] = peer;
                    }
                }
                if (peer == null) continue;
                switch (type)
                {
                    case TypeConnect: peer.Control(TypeAccept, 0); continue;
                    case TypeAck: lock (peer.Unacked) peer.Unacked.Remove(seq); continue;
                    case TypeClose: peer.Close(); continue;
                    case TypeAccept: continue;
                }
                if (seq == 0)
                {
                    Dispatch(peer, type, options, payload);
                    continue;
                }
                peer.Control(TypeAck, seq);
                var ready = new List<Tuple<ushort, ushort, byte[]>>();
                lock (peer.Early)
                {
                    if (seq < peer.NextRecv || peer.Early.ContainsKey(seq)) continue;
                    peer.Early[seq] = Tuple.Create(type, options, payload);
                    while (peer.Early.TryGetValue(peer.NextRecv, out var r))
                    {
                        peer.Early.Remove(peer.NextRecv++);
                        ready.Add(r);
                    }
                }
                foreach (var r in ready) Dispatch(peer, r.Item1, r.Item2, r.Item3);
            }
        }

        void ResendLoop()
        {
            while (!stopped)
            {
                Thread.Sleep(100);
                List<UdpPeer> all;
                lock (udpPeers) all = new List<UdpPeer>(udpPeers.Values);
                foreach (var p in all)
                {
                    bool failed = false;
                    lock (p.Unacked)
                    {
                        foreach (var u in p.Unacked.Values)
                        {
                            if (++u.Tries > 50) failed = true;
                            SendDatagram(u.Datagram, p.Remote);
                        }
                    }
                    if (failed) p.Close();
                }
            }
        }

        void SendDatagram(byte[] d, IPEndPoint to)
        {
            try { udp.Send(d, d.Length, to); }
            catch (Exception) { }
        }

        sealed class TcpPeer : Peer
        {
            readonly RecordServer server;
            readonly TcpClient client;
            public readonly Stream Stream;
            uint sendSeq;
            int closed;

            public TcpPeer(RecordServer server, TcpClient client) : base((IPEndPoint)client.Client.RemoteEndPoint)
            {
                this.server = server;
                this.client = client;
                Stream = client.GetStream();
            }

            public override void Send(ushort type, byte[] payload, ushort options = 0)
            {
                lock (Stream)
                {
                    var f = Frame(0, type, options, ++sendSeq, payload, 0);
                    try { Stream.Write(f, 0, f.Length); }
                    catch (Exception) { }
                }
            }

            public override void Close()
            {
                if (Interlocked.Exchange(ref closed, 1) != 0) return;
                try { client.Close(); } catch (Exception) { }
                server.Closed(this);
            }
        }

        sealed class Pending
        {
            public byte[] Datagram;
            public int Tries;
        }

        sealed class UdpPeer : Peer
        {
            readonly RecordServer server;
            readonly bool crc;
            public readonly Dictionary<uint, Pending> Unacked = new Dictionary<uint, Pending>();
            public readonly SortedDictionary<uint, Tuple<ushort, ushort, byte[]>> Early = new SortedDictionary<uint, Tuple<ushort, ushort, byte[]>>();
            public uint NextRecv = 1;
            uint sendSeq;
            int closed;

            public UdpPeer(RecordServer server, IPEndPoint remote, bool crc) : base(remote)
            {
                this.server = server;
                this.crc = crc;
            }

            public void Control(ushort type, uint seq)
            {
                server.SendDatagram(Datagram(type, 0, seq, null), Remote);
            }

            public override void Send(ushort type, byte[] payload, ushort options = 0)
            {
                uint seq = 0;
                byte[] d;
                lock (Unacked)
                {
                    if ((options & Unreliable) == 0) seq = ++sendSeq;
                    d = Datagram(type, options, seq, payload);
                    if (seq != 0) Unacked[seq] = new Pending { Datagram = d };
                }
                server.SendDatagram(d, Remote);
            }

            public override void Close()
            {
                if (Interlocked.Exchange(ref closed, 1) != 0) return;
                Control(TypeClose, 0);
                server.Closed(this);
            }

            byte[] Datagram(ushort type, ushort options, uint seq, byte[] payload)
            {
                var d = Frame(1, type, options, seq, payload, crc ? 4 : 0);
                if (crc)
                {
                    d[0] = 1;
                    Put32(d, d.Length - 4, Crc(d, d.Length - 4));
                }
                return d;
            }
        }

        static byte[] Frame(int at, ushort type, ushort options, uint seq, byte[] payload, int tail)
        {
            int len = payload == null ? 0 : payload.Length;
            var f = new byte[at + HeaderSize + len + tail];
            f[at] = (byte)type;
            f[at + 1] = (byte)(type >> 8);
            f[at + 2] = (byte)options;
            f[at + 3] = (byte)(options >> 8);
            Put32(f, at + 4, seq);
            Put32(f, at + 8, (uint)len);
            if (len > 0) Buffer.BlockCopy(payload, 0, f, at + HeaderSize, len);
            return f;
        }

        static bool Unwrap(byte[] d, out ushort type, out ushort options, out uint seq, out byte[] payload, out bool crc)
        {
            type = options = 0;
            seq = 0;
            payload = null;
            crc = false;
            int end = d.Length;
            if (end < 1 + HeaderSize) return false;
            if ((d[0] & 1) != 0)
            {
                crc = true;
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

        /// <summary>CRC-32 (reflected polynomial 0xEDB88320) of the first len bytes.</summary>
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
}
