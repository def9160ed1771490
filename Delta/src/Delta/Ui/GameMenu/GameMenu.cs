/*
 * Builds and drives an in-game menu: the first Initialize creates one page per menu entry from
 * prefabs, wires every menu button to one handler, and leaves the menu closed. Open hides
 * competing HUD elements, shows the menu and relabels buttons for the current room state, and
 * ChangeSelectMenu then shows exactly one page and initializes it when needed. Button presses go
 * through OnSelectMenu: some entries open confirmation or input popups, and the rest save view
 * settings and switch the visible page. Closing runs as coroutines (CloseAsync, then CloseAction)
 * that can wait on an avatar change before hiding the menu and releasing preview and connection
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Avatar;
using Delta.Avatar.Default;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Sound;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Device;
using Delta.Webview;
using Delta.Ui;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// Menus is indexed by the integer value of UiColliderMenu.MenuObjectType, so the serialized
    /// array must have one slot per enum value, in enum order. Most methods here rely on that, and
    /// a short array makes those index lookups throw.
    /// </summary>
    public class GameMenu : MonoBehaviour
    {
        [SerializeField] private Common.Header header = default;
        /// <summary>
        /// Two close colliders exist because the Life project uses menuClose2 and every other
        /// project uses menuClose; Once picks one into currentMenuClose and hides the other for
        /// good.
        /// </summary>
        [SerializeField] private UiColliderCallbacker menuClose = default;
        [SerializeField] private UiColliderCallbacker menuClose2 = default;
        /// <summary>
        /// Set only in Once; Open toggles it per room state, so Open must not run before
        /// Initialize.
        /// </summary>
        private UiColliderCallbacker currentMenuClose = default;
        [SerializeField] private GameObject menuList = default;
        [Serializable]
        public struct Menu
        {
            public PageBase obj;
            public UiColliderMenu btn;
        }
        /// <summary>
        /// EnumNamedArray labels each inspector slot with the enum name at that index, which keeps
        /// slot N tied to MenuObjectType value N. Each entry pairs a page (obj) with its button
        /// (btn); obj starts empty for entries whose page is built at runtime in Once.
        /// </summary>
        [SerializeField, Core.Utility.EnumNamedArray(typeof(UiColliderMenu.MenuObjectType))]
        private Menu[] Menus = default;
        [SerializeField] private GameObject inGameObject = default;
        [SerializeField] private UnityEngine.UI.Text menuText = default;
        public bool simultaneouslyPressFlag = false;
        /// <summary>
        /// Guards Once so the prefabs are created only one time; it becomes true only after Once
        /// has finished, including its Close call.
        /// </summary>
        private bool isInitialize = false;
        /// <summary>
        /// Holds the type of the last pressed button so the lambda passed to
        /// MenuOption.SaveViewSetting can read it after the save finishes.
        /// </summary>
        private UiColliderMenu.MenuObjectType tempSelectMenuType;

        public Common.Header HeaderObj
        {
            get { return header; }
        }
        public GameObject FileBrowser { get; set; }
        /// <summary>
        /// Set only in ticket flow, to the first instantiated Ticket page; the debug Ticket page is
        /// a second instance and is not stored here.
        /// </summary>
        public MenuTicket menuTicketIns { get; set; }
        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize()
        {
            // Safe to call repeatedly; only the first call builds anything.
            if (!isInitialize)
            {
                Once();
            }
        }

        /// <summary>
        /// 1回のみ実行
        /// </summary>
        void Once()
        {
            // Both colliders route to Close and start hidden; only the project-specific one is
            // shown again below.
            header.ViewUpdate();
            menuClose.Callback = Close;
            menuClose2.Callback = Close;

            menuClose.gameObject.SetActive(false);
            menuClose2.gameObject.SetActive(false);
            if (AppConfig.projectId == AppConfig.ProjectId.Life)
                currentMenuClose = menuClose2;
            else
                currentMenuClose = menuClose;

            // In ticket flow the close collider shows only while inside a room; elsewhere it
            // always shows.
            if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                if (!SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                    currentMenuClose.gameObject.SetActive(false);
                else
                    currentMenuClose.gameObject.SetActive(true);
            }
            else
            {
                currentMenuClose.gameObject.SetActive(true);
            }


            // Reused for each instantiated prefab; each block stores the wanted component into the
            // matching Menus slot only when Instantiate returned an object.
            GameObject closeObj = null;
            // メニュー生成
            {
                // チケット（選択ワールド）
                if (AppConfig.flowType == AppConfig.FlowType.Ticket)
                {
                    // The same loaded prefab backs both Ticket and TicketDebug, giving two
                    // independent MenuTicket instances that InitializeMenu later starts with false
                    // and true respectively.
                    GameObject obj = Resources.Load("Prefab/Menu/MenuObj/Ticket") as GameObject;
                    closeObj = Instantiate(obj, inGameObject.transform);
                    if (closeObj)
                    {
                        menuTicketIns = closeObj.GetComponent<MenuTicket>();
                        Menus[(int)(UiColliderMenu.MenuObjectType.Ticket)].obj = closeObj.GetComponent<MenuTicket>();
                    }
                    // The Ticket button is shown even if instantiation failed, in which case its
                    // page slot stays empty and ChangeSelectMenu skips it.
                    Menus[(int)(UiColliderMenu.MenuObjectType.Ticket)].btn.gameObject.SetActive(true);

                    if (AppConfig.debugModeEnabled)
                    {
                        closeObj = Instantiate(obj, inGameObject.transform);
                        if (closeObj)
                        {
                            Menus[(int)(UiColliderMenu.MenuObjectType.TicketDebug)].obj = closeObj.GetComponent<MenuTicket>();
                        }
                        Menus[(int)(UiColliderMenu.MenuObjectType.TicketDebug)].btn.gameObject.SetActive(true);
                        // Moving the debug button to the last sibling places it after all other
                        // buttons in the list layout.
                        Menus[(int)(UiColliderMenu.MenuObjectType.TicketDebug)].btn.gameObject.transform.SetAsLastSibling();
                    }
                    else
                    {
                        Menus[(int)(UiColliderMenu.MenuObjectType.TicketDebug)].btn.gameObject.SetActive(false);
                    }
                }
                else
                {
                    Menus[(int)(UiColliderMenu.MenuObjectType.Ticket)].btn.gameObject.SetActive(false);
                    Menus[(int)(UiColliderMenu.MenuObjectType.TicketDebug)].btn.gameObject.SetActive(false);
                }


                // プロフィール
                {
                    // The profile page is built in every flow, so CloseAction and CloseAsync can
                    // always look it up by the Profile index.
                    GameObject obj = Resources.Load("Prefab/Menu/PopUp/Profile_user") as GameObject;
                    closeObj = Instantiate(obj, inGameObject.transform);
                    if (closeObj)
                    {
                        Menus[(int)(UiColliderMenu.MenuObjectType.Profile)].obj = closeObj.GetComponent<ProfilePopup>();
                        // SetGameMenu is called once, right after creation, before the page is
                        // ever initialized through InitializeMenu.
                        Menus[(int)(UiColliderMenu.MenuObjectType.Profile)].obj.GetComponent<ProfilePopup>().SetGameMenu();
                    }
                }

                // 選択ワールド
                if (AppConfig.flowType == AppConfig.FlowType.Ticket || AppConfig.IsJoinGuest)
                {
                    // In ticket flow or when joining as a guest no worlds page is created and its
                    // button is hidden, so the Room slot keeps whatever obj the inspector gave it.
                    Menus[(int)(UiColliderMenu.MenuObjectType.Room)].btn.gameObject.SetActive(false);
                }
                else
                {
                    GameObject obj = Resources.Load("Prefab/Menu/MenuObj/Worlds") as GameObject;
                    closeObj = Instantiate(obj, inGameObject.transform);
                    if (closeObj)
                    {
                        Menus[(int)(UiColliderMenu.MenuObjectType.Room)].obj = closeObj.GetComponent<MenuWorlds>();
                    }
                }

                // 各種設定
                {
                    GameObject obj = Resources.Load("Prefab/Menu/PileUp/Option") as GameObject;
                    closeObj = Instantiate(obj, inGameObject.transform);
                    if (closeObj)
                    {
                        Menus[(int)(UiColliderMenu.MenuObjectType.Option)].obj = closeObj.GetComponent<MenuOption>();
                    }
                }

                // ログアウト
                if (AppConfig.flowType == AppConfig.FlowType.Ticket)
                {
                    // In ticket flow the logout button is hidden only for a guest without easy
                    // login; for example, a guest with easy login still sees it.
                    if (!AppConfig.EasyLoginEnabled && AppConfig.IsJoinGuest)
                    {
                        Menus[(int)(UiColliderMenu.MenuObjectType.Logout)].btn.gameObject.SetActive(false);
                    }
                    else
                    {
                        Menus[(int)(UiColliderMenu.MenuObjectType.Logout)].btn.gameObject.SetActive(true);
                    }
                }
                else
                {
                    Menus[(int)(UiColliderMenu.MenuObjectType.Logout)].btn.gameObject.SetActive(false);
                }

                //退出・世界を出る
                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom && AppConfig.projectId == Core.Utility.AppConfig.ProjectId.Life )
                {
                    Menus[(int)(UiColliderMenu.MenuObjectType.Quit)].btn.gameObject.SetActive(true);
                }
                else
                {
                    Menus[(int)(UiColliderMenu.MenuObjectType.Quit)].btn.gameObject.SetActive(false);
                }

                //Life, Pike共にチケット選択へ戻るボタン表示
                if (AppConfig.flowType == AppConfig.FlowType.Ticket)
                {
                    Menus[(int)(UiColliderMenu.MenuObjectType.QuitToTicketMenu)].btn.gameObject.SetActive(true);
                }
                else
                {
                    Menus[(int)(UiColliderMenu.MenuObjectType.QuitToTicketMenu)].btn.gameObject.SetActive(false);
                }
            }

            //各ボタンにコールバックセット
            foreach (var t in Menus)
            {
                // Every button, including hidden ones, gets OnSelectMenu as its action, so one
                // handler dispatches all presses.
                t.btn?.Initialize();
                t.btn.ButtonAction = OnSelectMenu;
            }

            // 操作可
            SingletonMonoBehaviour<MoveController>.Instance.EnableControl = true;
            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Clear();

            // Devices ordered below Tablet_Mobile, or any device using the 3D UI, also drop
            // pending bridge-gimmick blocks; Open uses the same condition to keep movement enabled
            // while the menu is up.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.Tablet_Mobile || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                SingletonMonoBehaviour<MoveController>.Instance.EnableBridgeGimmickStacker.Clear();
            }

            // Starts the menu in its closed state; CloseAsync runs on MainMenu's instance and may
            // finish in a later frame.
            Close();

            // Set after Close is started, so a second Initialize call during the closing frame
            // still returns without rebuilding.
            isInitialize = true;
        }

        /// <summary>
        /// メニュー画面を開くかつ、選択しているメニューを変更する処理
        /// </summary>
        /// <param name="selectedType"></param>
        /// <param name="force"></param>
        public void OpenMenu(UiColliderMenu.MenuObjectType selectedType, bool force = true)
        {
            // Forces the options page to open on its system tab the next time it initializes;
            // nothing opens if the Option slot has no MenuOption.
            var menuOption = Menus[(int)UiColliderMenu.MenuObjectType.Option].obj.GetComponent<MenuOption>();
            if (menuOption)
            {
                menuOption.InitTab = MenuOption.InitializeTab.SYSTEM;
                // Open must come before ChangeSelectMenu so the menu object is active and the
                // labels are refreshed before the page is chosen.
                Open();
                ChangeSelectMenu(selectedType, force);
            }
        }
        /// <summary>
        /// オプション画面での使用方法タブを表示
        /// </summary>
        /// <param name="selectedType"></param>
        /// <param name="force"></param>
        public void TutorialMenu(UiColliderMenu.MenuObjectType selectedType, bool force = true)
        {
            // Same sequence as OpenMenu, but the options page opens on the tutorial tab;
            // selectedType normally names the Option entry so that tab is what shows.
            var menuOption = Menus[(int)UiColliderMenu.MenuObjectType.Option].obj.GetComponent<MenuOption>();
            if (menuOption)
            {
                menuOption.InitTab = MenuOption.InitializeTab.TUTORIAL;
                Open();
                ChangeSelectMenu(selectedType, force);
            }
        }

        /// <summary>
        /// 各ボタンを押した際の共通処理
        /// </summary>
        /// <param name="ui"></param>
        private void OnSelectMenu(UiColliderBase ui)
        {
            // Plays the confirm sound for every press, including presses that only open a popup.
            IWAudioManager.Instance.PlaySound("se_common_ok");
            UiColliderMenu menuType = ui as UiColliderMenu;
            // A sender that is not a UiColliderMenu maps to 999, which matches none of the cases
            // below and so takes the final else branch.
            this.tempSelectMenuType = (UiColliderMenu.MenuObjectType)(menuType != null ? (int)menuType.type : 999);

            // Confirmation text key for leaving a room from the logout button; the Pike project
            // swaps in a different key.
            var text = "text_ui_custom_gamemenu_1_1";
            if (AppConfig.projectId == AppConfig.ProjectId.Pike)
                text = "text_ui_custom_gamemenu_4_1";   // PIKEはチケット番号の方だと変わるので変更

            // Logout has three outcomes: inside a room it confirms and returns to ticket
            // selection, with easy login it confirms and returns to the title, and otherwise it
            // logs out and returns to the title.
            if (this.tempSelectMenuType == UiColliderMenu.MenuObjectType.Logout)
            {
                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                {
                    PopupManager.Instance.OpenPopup<
                        Common2ButtonPopup, Common2ButtonPopup.Param, Common2ButtonPopup.Param>
                        ("Prefab/Menu/_Main/PopupCommon_2Button", false, false)
                        .Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                         Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(text),
                         new Common2ButtonPopup.Param(
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                            () =>
                            {
                                // Runs only after the user confirms; cancelling leaves everything
                                // as it was.
                                SingletonMonoBehaviour<MainScene>.Instance.BackToTicketMenu();
                            }),
                         null, 1000);
                }
                else
                {
                    if (AppConfig.EasyLoginEnabled)
                    {
                        // The easy-login path uses a fixed literal message instead of a localized
                        // key and returns to the title without calling AppConfig.LogOut.
                        PopupManager.Instance.OpenPopup<
                            Common2ButtonPopup, Common2ButtonPopup.Param, Common2ButtonPopup.Param>
                            ("Prefab/Menu/_Main/PopupCommon_2Button", false, false)
                            .Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                             "タイトルへ戻りますか？",
                             new Common2ButtonPopup.Param(
                                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                                () =>
                                {
                                    if (SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.isReDirectLinkAllow)
                                    {
                                        // The redirect flag is cleared before leaving so the title
                                        // does not follow a deep link again.
                                        SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.isReDirectLinkAllow = false;
                                    }
                                    SingletonMonoBehaviour<MainScene>.Instance.BackToTitle();
                                }),
                             null, 1000);
                    }
                    else
                    {
                        PopupManager.Instance.OpenPopup<
                            Common2ButtonPopup, Common2ButtonPopup.Param, Common2ButtonPopup.Param>
                            ("Prefab/Menu/_Main/PopupCommon_2Button", false, false)
                            .Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                             Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gamemenu_2_1"),
                             new Common2ButtonPopup.Param(
                                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                                () =>
                                {
                                    if (SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.isReDirectLinkAllow)
                                    {
                                        SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.isReDirectLinkAllow = false;
                                    }
                                    // Session data is cleared first so BackToTitle starts without
                                    // the logged-in account.
                                    AppConfig.LogOut();
                                    SingletonMonoBehaviour<MainScene>.Instance.BackToTitle();
                                }),
                             null, 1000);
                    }
                }
            }
            else if (this.tempSelectMenuType == UiColliderMenu.MenuObjectType.Contact)
            {
                // Opens a support report form with all prefilled fields empty.
                var popup = PopupManager.Instance.OpenPopup<
                ReportTextEdit>
                ("Prefab/Menu/PopUp/Report", true, false);

                popup.Initialize(
                    ReportTextEdit.ReportType.Support,
                    "",
                    "",
                    null,
                    "",
                    "");
            }
            else if (this.tempSelectMenuType == UiColliderMenu.MenuObjectType.MailLink)
            {
                SingletonMonoBehaviour<AccountLinkageManager>.Instance.Open();
            }
            else if (this.tempSelectMenuType == UiColliderMenu.MenuObjectType.LinkTicketCode)
            {
                // With auto login the reminder-mail link flow replaces the ticket code entry
                // popup.
                if (AppConfig.AutoLoginEnabled)
                {
                    PopupEditRegistration.ReminderMailLink(null);
                }
                else
                {
                    var popup = PopupManager.Instance.OpenPopup<PopupInputTicketCode, Common2ButtonPopup.Param, Common2ButtonPopup.Param>
                    ("Prefab/Menu/PopUp/InputTicketCodePopup", false, false);

                    popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_register_ticket_code_1"),
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_register_ticket_code_2"),
                        new Common2ButtonPopup.Param(
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                            () =>
                            {
                                // The request is built when OK is pressed, reading whatever the
                                // user typed at that moment.
                                var request = LinkTicketCodeContainer.GetRequestData(popup.input.text);
                                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                                        "/ticket/code/link",
                                        WebRequestManager.ReceiveType.Json,
                                        (WWWForm)request,                                           // リクエスト内容
                                        onSuccess: () =>
                                        {
                                            // The body is read from WebRequestManager's shared
                                            // JsonText, so it must be parsed inside this callback
                                            // before another request replaces it.
                                            var response = LinkTicketCodeContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                                            // Any result other than "OK" leaves local ticket data
                                            // untouched.
                                            if (response.__bas.result == "OK")   // サーバー側処理が正常終了だったら
                                            {
                                                // Stores the newly linked ticket and rebuilds the
                                                // ticket page so the list reflects it right away.
                                                SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo = response.__dat.eventTicketInfo;
                                                ((MenuTicket)Menus[(int)(UiColliderMenu.MenuObjectType.Ticket)].obj).Initialize(false);

                                                // 即時参加可能チェック
                                                System.DateTime nowTime = System.DateTime.Now;
                                                string jnitialStartTime = response.__dat.eventTicketInfo.startDate;
                                                string jnitialEndTime = response.__dat.eventTicketInfo.endDate;

                                                // チケットの入場可能時間チェック
                                                var startTime = string.IsNullOrWhiteSpace(jnitialStartTime) ? "" :
                                                            System.DateTime.Parse(jnitialStartTime).ToShortDateString() + " " + System.DateTime.Parse(jnitialStartTime).ToShortTimeString();
                                                var endTime = string.IsNullOrWhiteSpace(jnitialEndTime) ? "" :
                                                            System.DateTime.Parse(jnitialEndTime).ToShortDateString() + " " + System.DateTime.Parse(jnitialEndTime).ToShortTimeString();

                                                // 入場可能時間が設定されているか
                                                if (string.IsNullOrWhiteSpace(startTime) && string.IsNullOrWhiteSpace(endTime))
                                                {
                                                    StartCoroutine(SingletonMonoBehaviour<MainScene>.Instance.TicketCodeAutoTransition(response));
                                                }
                                                else
                                                {
                                                    // 自動遷移
                                                    if (nowTime > System.Convert.ToDateTime(startTime) && nowTime < System.Convert.ToDateTime(endTime))
                                                    {
                                                        StartCoroutine(SingletonMonoBehaviour<MainScene>.Instance.TicketCodeAutoTransition(response));
                                                    }
                                                    // 入場開始前
                                                    else if (nowTime < System.Convert.ToDateTime(startTime) && nowTime < System.Convert.ToDateTime(endTime))
                                                    {
                                                        var title = Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm");
                                                        var message = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_register_ticket_code_4"), startTime, endTime);
                                                        var okPopup = PopupManager.Instance.OpenPopup<
                                                        PopupCommonOk>
                                                        ("Prefab/Menu/_Main/PopupCommon_ok", false, false);

                                                        okPopup.Initialize(title, message);

                                                    }
                                                }
                                            }
                                        },
                                        onError: LinkTicketCodeContainer.ErrorHandling);
                            },
                            true,
                            "se_common_ok"),
                        new Common2ButtonPopup.Param(
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
                            null, true,
                            "se_common_cancel"),
                        1000);
                }
            }
            else
            {
                // Every other entry saves view settings first and then switches the page in the
                // save callback, so the page switch uses tempSelectMenuType as it was when the
                // save finished.
                MenuOption.SaveViewSetting(() =>
                {
                    MainMenu.Instance.PileUp.Close();
                    // force is false here, so pressing the button of the page already shown does
                    // not reinitialize it.
                    ChangeSelectMenu(tempSelectMenuType, false);
                    // These steps match the tail of CloseAction, resetting the same service state
                    // on every page switch.
                    SingletonMonoBehaviour<MMVVServiceManager>.Instance.Disconnect(MMVVServiceManager.ConnectionType.Echo);
                    SingletonMonoBehaviour<MMVVServiceManager>.Instance.ClearRecvBufferAll();
                    SingletonMonoBehaviour<MMVVServiceManager>.Instance.PopMuteState();
                    // Outside a room the service session is also logged out.
                    if (!SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                    {
                        SingletonMonoBehaviour<Core.Utility.MMVVServiceManager>.Instance.Logout();
                    }
                });
            }
        }

        /// <summary>
        /// 各ボタン押下時の処理。選択時の演出と開く画面
        /// </summary>
        /// <param name="selectedType"></param>
        /// <param name="force"></param>
        private void ChangeSelectMenu(UiColliderMenu.MenuObjectType selectedType, bool force)
        {
            // Every page is hidden except those whose button type equals selectedType, so at most
            // one matching page is visible afterwards. Matching is by btn.type, not by array
            // index.
            foreach (Menu menu in Menus)
            {
                bool oepnComplete = false;
                if (menu.btn.type == selectedType)
                {
                    // 開いているメニューと選択したメニューが一致していたら
                    oepnComplete = true;
                }
                if (menu.obj)
                {
                    // The active state is read before SetActive so the code can tell whether the
                    // page was already showing.
                    bool active = menu.obj.gameObject.activeSelf;
                    menu.obj.gameObject.SetActive(oepnComplete);
                    if (oepnComplete)
                    {
                        // Initializes when forced or when the page was hidden; for example,
                        // OnSelectMenu calls with force false, so an already visible Option page
                        // keeps its state.
                        if (force || !active)
                        {
                            // Closeされていたら中身をInitialize
                            InitializeMenu(menu.obj, selectedType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 各メニュー画面の中身を初期化
        /// </summary>
        /// <param name="gObj"></param>
        /// <param name="selectedType"></param>
        private void InitializeMenu(PageBase gObj, UiColliderMenu.MenuObjectType selectedType)
        {
            // The early return applies only when LoadListCheck reports false and a page was
            // passed.
            if (!LoadListCheck())
            {
                if (gObj)
                {
                    return;
                }
            }

            if (menuText != null)
            {
                try
                {
                    // Copies the selected button's label into the menu title; if the button has no
                    // child named Text, the lookup throws and the catch clears the title.
                    menuText.text = Menus[(int)selectedType].btn.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text;
                }
                catch (Exception)
                {
                    menuText.text = "";
                }
            }

            // Each page type gets its own setup call; the casts assume each Menus slot holds the
            // page type built for it in Once.
            switch (selectedType)
            {
                case UiColliderMenu.MenuObjectType.Profile:
                    var profilePopup = ((ProfilePopup)gObj);
                    
                    // The profile page always opens on the logged-in user's own character in
                    // normal mode.
                    profilePopup.Initialize(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, ProfilePopup.Mode.Normal);
                    break;
                case UiColliderMenu.MenuObjectType.Room:
                    ((MenuWorlds)gObj).Initialize();
                    break;
                case UiColliderMenu.MenuObjectType.Option:
                    // Initialize runs before ViewSetting so the view settings apply to the freshly
                    // set up page.
                    var menuOption = ((MenuOption)gObj);
                    menuOption.Initialize();
                    menuOption.ViewSetting();
                    break;
                case UiColliderMenu.MenuObjectType.Ticket:
                    ((MenuTicket)gObj).Initialize(false);
                    break;
                case UiColliderMenu.MenuObjectType.TicketDebug:
                    ((MenuTicket)gObj).Initialize(true);
                    break;
                // Logout has no page to set up; its work happens in OnSelectMenu.
                case UiColliderMenu.MenuObjectType.Logout:
                    break;
            }

            //起動時にWebViewが起動した状態で閉じることがあるので、終了させておく
            if (SingletonMonoBehaviour<WebviewControl>.Instance.IndicateAreaObj != null)
                SingletonMonoBehaviour<WebviewControl>.Instance.Close();
        }

        /// <summary>
        /// Clears the shared menu-active flag first and waits one frame before hiding, giving
        /// listeners of the flag a frame to react while the menu is still visible.
        /// </summary>
        IEnumerator CloseAction()
        {
            CanvasScaleController.gameMenuActiveFlag.Value = false;
            yield return null;

            // Deactivating this object triggers OnDisable, which hides every page. No further
            // yield follows, so the remaining steps still run in this same step of the coroutine.
            gameObject.SetActive(false);
            // Menu list and header get their exit animation, or are deactivated when they have no
            // Animator.
            SetAnimClose(menuList);
            SetAnimClose(header.gameObject);
            SingletonMonoBehaviour<MainScene>.Instance.defaultLight.SetActive(false);

            // Saves view settings with no follow-up action.
            MenuOption.SaveViewSetting(null);
            // Releases the profile preview avatar and unused default avatar assets only when a
            // profile page exists.
            if (Menus[(int)(UiColliderMenu.MenuObjectType.Profile)].obj != null)
            {
                ((ProfilePopup)Menus[(int)(UiColliderMenu.MenuObjectType.Profile)].obj).DestroyPreviewAvatar();
                DefaultAvatarWrapper.CallUnuseAsset();
            }
            SingletonMonoBehaviour<MMVVServiceManager>.Instance.Disconnect(MMVVServiceManager.ConnectionType.Echo);
            SingletonMonoBehaviour<MMVVServiceManager>.Instance.ClearRecvBufferAll();
            SingletonMonoBehaviour<MMVVServiceManager>.Instance.PopMuteState();
            // Outside a room, closing the menu also logs out of the service session.
            if (!SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
            {
                SingletonMonoBehaviour<Core.Utility.MMVVServiceManager>.Instance.Logout();
            }
        }

        /// <summary>
        /// メニュー画面を閉じる処理（呼び出し側で使用しないこと）
        /// </summary>
        public void Close()
        {
            // The coroutine is hosted on MainMenu's instance, not on this component, so it does
            // not depend on this menu's object being active.
            MainMenu.Instance.StartCoroutine(CloseAsync());
        }
        IEnumerator CloseAsync()
        {

            // If control is off, it is turned back on and the next steps wait one frame so the
            // change takes effect before closing.
            if (!SingletonMonoBehaviour<MoveController>.Instance.EnableControl)
            {
                // ヘッドロック端末でメニューを閉じたときにカメラ歪みが戻らないため
                SingletonMonoBehaviour<MoveController>.Instance.EnableControl = true;
                yield return null;
            }

            // Wraps the real close so every branch below can trigger it the same way, directly or
            // from a popup callback.
            Action action = () => { StartCoroutine(CloseAction()); };

            // In Life ticket flow, a close requested while the profile page is changing the user's
            // avatar is dropped: the coroutine exits and the menu stays open.
            if (Core.Utility.AppConfig.projectId == Core.Utility.AppConfig.ProjectId.Life
                && Core.Utility.AppConfig.flowType == Core.Utility.AppConfig.FlowType.Ticket)
            {
                ProfilePopup profilePopup = ((ProfilePopup)Menus[(int)(UiColliderMenu.MenuObjectType.Profile)].obj);
                if (profilePopup != null && profilePopup.isChangingSelfAvatar == true)
                {
                    yield break;
                }

                action?.Invoke();
            }
            else if (Core.Utility.AppConfig.projectId == Core.Utility.AppConfig.ProjectId.Pike
                && Core.Utility.AppConfig.flowType == Core.Utility.AppConfig.FlowType.Ticket)
            {
                ProfilePopup profilePopup = ((ProfilePopup)Menus[(int)(UiColliderMenu.MenuObjectType.Profile)].obj);
                // In Pike ticket flow, the close is not dropped but deferred: a waiting popup is
                // shown and the close runs when it invokes the callback.
                if (profilePopup != null && profilePopup.isChangingSelfAvatar == true)
                {
                    // アバター設定中
                    var popup = PopupManager.Instance.OpenPopup<
                        WaitingForAvatarLoadingPopup>
                        ("Prefab/Menu/PopUp/WaitingForAvatarLoadingPopup", false, false);
                    popup.Initialize(profilePopup, () => { action?.Invoke(); });
                }
                else
                {
                    action?.Invoke();
                }
            }
            else
            {
                // All other project and flow combinations close immediately.
                action?.Invoke();
            }
        }

        /// <summary>
        /// メニュー画面を開く処理
        /// </summary>
        public void Open()
        {
            // Closes overlapping UI first (pile-up page, text chat input, emote and purchase
            // history panels) so they do not stay over the menu.
            if (MainMenu.Instance.PileUp != null)
                MainMenu.Instance.PileUp.Close();

            MainMenu.Instance.Bottom.CloseTextChatInput();
            // The emote and purchase history toggles run only when those panels are showing, so a
            // hidden panel is not toggled open.
            if (MainMenu.Instance.Emote.isActiveAndEnabled)
                MainMenu.Instance.Bottom.OnSelectEmote();

            if (MainMenu.Instance.purchaseHistory.isActiveAndEnabled)
                MainMenu.Instance.Bottom.OnSelectPurchaseHistory();



            // アバター表示、ライト表示、チャットなどの操作ボタン系の表示を切る
            MainMenu.Instance.Bottom.SwitchButtonEnabled(HUDBottom.FooterType.TextChat, false);
            MainMenu.Instance.Bottom.SwitchButtonEnabled(HUDBottom.FooterType.Log, false);

            // Sets the shared flag that CloseAction clears, so listeners see the menu as open
            // before it appears.
            CanvasScaleController.gameMenuActiveFlag.Value = true;
            gameObject.SetActive(true);
            // カーソルボタン表示
            SingletonMonoBehaviour<MoveController>.Instance.EnableControl = false;

            // 他端末は操作可
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.Tablet_Mobile || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                SingletonMonoBehaviour<MoveController>.Instance.EnableControl = true;
            }

            // チケット
            if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                // Outside a room in ticket flow the default light is turned on, the close collider
                // is hidden so the menu cannot be dismissed, and in VR the avatar position object
                // is hidden.
                if (!SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom) // 入室中ではない
                {
                    SingletonMonoBehaviour<MainScene>.Instance.defaultLight.SetActive(true);
                    currentMenuClose.gameObject.SetActive(false);
                    if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.VR)
                        SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosObject?.SetActive(false);
                }
                else
                {
                    currentMenuClose.gameObject.SetActive(true);
                }

                // チケット（入室中表記を切り替える）
                var textobj = Menus[(int)(UiColliderMenu.MenuObjectType.Ticket)].btn?.transform;
                UnityEngine.UI.Text text = null;
                if (textobj != null)
                {
                    for (int i = 0; i < textobj.childCount; i++)
                    {
                        if (textobj.GetChild(i).gameObject.name == "Text")
                        {
                            text = textobj?.GetChild(i)?.GetComponent<UnityEngine.UI.Text>();
                        }
                    }
                }
                // Inside a room the Ticket button is relabelled with the area text; outside it
                // reads ticket selection, or the event text in the Pike project.
                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                {
                    if(text != null)
                        text.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gamemenu_area");
                }
                else
                {
                    if(text != null)
                    {
                        text.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gamemenu_ticket"); // チケットならチケット選択に
                        if (AppConfig.projectId == AppConfig.ProjectId.Pike)
                            text.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gamemenu_event");     // PIKEはイベントに変更
                    }
                }

                // ログアウト（ゲストじゃない時はログアウトに変更）
                var textobj2 = Menus[(int)(UiColliderMenu.MenuObjectType.Logout)].btn?.transform;
                text = null;
                if (textobj2 != null)
                {
                    for (int i = 0; i < textobj2.childCount; i++)
                    {
                        if (textobj2.GetChild(i).gameObject.name == "Text")
                        {
                            text = textobj2?.GetChild(i)?.GetComponent<UnityEngine.UI.Text>();
                        }
                    }
                }
                // Inside a room the label uses one key; outside, easy login gets a fixed literal
                // label and other logins a localized key.
                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                {
                    if(text != null)
                        text.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gamemenu_3_1");
                }
                else
                {
                    if(text != null)
                    {
                        if (AppConfig.EasyLoginEnabled)
                        {
                            text.text = "タイトルへ戻る";
                        }
                        else
                        {
                            text.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gamemenu_3_2");
                        }
                    }
                }

                //退出・世界を出る
                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom && AppConfig.projectId == Core.Utility.AppConfig.ProjectId.Life)
                {
                    Menus[(int)(UiColliderMenu.MenuObjectType.Quit)].btn?.gameObject.SetActive(true);
                }
                else
                {
                    Menus[(int)(UiColliderMenu.MenuObjectType.Quit)].btn?.gameObject.SetActive(false);
                }

                // クラウドゲーミング以外
                if (!AppConfig.IsCloudGaming)
                {
                    // シーンボタン表示変更
                    if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                    {
                        Menus[(int)(UiColliderMenu.MenuObjectType.Scene)].btn.gameObject.SetActive(false);
                    }
                    else
                    {
                        Menus[(int)(UiColliderMenu.MenuObjectType.Scene)].btn.gameObject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// リストが変更されているかチェック
        /// </summary>
        /// <returns></returns>
        private bool LoadListCheck()
        {
            // Always returns true, so InitializeMenu never takes its early return.
            return true;
        }

        /// <summary>
        /// メニューの画面を取得
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public PageBase GetMenuObj(UiColliderMenu.MenuObjectType type)
        {
            // Linear search by button type; returns the first matching page, or null when no
            // button has that type. It assumes every slot has a button.
            foreach (Menu menu in Menus)
            {
                if (menu.btn.type == type)
                {
                    return menu.obj;
                }
            }
            return null;
        }

        private void SetAnimClose(GameObject obj)
        {
            // A missing object is ignored; without an Animator the object is simply deactivated.
            if (!obj)
                return;
            if (!obj.GetComponent<Animator>())
            {
                obj.SetActive(false);
                return;
            }
            // With an Animator only the "out" trigger is set and the object is left active; the
            // animator controller decides what happens next.
            obj.GetComponent<Animator>().SetTrigger("out");
        }

        /// <summary>
        /// 非アクティブ化時に中身を非表示
        /// </summary>
        void OnDisable()
        {
            // Whenever the menu object is deactivated, all created pages are hidden too, so the
            // next Open starts with none showing until ChangeSelectMenu picks one.
            foreach (Menu menu in Menus)
            {
                if (menu.obj)
                    menu.obj.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// ゲームメニューが起動中ならtrueが返ります
        /// </summary>
        /// <returns>ゲームメニュー起動中ならtrue</returns>
        public bool IsMenuActive()
        {
            // Uses activeInHierarchy, so this returns false when any parent is inactive even if
            // the menu object itself is active.
            return this.gameObject.activeInHierarchy;
        }
    }
}
