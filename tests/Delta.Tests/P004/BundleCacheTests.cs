using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using Delta.Network.WebRequest;
using IwSdk.Common.Constant;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>An encrypted binary the bundle loader cached at its first load, loaded again from the cache.</summary>
    [Collection("Engine")]
    public class BundleCacheTests : ClientTest
    {
        [Fact]
        public void ACachedBinary_AsksForItsKeyAndLoadsAgain()
        {
            string id;
            using (var web = new WebClient())
            {
                var body = web.UploadValues("http://127.0.0.1:" + Server.HttpPort + "/login", new NameValueCollection { ["device_password"] = "user-a" });
                id = (string)Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(body))["__dat"]["characterId"];
            }
            WebRequestManager.SSLEnabled = false;
            var loader = new GameObject("loader").AddComponent<AsyncBundleLoader>();
            EngineLoop.Tick();
            for (int i = 0; i < 2; i++)
            {
                bool? ok = null;
                _ = loader.StartBundleLoadAsync("original-" + id, CategoryId.Avatar, false, 1, (s, r, n, inst, f, o, c) => (ok = s).Value);
                Assert.True(EngineLoop.TickUntil(() => ok != null, 600));
                Assert.True(ok);
                // the first load saves the downloaded file in the cache
                Assert.True(EngineLoop.TickUntil(() => Directory.GetFiles(IwSdk.Common.ThreadFileLoaderManager.GetBinaryFilePath()).Length == 1, 600));
            }
            // the second load read the cache: one download, but a key for each load
            Assert.Single(ServerLog.Where(l => l.Contains("binary/download")));
            Assert.Equal(2, ServerLog.Count(l => l.Contains("binary/crypt_key")));
            Object.DestroyImmediate(loader.gameObject);
        }
    }
}
