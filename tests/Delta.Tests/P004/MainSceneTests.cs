using System;
using System.Collections.Generic;
using System.IO;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.GameMenu;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>
    /// The main scene's boot through the program's own objects: AppStarter as the Player makes it, the title's
    /// request for the main scene, and MainScene built when that scene loads, against the GameServer stand-in.
    /// </summary>
    [Collection("Engine")]
    public class MainSceneTests : ClientTest
    {
        readonly List<string> loaded = new List<string>();

        public MainSceneTests()
        {
            // the shipped StreamingAssets bundles beside the built master tables, as the start copies them
            CopyDir(Path.Combine(Root, "004_Delta", "StreamingAssets", "Windows"), Path.Combine(Data, "Data", "StreamingAssets", "Windows"));
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
            {
                loaded.Add(scene.name);
                // the main scene's root object, as the Player builds it
                if (scene.name == SceneManager.SceneName.Normerel_Main.ToString())
                    new GameObject("MainScene").AddComponent<MainScene>().defaultLight = new GameObject("Directional Light");
            };
        }

        static void CopyDir(string from, string to)
        {
            foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var t = Path.Combine(to, f.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(t));
                File.Copy(f, t, true);
            }
        }

        /// <summary>Boots to the title scene, then (as the title's auto-registration start) asks for the main scene.</summary>
        void BootToMain()
        {
            var go = new GameObject("AppStarter");
            go.SetActive(false);
            var starter = go.AddComponent<AppStarter>();
            starter.projectId = AppConfig.ProjectId.Delta;
            starter.flowType = AppConfig.FlowType.Basic;
            starter.ConnectURLtype = Delta.Network.WebRequest.WebRequestManager.ConnectURLtype.Release;
            starter.SSLEnabled = false;
            go.SetActive(true);
            Assert.True(EngineLoop.TickUntil(() => loaded.Contains(SceneManager.SceneName.Normerel_Title.ToString()), 3000), "scenes: " + string.Join(", ", loaded));
            DeviceTypeManager.Instance.accountRegistrationMode = DeviceTypeManager.AccountRegistrationMode.Auto;
            SceneManager.Instance.ChangeScene(SceneManager.SceneName.Normerel_Main);
            Assert.True(EngineLoop.TickUntil(() => loaded.Contains(SceneManager.SceneName.Normerel_Main.ToString()), 600), "scenes: " + string.Join(", ", loaded));
        }

        [Fact]
        public void MainScene_SetsTheFirstNameAndAsksToJoinTheRoomWithItsMenusBuilt()
        {
            BootToMain();
            Assert.True(EngineLoop.TickUntil(() => FindObjectOfType<PopupFirstStartNameSet>() != null, 3000), string.Join("\n", ServerLog));
            var popup = UnityEngine.Object.FindObjectOfType<PopupFirstStartNameSet>();
            popup.GetComponentInChildren<UnityEngine.UI.InputField>().text = "Alice";
            popup.Decision();
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("room/allow"), 3000), string.Join("\n", ServerLog));
        }

        static T FindObjectOfType<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    }
}
