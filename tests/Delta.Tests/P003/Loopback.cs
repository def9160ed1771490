// Plain stand-in for the platform's web services in the 003 tests: an HttpListener on 127.0.0.1
// with a free port, answering each path from a table; it also serves the uploaded/downloaded files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Google.FlatBuffers;
using Xunit;

namespace Delta.Tests.P003
{
    /// <summary>
    /// Tests in this collection run one after another. They share the singleton clients, process
    /// environment variables and P003Env.Storage, so parallel runs would overwrite each other's
    /// server roots.
    /// </summary>
    [CollectionDefinition("P003", DisableParallelization = true)]
    public class P003Collection { }

    /// <summary>
    /// One recorded request. Path has no leading slash so it matches the Routes keys, and ApiKey is
    /// null when the x-api-key header is absent.
    /// </summary>
    internal sealed class Hit
    {
        public string Method;
        public string Path;
        public string Query;
        public string ApiKey;
        public byte[] Body;
        /// <summary>
        /// Decodes the body as UTF-8 on each read, for the Contains checks on JSON request bodies.
        /// </summary>
        public string Text => Encoding.UTF8.GetString(Body);
    }

    internal sealed class Loopback : IDisposable
    {
        /// <summary>
        /// Base URL ending in a slash. It is used as the listener prefix and by tests to build the
        /// upload and download Urls placed in replies.
        /// </summary>
        public readonly string Root;
        /// <summary>
        /// Filled by the serving task and read by test code, usually through HitsTo.
        /// </summary>
        public readonly List<Hit> Hits = new List<Hit>();
        /// <summary>Path without the leading slash -> (status, body). Unknown paths answer 404.</summary>
        public readonly Dictionary<string, Tuple<int, byte[]>> Routes = new Dictionary<string, Tuple<int, byte[]>>();
        private readonly HttpListener listener = new HttpListener();

        public Loopback()
        {
            // Binding to port 0 lets the OS choose a free port. The probe is stopped so
            // HttpListener can take that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Root = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Root);
            listener.Start();
            // Requests are answered on a background task, so the constructor returns as soon as
            // the listener has started.
            Task.Run(Serve);
        }

        /// <summary>
        /// Returns this so route calls can chain. A later call for the same path replaces the
        /// earlier reply, and status defaults to 200.
        /// </summary>
        public Loopback Json(string path, string json, int status = 200)
        {
            Routes[path] = Tuple.Create(status, Encoding.UTF8.GetBytes(json));
            return this;
        }

        /// <summary>
        /// Always answers 200 with the raw bytes, for files the client downloads.
        /// </summary>
        public Loopback Bytes(string path, byte[] data)
        {
            Routes[path] = Tuple.Create(200, data);
            return this;
        }

        /// <summary>
        /// Returns a new list in arrival order; tests index [0] for the first request to a path.
        /// </summary>
        public List<Hit> HitsTo(string path) => Hits.FindAll(h => h.Path == path);

        /// <summary>
        /// Handles one request at a time until the listener is closed.
        /// </summary>
        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose closes the listener, and that ends the loop.
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                // The whole request body is read before replying, so Hit.Body holds exactly what
                // the client sent, such as PUT upload bytes.
                var body = new MemoryStream();
                ctx.Request.InputStream.CopyTo(body);
                var hit = new Hit
                {
                    Method = ctx.Request.HttpMethod,
                    Path = ctx.Request.Url.AbsolutePath.TrimStart('/'),
                    Query = ctx.Request.Url.Query,
                    ApiKey = ctx.Request.Headers["x-api-key"],
                    Body = body.ToArray(),
                };
                lock (Hits) Hits.Add(hit);
                Tuple<int, byte[]> reply;
                // Unregistered paths answer 404 with an empty body; tests rely on this to make an
                // upload fail.
                if (!Routes.TryGetValue(hit.Path, out reply))
                    reply = Tuple.Create(404, new byte[0]);
                ctx.Response.StatusCode = reply.Item1;
                // The length is set before writing, so the client receives a complete fixed-length
                // reply, including the empty bodies of upload routes.
                ctx.Response.ContentLength64 = reply.Item2.Length;
                ctx.Response.OutputStream.Write(reply.Item2, 0, reply.Item2.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            // Closing the listener makes the pending GetContext throw, which stops Serve.
            listener.Close();
        }
    }

