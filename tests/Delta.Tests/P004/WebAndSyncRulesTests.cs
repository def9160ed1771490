/*
 * Two rules are checked here: a web request answered "NG" reaches its failure callback with the
 * server's errCode and holds the queued request behind it until FailedNextRequest, and master
 * tables built with one key load only when that key is set again. The three fields capture
 * DELTA_SERVER, DELTA_MASTER_KEY and SSLEnabled at construction so Dispose restores them before
 * the base teardown.
 */
using System;
using System.IO;
using System.Linq;
using Delta.Network.Container;
using Delta.Network.Master;
using Delta.Network.WebRequest;
using Delta.Tests.P002;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>
    /// The rules the program rests on: the web request queue stops at a refused answer, and the master
    /// tables load only when decrypted with the key they were built with.
    /// </summary>
    [Collection("Engine")]
    public class WebAndSyncRulesTests : EngineTest
    {
        readonly string _previousServer = Environment.GetEnvironmentVariable("DELTA_SERVER");
        readonly string _previousKey = Environment.GetEnvironmentVariable("DELTA_MASTER_KEY");
        readonly bool _previousSsl = WebRequestManager.SSLEnabled;

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("DELTA_SERVER", _previousServer);
            Environment.SetEnvironmentVariable("DELTA_MASTER_KEY", _previousKey);
            WebRequestManager.SSLEnabled = _previousSsl;
            base.Dispose();
        }

        [Fact]
        public void RefusedAnswer_ReachesTheFailureWithItsErrCode_AndHoldsTheNextRequestUntilFailedNextRequest()
        {
            // Only /refused answers NG with errCode 1234; every other path answers OK.
            using (var server = new LoopbackServer((request, response) => request.Path == "/refused"
                ? "{\"__bas\":{\"result\":\"NG\"},\"__err\":{\"errCode\":1234,\"errMsg\":\"no\"}}"
                : "{\"__bas\":{\"result\":\"OK\"}}"))
            {
                // The trailing slash makes the request named "refused" reach /refused, as the
                // recorded paths below show.
                Environment.SetEnvironmentVariable("DELTA_SERVER", server.Url + "/");
                WebRequestManager.SSLEnabled = false;
                WebRequestManager.URLtype = WebRequestManager.ConnectURLtype.Release;
                var manager = WebRequestManager.Instance;
                ErrorContainer error = null;
                bool nextDone = false;

                manager.StartRequest("refused", WebRequestManager.ReceiveType.Json, new WWWForm(), () => { }, (code, e) => error = e);
                // Queued behind "refused", so it is sent only once the queue lets it go.
                manager.StartRequest("next", WebRequestManager.ReceiveType.Json, new WWWForm(), () => nextDone = true);

                Assert.True(EngineLoop.TickUntil(() => error != null, 2000));
                Assert.Equal(1234, error.errCode);
                // Twenty ticks are a bounded wait whose result is ignored; the next line asserts
                // the request stayed held.
                EngineLoop.TickUntil(() => nextDone, 20);
                Assert.False(nextDone);
                Assert.Equal(new[] { "/refused" }, server.Requests.Select(r => r.Path));

                // Releases the held request; only then does /next reach the server.
                manager.FailedNextRequest();
                Assert.True(EngineLoop.TickUntil(() => nextDone, 2000));
                Assert.Equal(new[] { "/refused", "/next" }, server.Requests.Select(r => r.Path));
            }
        }

        [Theory]
        [InlineData("delta-master-key", true)]
        [InlineData("other-master-key", false)]
        public void BundledTable_LoadsOnlyWithTheKeyItWasBuiltWith(string loadKey, bool loads)
        {
            // Walks up from the test binaries' folder until the folder holding Delta.sln, the
            // repository root, is found.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Delta.sln"))) root = Path.GetDirectoryName(root);
            Environment.SetEnvironmentVariable("DELTA_MASTER_KEY", "delta-master-key");
            // Builds the tables from Delta/MasterData into StreamingAssets/db with the build key;
            // 0 is the builder's success exit code.
            Assert.Equal(0, MasterDataBuilder.Program.Main(new[] { Path.Combine(root, "Delta", "MasterData"), Path.Combine(Application.streamingAssetsPath, "db") }));

            // Only the load key changes: "delta-master-key" matches the build, "other-master-key"
            // does not.
            Environment.SetEnvironmentVariable("DELTA_MASTER_KEY", loadKey);
            var manager = MasterDataManager.Instance;
            manager.Init("jpn");
            bool done = false;
            // The coroutine runs on engine loop ticks, so TickUntil drives it to its callback.
            manager.StartCoroutine(manager.LoadMastersFromStreamingAssets(() => done = true));

            Assert.True(EngineLoop.TickUntil(() => done, 2000));
            // With the wrong key the load still completes, but flagged failed and with the system
            // text table not loaded.
            Assert.Equal(!loads, manager.IsFailed);
            Assert.Equal(loads, manager.GetMasterData<LocalizeSystemTextMaster>().IsLoaded);
        }
    }
}
