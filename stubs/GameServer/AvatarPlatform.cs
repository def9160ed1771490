// Stand-in for the avatar platform's web services, served on 127.0.0.1 under /avatar-platform/ of the
// GameServer's HTTP port:
//   hub/oauth/authorize, hub/oauth/token  the sign-in service (002): authorization code with PKCE; the browser on
//                                        this machine is signed in as the platform's user, whose consent is given
//   hub/api/...                          the platform's API (002): the user's character models, hearts (a model by another creator), presets,
//                                        their properties and terms of use, download licenses and model downloads (VRM files built from the model)
//   vrc/<category>/<service>/<ver>/<action>  the avatar-generation platform (003): accounts (VrcId), avatars made
//                                        from an uploaded face image, .vrc files (flat buffers, parts AES-encrypted
//                                        with the avatar's seed key) and seed keys; every call needs an x-api-key
//                                        the platform has issued (its setting AVATAR_PLATFORM_ISSUED_KEYS, comma-separated)
//   files/upload/<id>, files/vrc/<id>    where images are PUT and .vrc files fetched
// State is kept in memory for the life of the server; the avatar-generation platform's accounts and avatars and the
// sign-in's tokens also in a file between runs, when one is named.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>
    /// Serves four kinds of request from one HttpListener: a sign-in with authorization code and
    /// PKCE, a bearer-token API over the browser user's models, an avatar-generation API guarded by
    /// issued API keys, and the file URLs that API hands out. Start runs an accept loop on a
    /// background thread and queues each request to the thread pool. Serve reads the body and
    /// routes by path under the gate lock, so handlers never run at once, then rewrites the store
    /// file. A client calls createvrcid, then createavatarhead, PUTs the face image to the returned
    /// URL, then polls getvrcfile and asks getseedkey with the file's MD5.
    /// </summary>
    public sealed class AvatarPlatform
    {
        public const string PathRoot = "avatar-platform/";

        sealed class HubModel { public string Id, Name, VersionId, Author; }
        sealed class HubAccount { public string Name; public List<HubModel> Models = new List<HubModel>(), Hearts = new List<HubModel>(); }
        sealed class Grant { public HubAccount Account; public string Client, Redirect, Challenge; }
        sealed class Token { public HubAccount Account; public DateTime Expires; }
        sealed class License { public string Id; public HubModel Model; public HubAccount Account; public DateTime Expires; }
        sealed class VrcUser { public string VrcId, Email, Password; }
        sealed class VrcAvatar { public string RelationId, VrcId, Gender, Body, Clothes, Hair, ImgExt, Seed; public byte[] Image, File; public DateTime Updated; }

        readonly HttpListener listener = new HttpListener();
        readonly Action<string> log;
        readonly object gate = new object();
        /// <summary>
        /// Shared counter behind NewId for every kind of id, so ids of different kinds do not share
        /// a number within a run; it is stored so that numbering goes on from the stored value
        /// after a restart.
        /// </summary>
        int next;
        // The person at this machine's browser: signed in at the platform, with the model they made.
        readonly HubAccount browserUser = new HubAccount { Name = "platform user" };
        readonly List<HubModel> presets = new List<HubModel>();
        /// <summary>
        /// Authorization codes waiting to be exchanged, each usable once; they are not stored, so a
        /// restart drops them.
        /// </summary>
        readonly Dictionary<string, Grant> codes = new Dictionary<string, Grant>();
        /// <summary>
        /// Access tokens with their expiry, and refresh tokens; both map to the account they sign
        /// in.
        /// </summary>
        readonly Dictionary<string, Token> accessTokens = new Dictionary<string, Token>();
        readonly Dictionary<string, HubAccount> refreshTokens = new Dictionary<string, HubAccount>();
        /// <summary>
        /// Keyed by license id and kept in memory only, so licenses end with the server.
        /// </summary>
        readonly Dictionary<string, License> licenses = new Dictionary<string, License>();
        readonly List<VrcUser> vrcUsers = new List<VrcUser>();
        readonly List<VrcAvatar> avatars = new List<VrcAvatar>();
        readonly string storeFile;
        // What is kept between runs: the VRC accounts and avatars, and the browser user's sign-in tokens (access token -> expiry).
        sealed class Store { public List<VrcUser> Users; public List<VrcAvatar> Avatars; public int Next; public Dictionary<string, DateTime> Access; public List<string> Refresh; }

        public AvatarPlatform(int port, Action<string> log, string storeFile = null)
        {
            this.log = log;
            // The browser user's two models are made before the store is read, from a counter
            // starting at 0, so they get model-1, version-2, model-3 and version-4 on every run;
            // only afterwards does next take the stored value.
            browserUser.Models.Add(new HubModel { Id = NewId("model"), Name = "avatar of " + browserUser.Name, VersionId = NewId("version"), Author = browserUser.Name });
            // and a model by another creator that the user has hearted (a favourite)
            browserUser.Hearts.Add(new HubModel { Id = NewId("model"), Name = "avatar of another creator", VersionId = NewId("version"), Author = "another creator" });
            this.storeFile = storeFile;
            if (storeFile != null && File.Exists(storeFile))
            {
                var store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(storeFile));
                vrcUsers.AddRange(store.Users);
                avatars.AddRange(store.Avatars);
                next = store.Next;
                // Stored tokens are all given back to browserUser, the only hub account there is.
                foreach (var t in store.Access) accessTokens[t.Key] = new Token { Account = browserUser, Expires = t.Value };
                foreach (var t in store.Refresh) refreshTokens[t] = browserUser;
            }
            // Only requests under PathRoot on this port reach Serve, which is why Serve can cut
            // PathRoot off the front of every path.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/" + PathRoot);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext c;
                    // GetContext throws once Stop closes the listener; the loop then returns and
                    // the thread ends.
                    try { c = listener.GetContext(); }
                    catch (Exception) { return; }
                    // Each request runs on the thread pool; the gate in Serve still handles them
                    // one at a time.
                    ThreadPool.QueueUserWorkItem(_ => Serve(c));
                }
            }) { IsBackground = true, Name = "avatar platform" }.Start();
        }

        public void Stop()
        {
            try { listener.Close(); } catch (Exception) { }
        }

        /// <summary>
        /// Returns the kind, a dash and the next counter value, e.g. "license-7" when next was 6.
        /// </summary>
        string NewId(string kind) { return kind + "-" + Interlocked.Increment(ref next); }

        void Serve(HttpListenerContext c)
        {
            var req = c.Request;
            string path = req.Url.AbsolutePath.TrimStart('/').Substring(PathRoot.Length);
            byte[] body;
            // The body is read whole before routing, since the sign-in and API parts parse it as a
            // form and the avatar-generation part as JSON.
            using (var m = new MemoryStream()) { req.InputStream.CopyTo(m); body = m.ToArray(); }
            int status;
            byte[] reply;
            string type = "application/json; charset=utf-8";
            try
            {
                lock (gate)
                {
                    // The query string and the body are joined with "&" into one form, so a key in
                    // the body overrides the same key in the query, because Form keeps the last
                    // value.
                    if (path.StartsWith("hub/oauth/")) status = OAuth(c, path.Substring(10), Form(req.Url.Query.TrimStart('?') + "&" + Encoding.UTF8.GetString(body)), out reply);
                    else if (path.StartsWith("hub/api/")) status = Hub(req, path.Substring(8), Form(req.Url.Query.TrimStart('?') + "&" + Encoding.UTF8.GetString(body)), out reply, ref type);
                    else if (path.StartsWith("vrc/")) status = Vrc(req, path.Split('/').Last(), body, out reply);
                    else status = Files(req, path, body, out reply, ref type);
                    // The whole store is rewritten after each request whose handler does not
                    // throw, reads included, while the lock is still held so no other request
                    // changes it midway.
                    if (storeFile != null)
                        File.WriteAllText(storeFile, JsonConvert.SerializeObject(new Store
                        {
                            Users = vrcUsers, Avatars = avatars, Next = next,
                            Access = accessTokens.ToDictionary(t => t.Key, t => t.Value.Expires), Refresh = refreshTokens.Keys.ToList(),
                        }));
                }
            }
            catch (Exception e)
            {
                // An exception inside a handler becomes a 500 with its message under Error; the
                // request is still logged and answered.
                status = 500;
                reply = Json(new JObject { ["Error"] = e.Message });
            }
            log("avatar platform " + req.HttpMethod + " " + path + " -> " + status);
            HttpApi.Reply(c, status, type, reply);
        }

        /// <summary>
        /// Parses form-encoded text: pairs split on '&amp;' with empty ones dropped, each split at
        /// its first '=', and '+' turned to a space before unescaping. A pair with no '=' gets "",
        /// and a repeated key keeps its last value; e.g. "a=1&amp;b&amp;a=x+y" gives a = "x y" and
        /// b = "".
        /// </summary>
        static Dictionary<string, string> Form(string text)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = pair.Split(new[] { '=' }, 2);
                form[Uri.UnescapeDataString(kv[0].Replace('+', ' '))] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
            }
            return form;
        }

        static string Get(Dictionary<string, string> f, string key) { return f.TryGetValue(key, out var v) ? v : ""; }
        static byte[] Json(JToken j) { return Encoding.UTF8.GetBytes(j.ToString(Newtonsoft.Json.Formatting.None)); }
        static string Iso(DateTime t) { return t.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"); }

        /// <summary>
        /// Base64url without padding: 24 bytes give 32 characters, and 32 bytes give 43.
        /// </summary>
        static string Random(int bytes)
        {
            var b = new byte[bytes];
            using (var r = RandomNumberGenerator.Create()) r.GetBytes(b);
            return Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        // --- sign-in (002) ---

        int OAuth(HttpListenerContext c, string action, Dictionary<string, string> f, out byte[] reply)
        {
            reply = new byte[0];
            // Codes are only made by a GET to authorize; the only other route is a POST to token,
            // and anything else is 404.
            if (action == "authorize" && c.Request.HttpMethod == "GET")
            {
                // The signed-in browser user consents; the code is bound to the client, redirect and challenge.
                if (Get(f, "response_type") != "code" || Get(f, "client_id") == "" || Get(f, "code_challenge_method") != "S256"
                    || !Uri.TryCreate(Get(f, "redirect_uri"), UriKind.Absolute, out var redirect))
                {
                    reply = Json(new JObject { ["error"] = "invalid_request" });
                    return 400;
                }
                string code = Random(24);
                // The redirect is kept as the parsed Uri's string, so the token request's
                // redirect_uri is compared after the same Uri normalisation.
                codes[code] = new Grant { Account = browserUser, Client = Get(f, "client_id"), Redirect = redirect.ToString(), Challenge = Get(f, "code_challenge") };
                // The code goes back on the redirect URI, joined with "&" when that URI already
                // has a query and with "?" otherwise, and state is echoed unchanged; the 302
                // carries no body.
                c.Response.RedirectLocation = redirect + (redirect.Query.Length > 0 ? "&" : "?") + "code=" + Uri.EscapeDataString(code) + "&state=" + Uri.EscapeDataString(Get(f, "state"));
                return 302;
            }
            if (action != "token" || c.Request.HttpMethod != "POST") return 404;
            HubAccount account = null;
            if (Get(f, "grant_type") == "authorization_code" && codes.TryGetValue(Get(f, "code"), out var grant))
            {
                // The code is removed before its client, redirect and verifier are checked, so a
                // failed exchange also uses it up.
                codes.Remove(Get(f, "code"));
                string challenge;
                using (var sha = SHA256.Create())
                    challenge = Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(Get(f, "code_verifier")))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                if (grant.Client == Get(f, "client_id") && grant.Redirect == new Uri(Get(f, "redirect_uri")).ToString() && grant.Challenge == challenge)
                    account = grant.Account;
            }
            else if (Get(f, "grant_type") == "refresh_token" && refreshTokens.TryGetValue(Get(f, "refresh_token"), out var holder))
            {
                // Refresh tokens rotate: the old one is removed and a new pair is issued below.
                refreshTokens.Remove(Get(f, "refresh_token"));
                account = holder;
            }
            if (account == null)
            {
                reply = Json(new JObject { ["error"] = "invalid_grant", ["error_description"] = "the grant is not valid" });
                return 400;
            }
            string access = Random(32), refresh = Random(32);
            // Access tokens last one hour, matching expires_in; refresh tokens get no expiry.
            accessTokens[access] = new Token { Account = account, Expires = DateTime.UtcNow.AddHours(1) };
            refreshTokens[refresh] = account;
            reply = Json(new JObject
            {
                ["access_token"] = access, ["refresh_token"] = refresh, ["token_type"] = "Bearer", ["expires_in"] = 3600,
                ["created_at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            });
            return 200;
        }

        // --- the platform's API (002) ---

        static JObject ModelJson(HubModel m)
        {
            return new JObject
            {
                ["id"] = m.Id,
                ["character"] = new JObject { ["name"] = m.Name, ["user"] = new JObject { ["name"] = m.Author } },
                ["portrait_image"] = new JObject { ["sq150"] = new JObject { ["url"] = "" } },
                ["latest_character_model_version"] = new JObject { ["mesh_count"] = 0, ["conversion_state"] = new JObject { ["current_state"] = "success" } },
                // the terms of use its author set (every model here has the same)
                ["license"] = new JObject
                {
                    ["avatar_use"] = "allow", ["violent_expression"] = "disallow", ["sexual_expression"] = "disallow", ["corporate_commercial_use"] = "disallow",
                    ["personal_commercial_use"] = "allowWithRevenueCut", ["modification"] = "allow", ["redistribution"] = "disallow", ["credit"] = "allowButNeccessaryVRoidName",
                },
            };
        }

        static JObject LicenseJson(License l)
        {
            return new JObject { ["id"] = l.Id, ["character_model_id"] = l.Model.Id, ["character_model_version_id"] = l.Model.VersionId, ["expires_at"] = Iso(l.Expires) };
        }

        static byte[] Data(JToken data) { return Json(new JObject { ["data"] = data, ["_links"] = new JObject() }); }

        static byte[] ApiError(string code, string message) { return Json(new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } }); }

        int Hub(HttpListenerRequest req, string path, Dictionary<string, string> f, out byte[] reply, ref string type)
        {
            var parts = path.Split('/');
            // License reads and downloads need no sign-in.
            if (parts[0] == "download_licenses" && parts.Length >= 2 && req.HttpMethod == "GET")
            {
                // An expired license answers as missing; it is not removed from licenses.
                if (!licenses.TryGetValue(parts[1], out var license) || license.Expires < DateTime.UtcNow)
                {
                    reply = ApiError("not_found", "no such download license");
                    return 404;
                }
                // download_licenses/<id> gives the license record; any deeper path under it gives
                // the VRM bytes of the licensed model.
                if (parts.Length == 2)
                {
                    reply = Data(LicenseJson(license));
                    return 200;
                }
                type = "application/octet-stream";
                reply = Vrm(license.Model.Name, license.Model.Author, license.Model.VersionId, "Root", "Hips", "Head");
                return 200;
            }
            string auth = req.Headers["Authorization"] ?? "";
            // The bearer token must be known and unexpired; expired tokens stay in accessTokens
            // but are refused here.
            if (!auth.StartsWith("Bearer ") || !accessTokens.TryGetValue(auth.Substring(7), out var token) || token.Expires < DateTime.UtcNow)
            {
                reply = ApiError("unauthorized", "sign in first");
                return 401;
            }
            var account = token.Account;
            // count defaults to 100 when it is missing or not a number; a negative count gives an
            // empty list through Take.
            int count = int.TryParse(Get(f, "count"), out var n) ? n : 100;
            HubModel model;
            switch (path)
            {
                case "account/character_models":
                    reply = Data(new JArray(account.Models.Take(count).Select(ModelJson)));
                    return 200;
                case "hearts":
                    reply = Data(new JArray(account.Hearts.Take(count).Select(ModelJson)));
                    return 200;
                case "zalvivex/preset_character_models":
                    reply = Data(new JArray(presets.Take(count).Select(ModelJson)));
                    return 200;
                case "download_licenses/multiplay":
                case "download_licenses":
                    // A GET of download_licenses/multiplay never gets here: the branch above takes
                    // "multiplay" as a license id and answers 404. The model may be one of the
                    // account's own, a hearted one or a preset.
                    model = account.Models.Concat(account.Hearts).Concat(presets).FirstOrDefault(m => m.Id == Get(f, "character_model_id"));
                    if (model == null)
                    {
                        reply = ApiError("not_found", "no such character model");
                        return 404;
                    }
                    // A second request gives the license already issued to this account.
                    var issued = licenses.Values.FirstOrDefault(l => l.Model == model && l.Account == account && l.Expires > DateTime.UtcNow);
                    if (issued == null)
                    {
                        // A new license lasts one day from issue; until then the same account
                        // asking for the same model gets this one back.
                        issued = new License { Id = NewId("license"), Model = model, Account = account, Expires = DateTime.UtcNow.AddDays(1) };
                        licenses[issued.Id] = issued;
                    }
                    reply = Data(LicenseJson(issued));
                    return 200;
            }
            if (path == "character_models/optimized_properties/batch")
            {
                // Each id needs its own key, such as character_model_ids[0] and
                // character_model_ids[1], since Form keeps one value per key.
                var ids = f.Where(kv => kv.Key.StartsWith("character_model_ids[")).Select(kv => kv.Value).ToList();
                reply = Data(new JArray(browserUser.Models.Concat(browserUser.Hearts).Concat(presets).Where(m => ids.Contains(m.Id)).Select(PropertyJson)));
                return 200;
            }
            // character_models/<id> gives the model record and
            // character_models/<id>/optimized_property its counts; models are looked up among the
            // browser user's own models, hearts and presets.
            model = parts[0] == "character_models" && (parts.Length == 2 || parts.Length == 3 && parts[2] == "optimized_property")
                ? browserUser.Models.Concat(browserUser.Hearts).Concat(presets).FirstOrDefault(m => m.Id == parts[1]) : null;
            if (model == null)
            {
                reply = ApiError("not_found", "not found");
                return 404;
            }
            reply = Data(parts.Length == 3 ? PropertyJson(model) : new JObject { ["character_model"] = ModelJson(model) });
            return 200;
        }

        /// <summary>The counts and bounds of the model's VRM (Vrm below): nodes only, so no mesh and empty bounds.</summary>
        static JObject PropertyJson(HubModel m)
        {
            var p = new JObject { ["id"] = m.Id };
            foreach (var count in new[] { "triangle", "mesh", "mesh_primitive", "mesh_primitive_morph", "joint", "material", "texture" }) p[count + "_count"] = 0;
            p["character_model_version_bounding_box"] = new JObject { ["size"] = new JObject { ["x"] = 0, ["y"] = 0, ["z"] = 0 } };
            return p;
        }

        /// <summary>A VRM (GLB with the VRM extension): a node tree and the meta the model's record names.</summary>
        static byte[] Vrm(string title, string author, string version, params string[] chain)
        {
            var nodes = new JArray();
            // The nodes form one chain in which each node's only child is the next one, so
            // ("Root", "Hips", "Head") gives 0 → 1 → 2 and the last node becomes the first-person
            // bone.
            for (int i = 0; i < chain.Length; i++)
            {
                var node = new JObject { ["name"] = chain[i] };
                if (i + 1 < chain.Length) node["children"] = new JArray(i + 1);
                nodes.Add(node);
            }
            var gltf = new JObject
            {
                ["asset"] = new JObject { ["version"] = "2.0" },
                ["scene"] = 0,
                ["scenes"] = new JArray(new JObject { ["nodes"] = new JArray(0) }),
                ["nodes"] = nodes,
                ["extensions"] = new JObject
                {
                    ["VRM"] = new JObject
                    {
                        ["meta"] = new JObject { ["title"] = title, ["author"] = author, ["version"] = version },
                        ["firstPerson"] = new JObject { ["firstPersonBone"] = chain.Length - 1 },
                    },
                },
            };
            var json = new List<byte>(Json(gltf));
            while (json.Count % 4 != 0) json.Add((byte)' ');
            // GLB header: the magic, version 2, and the total length, which is the 12-byte header
            // plus the 8-byte chunk header plus the padded JSON; then the chunk's length and its
            // type.
            var glb = new List<byte>(Encoding.ASCII.GetBytes("glTF"));
            glb.AddRange(BitConverter.GetBytes(2));
            glb.AddRange(BitConverter.GetBytes(12 + 8 + json.Count));
            glb.AddRange(BitConverter.GetBytes(json.Count));
            glb.AddRange(BitConverter.GetBytes(0x4E4F534A));
            glb.AddRange(json);
            return glb.ToArray();
        }

        // --- the avatar-generation platform (003) ---

        int Vrc(HttpListenerRequest req, string action, byte[] body, out byte[] reply)
        {
            // The issued keys are read from the environment on each request, and empty entries are
            // dropped, so a missing x-api-key header, taken as "", never matches.
            var issued = (Environment.GetEnvironmentVariable("AVATAR_PLATFORM_ISSUED_KEYS") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (!issued.Contains(req.Headers["x-api-key"] ?? ""))
            {
                reply = Json(new JObject { ["message"] = "Forbidden" });
                return 403;
            }
            // An empty body counts as an empty JSON object; a body that is not JSON throws, and
            // Serve answers 500.
            var q = JObject.Parse(body.Length > 0 ? Encoding.UTF8.GetString(body) : "{}");
            string S(string key) { return (string)q[key] ?? ""; }
            int Bad(string error, out byte[] r) { r = Json(new JObject { ["Error"] = error }); return 400; }

            if (action == "createvrcid")
            {
                if (S("Email") == "" || S("Password") == "") return Bad("PARAMETER_ERROR", out reply);
                var user = vrcUsers.FirstOrDefault(u => u.Email == S("Email"));
                // An existing Email with the same Password gets its same VrcId back, along with
                // the RelationId of its newest avatar, so the call can be repeated; a different
                // password is refused.
                if (user != null && user.Password != S("Password")) return Bad("VRCID_AUTH_FAILED", out reply);
                if (user == null) vrcUsers.Add(user = new VrcUser { VrcId = NewId("vrc"), Email = S("Email"), Password = S("Password") });
                var latest = avatars.LastOrDefault(a => a.VrcId == user.VrcId);
                reply = Json(new JObject { ["VrcId"] = user.VrcId, ["RelationId"] = latest?.RelationId ?? "", ["OfflineQrCode"] = "" });
                return 200;
            }
            if (action == "createavatarhead")
            {
                // Only the VrcId must be known here, with no password. The avatar gets a fresh
                // seed key and no image, so its .vrc file stays Pending until the image is PUT to
                // the returned URL.
                if (!vrcUsers.Any(u => u.VrcId == S("VrcId"))) return Bad("VRCID_NOT_FOUND", out reply);
                var avatar = new VrcAvatar
                {
                    RelationId = NewId("relation"), VrcId = S("VrcId"), Gender = S("Gender"), Body = S("Body"), Clothes = S("Clothes"),
                    Hair = S("Hair"), ImgExt = S("ImgExt"), Seed = Random(24), Updated = DateTime.UtcNow,
                };
                avatars.Add(avatar);
                reply = Json(new JObject { ["RelationId"] = avatar.RelationId, ["Url"] = FileUrl(req, "upload", avatar.RelationId) });
                return 200;
            }
            // The rest act on an avatar of a signed-in VrcId.
            var owner = vrcUsers.FirstOrDefault(u => u.VrcId == S("VrcId"));
            if (owner == null || owner.Password != S("Password")) return Bad("VRCID_AUTH_FAILED", out reply);
            // An empty RelationId picks the owner's most recently added avatar.
            var it = S("RelationId") == "" ? avatars.LastOrDefault(a => a.VrcId == owner.VrcId)
                : avatars.FirstOrDefault(a => a.VrcId == owner.VrcId && a.RelationId == S("RelationId"));
            if (it == null)
            {
                // A missing avatar is answered with a 200 and Status NotFound, not with an HTTP
                // error.
                reply = Json(new JObject { ["Status"] = "NotFound", ["Detail"] = "no such avatar" });
                return 200;
            }
            switch (action)
            {
                case "getvrcfile":
                case "getvrcfilestatus":
                    if (it.Image == null)
                    {
                        reply = Json(new JObject { ["Status"] = "Pending", ["Detail"] = "waiting for the face image" });
                        return 200;
                    }
                    // FileMd5 is the MD5 of the same bytes that files/vrc/<id> serves, so the
                    // client can check its download.
                    var answer = new JObject
                    {
                        ["Status"] = "Completed", ["RelationId"] = it.RelationId, ["Detail"] = "",
                        ["Cond"] = new JObject { ["Body"] = it.Body, ["Clothes"] = it.Clothes, ["Gender"] = it.Gender, ["Height"] = "", ["NumImages"] = "1" },
                        ["FileMd5"] = Md5(VrcFile(it)), ["UpdateDt"] = Iso(it.Updated),
                    };
                    if (action == "getvrcfile") answer["Url"] = FileUrl(req, "vrc", it.RelationId);
                    reply = Json(answer);
                    return 200;
                case "getseedkey":
                    // The seed key goes only to a caller that shows the MD5 of the current .vrc
                    // file, compared case-insensitively; a new image changes the file, and with it
                    // the MD5 that fits.
                    if (it.Image == null || !string.Equals(S("FileMd5"), Md5(VrcFile(it)), StringComparison.OrdinalIgnoreCase))
                        return Bad("FILE_NOT_VALID", out reply);
                    reply = Json(new JObject { ["SeedKey"] = it.Seed });
                    return 200;
            }
            reply = Json(new JObject { ["message"] = "Not Found" });
            return 404;
        }

        static string FileUrl(HttpListenerRequest req, string kind, string id)
        {
            // Built from the request's own authority, so the client is sent back to the host and
            // port it used.
            return "http://" + req.Url.Authority + "/" + PathRoot + "files/" + kind + "/" + id;
        }

        int Files(HttpListenerRequest req, string path, byte[] body, out byte[] reply, ref string type)
        {
            reply = new byte[0];
            var parts = path.Split('/');
            // Paths must be files/<kind>/<RelationId>; any other shape, or an unknown avatar, gets
            // a 404 with an empty body.
            var it = parts.Length == 3 && parts[0] == "files" ? avatars.FirstOrDefault(a => a.RelationId == parts[2]) : null;
            if (it == null) return 404;
            if (parts[1] == "upload" && req.HttpMethod == "PUT")
            {
                if (body.Length == 0) return 400;
                // A new image drops the cached .vrc file and moves Updated, so the next VrcFile
                // call builds a new model with a different version (the Iso of Updated) and a
                // different MD5.
                it.Image = body;
                it.File = null;
                it.Updated = DateTime.UtcNow;
                return 200;
            }
            // The .vrc file is served only once an image exists; before that this is a 404.
            if (parts[1] == "vrc" && req.HttpMethod == "GET" && it.Image != null)
            {
                type = "application/octet-stream";
                reply = VrcFile(it);
                return 200;
            }
            return 404;
        }

        static string Md5(byte[] data)
        {
            using (var md5 = MD5.Create()) return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>The avatar's .vrc file: its model (a VRM made from the avatar's settings) and the face image it was made
        /// from, each encrypted with the seed key.</summary>
        static byte[] VrcFile(VrcAvatar a)
        {
            // The built file is cached in a.File, which is also written to the store, until a new
            // image clears it.
            if (a.File != null) return a.File;
            var model = Vrm("vrc avatar " + a.RelationId, a.VrcId, Iso(a.Updated), "Root", "Body_" + a.Gender + a.Body, "Hair_" + a.Hair, "Clothes_" + a.Clothes);
            var none = new (string, string, byte[])[0];
            // Only the first list (ThreeDData) and the fourth (InputData) get entries: the model
            // named "model" of type "vrm", and the face image under its uploaded extension.
            return a.File = FlatFile(new[] { ("model", "vrm", Encrypt(model, a.Seed)) }, none, none, new[] { ("FaceImage", a.ImgExt, Encrypt(a.Image, a.Seed)) });
        }

        /// <summary>AES-256-CBC, the key the SHA-256 of the seed, a zero IV.</summary>
        static byte[] Encrypt(byte[] plain, string seed)
        {
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Key = SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(seed));
                aes.IV = new byte[16];
                // Aes.Create's default padding, PKCS7, applies, so the ciphertext is the plaintext
                // rounded up to the next 16 bytes; a 100-byte image gives 112.
                using (var enc = aes.CreateEncryptor()) return enc.TransformFinalBlock(plain, 0, plain.Length);
            }
        }

        /// <summary>The flat buffer table VrcFile { ThreeDData, TextureData, MapData, InputData: [VrcData] } with
        /// VrcData { Name: string; Type: string; Data: [ubyte] }, laid out front to back (every offset points forward).</summary>
        static byte[] FlatFile(params (string name, string type, byte[] data)[][] slots)
        {
            var b = new List<byte>();
            void Int(int v) { b.AddRange(BitConverter.GetBytes(v)); }
            void Short(int v) { b.AddRange(BitConverter.GetBytes((short)v)); }
            void Align() { while (b.Count % 4 != 0) b.Add(0); }
            // Writes, at position at, the distance from there to the current end of the buffer:
            // the forward offset to whatever is written next. Each Int(0) placeholder is filled
            // this way.
            void Point(int at) { var v = BitConverter.GetBytes(b.Count - at); for (int i = 0; i < 4; i++) b[at + i] = v[i]; }
            // Strings and vectors: a 4-byte length, then the bytes, then a 0 terminator for
            // strings that the length does not count, then padding to 4 bytes.
            void Bytes(byte[] data, bool text) { Int(data.Length); b.AddRange(data); if (text) b.Add(0); Align(); }

            // Placeholder for the root table offset, at position 0.
            Int(0);
            int vtable = b.Count;
            // The root vtable sits at 4: its own size, 12 (4 plus 2 per field), the table's size,
            // 20 (the 4-byte vtable offset plus four fields), then each field's offset within the
            // table.
            Short(4 + 2 * 4); Short(4 + 4 * 4); Short(4); Short(8); Short(12); Short(16);
            // The root offset becomes 16, where the table starts.
            Point(0);
            int root = b.Count;
            // The table's first int is the table position minus the vtable position (16 − 4 = 12),
            // which readers subtract to find the vtable.
            Int(root - vtable);
            for (int s = 0; s < 4; s++) Int(0);
            var elements = new List<(int at, (string name, string type, byte[] data) part)>();
            for (int s = 0; s < 4; s++)
            {
                // Each list field is pointed at its vector, which holds the count and then one
                // placeholder per entry; the entries' tables come after all four vectors.
                Point(root + 4 + 4 * s);
                var parts = slots[s];
                Int(parts.Length);
                foreach (var p in parts) { elements.Add((b.Count, p)); Int(0); }
            }
            foreach (var (at, p) in elements)
            {
                int vt = b.Count;
                // Entry vtable: 10 bytes for three fields and a table size of 16, padded by Align
                // to 12 so that the table after it starts 4-aligned.
                Short(4 + 2 * 3); Short(4 + 4 * 3); Short(4); Short(8); Short(12);
                Align();
                Point(at);
                int table = b.Count;
                // The vtable sits just before the table, so this offset is always 12.
                Int(table - vt);
                Int(0); Int(0); Int(0);
                // Each field is pointed at the string or vector written right after it, which
                // keeps every offset pointing forward.
                Point(table + 4); Bytes(Encoding.UTF8.GetBytes(p.name), true);
                Point(table + 8); Bytes(Encoding.UTF8.GetBytes(p.type), true);
                Point(table + 12); Bytes(p.data, false);
            }
            return b.ToArray();
        }
    }
}
