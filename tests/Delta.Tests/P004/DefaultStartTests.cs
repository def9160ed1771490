/*
 * Runs the real start from AppStarter through the title scene into the main scene without an event
 * ticket, then checks that the main scene's boot joins the room and makes the own avatar. A
 * sceneLoaded handler builds the main scene's roots (network manager, other-avatar lists, move
 * object, MainScene) on each main load, so the scene's own code finds them. Reset clears
 * AppStarter's and AppConfig's static state before the start and again afterwards. The finally
 * unhooks the handler and destroys the objects whose realtime handlers would otherwise outlive the
 * test.
 */
using System.IO;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.RealTime;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>A start without an event link (Basic flow, no ticket fetched): the main scene's boot joins the default
    /// room through the realtime server and makes the own avatar, with the scene roots as the Player builds them.</summary>
    [Collection("Engine")]
    public class DefaultStartTests : ClientTest
    {
        [Fact]
        public void DefaultStart_JoinsTheRoomWithoutATicket_AndHasItsOwnAvatar()
        {
            string from = Path.Combine(Root, "Delta", "StreamingAssets", "Windows");
            // Copies the platform's StreamingAssets tree into this test's data folder, keeping
            // each file's path below the Windows folder; the Substring drops the root and its
            // separator.
            foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var to = Path.Combine(Data, "Data", "StreamingAssets", "Windows", f.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to, true);
            }
            bool title = false;
            System.Action<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> onLoaded = (scene, mode) =>
            {
                // The |= keeps the flag true once the title scene has loaded, whatever scene loads
                // after it.
                title |= scene.name == SceneManager.SceneName.Normerel_Title.ToString();
                if (scene.name != SceneManager.SceneName.Normerel_Main.ToString()) return;
                var frontier = new GameObject("FrontierNetworkManager");
                // Made inactive so that the JSON overwrite sets networkJoin before the component's
                // enable-time code runs on SetActive(true); MainScene's default light is set the
                // same way.
                frontier.SetActive(false);
                JsonUtility.FromJsonOverwrite("{\"networkJoin\":true}", frontier.AddComponent<FrontierNetworkManager>());
                frontier.SetActive(true);
                var others = new GameObject("OtherAvatarManager").AddComponent<Delta.Avatar.OtherAvatarManager>();
                others.OtherList = new GameObject("OtherPlayerList").AddComponent<Delta.Avatar.OtherPlayerList>();
                MoveManager.Instance.MoveSimulateObjInstance();
                var main = new GameObject("MainScene");
                main.SetActive(false);
                main.AddComponent<Delta.Ui.GameMenu.MainScene>().defaultLight = new GameObject("Directional Light");
                main.SetActive(true);
            };
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += onLoaded;
            try
            {
                // Clears the once-per-process flag, so this AppStarter runs the whole start even
                // if an earlier test already ran one.
                Reset();
                var go = new GameObject("AppStarter");
                go.SetActive(false);
                var starter = go.AddComponent<AppStarter>();
                starter.flowType = AppConfig.FlowType.Basic;
                starter.SSLEnabled = false;
                go.SetActive(true);
                Assert.True(EngineLoop.TickUntil(() => title, 3000), Seen);
                // The registration mode is set before the main scene is requested; that scene's
                // first start then shows the name popup this test answers with "Alice".
                DeviceTypeManager.Instance.accountRegistrationMode = DeviceTypeManager.AccountRegistrationMode.Auto;
                SceneManager.Instance.ChangeScene(SceneManager.SceneName.Normerel_Main);
                Assert.True(EngineLoop.TickUntil(() => Object.FindObjectOfType<Delta.Ui.GameMenu.PopupFirstStartNameSet>() != null, 3000), Seen);
                var popup = Object.FindObjectOfType<Delta.Ui.GameMenu.PopupFirstStartNameSet>();
                popup.GetComponentInChildren<UnityEngine.UI.InputField>().text = "Alice";
                popup.Decision();

                // joined without a ticket: the own avatar object and its model
                Assert.True(EngineLoop.TickUntil(() => NetworkPlayerManager.HasInstance && NetworkPlayerManager.Instance.SelfAvatar != null, 3000), Seen);
                Assert.True(EngineLoop.TickUntil(() => MoveManager.Instance.Avatar != null, 600), Seen);
                Assert.Contains(ServerLog, l => l.Contains("join world"));
            }
            finally
            {
                // sceneLoaded is a static event: left hooked, the handler would build these roots
                // again in any later test's main scene.
                UnityEngine.SceneManagement.SceneManager.sceneLoaded -= onLoaded;
                if (Delta.Avatar.OtherAvatarManager.HasInstance) Object.DestroyImmediate(Delta.Avatar.OtherAvatarManager.Instance);
                // the realtime handlers its network manager set (a later test's room join would call them)
                if (FrontierNetworkManager.Instance != null) Object.DestroyImmediate(FrontierNetworkManager.Instance.gameObject);
                Reset();
            }
        }

        /// <summary>AppStarter's once-per-process flag and AppConfig's settings as a new process finds them.</summary>
        static void Reset()
        {
            const System.Reflection.BindingFlags Static = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            typeof(AppStarter).GetField("initialized_", Static).SetValue(null, false);
            typeof(AppConfig).GetField("instance_", Static).SetValue(null, null);
        }
    }
}
