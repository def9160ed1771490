/*
 * Tests avatar creation and loading against the avatar platform that the test server hosts under
 * /avatar-platform/. Boot sets the environment variables the client reads for the platform key,
 * its URLs and the accepted keys. It then clears AppStarter's static initialized_ flag by
 * reflection, builds an inactive AppStarter, configures it, activates it and ticks the engine
 * until the title scene has loaded. Each test then drives the singleton loaders or a menu and
 * ticks until a callback has fired, checking results and the server log. Dispose clears the key
 * variables and the project id before the base cleanup.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Delta.Core.Utility;
using Delta.Network;
using Delta.Ui.GameMenu;
using Delta.Vrc.VrcSdk;
using UnityEngine;
using UnityEngine.StandIn;
using VRoidSDK;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>
    /// Avatars from the avatar platform's stand-in (in the GameServer stand-in, under /avatar-platform/): the client
    /// started with --vrc or --vroid as the Player starts it, then the managers the menus call.
    /// </summary>
    [Collection("Engine")]
    public partial class AvatarPlatformTests : ClientTest
    {
        /// <summary>
        /// The server is told it issued this key. Booting with it lets account creation succeed,
        /// while any other key gets 403, as the keyless test shows.
        /// </summary>
        const string IssuedKey = "key-the-platform-issued";
        /// <summary>
        /// The URL is rebuilt on each use from Server.HttpPort, so it follows the current server's
        /// port.
        /// </summary>
        string PlatformRoot => "http://127.0.0.1:" + Server.HttpPort + "/avatar-platform/";

        /// <summary>The boot scene's AppStarter as the Player makes it; the title scene is reached.</summary>
        void Boot(bool vrc, bool vroid, string apiKey, AppConfig.ProjectId project = AppConfig.ProjectId.Delta)
        {
            // The variables are set before the AppStarter starts, so the client picks them up
            // during boot; the {1}{2}{3} placeholders in the URL root are left for the client to
            // fill.
            Environment.SetEnvironmentVariable("AVATAR_PLATFORM_ISSUED_KEYS", IssuedKey);
            Environment.SetEnvironmentVariable("VRC_PLATFORM_API_KEY", apiKey);
            Environment.SetEnvironmentVariable("VRC_PLATFORM_URL_ROOT", PlatformRoot + "vrc/{1}/{2}/{3}/");
            Environment.SetEnvironmentVariable("AVATAR_PLATFORM_HOST", PlatformRoot + "hub");
            // the platform client's local data keeps the first folder of the process: the one the 003 tests share
            global::Vrc.Platform.Management.DataFactory.GetInstance("E").Initialize(P003.P003Env.Storage);
            // a fresh process: the boot's one-time setup runs again
            typeof(AppStarter).GetField("initialized_", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // The handler keeps the name of the most recently loaded scene, and the wait at the
            // end compares it with the title scene's name.
            string title = null;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => title = scene.name;
            // The object is made inactive before AddComponent so that AppStarter does not run
            // until its fields are set; SetActive(true) then starts it with those values.
            var go = new GameObject("AppStarter");
            go.SetActive(false);
            var starter = go.AddComponent<AppStarter>();
            starter.projectId = project;
            starter.flowType = AppConfig.FlowType.Basic;
            starter.ConnectURLtype = Delta.Network.WebRequest.WebRequestManager.ConnectURLtype.Release;
            starter.SSLEnabled = false;
            starter.VrcEnabled = vrc;
            starter.VRoidEnabled = vroid;
            go.SetActive(true);
            Assert.True(EngineLoop.TickUntil(() => title == SceneManager.SceneName.Normerel_Title.ToString(), 3000));
        }

        /// <summary>
        /// The project id is reset because Boot's project argument can change it, as the Pike test
        /// does.
        /// </summary>
        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("VRC_PLATFORM_API_KEY", null);
            Environment.SetEnvironmentVariable("AVATAR_PLATFORM_ISSUED_KEYS", null);
            AppConfig.projectId = AppConfig.ProjectId.Delta;
            base.Dispose();
        }

        [Fact]
        public void Vrc_CreatesAnAvatarFromAFaceImageOnThePlatform_AndLoadsItsFile()
        {
            Boot(vrc: true, vroid: false, apiKey: IssuedKey);
            var manager = SingletonMonoBehaviour<VrcAvatarLoadManager>.Instance;
            Assert.NotNull(manager.avatarLoader);                  // the boot's loader, kept over the scene load

            // A 4x4 PNG written into the test's data folder serves as the face image.
            string face = Path.Combine(Data, "face.png");
            File.WriteAllBytes(face, new Texture2D(4, 4).EncodeToPNG());
            // A unique email gives each run a new account, and the returned id feeds the avatar
            // info with gender F, clothes C5 and hair H27.
            var info = new VrcAvatarInfo(manager.avatarLoader.CreateVrcAccount(Guid.NewGuid() + "@example.com"), "", "F", "C5", "H27", "", face);
            // A non-empty id means the platform created the account; a refused key returns "", as
            // the keyless test shows.
            Assert.NotEqual("", info.VrcId);
            GameObject avatar = null;
            bool? success = null;
            manager.StartLoad(info, (ok, relation, file, instantiated, female, obj, context) =>
            {
                success = ok;
                avatar = obj as GameObject;
                return true;
            });
            Assert.True(EngineLoop.TickUntil(() => success != null, 3000));

            Assert.True(success);
            Assert.Equal("vrcapp_" + info.RelationId, avatar.name);
            Assert.NotNull(avatar.transform.Find("Root/Body_FM/Hair_H27/Clothes_C5"));   // made from the choices sent
            // The created avatar's file must be stored under persistentDataPath/vrc.
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "vrc", info.VrcFileName)));
            Assert.Contains(ServerLog, l => l.Contains("avatar platform PUT files/upload/" + info.RelationId + " -> 200"));
        }

        [Fact]
        public void Vrc_CreateMenusSecondOutfitForTypeB_IsSavedAsAClothesCode()
        {
            // Only the menu prefab is loaded, with no boot; one tick lets it start before its
            // private info is set by reflection to gender M, clothes C3 and hair H21.
            var menu = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Menu/VrcAvatar/VrcAvatarCreate")).GetComponent<VrcAvatarCreateMenu>();
            EngineLoop.Tick();
            typeof(VrcAvatarCreateMenu).GetField("vrcAvatarInfo", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(menu, new VrcAvatarInfo("V", "", "M", "C3", "H21", "", ""));
            menu.OnButtonTypeB();
            menu.OnButtonClothB();
            var saved = Delta.Utility.JsonUtilityExtensions.LoadFromJsonData<VrcAvatarInfo>(menu.vrcAvatarCreateInfosSavePath, false);
            // The type B button changes the gender from M to F, and the second outfit still has to
            // save as a code starting with C.
            Assert.Equal("F", saved.Gender);
            Assert.StartsWith("C", saved.Clothes);
        }

        [Fact]
        public void Vrc_WithoutAnIssuedKey_NothingIsCreated()
        {
            Boot(vrc: true, vroid: false, apiKey: "a-key-never-issued");
            // With an unknown key, CreateVrcAccount returns an empty id and the server log records
            // a 403 for the request.
            Assert.Equal("", SingletonMonoBehaviour<VrcAvatarLoadManager>.Instance.avatarLoader.CreateVrcAccount("someone@example.com"));
            Assert.Contains(ServerLog, l => l.Contains("createvrcid -> 403"));
        }

        [Fact]
        public void VRoid_SignsInAtThePlatform_AndLoadsAModelOfTheAccount()
        {
            Boot(vrc: false, vroid: true, apiKey: null);
            var loader = SingletonMonoBehaviour<VRoidLoader>.Instance;
            bool signedIn = false;
            loader.CheckLogin(r => { }, account => signedIn = true);
            Assert.True(EngineLoop.TickUntil(() => signedIn, 3000));

            string modelId = null;
            // The error callback also sets modelId, so the wait ends without a timeout; the model
            // then never loads.
            loader.GetAccountCharacterModels((models, links) => modelId = models.First().id, e => modelId = "failed: " + e.message);
            Assert.True(EngineLoop.TickUntil(() => modelId != null, 3000));
            GameObject model = null;
            loader.StartLoad(modelId, (ok, request, asset, instantiated, female, obj, context) =>
            {
                model = obj as GameObject;
                return ok;
            });
            Assert.True(EngineLoop.TickUntil(() => model != null, 3000));

            Assert.NotEqual("", loader.downloadLicenseID);
            // The loaded model must be parented under the loader.
            Assert.Same(loader.transform, model.transform.parent);
            Assert.NotNull(model.transform.Find("Root/Hips/Head"));
            // The download request must name the license id that the loader kept.
            Assert.Contains(ServerLog, l => l.Contains("avatar platform GET hub/api/download_licenses/" + loader.downloadLicenseID + "/optimized_download -> 200"));
            // the motions Pike gives a model of no gender setting follow its (girl) personality
            Assert.Equal(IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType.Girl, VRoidInfo.ConvertPersonalityToCharacterType(loader.personalityName));
        }

        [Fact]
        public void VRoid_PhotoShareRefusedByThePlatform_StillCallsBack()
        {
            Boot(vrc: false, vroid: true, apiKey: null);
            var loader = SingletonMonoBehaviour<VRoidLoader>.Instance;
            bool signedIn = false;
            loader.CheckLogin(r => { }, account => signedIn = true);
            Assert.True(EngineLoop.TickUntil(() => signedIn, 3000));

            // the stand-in has no artwork upload: the image upload fails
            bool calledBack = false;
            // The age limit is cast from 0, and the callback must still fire when the upload
            // fails.
            new GameObject("PhotoShare").AddComponent<PhotoShareVRoid>().ShareVRoid(new Texture2D(4, 4), "#ZALVIVEX\n",
                (Caldatra.VroidSdk.Api.DataModel.EnumAgeLimit)0, false, () => calledBack = true);
            // The failure shows an OK popup; Seen is the message printed if this wait times out.
            Assert.True(EngineLoop.TickUntil(() => Delta.Ui.Common.PopupManager.Instance.GetPopup() is Delta.Ui.Common.PopupCommonOk, 3000), Seen);

            Assert.True(calledBack);
        }

        [Fact]
        public void VRoid_PikeAvatarList_OffersTheAccountsModel_AndHandsItOnWhenDecided()
        {
            Boot(vrc: false, vroid: true, apiKey: null, project: AppConfig.ProjectId.Pike);
            var popup = (PopupAvatarListView)Delta.Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AvatarListViewPopup");
            NodeAvatarGridScrollData decided = null;
            popup.Initialize2(new Delta.Network.Container.EventAreaInfo(), data => decided = data);
            // The list is filled only after the batch properties request has returned; the two
            // ticks that follow let it build its nodes.
            Assert.True(EngineLoop.TickUntil(() => ServerLog.Any(l => l.Contains("optimized_properties/batch -> 200")), 3000));
            EngineLoop.Tick(2);
            popup.VRoidList();
            EngineLoop.Tick(2);
            // Single throws unless exactly one node has that name.
            popup.GetComponentsInChildren<NodeAvatar>().Single(c => c.name == "avatar of platform user").OnSelectCell();
            // The assertions run right after Decision without any tick, so the callback must have
            // set decided inside Decision.
            popup.Decision();

            Assert.Equal(PopupAvatarListView.AvatarType.VRoid, decided.avatarType);
            Assert.Equal("avatar of platform user", decided.characterModel.character.name);
        }
    }
}
