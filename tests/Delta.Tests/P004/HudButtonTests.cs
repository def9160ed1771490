using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>
    /// The HUD's footer buttons pressed as the user presses them (a click: nothing happens on a button that cannot be
    /// pressed), with the main menu made from its shipped prefab and initialised as the common menu does.
    /// </summary>
    [Collection("Engine")]
    public class HudButtonTests : ClientTest
    {
        readonly bool sslBefore = WebRequestManager.SSLEnabled;
        LoginData login;

        public override void Dispose()
        {
            if (IWClient.InstanceExist) Object.DestroyImmediate(IWClient.Instance.gameObject);
            IWClient.OnJoinRoom = null;
            WebRequestManager.SSLEnabled = sslBefore;
            base.Dispose();
        }

        /// <summary>A device logged in, the masters downloaded, the main scene's device and menus made and initialised.</summary>
        void EnterMainScene()
        {
            WebRequestManager.SSLEnabled = false;
            Delta.SaveData.SaveDataManager.Initialize();
            var users = Delta.Avatar.UserInfoManager.Instance;
            EngineLoop.Tick();
            WebRequestManager.Instance.StartRequest(LoginContainer.URL, WebRequestManager.ReceiveType.Json, LoginContainer.GetRequestData("hud-device", ""),
                () => login = LoginContainer.GetResponse(WebRequestManager.Instance.JsonText).__dat);
            Assert.True(EngineLoop.TickUntil(() => login != null, 600), Seen);
            users.UserInfo.SetLoginData(new Delta.Avatar.LoginInfomation { characterUuid = login.characterUuid,
                accountToken = login.accountToken, characterId = login.characterId, accessKey = login.accessKey });
            DownloadMasters();
            Delta.Avatar.Emote.EmoteMasterData.Initialize();
            StartAssetBundles();
            MakeMainScene();
            // the device initialises a second after it is made
            Assert.True(EngineLoop.TickUntil(() => CameraModeManager.Instance.CurrentCameraModeInstance != null, 600), Seen);
            MainMenu.Instance.Initialize();
        }

        static UiColliderCallbacker Footer(string name) => MainMenu.Instance.Bottom.transform.Find(name).GetComponent<UiColliderCallbacker>();

        [Fact]
        public void EmoteButton_OpensTheEmoteListEachTimeItIsPressed()
        {
            EnterMainScene();
            var emote = MainMenu.Instance.Emote;
            // the emote menu loads its list and closes itself
            Assert.True(EngineLoop.TickUntil(() => !emote.gameObject.activeSelf, 600), Seen);
            for (int i = 0; i < 2; i++)
            {
                Footer("Emote").ButtonAction_play();
                Assert.True(EngineLoop.TickUntil(() => emote.gameObject.activeSelf, 60), "press " + (i + 1) + " did not open the emote list");
                Assert.NotEmpty(emote.GetComponentsInChildren<Delta.Ui.EmoteScrollCell>());
                emote.transform.Find("Close").GetComponent<UiColliderCallbacker>().ButtonAction_play();
                Assert.True(EngineLoop.TickUntil(() => !emote.gameObject.activeSelf, 300));
            }
        }

        [Fact]
        public void CameraButton_EntersPhotoModeAgain_AfterPhotoModeWasLeft()
        {
            EnterMainScene();
            // photo mode is the room's: the user has joined its world and has its own avatar object
            JoinRealtime(login.defaultRoom.roomId, (ulong)login.characterId, login.accessKey);
            Delta.Network.RealTime.NetworkPlayerManager.Instance.CreateVcObj();
            Footer("Camera").ButtonAction_play();
            Assert.True(EngineLoop.TickUntil(() => CameraModeManager.CurrentCameraMode == CameraMode.Photo, 60));
            // photo mode is left as every exit leaves it: the camera UI's exit brings the HUD back
            CameraModeManager.Instance.ExitCameraMode(CameraUIManager.Instance.OnExitCameraMode);
            Assert.Equal(CameraMode.Normal, CameraModeManager.CurrentCameraMode);

            Footer("Camera").ButtonAction_play();
            Assert.True(EngineLoop.TickUntil(() => CameraModeManager.CurrentCameraMode == CameraMode.Photo, 60), "the second press did not enter photo mode");
        }
    }
}
