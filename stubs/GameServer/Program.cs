// Stand-in for the game's servers, as a console program:
//   GameServer [--http PORT] [--realtime PORT] [--voice PORT,PORT,...] [--translation PORT] [--data DIR] [--seconds N] [--ignore-stdin]
// Binds 127.0.0.1 only; prints one line per request handled; stops on Ctrl-C, when stdin closes (unless
// --ignore-stdin, for a start in the background), or after N seconds.
using System;
using System.Linq;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int httpPort = 8080, rtPort = 5000, translationPort = 8090, seconds = 0;
            int[] voicePorts = { 3478, 3479, 3480 };
            string dataDir = null;
            bool watchStdin = true;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string v = i + 1 < args.Length ? args[i + 1] : null;
                    switch (args[i])
                    {
                        case "--http": httpPort = int.Parse(v); i++; break;
                        case "--realtime": rtPort = int.Parse(v); i++; break;
                        case "--voice": voicePorts = v.Split(',').Select(int.Parse).ToArray(); i++; break;
                        case "--translation": translationPort = int.Parse(v); i++; break;
                        case "--data": dataDir = v; i++; break;
                        case "--seconds": seconds = int.Parse(v); i++; break;
                        case "--ignore-stdin": watchStdin = false; break;
                        default: throw new FormatException("unknown argument " + args[i]);
                    }
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentNullException)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("usage: GameServer [--http PORT] [--realtime PORT] [--voice PORT,PORT,...] [--translation PORT] [--data DIR] [--seconds N] [--ignore-stdin]");
                return 2;
            }

            Server server;
            try
            {
                server = new Server(httpPort, rtPort, voicePorts, dataDir, translationPort);
            }
            catch (Exception e) when (e is System.Net.Sockets.SocketException || e is System.Net.HttpListenerException)
            {
                Console.Error.WriteLine("game server stand-in: cannot listen: " + e.Message);
                return 1;
            }
            Console.WriteLine("game server stand-in: http://127.0.0.1:" + server.HttpPort + "/ realtime 127.0.0.1:" + server.RealtimePort
                + " voice 127.0.0.1:" + string.Join(",", server.VoicePorts) + " (TCP and UDP) translation http://127.0.0.1:" + server.TranslationPort + "/");
            var done = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                done.Set();
            };
            if (watchStdin) new Thread(() =>
            {
                try { while (Console.In.ReadLine() != null) { } }
                catch (Exception) { }
                done.Set();
            }) { IsBackground = true }.Start();
            done.WaitOne(seconds > 0 ? seconds * 1000 : Timeout.Infinite);
            server.Stop();
            Console.WriteLine("game server stand-in: stopped");
            return 0;
        }
    }
}
