/*
 * Drives the client's title flow end to end: boot, terms, login, sign-up, account linking, the
 * version check's error and the language switch. The constructor clears AppStarter's static boot
 * flag and hooks the engine's scene-loaded event, which records each scene name and gives the
 * title and main scenes their root objects. Dispose undoes both. Each test boots through
 * OpenTitle, presses the title's buttons and popup methods, and fills input fields found by child
 * name. Results are read from the recorded scene names, the popups that open and the server log
 * through ServerSaw and ServerLog.
 */
using System;
using System.Linq;
using System.Net;
using System.Collections.Generic;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.Title;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using SceneName = Delta.Core.Utility.SceneManager.SceneName;

namespace Delta.Tests.P004
{
    /// <summary>
    /// The title screen, login, sign-up and language switch through the client's own title objects and popups, as the
    /// Player builds the title and main scenes' root objects, against the GameServer stand-in.
    /// </summary>
    [Collection("Engine")]
    public partial class TitleTests : ClientTest
    {
        /// <summary>
        /// Names of every scene loaded during this test, in load order. Tests check it for the main
        /// scene, and OpenTitle prints it when the title never comes up.
        /// </summary>
        readonly List<string> loaded = new List<string>();
        /// <summary>
        /// Held in a field so Dispose can remove the same delegate instance. A fresh lambda would
        /// not match, and the handler would stay on the static event for later tests.
        /// </summary>
        readonly Action<Scene, LoadSceneMode> onLoaded;

        public TitleTests()
        {
            // Runs before the handler is hooked, so this test's boot starts from a cleared
            // AppStarter flag.
            BootAfresh();
            // The scenes' root objects, as the Player builds them.
            onLoaded = (scene, mode) =>
            {
                loaded.Add(scene.name);
                // Compares the scene name to the enum member's name, so the two must match
                // exactly. Any other scene is recorded but gets no root object.
                if (scene.name == SceneName.Normerel_Title.ToString())
                    new GameObject("TitleScene").AddComponent<TitleScene>();
                else if (scene.name == SceneName.Normerel_Main.ToString())
                    new GameObject("MainScene").AddComponent<MainScene>();
            };
            // The event is static and engine-wide. It is hooked in the constructor, before any
            // StartApp, so the title scene's first load is caught.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += onLoaded;
        }

        public override void Dispose()
        {
            // Unhooked first, so scene loads after this test neither add to this list nor create
            // root objects.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= onLoaded;
            // Cleared again, so whatever runs next in this process boots rather than seeing the
            // flag left set by this test's boot.
            BootAfresh();
            base.Dispose();
        }

