// Stand-in for the text translation service and the streaming speech recognition service the client's
// RozettaAPI uses, both on one port of 127.0.0.1 (plain HTTP and WebSocket):
//   POST /api/v1/translate              JSON {fieldId, text[], sourceLang, targetLang} with accessKey/nonce/signature
//                                       headers -> {"status":"success","data":{wordCount, taskId, translationResult[]}}
//   POST /api/v1/token                  JSON {accessKey, secretKey, duration} -> {"status":"success","data":{"encodedJWT"}}
//   GET  /api/v1/translate/stt-streaming?token=Bearer JWT   WebSocket: SET_LANGUAGE and SET_SAMPLING_RATE commands
//                                       are answered ..._READY; each binary audio frame is answered with a
//                                       RECOGNITION_RESULT.
// It cannot translate or recognise: a translation is the source text marked with the target language, and a
// recognition result is the received frame told as text of its length.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed class Translation
    {
        readonly TcpListener tcp;
        readonly Action<string> log;
        readonly HashSet<string> tokens = new HashSet<string>();
        int tasks;
        public readonly int Port;

        public Translation(int port, Action<string> log)
        {
            this.log = log;
            tcp = new TcpListener(IPAddress.Loopback, port);
            tcp.Start();
            Port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            new Thread(Loop) { IsBackground = true, Name = "translation " + Port }.Start();
        }

        public void Stop()
        {
            try { tcp.Stop(); } catch (Exception) { }
        }

        void Loop()
        {
            while (true)
            {
                TcpClient c;
                try { c = tcp.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient c)
        {
            using (c)
            using (var s = c.GetStream())
            {
                try
                {
                    string head = ReadHead(s);
                    if (head == null) return;
                    var lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    var first = lines[0].Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 1; i < lines.Length; i++)
                    {
                        int colon = lines[i].IndexOf(':');
                        if (colon > 0) headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                    }
                    string target = first.Length > 1 ? first[1] : "/";
                    int q = target.IndexOf('?');
                    string path = q < 0 ? target : target.Substring(0, q), query = q < 0 ? "" : target.Substring(q + 1);
                    if (headers.TryGetValue("Upgrade", out var up) && up.Equals("websocket", StringComparison.OrdinalIgnoreCase))
                    {
                        Stream(s, path, query, headers);
                        return;
                    }
                    if (headers.TryGetValue("Expect", out var expect) && expect.StartsWith("100"))
                    {
                        var go = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                        s.Write(go, 0, go.Length);
                    }
                    headers.TryGetValue("Content-Length", out var lenText);
                    int len = int.TryParse(lenText, out var n) ? n : 0;
                    var body = new byte[len];
                    for (int got = 0; got < len;)
                    {
                        int r = s.Read(body, got, len - got);
                        if (r <= 0) return;
                        got += r;
                    }
                    var request = len > 0 ? JObject.Parse(Encoding.UTF8.GetString(body)) : new JObject();
                    JObject answer = null;
                    if (path == "/api/v1/translate" && headers.ContainsKey("accessKey") && headers.ContainsKey("signature")) answer = Translate(request);
                    else if (path == "/api/v1/token") answer = Token(request);
                    int status = answer == null ? 401 : 200;
                    if (answer == null) answer = new JObject { ["status"] = "error", ["data"] = new JObject { ["code"] = 40101, ["message"] = "unauthorized " + path } };
                    var bytes = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
                    var reply = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : " Unauthorized") + "\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: "
                        + bytes.Length + "\r\nConnection: close\r\n\r\n");
                    s.Write(reply, 0, reply.Length);
                    s.Write(bytes, 0, bytes.Length);
                    log("translation " + path + " -> " + status);
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is Newtonsoft.Json.JsonException)
                {
                    log("translation failed: " + e.Message);
                }
            }
        }

        static string ReadHead(Stream s)
        {
            var head = new List<byte>();
            while (head.Count < 65536)
            {
                int b = s.ReadByte();
                if (b < 0) return null;
                head.Add((byte)b);
                int k = head.Count;
                if (k >= 4 && head[k - 4] == '\r' && head[k - 3] == '\n' && head[k - 2] == '\r' && head[k - 1] == '\n')
                    return Encoding.ASCII.GetString(head.ToArray(), 0, k - 4);
            }
            return null;
        }

        JObject Translate(JObject request)
        {
            string target = (string)request["targetLang"] ?? "";
            var results = new JArray();
            int words = 0;
            foreach (var t in request["text"] as JArray ?? new JArray())
            {
                string text = (string)t ?? "";
                words += text.Length;
                results.Add(new JObject { ["sourceText"] = text, ["translatedText"] = "[" + target + "] " + text });
            }
            return new JObject
            {
                ["status"] = "success",
                ["data"] = new JObject { ["wordCount"] = words, ["taskId"] = "task-" + Interlocked.Increment(ref tasks), ["translationResult"] = results },
            };
        }

        /// <summary>A token for this access key, signed with its secret key; the stream accepts the tokens given out.</summary>
        JObject Token(JObject request)
        {
            string access = (string)request["accessKey"] ?? "", secret = (string)request["secretKey"] ?? "";
            long exp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ((long?)request["duration"] ?? 0);
            string payload = B64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." + B64(Encoding.UTF8.GetBytes(new JObject { ["accessKey"] = access, ["exp"] = exp }.ToString(Newtonsoft.Json.Formatting.None)));
            string jwt;
            using (var h = new HMACSHA256(Encoding.UTF8.GetBytes(secret))) jwt = payload + "." + B64(h.ComputeHash(Encoding.ASCII.GetBytes(payload)));
            lock (tokens) tokens.Add(jwt);
            return new JObject { ["status"] = "success", ["data"] = new JObject { ["encodedJWT"] = jwt } };
        }

        static string B64(byte[] b) { return Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_'); }

        // --- the speech stream (RFC 6455 frames; the client's frames are masked, ours are not) ---

        void Stream(NetworkStream s, string path, string query, Dictionary<string, string> headers)
        {
            string token = Uri.UnescapeDataString(query.StartsWith("token=") ? query.Substring(6) : "");
            if (token.StartsWith("Bearer ")) token = token.Substring(7);
            bool known;
            lock (tokens) known = tokens.Contains(token);
            if (path != "/api/v1/translate/stt-streaming" || !known || !headers.TryGetValue("Sec-WebSocket-Key", out var key))
            {
                var no = Encoding.ASCII.GetBytes("HTTP/1.1 401 Unauthorized\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                s.Write(no, 0, no.Length);
                log("translation stream " + path + " -> 401");
                return;
            }
            string accept;
            using (var sha = SHA1.Create()) accept = Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            var ok = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            s.Write(ok, 0, ok.Length);
            log("translation stream open");
            string language = "";
            while (true)
            {
                var frame = ReadFrame(s, out int opcode);
                if (frame == null || opcode == 8)
                {
                    if (frame != null) WriteFrame(s, 8, new byte[0]);
                    log("translation stream closed");
                    return;
                }
                if (opcode == 9) { WriteFrame(s, 10, frame); continue; }
                if (opcode == 1)
                {
                    var command = JObject.Parse(Encoding.UTF8.GetString(frame));
                    string name = (string)command["command"] ?? "", value = (string)command["value"] ?? "";
                    string type = name == "SET_LANGUAGE" ? "LANGUAGE_READY" : name == "SET_SAMPLING_RATE" ? "SAMPLING_RATE_READY" : "ERROR";
                    if (name == "SET_LANGUAGE") language = value;
                    Send(s, new JObject { ["type"] = type, ["status"] = type == "ERROR" ? "error" : "ok", ["value"] = value });
                    log("translation stream " + name + " " + value);
                }
                else if (opcode == 2)
                {
                    Send(s, new JObject { ["type"] = "RECOGNITION_RESULT", ["status"] = "recognized", ["value"] = "[" + language + "] " + frame.Length + " bytes of audio" });
                    log("translation stream audio " + frame.Length + " bytes");
                }
            }
        }

        static void Send(Stream s, JObject o) { WriteFrame(s, 1, Encoding.UTF8.GetBytes(o.ToString(Newtonsoft.Json.Formatting.None))); }

        static byte[] ReadExactly(Stream s, int n)
        {
            var b = new byte[n];
            for (int got = 0; got < n;)
            {
                int r = s.Read(b, got, n - got);
                if (r <= 0) return null;
                got += r;
            }
            return b;
        }

        /// <summary>One message (continuation frames joined); null when the link ends.</summary>
        static byte[] ReadFrame(Stream s, out int opcode)
        {
            opcode = 0;
            var message = new MemoryStream();
            while (true)
            {
                var h = ReadExactly(s, 2);
                if (h == null) return null;
                if ((h[0] & 0x0F) != 0) opcode = h[0] & 0x0F;
                long len = h[1] & 0x7F;
                if (len == 126) { var e = ReadExactly(s, 2); if (e == null) return null; len = (e[0] << 8) | e[1]; }
                else if (len == 127) { var e = ReadExactly(s, 8); if (e == null) return null; len = 0; foreach (var x in e) len = (len << 8) | x; }
                var mask = (h[1] & 0x80) != 0 ? ReadExactly(s, 4) : null;
                var data = ReadExactly(s, (int)len);
                if (data == null) return null;
                if (mask != null) for (int i = 0; i < data.Length; i++) data[i] ^= mask[i % 4];
                message.Write(data, 0, data.Length);
                if ((h[0] & 0x80) != 0) return message.ToArray();
            }
        }

        static void WriteFrame(Stream s, int opcode, byte[] data)
        {
            var f = new MemoryStream();
            f.WriteByte((byte)(0x80 | opcode));
            if (data.Length < 126) f.WriteByte((byte)data.Length);
            else if (data.Length < 65536) { f.WriteByte(126); f.WriteByte((byte)(data.Length >> 8)); f.WriteByte((byte)data.Length); }
            else { f.WriteByte(127); for (int i = 7; i >= 0; i--) f.WriteByte((byte)((long)data.Length >> (8 * i))); }
            f.Write(data, 0, data.Length);
            lock (s) s.Write(f.ToArray(), 0, (int)f.Length);
        }
    }
}