    /// <summary>
    /// Shared setup for the P003 tests: temporary folders, environment roots, SDK config and
    /// building encrypted .vrc files.
    /// </summary>
    internal static class P003Env
    {
        /// <summary>The category-E data factory keeps the first storage folder of the process.</summary>
        public static readonly string Storage = NewDir();

        /// <summary>
        /// Each call creates a new uniquely named folder under the temp path; nothing here deletes
        /// them.
        /// </summary>
        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "p003-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Points the platform's and the social service's roots at the server.</summary>
        public static void PointAt(Loopback server)
        {
            // Both roots end in three placeholder segments. The tests' route keys fill these as
            // e/offline/v2, e/online/v2 and z/social/v2.
            Environment.SetEnvironmentVariable("VRC_PLATFORM_URL_ROOT", server.Root + "{1}/{2}/{3}/");
            Environment.SetEnvironmentVariable("VRC_SOCIAL_URL_ROOT", server.Root + "{1}/{2}/{3}/");
        }

        public static global::Vrc.Platform.Common.SDKConfig Config() => new global::Vrc.Platform.Common.SDKConfig
        {
            // Always the single Storage folder, whichever test calls Config.
            LocalStorage = Storage,
            OnlineApiKey = "online-key",
            OfflineApiKey = "offline-key",
        };

        /// <summary>What the service does to each part: AES-256-CBC, key SHA-256 of the seed, zero IV.</summary>
        public static byte[] Encrypt(byte[] plain, string seed)
        {
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                // The 32-byte SHA-256 digest of the seed's ASCII bytes becomes the AES-256 key.
                // Padding stays at the default PKCS7, so a 5-byte part encrypts to 16 bytes.
                aes.Key = SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(seed));
                aes.IV = new byte[16];
                using (var enc = aes.CreateEncryptor())
                    return enc.TransformFinalBlock(plain, 0, plain.Length);
            }
        }

        /// <summary>Builds a .vrc flat buffer; slot 0..3 = ThreeDData, TextureData, MapData, InputData.</summary>
        public static byte[] BuildVrc(string seed, params (int slot, string name, string type, byte[] plain)[] parts)
        {
            // 1024 is only the starting buffer size; the builder grows as needed.
            var fbb = new FlatBufferBuilder(1024);
            // One list of part-table offsets per slot, so a slot with no parts still gets an empty
            // vector.
            var perSlot = new List<int>[4];
            for (int s = 0; s < 4; s++) perSlot[s] = new List<int>();
            foreach (var p in parts)
            {
                var name = fbb.CreateString(p.name);
                var type = fbb.CreateString(p.type);
                byte[] data = Encrypt(p.plain, seed);
                // Starts a ubyte vector with element size 1 and alignment 1.
                fbb.StartVector(1, data.Length, 1);
                // FlatBuffers builds back to front, so bytes are added from last to first to keep
                // their original order.
                for (int i = data.Length - 1; i >= 0; i--) fbb.AddByte(data[i]);
                var dataVec = fbb.EndVector();
                // Each part table has three fields, name, type and encrypted data, at field
                // indexes 0, 1 and 2.
                fbb.StartTable(3);
                fbb.AddOffset(0, name.Value, 0);
                fbb.AddOffset(1, type.Value, 0);
                fbb.AddOffset(2, dataVec.Value, 0);
                // p.slot must be 0 to 3, or the array index throws.
                perSlot[p.slot].Add(fbb.EndTable());
            }
            var vectors = new int[4];
            for (int s = 0; s < 4; s++)
            {
                // Vectors of table offsets use 4-byte elements and are filled in reverse for the
                // same back-to-front reason.
                fbb.StartVector(4, perSlot[s].Count, 4);
                for (int i = perSlot[s].Count - 1; i >= 0; i--) fbb.AddOffset(perSlot[s][i]);
                vectors[s] = fbb.EndVector().Value;
            }
            // The root table has one field per slot, so field index s holds slot s's vector.
            fbb.StartTable(4);
            for (int s = 0; s < 4; s++) fbb.AddOffset(s, vectors[s], 0);
            // SizedByteArray returns just the finished bytes, cut from the larger builder buffer.
            fbb.Finish(fbb.EndTable());
            return fbb.SizedByteArray();
        }
    }
}