        /// <summary>A process boots once (AppStarter keeps that in a static): each test's new engine boots afresh.</summary>
        static void BootAfresh()
        {
            // Reflection on a private static field. If the field is renamed, GetField returns null
            // and SetValue throws a NullReferenceException.
            typeof(AppStarter).GetField("initialized_", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        }

        /// <summary>Boots through AppStarter until the title screen is up; a new device is shown the terms first.</summary>
        TitleUi OpenTitle()
        {
            StartApp(AppConfig.FlowType.Basic);
            // Waits up to 3000 ticks for both the title and the terms popup. A new device gets the
            // terms, and the failure message lists the scenes loaded so far.
            Assert.True(EngineLoop.TickUntil(() => MenuSingleton<TitleUi>.HasInstance && Popup<PopupCheckTermsOfService>() != null, 3000), "scenes: " + string.Join(", ", loaded));
            var title = MenuSingleton<TitleUi>.Instance;
            // The start button is hidden until the terms are agreed. Checking it is off first
            // shows that agreeing is what reveals it.
            Assert.False(title.startLoginButton.activeSelf);
            Popup<PopupCheckTermsOfService>().Agree();
            Assert.True(EngineLoop.TickUntil(() => title.startLoginButton.activeSelf, 100));
            return title;
        }

        /// <summary>Auto-login saved by an earlier run, under the boot's project and connection.</summary>
        static void SaveAutoLogin()
        {
            // Set before Initialize, so the flag is written under the same project and connection
            // the boot reads with.
            AppConfig.projectId = AppConfig.ProjectId.Delta;
            WebRequestManager.URLtype = WebRequestManager.ConnectURLtype.Release;
            SaveDataManager.Initialize();
            SaveDataManager.SetBool_Environment(SaveDataManager.AUTO_LOGIN_ENABLED, true);
        }

        /// <summary>
        /// Returns null both before any PopupManager exists and when no popup of that type is open,
        /// so polling can start before the manager is created.
        /// </summary>
        static T Popup<T>() where T : PopupBase => PopupManager.HasInstance ? PopupManager.Instance.GetPopup<T>() : null;

        static T Wait<T>() where T : PopupBase
        {
            // Polls up to 600 ticks. On timeout the message names the popup type that never
            // opened.
            Assert.True(EngineLoop.TickUntil(() => Popup<T>() != null, 600), "no " + typeof(T).Name);
            return Popup<T>();
        }

        /// <summary>
        /// The field argument is a child path under the popup, such as "MailAddress". A missing
        /// child makes Find return null and the call throw.
        /// </summary>
        static void Type(Component popup, string field, string text) => popup.transform.Find(field).GetComponent<InputField>().text = text;

        static void PressStart(TitleUi title) => title.startLoginButton.GetComponent<UiColliderTitle>().ButtonAction_play();

        static string Body(PopupCommonOk popup) => popup.transform.Find("Body").GetComponent<Text>().text;

        /// <summary>Start on a device with no login goes to the login popup; sign-up from there until the mail-check popup.</summary>
        PopupEntryIWMailCheck SignUp(TitleUi title, string mail, string password)
        {
            // With no saved login, Start leads to the login popup. From there the steps are: move
            // to entry, choose the mail sign-up, fill the form with matching password and
            // confirmation, and send.
            PressStart(title);
            Wait<PopupLoginAccount>().MoveEntry();
            Wait<PopupEntryAccount>().EntryDeltaWorld();
            var entry = Wait<PopupEntryIW>();
            Type(entry, "MailAddress", mail);
            Type(entry, "Password", password);
            Type(entry, "PassConfirmation", password);
            entry.TryEntry();
            // Returns the mail-check popup without pressing it, so callers choose when to confirm.
            return Wait<PopupEntryIWMailCheck>();
        }

        /// <summary>Opens the verification link the stand-in mailed to this address, as its reader would.</summary>
        void Verify(string mail)
        {
            // Takes the last logged mail to this address. The link runs from the first "http" in
            // the line to its end. If nothing was mailed there, Last throws
            // InvalidOperationException.
            string line = ServerLog.Last(l => l.StartsWith("mail to " + mail + ": "));
            // A blocking request from the test thread, so the server has marked the address
            // verified before the next step runs.
            using (var web = new WebClient()) web.DownloadString(line.Substring(line.IndexOf("http", StringComparison.Ordinal)));
        }

        void Login(string mail, string password)
        {
            // Waits for the login popup, whether the sign-up flow opened it or it was opened
            // explicitly.
            var login = Wait<PopupLoginAccount>();
            Type(login, "MailAddress", mail);
            Type(login, "Password", password);
            login.LoginButton();
        }

        [Fact]
        public void Title_WithAutoLoginSaved_StartGoesOnToTheMainSceneAndItsLogin()
        {
            // Saved before OpenTitle, so the boot reads the auto-login flag. Pressing Start then
            // skips the login popup.
            SaveAutoLogin();

            PressStart(OpenTitle());

            Assert.True(EngineLoop.TickUntil(() => loaded.Contains(SceneName.Normerel_Main.ToString()), 600));
            // Asserted straight after the main scene loads, without waiting, so the token check
            // must already have reached the server by then.
            Assert.True(ServerSaw("account/token_check"));
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("http login -> OK"), 600));
        }

