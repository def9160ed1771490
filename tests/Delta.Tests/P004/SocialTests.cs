using System;
using System.Linq;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.Master;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>
    /// The main menu and HUD, profiles and the social lists, text chat and the voice chat screens, made from their shipped
    /// prefabs as the main scene makes them, against the GameServer stand-in.
    /// </summary>
    [Collection("Engine")]
    public class SocialTests : ClientTest
    {
        /// <summary>What the main scene has when its menus come up: save data, a camera, the scene object, master tables, a login.</summary>
        LoginInfomation EnterMainScene(string device)
        {
            AppConfig.flowType = AppConfig.FlowType.Basic;
            WebRequestManager.SSLEnabled = false;
            SaveDataManager.Initialize();
            new GameObject("Main Camera").AddComponent<Camera>();
            var scene = new GameObject("MainScene").AddComponent<MainScene>();
            scene.enabled = false;   // the scene's object as the scene gives it; its boot is not run here
            scene.defaultLight = new GameObject("Light");
            var users = UserInfoManager.Instance;
            EngineLoop.Tick(1);
            MasterDataManager.Instance.Init(ApplicationLanguage.Instance.Language);
            bool loaded = false;
            users.StartCoroutine(Then(MasterDataManager.Instance.LoadFromLocal(), () => loaded = true));
            Assert.True(EngineLoop.TickUntil(() => loaded, 600) && !MasterDataManager.Instance.IsFailed);
            ApplicationLanguage.Instance.SetMasterText(Localizer.Type.UI, MasterDataManager.Instance.GetMasterData<LocalizeUITextMaster>());
            return LogIn(device);
        }

        static System.Collections.IEnumerator Then(System.Collections.IEnumerator first, Action then)
        {
            yield return first;
            then();
        }

        /// <summary>Logs the device in and takes the account's profile, as the main scene's login does.</summary>
        LoginInfomation LogIn(string device)
        {
            Post(LoginContainer.URL, LoginContainer.GetRequestData(device, ""));
            MainScene.Instance.CompleteLogin(LoginContainer.GetResponse(WebRequestManager.Instance.JsonText).__dat);
            bool profile = false;
            UserInfoManager.Instance.GetMyProfileData(() => profile = true);
            Assert.True(EngineLoop.TickUntil(() => profile, 600));
            return UserInfoManager.Instance.UserInfo.LoginInfo;
        }

        static JObject Post(string api, BaseRequestData form)
        {
            string text = null;
            WebRequestManager.Instance.StartRequest(api, WebRequestManager.ReceiveType.Json, form, () => text = WebRequestManager.Instance.JsonText);
            Assert.True(EngineLoop.TickUntil(() => text != null, 600), api);
            return (JObject)JObject.Parse(text)["__dat"];
        }

        /// <summary>The common menu as the main scene makes it.</summary>
        static void OpenCommonMenu()
        {
            UnityEngine.Object.Instantiate(Resources.Load("Prefab/Menu/CommonMenu") as GameObject);
            CommonMenu.Instance.Initialize();
            MainMenu.Instance.GameMenu.HeaderObj.ViewUpdate();
            EngineLoop.Tick(3);
        }

        [Fact]
        public void Menu_OpensFromTheHudAndShowsItsPages()
        {
            EnterMainScene("device-one");
            OpenCommonMenu();
            Assert.True(MainMenu.Instance.IsInitialized);
            Assert.False(MainMenu.Instance.GameMenu.IsMenuActive());

            MainMenu.Instance.Top.GetColliderButton(HUDTop.HUDTopType.Open).onClick.Invoke();
            EngineLoop.Tick(3);
            Assert.True(MainMenu.Instance.GameMenu.IsMenuActive());
            var profile = (ProfilePopup)MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile);
            Assert.True(profile.gameObject.activeSelf);
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("profile/detail"), 300));

            foreach (var page in new[] { UiColliderMenu.MenuObjectType.Room, UiColliderMenu.MenuObjectType.Option })
            {
                MainMenu.Instance.transform.Find("GameMenu/MenuList/" + page).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                Assert.True(EngineLoop.TickUntil(() => MainMenu.Instance.GameMenu.GetMenuObj(page).gameObject.activeSelf, 300), page.ToString());
                Assert.False(profile.gameObject.activeSelf);
            }
        }
    }
}
