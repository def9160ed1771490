using System;
using System.Collections.Generic;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>
    /// The client's boot through the program's own start object, AppStarter, as the Player stand-in makes it,
    /// against the GameServer stand-in on 127.0.0.1.
    /// </summary>
    [Collection("Engine")]
    public class BootTests : ClientTest
    {
        [Fact]
        public void Boot_RunsTheWholeStartAndAsksForTheTitleScene()
        {
            var loaded = new List<string>();
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
            StartApp(AppConfig.FlowType.Basic);

            string title = SceneManager.SceneName.Normerel_Title.ToString();
            Assert.True(EngineLoop.TickUntil(() => loaded.Contains(title), 3000), "scenes loaded: " + string.Join(", ", loaded));
            Assert.True(ServerSaw("check_version"));
            // its web view server is the one check_version names (it named none, so the terms page had no host)
            string terms = Delta.Webview.WebviewControl.Instance.TermsOfServiceURL;
            Assert.Equal("http://127.0.0.1:" + Server.HttpPort + "/web_view/termsofservice", terms);
            using (var web = new System.Net.WebClient()) Assert.Contains("termsofservice", web.DownloadString(terms));
        }
    }
}
