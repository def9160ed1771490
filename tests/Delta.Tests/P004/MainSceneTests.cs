using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Delta.Avatar;
using Delta.Avatar.Default;
using Delta.Core.Asset_Bundle;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Master;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>
    /// The main scene's boot through the program's own objects: AppStarter as the Player makes it, the title's
    /// request for the main scene, and MainScene built when that scene loads as the Player builds it, against the
    /// GameServer stand-in. A new run resets the engine and boots again on the same data folder and server.
    /// </summary>
    [Collection("Engine")]
    public class MainSceneTests : ClientTest
    {
        readonly List<string> loaded = new List<string>();
        readonly Action<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> onLoaded;

        public MainSceneTests()
        {
            // the shipped StreamingAssets bundles beside the built master tables, as the start copies them
            string from = Path.Combine(Root, "Delta", "StreamingAssets", "Windows");
            foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var to = Path.Combine(Data, "Data", "StreamingAssets", "Windows", f.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to, true);
            }
            onLoaded = (scene, mode) =>
            {
                loaded.Add(scene.name);
                // the main scene's root object, as the Player builds it
                if (scene.name == SceneManager.SceneName.Normerel_Main.ToString())
                {
                    var main = new GameObject("MainScene");
                    main.SetActive(false);
                    main.AddComponent<MainScene>().defaultLight = new GameObject("Directional Light");
                    main.SetActive(true);
                }
            };
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += onLoaded;
        }

        public override void Dispose()
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= onLoaded;
            EndRun();
            // the process-wide state the runs set, as the other tests expect to find it
            ResetProcessState();
            base.Dispose();
        }

        /// <summary>What a new process starts with: AppStarter's once-per-process flag cleared, AppConfig's settings unread,
        /// no inventory fetched.</summary>
        static void ResetProcessState()
        {
            const System.Reflection.BindingFlags Static = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            typeof(AppStarter).GetField("initialized_", Static).SetValue(null, false);
            typeof(AppConfig).GetField("instance_", Static).SetValue(null, null);
            typeof(Delta.Network.Inventory.InventoryManager).GetField("instance", Static).SetValue(null, null);
        }

        /// <summary>A run of the program: the boot to the title, then the title's start of an automatically registered account.</summary>
        void Run()
        {
            ResetProcessState();
            loaded.Clear();
            StartApp(AppConfig.FlowType.Basic);
            Assert.True(EngineLoop.TickUntil(() => loaded.Contains(SceneManager.SceneName.Normerel_Title.ToString()), 3000), "scenes: " + string.Join(", ", loaded));
            DeviceTypeManager.Instance.accountRegistrationMode = DeviceTypeManager.AccountRegistrationMode.Auto;
            SceneManager.Instance.ChangeScene(SceneManager.SceneName.Normerel_Main);
            Assert.True(EngineLoop.TickUntil(() => loaded.Contains(SceneManager.SceneName.Normerel_Main.ToString()), 600), "scenes: " + string.Join(", ", loaded));
        }

        /// <summary>The end of a run's process also ends the avatar manager's worker thread.</summary>
        static void EndRun()
        {
            if (OtherAvatarManager.HasInstance) UnityEngine.Object.DestroyImmediate(OtherAvatarManager.Instance);
        }

        /// <summary>A new run of the program on the same data folder (the server keeps running).</summary>
        void NewRun()
        {
            EndRun();
            EngineLoop.Reset();
            EngineLoop.DataFolder = Data;
            Run();
        }

        /// <summary>Gives the first-start name as the user types it and presses OK.</summary>
        void SetFirstName(string name)
        {
            Assert.True(EngineLoop.TickUntil(() => UnityEngine.Object.FindObjectOfType<PopupFirstStartNameSet>() != null, 3000), Log());
            var popup = UnityEngine.Object.FindObjectOfType<PopupFirstStartNameSet>();
            popup.GetComponentInChildren<UnityEngine.UI.InputField>().text = name;
            popup.Decision();
        }

        /// <summary>Runs frames until the main scene's boot asks to join the room (once more than so far).</summary>
        void UntilRoomRequest()
        {
            int before = Seen("room/allow");
            Assert.True(EngineLoop.TickUntil(() => Seen("room/allow") > before, 3000), Log());
        }

        string Log() => string.Join("\n", ServerLog);

        int Seen(string path) => ServerLog.Count(l => l.StartsWith("http ") && l.Contains(path));

        [Fact]
        public void FirstStart_SetsTheNameAndAsksToJoinTheRoomWithItsMenusBuilt()
        {
            Run();
            SetFirstName("Alice");
            UntilRoomRequest();
            Assert.Equal("Alice", UserInfoManager.Instance.myProfileData.accountName);
            Assert.True(ServerSaw("profile/edit"));
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<CommonMenu>());
            Assert.True(MainMenu.Instance.IsInitialized);
            Assert.NotNull(MainMenu.Instance.GameMenu);
        }

        [Fact]
        public void Options_SavedInOneRun_AreRestoredInTheNext()
        {
            Run();
            SetFirstName("Alice");
            UntilRoomRequest();
            // the option menu's name-plate switch, then closing the menu saves the view settings
            Assert.True(AppConfig.Instance.SetNameplateDisplay(false));
            MenuOption.SaveViewSetting(null);

            NewRun();
            UntilRoomRequest();
            Assert.False(AppConfig.Instance.showOtherNamePlate);
        }

        [Fact]
        public void SaveData_KeepsTheCharacterAcrossRuns_SoTheNameIsAskedOnlyAtTheFirstStart()
        {
            Run();
            SetFirstName("Alice");
            UntilRoomRequest();
            string uuid = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
            Assert.True(Delta.SaveData.SaveDataManager.GetBool_UserData(uuid, "IsFirstStart", false));

            NewRun();
            UntilRoomRequest();
            Assert.Equal(uuid, UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid);
            Assert.Equal("Alice", UserInfoManager.Instance.myProfileData.accountName);
            Assert.False(Delta.SaveData.SaveDataManager.GetBool_UserData(uuid, "IsFirstStart", true));
            Assert.Null(UnityEngine.Object.FindObjectOfType<PopupFirstStartNameSet>());
            Assert.Equal(1, Seen("account/create"));
        }

        [Fact]
        public void Masters_AreReadAfterTheirDownload_AndFromTheLocalCopyInTheNextRun()
        {
            Run();
            SetFirstName("Alice");
            UntilRoomRequest();
            Assert.True(ServerSaw("master_data/download/mst_avatar_parts.db"));
            var parts = MasterDataManager.Instance.GetMasterData<AvatarPartsMaster>().GetRecordValues<AvatarPartsRecord>();
            Assert.Contains(parts, p => p.mst_category_id == DefaultAvatarCache.mst_category_avatar_parts_body && p.gender == (int)DefaultAvatar.Gender.Male);
            // the default avatar is made up from the avatar masters; any table out of step with the others gives null
            DefaultAvatarCache.Instance.Initialize();
            var male = DefaultAvatarCache.Instance.GetDefaultData(DefaultAvatar.Gender.Male);
            Assert.NotNull(male);
            Assert.Equal((int)DefaultAvatar.Gender.Male, parts.First(p => p.id == male.mstAvatarPartsBodyId).gender);

            int downloads = Seen("master_data/download/");
            NewRun();
            UntilRoomRequest();
            Assert.Equal(downloads, Seen("master_data/download/"));
            Assert.Equal(parts.Length, MasterDataManager.Instance.GetMasterData<AvatarPartsMaster>().Records.Length);
        }

        [Fact]
        public void Masters_ThatCannotBeRead_StopTheBootBeforeItAsksToJoinTheRoom()
        {
            // the server's avatar parts table, damaged
            File.WriteAllBytes(Path.Combine(Data, "Data", "StreamingAssets", "db", "mst_avatar_parts.db"), new byte[] { 1, 2, 3, 4 });
            Run();
            SetFirstName("Alice");
            Assert.True(EngineLoop.TickUntil(() => UnityEngine.Object.FindObjectOfType<ErrorPopup>() != null, 3000), Log());
            Assert.False(EngineLoop.TickUntil(() => Seen("room/allow") > 0, 600), Log());
        }

        [Fact]
        public void Bundles_ListedByCheckDownload_AreFetchedAtBoot_AndTheirAssetsLoad()
        {
            var tree = new JObject { ["name"] = "Sign", ["components"] = new JArray(new JObject { ["m_Script"] = "UnityEngine.BoxCollider" }) };
            Server.Bundles.Add("props/sign", new JObject { ["Assets/Props/Sign.prefab"] = GameServer.AssetBundles.Prefab(tree) });
            Run();
            SetFirstName("Alice");
            UntilRoomRequest();
            Assert.True(ServerSaw("asset_bundle/download/Windows/Windows"));
            Assert.True(ServerSaw("asset_bundle/download/Windows/props/sign"));

            GameObject sign = null;
            AssetBundleManager.Instance.StartLoadAssetBundle<GameObject>("props/sign", prefab => sign = prefab);
            Assert.True(EngineLoop.TickUntil(() => sign != null, 600), Log());
            Assert.Equal("Sign", sign.name);
            Assert.NotNull(sign.GetComponent<BoxCollider>());
        }
    }
}
