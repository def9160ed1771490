using System;
using System.Collections.Generic;
using System.IO;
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
    public class BootTests : IDisposable
    {
        readonly GameServer.Server server;
        readonly List<string> serverLog = new List<string>();
        readonly string data;

        public BootTests()
        {
            EngineLoop.Reset();
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Delta.sln"))) root = Path.GetDirectoryName(root);
            data = Path.Combine(Path.GetTempPath(), "delta-boot-" + Guid.NewGuid().ToString("N"));
            EngineLoop.DataFolder = data;
            EngineLoop.ResourceRoots.Add(Path.Combine(root, "004_Delta", "Resources"));
            Environment.SetEnvironmentVariable("DELTA_MASTER_KEY", "delta-master-key");
            Assert.Equal(0, MasterDataBuilder.Program.Main(new[] { Path.Combine(root, "004_Delta", "MasterData"), Path.Combine(data, "Data", "StreamingAssets", "db") }));
            server = new GameServer.Server(0, 0, new[] { 0 });
            server.Log = line => { lock (serverLog) serverLog.Add(line); };
            Environment.SetEnvironmentVariable("DELTA_SERVER", "127.0.0.1:" + server.HttpPort + "/");
        }

        public void Dispose()
        {
            server.Stop();
            EngineLoop.Reset();
            try { Directory.Delete(data, true); } catch (IOException) { }
        }

        [Fact]
        public void Boot_RunsTheWholeStartAndAsksForTheTitleScene()
        {
            var loaded = new List<string>();
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
            var go = new GameObject("AppStarter");
            go.SetActive(false);
            var starter = go.AddComponent<AppStarter>();
            starter.projectId = AppConfig.ProjectId.Delta;
            starter.flowType = AppConfig.FlowType.Basic;
            starter.ConnectURLtype = Delta.Network.WebRequest.WebRequestManager.ConnectURLtype.Release;
            starter.SSLEnabled = false;
            go.SetActive(true);

            string title = SceneManager.SceneName.Normerel_Title.ToString();
            Assert.True(EngineLoop.TickUntil(() => loaded.Contains(title), 3000), "scenes loaded: " + string.Join(", ", loaded));
            lock (serverLog) Assert.Contains(serverLog, l => l.Contains("check_version"));
        }
    }
}
