// Stand-in for the game's web API on 127.0.0.1: POSTed forms in (url-encoded or multipart), JSON
// answers out in the client's form {"__bas":{"result":"OK",...},"__dat":{...}}, or raw bytes for
// downloads. Each answer is built from the request; a path without its own answer gets a plain "OK"
// with an empty __dat. Master tables are served from a data folder when one is given. A login answer sets a
// session cookie (the account's token); requests carrying it name their account by it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        // The nearcast ranges in tenths of a unit, as the client reads them: 30 and 60 units, so users who walk a few
        // seconds apart (6 units a second) stay near, where a third-person view keeps showing the other's avatar.
        const int NearDistance = 300, FarDistance = 600, RoomCapacity = 100;
        // The room's voice distances in metres (talk at full volume within the first, heard up to the second).
        const int ConversationalDistance = 4, AudibleDistance = 6;
        /// <summary>The form key the request's session cookie is read into.</summary>
        public const string SessionKey = "@session";
        static readonly string[] LoginPaths = { "login", "login_pc", "login_social", "login_web_token", "login_account_token" };

        readonly HttpListener listener = new HttpListener();
        readonly Accounts accounts;
        readonly Func<ulong, List<ulong>> usersIn;
        readonly Action<string> log;
        readonly string dataDir;
        readonly Dictionary<string, Func<Dictionary<string, string>, JObject>> json;
        // Downloads: a path prefix, and the bytes for the rest of the path (null: not found).
        readonly Dictionary<string, Func<string, Dictionary<string, string>, byte[]>> files = new Dictionary<string, Func<string, Dictionary<string, string>, byte[]>>();
        readonly VoiceChannels voiceChannels = new VoiceChannels();
        readonly Dictionary<string, Dictionary<string, string>> options = new Dictionary<string, Dictionary<string, string>>();
        public readonly int Port;
        public int RealtimePort;
        public List<int> VoicePorts = new List<int>();

        public HttpApi(int port, Accounts accounts, Func<ulong, List<ulong>> usersIn, string dataDir, Action<string> log)
        {
            this.accounts = accounts;
            this.usersIn = usersIn;
            this.dataDir = dataDir;
            this.log = log;
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            json = new Dictionary<string, Func<Dictionary<string, string>, JObject>>
            {
                { "check_version", CheckVersion },
                { "check_download", f => CheckDownload() },
                { "account/create", f => new JObject() },
                { "login", f => Login(accounts.Login(Get(f, "device_password"), null)) },
                { "login_pc", f => Login(accounts.Login(Get(f, "device_password"), Get(f, "account_name"))) },
                { "login_social", f => Login(accounts.Login(Get(f, "device_password"), Get(f, "social_type") + ":" + Get(f, "social_id"))) },
                { "login_web_token", f => Login(accounts.Login(Get(f, "device_password"), null)) },
                { "login_account_token", LoginAccountToken },
                { "account/token_check", f => new JObject { ["enable"] = TokenFits(f) != null } },
                { "my/profile", MyProfile },
                { "profile/edit", ProfileEdit },
                // No events are held here: the event asked for has no areas.
                { "ticket/guest", f => new JObject { ["eventTicketInfo"] = new JObject { ["eventAreaInfos"] = new JArray() } } },
                { "room/allow", RoomAllow },
                { "room/info", f => new JObject { ["room"] = Room(Get(f, "room_uuid")) } },
                { "room/user_list", RoomUserList },
                { "room/join_info_list", f => new JObject { ["roomJoinInfos"] = new JArray() } },
                { "inventory/list/all", f => new JObject { ["itemList"] = new JArray(), ["avatarPartsList"] = new JArray(), ["housingItemList"] = new JArray() } },
                { "voice/channel/join", f => WithAccount(f, a => voiceChannels.Join(f, a)) },
                { "voice/channel/leave", f => WithAccount(f, a => voiceChannels.Leave(f, a)) },
                { "voice/channel/list", voiceChannels.List },
                { "voice/channel/get", f => voiceChannels.Of(Get(f, "target_character_uuid")) },
                { "option/save", OptionSave },
                { "option/load", f => new JObject { ["option"] = JObject.FromObject(OptionsOf(f)) } },
            };
            files["master_data/download/"] = (name, f) => MasterFiles().Where(x => x.Name == name).Select(x => File.ReadAllBytes(x.FullName)).FirstOrDefault();
            // Each area of the client adds its answers in a file of its own (HttpApi.<Area>.cs).
            AddTitleAnswers();
            AddMainSceneAnswers();
            AddWorldAnswers();
            AddMediaAnswers();
            AddSocialAnswers();
            AddRoomAnswers();
            AddServiceAnswers();
            AddAvatarPlatformAnswers();
            AddStaffAnswers();
            AddWorldShareAnswers();
            AddWebViewAnswers();
            AddWorldVideoAnswers();
            AddNetworkTestAnswers();
            AddWorldViewsAnswers();
            AddGimmickContentAnswers();
            AddAccountAnswers();
            AddOperatorAnswers();
            AddAppUpdateAnswers();
            AddProfileAnswers();
        }

        partial void AddTitleAnswers();
        partial void AddMainSceneAnswers();
        partial void AddWorldAnswers();
        partial void AddMediaAnswers();
        partial void AddSocialAnswers();
        partial void AddRoomAnswers();
        partial void AddServiceAnswers();
        partial void AddAvatarPlatformAnswers();
        partial void AddStaffAnswers();
        partial void AddWorldShareAnswers();
        partial void AddWebViewAnswers();
        partial void AddWorldVideoAnswers();
        partial void AddNetworkTestAnswers();
        partial void AddOperatorAnswers();
        partial void AddAppUpdateAnswers();
        partial void AddWorldViewsAnswers();
        partial void AddGimmickContentAnswers();
        partial void AddProfileAnswers();
        partial void AddAccountAnswers();

        public void Start()
        {
            listener.Start();
            new Thread(Loop) { IsBackground = true, Name = "http " + Port }.Start();
        }

        public void Stop()
        {
            try { listener.Close(); } catch (Exception) { }
            StopAvatarPlatform();
        }

        partial void StopAvatarPlatform();

        static string Get(Dictionary<string, string> f, string key) { return f.TryGetValue(key, out var v) ? v : ""; }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext c;
                try { c = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(c));
            }
        }

        void Serve(HttpListenerContext c)
        {
            string path = c.Request.Url.AbsolutePath.Trim('/');
            try
            {
                var form = ReadForm(c.Request);
                if (c.Request.Cookies["session"] != null) form[SessionKey] = c.Request.Cookies["session"].Value;
                // The client's base URL may carry a path of its own: leading segments are dropped
                // until a known path is left.
                string known = path;
                string Download() { return files.Keys.FirstOrDefault(p => known.StartsWith(p)); }
                while (!json.ContainsKey(known) && Download() == null && known.Contains("/"))
                    known = known.Substring(known.IndexOf('/') + 1);
                string prefix = json.ContainsKey(known) ? null : Download();
                if (prefix != null)
                {
                    var bytes = files[prefix](known.Substring(prefix.Length), form);
                    if (bytes == null)
                    {
                        Reply(c, 404, Error(-404, "not found " + known));
                        log("http " + known + " -> 404");
                        return;
                    }
                    Reply(c, 200, PagePrefixes.Contains(prefix) ? "text/html; charset=utf-8" : "application/octet-stream", bytes);
                    log("http " + known + " -> " + bytes.Length + " bytes");
                    return;
                }
                bool own = json.TryGetValue(known, out var handler);
                var dat = own ? handler(form) : new JObject();
                if (dat == null)
                {
                    Reply(c, 200, Error(-1, "not allowed"));
                    log("http " + path + " -> error");
                    return;
                }
                if (LoginPaths.Contains(known) && dat["accountToken"] != null) c.Response.AppendCookie(new Cookie("session", (string)dat["accountToken"], "/"));
                Reply(c, 200, new JObject { ["__bas"] = Bas(), ["__dat"] = dat }.ToString(Newtonsoft.Json.Formatting.None));
                log("http " + path + (own ? " -> OK" : " -> OK (plain, nothing to answer)"));
            }
            catch (ApiError e)
            {
                Reply(c, 200, Error(e.Code, e.Message));
                log("http " + path + " -> error " + e.Code);
            }
            catch (Exception e)
            {
                Reply(c, 500, Error(-500, e.Message));
                log("http " + path + " failed: " + e.Message);
            }
            // What a request changed in the accounts is kept for the next run.
            accounts.Save();
        }

        static JObject Bas()
        {
            return new JObject { ["result"] = "OK", ["isMaintenance"] = 0, ["maintenanceStartDate"] = "", ["maintenanceEndDate"] = "" };
        }

        static string Error(int code, string message)
        {
            var bas = Bas();
            bas["result"] = "NG";
            return new JObject { ["__bas"] = bas, ["__err"] = new JObject { ["errCode"] = code, ["errMsg"] = message } }.ToString(Newtonsoft.Json.Formatting.None);
        }

        static void Reply(HttpListenerContext c, int status, string body)
        {
            Reply(c, status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(body));
        }

        internal static void Reply(HttpListenerContext c, int status, string type, byte[] body)
        {
            try
            {
                c.Response.StatusCode = status;
                c.Response.ContentType = type;
                c.Response.ContentLength64 = body.Length;
                c.Response.OutputStream.Write(body, 0, body.Length);
                c.Response.Close();
            }
            catch (Exception) { }
        }

        // --- forms ---

        static Dictionary<string, string> ReadForm(HttpListenerRequest req)
        {
            var form = new Dictionary<string, string>();
            byte[] body;
            using (var m = new MemoryStream())
            {
                req.InputStream.CopyTo(m);
                body = m.ToArray();
            }
            string type = req.ContentType ?? "";
            int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (b >= 0)
            {
                ReadMultipart(body, "--" + type.Substring(b + 9).Split(';')[0].Trim().Trim('"'), form);
                return form;
            }
            foreach (var pair in Encoding.UTF8.GetString(body).Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string k = eq < 0 ? pair : pair.Substring(0, eq), v = eq < 0 ? "" : pair.Substring(eq + 1);
                form[Uri.UnescapeDataString(k.Replace('+', ' '))] = Uri.UnescapeDataString(v.Replace('+', ' '));
            }
            return form;
        }

        /// <summary>Text parts of a multipart form; file parts are kept as their length, their bytes as Latin-1 text under "name.file", their file name under "name.name".</summary>
        static void ReadMultipart(byte[] body, string boundary, Dictionary<string, string> form)
        {
            // Latin-1 keeps one char per byte, so offsets in the text are offsets in the body.
            string text = Encoding.GetEncoding(28591).GetString(body);
            foreach (var part in text.Split(new[] { boundary }, StringSplitOptions.None))
            {
                int headEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headEnd < 0) continue;
                string head = part.Substring(0, headEnd);
                int n = head.IndexOf("name=\"", StringComparison.Ordinal);
                if (n < 0) continue;
                string name = head.Substring(n + 6, head.IndexOf('"', n + 6) - n - 6);
                string value = part.Substring(headEnd + 4);
                if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
                var raw = Encoding.GetEncoding(28591).GetBytes(value);
                form[name] = head.Contains("filename=") ? raw.Length.ToString() : Encoding.UTF8.GetString(raw);
                if (head.Contains("filename=")) form[name + ".file"] = value;
                int file = head.IndexOf("filename=\"", StringComparison.Ordinal);
                if (file >= 0) form[name + ".name"] = head.Substring(file + 10, head.IndexOf('"', file + 10) - file - 10);
            }
        }

        // --- answers ---

        JObject CheckVersion(Dictionary<string, string> f)
        {
            // The client's own version is the current one; the other servers are this one (empty), the web view server its web root.
            return new JObject
            {
                ["appVersion"] = Get(f, "app_version"), ["appStoreUrl"] = "", ["assetBundleServerUrl"] = "",
                ["webViewServerUrl"] = WebViewServerUrl, ["isReviewVersion"] = 0, ["reviewServerUrl"] = "", ["resWebServerUrl"] = "",
            };
        }

        IEnumerable<FileInfo> MasterFiles()
        {
            if (string.IsNullOrEmpty(dataDir) || !Directory.Exists(dataDir)) return new FileInfo[0];
            return new DirectoryInfo(dataDir).GetFiles("*.db").Where(x => x.Name != "version.db");
        }

        JObject CheckDownload()
        {
            var list = new JArray();
            foreach (var file in MasterFiles())
                list.Add(new JObject
                {
                    ["name"] = Path.GetFileNameWithoutExtension(file.Name), ["size"] = (int)file.Length,
                    ["modified"] = (int)(file.LastWriteTimeUtc - new DateTime(1970, 1, 1)).TotalSeconds,
                });
            return new JObject { ["masterVersionList"] = list, ["assetBundleVersionList"] = new JArray() };
        }

        JObject Login(Account a)
        {
            return new JObject
            {
                ["characterUuid"] = a.Uuid, ["accountToken"] = a.Token, ["characterId"] = a.CharacterId,
                ["accessKey"] = a.AccessKey, ["accountMail"] = a.Mail, ["accountGrade"] = 0, ["isMaintenanceAccount"] = false,
                ["nearDistance"] = NearDistance, ["farDistance"] = FarDistance, ["defaultAvatarSlotNo"] = 0,
                ["defaultRoom"] = Room(""), ["validateUrl"] = "", ["validateExprire"] = "",
                // the avatar the account made itself; the load-test client shows it on its dummies
                ["originalAvatar"] = new JObject { ["binaryCode"] = "original-" + a.CharacterId, ["binaryVersion"] = 1, ["binaryName"] = a.Name, ["characterId"] = a.CharacterId.ToString() },
            };
        }

        Account TokenFits(Dictionary<string, string> f)
        {
            // The token names its login: the character UUID saved beside it may be an earlier login's.
            return accounts.ByToken(Get(f, "account_token"));
        }

        JObject LoginAccountToken(Dictionary<string, string> f)
        {
            // A token login renews the token of the character it names.
            var a = TokenFits(f);
            return a == null ? null : Login(accounts.Renew(a));
        }

        JObject WithAccount(Dictionary<string, string> f, Func<Account, JObject> answer)
        {
            var a = accounts.Of(f);
            return a == null ? null : answer(a);
        }

        JObject MyProfile(Dictionary<string, string> f)
        {
            var a = accounts.Of(f);
            if (a == null) return null;
            return new JObject
            {
                ["characterUuid"] = a.Uuid, ["accountName"] = a.Name, ["accountComment"] = a.Comment,
                ["accountProfile"] = a.Profile, ["payPoint"] = 0, ["freePoint"] = 0,
            };
        }

        JObject ProfileEdit(Dictionary<string, string> f)
        {
            var a = accounts.Of(f);
            if (a == null) return null;
            if (f.TryGetValue("name", out var name)) a.Name = name;
            if (f.TryGetValue("comment", out var comment)) a.Comment = comment;
            if (f.TryGetValue("profile", out var profile)) a.Profile = profile;
            return MyProfile(f);
        }

        /// <summary>A room named by its UUID (a new one for an empty UUID); its number follows from the UUID.</summary>
        JObject Room(string uuid)
        {
            if (string.IsNullOrEmpty(uuid)) uuid = "00000000-0000-5000-8000-000000000001";
            int id = 1 + (int)((uint)uuid.Aggregate(17, (h, ch) => h * 31 + ch) % 1000000);
            return InNightHall(uuid, new JObject
            {
                ["roomUuid"] = uuid, ["roomId"] = id, ["roomName"] = "room " + id,
                ["binaryCode"] = WorldBinaryCode, ["binarySize"] = 0, ["binaryVersion"] = WorldBinaryVersion, ["characterId"] = 0, ["eventId"] = 0,
                ["nearDistance"] = NearDistance, ["farDistance"] = FarDistance,
                ["conversationalDistance"] = ConversationalDistance, ["audibleDistance"] = AudibleDistance, ["roomJoinRealNum"] = usersIn((ulong)id).Count,
                ["roomJoinMaxNum"] = RoomCapacity, ["roomProfile"] = "", ["staffCharacters"] = new JArray(),
            });
        }

        /// <summary>The characters joined to the room's world on the realtime port now.</summary>
        JObject RoomUserList(Dictionary<string, string> f)
        {
            var room = Room(Get(f, "room_uuid"));
            var list = new JArray();
            foreach (var id in usersIn((ulong)(int)room["roomId"]))
            {
                var a = accounts.ByCharacterId(id);
                list.Add(new JObject
                {
                    ["characterId"] = (long)id, ["characterUuid"] = a?.Uuid ?? "", ["name"] = a?.Name ?? "",
                    ["profile"] = a?.Profile ?? "", ["avatarBinaryCode"] = "", ["isOnline"] = true,
                });
            }
            return new JObject { ["characterList"] = list };
        }

        JObject RoomAllow(Dictionary<string, string> f)
        {
            // The realtime server is this stand-in's own record port.
            var room = Room(Get(f, "room_uuid"));
            room["allowJoin"] = "true";
            room["host"] = "127.0.0.1";
            room["port"] = RealtimePort.ToString();
            room["wsHost"] = "127.0.0.1";
            room["parallelOffsetX"] = 0;
            room["parallelOffsetZ"] = 0;
            room["is3dVoiceDisabled"] = false;
            // The voice servers are this stand-in's voice ports, spread as the client's own table spreads them: 3D voice
            // on the second and third, the share camera, loudspeaker and private chat on the first.
            JObject Voice(int i) => new JObject { ["host"] = "127.0.0.1", ["port"] = VoicePorts[i % VoicePorts.Count].ToString(), ["wsHost"] = "127.0.0.1" };
            if (VoicePorts.Count == 0) return room;
            room["shareCameraServerInfo"] = Voice(0);
            room["loudspeakerVoiceChatServerInfos"] = new JArray(Voice(0));
            room["pvcVoiceChatServerInfos"] = new JArray(Voice(0));
            room["threeDVoiceChatServerInfos"] = new JArray(Voice(1), Voice(2));
            return room;
        }

        Dictionary<string, string> OptionsOf(Dictionary<string, string> f)
        {
            var a = accounts.Of(f);
            string key = a == null ? "" : a.Uuid;
            lock (options)
            {
                if (!options.TryGetValue(key, out var o)) options[key] = o = new Dictionary<string, string>();
                return o;
            }
        }

        JObject OptionSave(Dictionary<string, string> f)
        {
            var o = OptionsOf(f);
            lock (options) foreach (var kv in f) if (kv.Key != "character_uuid") o[kv.Key] = kv.Value;
            return new JObject();
        }
    }
}