        [Fact]
        public void AccountLinking_OfTheDeviceAccount_LinksAMailThatThenLogsIn()
        {
            SaveAutoLogin();
            PressStart(OpenTitle());
            // Allows 1200 ticks here because the login runs after the whole boot and scene change.
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("http login -> OK"), 1200));

            // The menu's account-linking entry: no mail linked yet, so the form opens in its link mode.
            SingletonMonoBehaviour<AccountLinkageManager>.Instance.Open();
            // The link form is the same PopupEntryIW the sign-up uses, opened here in its link
            // mode.
            var entry = Wait<PopupEntryIW>();
            Type(entry, "MailAddress", "device.user@mail.example");
            Type(entry, "Password", "secret1");
            Type(entry, "PassConfirmation", "secret1");
            entry.TryEntry();
            var check = Wait<PopupLinkAccountEntryMailCheck>();
            // The mail_link call is already in the log by the time the mail-check popup is up.
            Assert.True(ServerSaw("account/mail_link -> OK"));
            Verify("device.user@mail.example");
            check.OKButton();

            // Success is seen in the user's link data, which takes the newly linked mail as its
            // account name.
            Assert.True(EngineLoop.TickUntil(() => UserInfoManager.Instance.UserInfo.linkLoginData.accountName == "device.user@mail.example", 600));
            Assert.True(ServerSaw("login_pc -> OK"));
        }

        [Fact]
        public void SignUp_ThenLogin_GoesOnToTheMainScene()
        {
            var title = OpenTitle();
            // OK is pressed on the mail-check popup before verifying. Login then waits for the
            // login popup.
            SignUp(title, "new.user@mail.example", "secret1").OKButton();
            Verify("new.user@mail.example");
            Login("new.user@mail.example", "secret1");

            Assert.True(EngineLoop.TickUntil(() => ServerSaw("login_pc -> OK"), 600));
            var done = Wait<PopupCommonOk>();
            // Compared against the text looked up by key, so the check follows whatever the
            // current language's text is.
            Assert.Equal(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_accountlinkagemanager_3_1"), Body(done));
            done.Decision();
            // Start on the same title, now logged in, loads the main scene, which logs in with the
            // account token.
            PressStart(title);
            Assert.True(EngineLoop.TickUntil(() => loaded.Contains(SceneName.Normerel_Main.ToString()), 600));
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("login_account_token -> OK"), 600));
        }

        [Fact]
        public void Login_BeforeVerifyingOrWithAWrongPassword_IsRefused()
        {
            var title = OpenTitle();
            SignUp(title, "slow.user@mail.example", "secret1").OKButton();

            // Not verified yet (-32006): the popup that offers to log in again or make an account.
            Login("slow.user@mail.example", "secret1");
            // The three-button popup is dismissed; only the server's logged error is checked.
            Wait<Common3ButtonPopup>().Close();
            Assert.True(ServerSaw("login_pc -> error -32006"));

            Verify("slow.user@mail.example");
            // The login popup is reopened explicitly for the second attempt.
            PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountLoginPopup");
            Login("slow.user@mail.example", "wrong-password");
            var refused = Wait<PopupCommonOk>();
            Assert.Equal(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_accountlinkagemanager_4_1"), Body(refused));
            Assert.True(ServerSaw("login_pc -> error -32003"));
            // Neither attempt reached a successful login.
            Assert.False(ServerSaw("login_pc -> OK"));
        }

        [Fact]
        public void SignUp_WithARegisteredAddress_IsRefusedAndTheFormComesBackForAnother()
        {
            var title = OpenTitle();
            SignUp(title, "taken@mail.example", "secret1");
            // Clears the first sign-up's popups. The wait's result is not asserted.
            PopupManager.Instance.CloseAllPopup();
            EngineLoop.TickUntil(() => !PopupManager.Instance.IsExistsPage(), 100);

            PressStart(title);
            Wait<PopupLoginAccount>().MoveEntry();
            Wait<PopupEntryAccount>().EntryDeltaWorld();
            var entry = Wait<PopupEntryIW>();
            Type(entry, "MailAddress", "taken@mail.example");
            Type(entry, "Password", "other22");
            Type(entry, "PassConfirmation", "other22");
            entry.TryEntry();

            // The second sign-up with the same address is refused by the server's create_link
            // call.
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("account/create_link -> error -15013"), 600));
            Wait<PopupCommonOk>().Decision();
            // Waits for a form instance other than the one filled in, that is, the form reopened
            // after the error popup.
            Assert.True(EngineLoop.TickUntil(() => Popup<PopupEntryIW>() != null && Popup<PopupEntryIW>() != entry, 600));
            entry = Popup<PopupEntryIW>();
            // The reopened form comes back with an empty mail field.
            Assert.Equal("", entry.transform.Find("MailAddress").GetComponent<InputField>().text);

            // Another address goes through.
            Type(entry, "MailAddress", "second@mail.example");
            Type(entry, "Password", "other22");
            Type(entry, "PassConfirmation", "other22");
            entry.TryEntry();
            // Waiting alone asserts that the mail-check popup opens for the new address.
            Wait<PopupEntryIWMailCheck>();
        }

        [Fact]
        public void VersionCheck_WithTheServerDown_ShowsTheErrorWhoseButtonEndsTheApp()
        {
            // Stopped before AppStarter exists, so its first version check fails.
            Server.Stop();
            var go = new GameObject("AppStarter");
            // AddComponent on an inactive object delays Awake until activation, so SSLEnabled is
            // set before AppStarter starts.
            go.SetActive(false);
            go.AddComponent<AppStarter>().SSLEnabled = false;
            go.SetActive(true);

            Assert.True(EngineLoop.TickUntil(() => Popup<ErrorPopup>() != null, 3000));
            var error = Popup<ErrorPopup>();
            Assert.Equal(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_error_webrequestmanager_1_1"), error.transform.Find("Body").GetComponent<Text>().text);
            // Pressed through the error popup's own collider component.
            error.transform.Find("Button1").GetComponent<Delta.Ui.Login.UiColliderErrorPopup>().ButtonAction_play();
            Assert.True(EngineLoop.TickUntil(() => EngineLoop.QuitRequested, 100));
            // The app ends from the error without ever loading the title.
            Assert.DoesNotContain(SceneName.Normerel_Title.ToString(), loaded);
        }

        [Fact]
        public void LanguageSwitch_ToEnglish_ChangesTheLookedUpTexts()
        {
            var title = OpenTitle();
            var localiz = ApplicationLanguage.Instance.Localiz;
            // The default language's text for the key, read before the switch.
            Assert.Equal("確認", localiz.GetSystemText("text_system_common_confirm"));

            title.ChangeLanguageSetting();
            Wait<Common2ButtonPopup>().Event1();

            // The same Localiz reference, captured before the switch, returns the English text
            // afterwards.
            Assert.True(EngineLoop.TickUntil(() => localiz.GetSystemText("text_system_common_confirm") == "Confirm", 600));
            Assert.True(ApplicationLanguage.Instance.CurrentLanguageComparisonWith(SystemLanguage.English));
        }

        /// <summary>
        /// The fault: each terms popup downloaded the terms itself, so one agreed to before its download ended stopped
        /// the download with it marked as running, and Life's own terms, which the second popup opened as the first
        /// closes shows, never came. The terms here come from a server of the test's own that answers once the first
        /// popup has gone.
        /// </summary>
        [Fact]
        public void Terms_AgreedBeforeTheirDownloadEnds_TheNextPopupStillShowsTheDownloadedTerms()
        {
            OpenTitle();
            // Port 0 lets the OS pick a free port. The port is read and released, then
            // HttpListener takes it.
            var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // Gate that holds every request on the server thread until the test sets it.
            var answer = new System.Threading.ManualResetEventSlim();
            // A background thread, so it cannot keep the process alive. It answers each request
            // with the same JSON, and the exception from GetContext after listener.Close ends the
            // loop.
            new System.Threading.Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var c = listener.GetContext();
                        answer.Wait();
                        byte[] terms = System.Text.Encoding.UTF8.GetBytes("{\"title\":\"Life terms\",\"body\":\"Be kind.\"}");
                        c.Response.OutputStream.Write(terms, 0, terms.Length);
                        c.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            // Saved here and restored in finally, so later tests boot under the original project.
            var project = AppConfig.projectId;
            AppConfig.projectId = AppConfig.ProjectId.Life;
            try
            {
                PopupCheckTermsOfService second = null;
                var first = TermsPopup(url + "terms.json");
                // Agreeing to the first popup opens a second one for Life, pointed at the same
                // address.
                first.Initialize(AppConfig.ProjectId.Delta, () =>
                {
                    second = TermsPopup(url + "terms.json");
                    second.Initialize(AppConfig.ProjectId.Life, null, null);
                }, null);
                // Agreed while the first download is still held at the gate.
                first.Agree();
                // Unity's == makes the destroyed first popup equal null. This waits for it to
                // close and the second popup to exist.
                Assert.True(EngineLoop.TickUntil(() => first == null && second != null, 100));
                // Releases the server only after the first popup has gone, so the second popup has
                // to receive the download itself.
                answer.Set();
                Assert.True(EngineLoop.TickUntil(() => second.transform.Find("Title").GetComponent<Text>().text == "Life terms", 300));
            }
            finally
            {
                AppConfig.projectId = project;
                // Closing the listener makes GetContext throw, which ends the server thread.
                listener.Close();
            }
        }

        /// <summary>The terms popup with every terms address pointed at the given one.</summary>
        static PopupCheckTermsOfService TermsPopup(string url)
        {
            var popup = (PopupCheckTermsOfService)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/UserPolicyPopup");
            // Every private instance field whose name ends in "URL" is set, so each terms download
            // goes to the given address.
            foreach (var field in typeof(PopupCheckTermsOfService).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Where(f => f.Name.EndsWith("URL")))
                field.SetValue(popup, url);
            return popup;
        }
    }
}
