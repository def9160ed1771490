/*
 * Tests DummyAccountLogin against a loopback HTTP server that answers each login by its
 * device_password: "refused" gets an NG result, and any other password gets an OK body whose uuid
 * and avatar code embed the password and whose numbers come from its length. The constructor
 * points DELTA_SERVER at that server, and Dispose puts the previous value back before shutting the
 * server down. LogIn configures the component through JSON before it runs, then ticks the engine
 * until it reports login finished.
 */
using System;
using System.Linq;
using Delta.DummyClient;
using Delta.Tests.P002;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    [Collection("Engine")]
    public class DummyAccountLoginTests : EngineTest
    {
        readonly string _previousServer = Environment.GetEnvironmentVariable("DELTA_SERVER");
        readonly LoopbackServer _server = new LoopbackServer((request, response) =>
        {
            var password = request.Form["device_password"];
            if (password == "refused")
                return "{\"__bas\":{\"result\":\"NG\"},\"__err\":{\"errCode\":-1,\"errMsg\":\"not allowed\"}}";
            // The length drives characterId, accessKey (times 1000) and binaryVersion, so "pw-one"
            // yields 6, 6000 and 6.
            var id = password.Length;
            return "{\"__bas\":{\"result\":\"OK\"},\"__dat\":{\"characterUuid\":\"uuid-" + password + "\",\"accountToken\":\"t\",\"characterId\":" + id +
                   ",\"accessKey\":" + (id * 1000) + ",\"originalAvatar\":{\"binaryCode\":\"avt-" + password + "\",\"binaryVersion\":" + id + "}}}";
        });

        public DummyAccountLoginTests()
        {
            Environment.SetEnvironmentVariable("DELTA_SERVER", _server.Url + "/");
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("DELTA_SERVER", _previousServer);
            _server.Dispose();
            base.Dispose();
        }

        static DummyAccountLogin LogIn(params string[] passwords)
        {
            var go = new GameObject("DummyTest");
            // The object stays inactive until the passwords, host, port and room are written into
            // the component, so its start-up reads them.
            go.SetActive(false);
            var login = go.AddComponent<DummyAccountLogin>();
            JsonUtility.FromJsonOverwrite("{\"devicePasswords\":[" + string.Join(",", passwords.Select(p => "\"" + p + "\"")) +
                                          "],\"accessHost\":\"127.0.0.1\",\"accessPort\":\"5000\",\"roomId\":7}", login);
            go.SetActive(true);
            // Fails the test if loginFlag is not set within 2000 engine ticks.
            Assert.True(EngineLoop.TickUntil(() => login.loginFlag, 2000));
            return login;
        }

        [Fact]
        public void LogsEachAccountIn_KeepsWhatTheDummiesJoinWith_AndTheFirstOriginalAvatar()
        {
            var login = LogIn("pw-one", "pw-three");

            Assert.Equal(new[] { "uuid-pw-one", "uuid-pw-three" }, login.loginDatas.Select(d => d.characterUuid));
            // 6000 and 8000 are the lengths of "pw-one" (6) and "pw-three" (8) times 1000.
            Assert.Equal(new ulong[] { 6000, 8000 }, login.loginDatas.Select(d => d.accessKey));
            Assert.All(login.loginDatas, d => Assert.Equal("127.0.0.1:5000", d.accessHost + ":" + d.accessPort));
            Assert.Equal("avt-pw-one", login.OriginalAvatar.binaryCode);
            Assert.Equal(7UL, login.SelectRoom.roomId);
        }

        [Fact]
        public void RefusedLogin_IsSkipped_AndLoginStillFinishes()
        {
            var login = LogIn("refused", "pw-two");

            Assert.Equal(new[] { "uuid-pw-two" }, login.loginDatas.Select(d => d.characterUuid));
            // Version 6 is the length of "pw-two", so the avatar comes from the first accepted
            // login, not the refused one.
            Assert.Equal(6, login.OriginalAvatar.binaryVersion);
        }
    }
}
