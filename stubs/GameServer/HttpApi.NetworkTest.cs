// Stand-in for the game's web API and web server, the title's network test: its test data, the server list
// (NetworkTest/serverData_<url type>.csv: a header row, then id, name, domain, IP, ports split by '/', protocol and the
// test's type per server) naming this stand-in as each server it stands in for (the speed test's download, the web and
// API servers, the realtime server and the video server; no voice server: the test's voice step needs the client's
// voice chat on, and no proxies), and the speed test's file
// (NetworkTest/speed_test.dat: 4 MB of zeros); the result the client sends (benchmark/send/result: its JSON, logged)
// and its inquiry (benchmark/send/inquiry: the mail address to answer and the result's lines, logged as the mail to the
// support), both refused when not in the client's form.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        const int SpeedTestBytes = 4 * 1024 * 1024;

        partial void AddNetworkTestAnswers()
        {
            files["NetworkTest/serverData_"] = (rest, f) => rest.EndsWith(".csv") ? Encoding.UTF8.GetBytes(NetworkTestServers()) : null;
            files["NetworkTest/speed_test.dat"] = (rest, f) => rest == "" ? new byte[SpeedTestBytes] : null;
            json["benchmark/send/result"] = f =>
            {
                var result = Json(Get(f, "result")) as JObject;
                if (result == null) return null;
                var servers = result["serverData"] as JArray ?? new JArray();
                log("network test result: server list " + result["getServerList"] + ", speed " + result["connectSpeed"] + ", servers "
                    + string.Join(" ", servers.Select(s => s["host"] + ":" + s["port"] + " " + s["status"])));
                return new JObject();
            };
            json["benchmark/send/inquiry"] = f =>
            {
                string mail = Get(f, "mail_address");
                var lines = Json(Get(f, "text")) as JArray;
                if (lines == null || mail.IndexOf('@') <= 0 || mail.EndsWith("@")) return null;
                log("mail to support: network test inquiry from " + mail + ": " + string.Join(" / ", lines.Select(l => (string)l)));
                return new JObject();
            };
        }

        static JToken Json(string text)
        {
            try { return JToken.Parse(text); }
            catch (JsonReaderException) { return null; }
        }

        /// <summary>The network test's server list: this stand-in as each server, in the order the test takes them (by
        /// type). The id is the realtime client's connection the test reads (one port: its first, 0).</summary>
        string NetworkTestServers()
        {
            string web = WebViewServerUrl, port = Port.ToString();
            var rows = new List<string>
            {
                "id,name,domain,ip,ports,protocols,type",
                "0,回線速度," + web + "NetworkTest/speed_test.dat,," + port + ",HTTP,0",
                "0,Webサーバー," + web + ",," + port + ",HTTP,1",
                "0,APIサーバー," + web + "check_version,," + port + ",HTTP,2",
                "0,アプリRT,,127.0.0.1," + RealtimePort + ",MRS_CONNECTION_TYPE_TCP,5",
                "0,動画サーバー," + FirstVideoUrl + ",," + port + ",HTTP,7",
            };
            return string.Join("\n", rows) + "\n";
        }
    }
}
