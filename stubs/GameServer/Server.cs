// Stand-in for the game's servers: the web API, the realtime (iw) record port, the voice (mmvv)
// record ports and the translation service together on 127.0.0.1, started and stopped as one (the
// console program and tests).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace GameServer
{
    public sealed class Server
    {
        readonly HttpApi http;
        readonly Translation translation;
        readonly List<RecordServer> records = new List<RecordServer>();
        readonly object logGate = new object();

        public int HttpPort { get { return http.Port; } }
        /// <summary>The asset bundles the web API serves.</summary>
        public AssetBundles Bundles { get { return http.Bundles; } }
        public int RealtimePort { get; private set; }
        public List<int> VoicePorts { get; } = new List<int>();
        public int TranslationPort { get { return translation.Port; } }

        /// <summary>One line per request handled; the console by default.</summary>
        public Action<string> Log;

        /// <summary>Ports 0 take free ones. Master tables (*.db) are served from dataDir when given; accounts are kept in accountsFile when given.</summary>
        public Server(int httpPort, int realtimePort, IEnumerable<int> voicePorts, string dataDir = null, int translationPort = 0, string accountsFile = null)
        {
            Log = line => { lock (logGate) Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + line); };
            Action<string> log = line => Log?.Invoke(line);
            try
            {
                var accounts = new Accounts(accountsFile);
                var realtime = new Realtime(accounts, log);
                var rt = new RecordServer(realtimePort, realtime);
                records.Add(rt);
                RealtimePort = rt.Port;
                var voice = new Voice(log);
                foreach (var p in voicePorts)
                {
                    var v = new RecordServer(p, voice);
                    records.Add(v);
                    VoicePorts.Add(v.Port);
                }
                translation = new Translation(translationPort, log);
                http = new HttpApi(httpPort == 0 ? FreePort() : httpPort, accounts, realtime.UsersIn, dataDir, log) { RealtimePort = RealtimePort, VoicePorts = VoicePorts, WorldMessage = realtime.WorldMessage };
                http.Start();
            }
            catch (Exception)
            {
                // A port that cannot be taken ends the start: the ports already taken are let go.
                foreach (var r in records) r.Stop();
                translation?.Stop();
                throw;
            }
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Stop()
        {
            http.Stop();
            translation.Stop();
            foreach (var r in records) r.Stop();
        }
    }
}
