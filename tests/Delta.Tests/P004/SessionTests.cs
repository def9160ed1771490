using System;
using System.Collections.Specialized;
using System.Net;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>Two users against one GameServer: the client's requests are told apart from another's by its session.</summary>
    [Collection("Engine")]
    public sealed class SessionTests : ClientTest
    {
        [Fact]
        public void ClientsRequestsNameItsOwnAccount_AfterAnotherUserLogsIn()
        {
            WebRequestManager.SSLEnabled = false;
            var web = WebRequestManager.Instance;
            EngineLoop.Tick();
            LoginData login = null;
            web.StartRequest("login", WebRequestManager.ReceiveType.Json, LoginContainer.GetRequestData("device-a", ""),
                () => login = LoginContainer.GetResponse(web.JsonText).__dat);
            Assert.True(EngineLoop.TickUntil(() => login != null, 500));

            // another user logs in with a client of its own (no cookies shared) and names itself
            using (var other = new WebClient())
            {
                var b = Newtonsoft.Json.Linq.JObject.Parse(other.UploadString("http://127.0.0.1:" + Server.HttpPort + "/login", "device_password=device-b"));
                other.UploadValues("http://127.0.0.1:" + Server.HttpPort + "/profile/edit",
                    new NameValueCollection { ["character_uuid"] = (string)b["__dat"]["characterUuid"], ["name"] = "bob" });
            }

            // this client's my/profile names no character: its session says which
            MyProfileResponse mine = null;
            web.StartRequest("my/profile", WebRequestManager.ReceiveType.Json, MyProfileContainer.GetRequestData(),
                () => mine = MyProfileContainer.GetResponse(web.JsonText));
            Assert.True(EngineLoop.TickUntil(() => mine != null, 500));
            Assert.Equal("", mine.__dat.accountName);   // not bob's, the latest login
        }
    }
}
