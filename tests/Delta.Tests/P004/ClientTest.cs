using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace Delta.Tests.P004
{
    /// <summary>
    /// Fresh engine state for one test of the client as the start runs it: the shipped Resources, the master tables
    /// built from Delta/MasterData into StreamingAssets, and the GameServer stand-in on 127.0.0.1 named by DELTA_SERVER.
    /// </summary>
    public abstract class ClientTest : IDisposable
    {
        protected static readonly string Root = FindRoot();
        protected readonly string Data = Path.Combine(Path.GetTempPath(), "delta-" + Guid.NewGuid().ToString("N"));
        protected readonly GameServer.Server Server;
        readonly List<string> serverLog = new List<string>();
        // The world bridge sets the world buffer's file scheme for the whole process: put back as found.
        readonly IwSdk.Component.Gimmick.IW_WorldBuffer.FileSystemSchemeDelegate scheme = IwSdk.Component.Gimmick.IW_WorldBuffer.localFileSystemScheme;

        protected ClientTest()
        {
            EngineLoop.Reset();
            // no inventory fetched yet, as in a new process (the main scene's runs of other tests fill it)
            typeof(Delta.Network.Inventory.InventoryManager).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            // nor realtime handlers from managers an earlier test made
            IWClient.OnHolder = null; IWClient.OnEntityUpdate = null; IWClient.OnEntityPosition = null; IWClient.OnEntityQuery = null;
            IWClient.OnUnicastResult = null; IWClient.OnEntityCreate = null; IWClient.OnEntityRemove = null; IWClient.OnDisConnect = null;
            IWClient.OnSysMsg = null; IWClient.OnChat = null; Delta.Network.RealTime.MunObjSync.OnNearcast = null; Delta.Network.RealTime.MunObjSync.OnUserUnicast = null;
            // nor a room join an earlier test's main scene left waiting (its frames stop the own avatar's moves)
            Delta.Ui.World.RoomManager.Reset();
            // nor a file chosen for a dialog an earlier test did not open
            SFB.StandaloneFileBrowser.StandInChoices.Clear();
            EngineLoop.DataFolder = Data;
            EngineLoop.ResourceRoots.Add(Path.Combine(Root, "Delta", "Resources"));
            Environment.SetEnvironmentVariable("DELTA_MASTER_KEY", "delta-master-key");
            if (MasterDataBuilder.Program.Main(new[] { Path.Combine(Root, "Delta", "MasterData"), Path.Combine(Data, "Data", "StreamingAssets", "db") }) != 0)
                throw new InvalidOperationException("master tables not built");
            Server = new GameServer.Server(0, 0, new[] { 0 }, Path.Combine(Data, "Data", "StreamingAssets", "db"));
            Server.Log = line => { lock (serverLog) serverLog.Add(line); };
            Environment.SetEnvironmentVariable("DELTA_SERVER", "127.0.0.1:" + Server.HttpPort + "/");
        }

        static string FindRoot()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Delta.sln"))) root = Path.GetDirectoryName(root);
            return root;
        }

        /// <summary>What a failed wait shows: the server's log.</summary>
        protected virtual string Seen => string.Join("\n", ServerLog);

        /// <summary>The master tables the server lists, downloaded and loaded as the main scene does.</summary>
        protected void DownloadMasters()
        {
            var versions = new System.Collections.Generic.List<Delta.Network.Master.MasterVersionRecord>();
            bool listed = false;
            Delta.Network.WebRequest.WebRequestManager.Instance.StartRequest("check_download", Delta.Network.WebRequest.WebRequestManager.ReceiveType.Json, Delta.Network.Container.CheckDownloadContainer.GetRequestData("eng"), () =>
            {
                foreach (var m in Delta.Network.Container.CheckDownloadContainer.GetResponse(Delta.Network.WebRequest.WebRequestManager.Instance.JsonText).__dat.masterVersionList)
                    versions.Add(new Delta.Network.Master.MasterVersionRecord { name = m.name, size = m.size, version = m.modified });
                listed = true;
            });
            Xunit.Assert.True(EngineLoop.TickUntil(() => listed, 500), Seen);
            var masters = Delta.Network.Master.MasterDataManager.Instance;
            bool done = false;
            masters.StartCoroutine(Run());
            System.Collections.IEnumerator Run()
            {
                yield return masters.StartCoroutine(masters.DownloadCheck(versions.ToArray()));
                masters.Init(Delta.Core.Language.ApplicationLanguage.Instance.Language);
                yield return masters.StartCoroutine(masters.DownloadMasters());
                done = true;
            }
            Xunit.Assert.True(EngineLoop.TickUntil(() => done, 1500), Seen);
            Xunit.Assert.False(masters.IsFailed, Seen);
        }

        /// <summary>The asset bundle manager as the main scene starts it, on the server check_version names.</summary>
        protected void StartAssetBundles()
        {
            var bundles = Delta.Core.Asset_Bundle.AssetBundleManager.Instance;
            bundles.URL = "http://127.0.0.1:" + Server.HttpPort + "/";
            bool ready = false;
            bundles.StartCoroutine(bundles.Initialize(ok => ready = ok));
            Xunit.Assert.True(EngineLoop.TickUntil(() => ready, 600), Seen);
        }

        /// <summary>Boots the app as the boot scene does: its AppStarter (Delta, the release server without SSL, the given flow).</summary>
        protected static void StartApp(Delta.Core.Utility.AppConfig.FlowType flowType)
        {
            var go = new UnityEngine.GameObject("AppStarter");
            go.SetActive(false);
            var starter = go.AddComponent<Delta.Core.Utility.AppStarter>();
            starter.projectId = Delta.Core.Utility.AppConfig.ProjectId.Delta;
            starter.flowType = flowType;
            starter.ConnectURLtype = Delta.Network.WebRequest.WebRequestManager.ConnectURLtype.Release;
            starter.SSLEnabled = false;
            go.SetActive(true);
        }

        /// <summary>
        /// This process's user's part of the main scene: the device AppStarter makes, the main menu, the list of other players, the avatar position the room join makes, the bridge, the network
        /// players and the realtime client.
        /// </summary>
        protected void MakeMainScene(bool mainMenu = true)
        {
            UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Prefab/Device/PlayerDevice"));
            if (mainMenu) UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Prefab/Menu/_Main/MainMenu"));
            var others = new UnityEngine.GameObject("OtherAvatarManager").AddComponent<Delta.Avatar.OtherAvatarManager>();
            others.OtherList = new UnityEngine.GameObject("OtherPlayerList").AddComponent<Delta.Avatar.OtherPlayerList>();
            others.OtherList.transform.SetParent(others.transform);
            EngineLoop.Tick();
            Delta.Device.MoveManager.Instance.MoveSimulateObjInstance();
            Delta.VtClient.IW_Bridge.Instance.Initialize();
            _ = Delta.Network.RealTime.NetworkPlayerManager.Instance;
            _ = IWClient.Instance;
            EngineLoop.Tick();
        }

        /// <summary>This process's realtime client connects to the server and joins the world as the given character.</summary>
        protected void JoinRealtime(ulong world, ulong characterId, ulong accessKey)
        {
            var client = IWClient.Instance;
            bool joined = false;
            IWClient.OnJoinRoom += () => joined = true;
            client.ConnectServer(new[] { new Delta.Network.RealTime.PortData { port = (ushort)Server.RealtimePort, type = Mrs.MrsConnectionType.MRS_CONNECTION_TYPE_TCP } }, "127.0.0.1", 3000);
            Xunit.Assert.True(EngineLoop.TickUntil(() => client.isConnect, 600), Seen);
            client.Join(world, characterId, accessKey);
            Xunit.Assert.True(EngineLoop.TickUntil(() => joined, 600), Seen);
        }

        /// <summary>The server's log lines so far.</summary>
        protected string[] ServerLog { get { lock (serverLog) return serverLog.ToArray(); } }

        protected bool ServerSaw(string path) => ServerLog.Any(l => l.StartsWith("http ") && l.Contains(path));

        /// <summary>The bridge's Start hooks the gimmick statics and sets the world buffer's file scheme for the whole
        /// process: the other tests get them back unhooked and as found.</summary>
        internal static void PutBackWorldStatics(IwSdk.Component.Gimmick.IW_WorldBuffer.FileSystemSchemeDelegate scheme)
        {
            IwSdk.Component.Gimmick.IW_GimmickBase.SetOnCollisionDelegate(null);
            IwSdk.Component.Gimmick.IW_GimmickBase.SetServerTimeDelegate(null);
            IwSdk.Component.Gimmick.IW_GimmickBase.SetOnTimerDelegate(null);
            IwSdk.Component.Gimmick.IW_GimmickBase.SetExternalExecuteDelegate(null);
            IwSdk.Component.Gimmick.IW_GimmickBase.SetExternalExecuteActionDelegate(null);
            IwSdk.Component.Gimmick.IW_GimmickBase.SetUISupport_DropDownDelegate(null);
            IwSdk.Component.Gimmick.IW_GimmickBase.SetOnEnableDelegate(null);
            IwSdk.Component.IW_EntryAuthorityArea.GlobalAuthoritySelfCheck = null;
            IwSdk.Component.Gimmick.IW_WorldBuffer.localFileSystemScheme = scheme;
        }

        public virtual void Dispose()
        {
            PutBackWorldStatics(scheme);
            Server.Stop();
            EngineLoop.Reset();
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}
