/*
 * Runs one embedded browser panel for the app. It builds the URLs of the server's web pages,
 * instantiates an indicate-area canvas prefab, loads a page into it through webviewPluginAccessor,
 * and hides other UI until the panel is closed. Initialized must run first, because it loads the
 * canvas prefabs, creates the plugin controller and places the text-input object that later calls
 * use. A call goes from WebviewIndicate to one of the GenerateIndicateArea methods and then to
 * GenerateWebview, whose load callback hooks the plugin's progress, message, focus, URL and click
 * events back into this class. Those handlers send page messages to Close or to the response
 * callback, open or close the external or VR keyboard when an input gains or loses focus, and pass
 * URL changes to HHIDCallback, which can finish the HHID login flow and close the panel. Close
 * tears the panel down and restores the UI, so a null indicateArea means no panel is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vuplex.WebView;
using VRUIParts;
using Delta.Core.Utility;
using Delta.Core.Test;
using Delta.Core.Language;
using Delta.Device;
using Delta.Ui.GameMenu;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.Ui.Title;
using Delta.Avatar;
using Delta.Network.Container;
using Delta.Network.WebRequest;

namespace Delta.Webview {

    /// <summary>
    /// Initialized marks this object DontDestroyOnLoad, so the panel state, the callbacks and
    /// inputObject persist across the scene change that HHIDCallback can start.
    /// </summary>
    public class WebviewControl : SingletonMonoBehaviour<WebviewControl>
    {
        #region 定数宣言
        const string VuplexCanvasWebviewPrefabPath = "Prefab/Webview/VuplexCanvasWebview";

        /// <summary>
        /// Message types that the page posts through the Vuplex bridge and that MessageEmitted
        /// switches on.
        /// </summary>
        const string MESSAGE_CLOSE = "close";
        const string MESSAGE_RESPONSE = "response";
        public const string MESSAGE_ELEMENT = "ACTIVE_ELEMENT_TYPE_CHANGED";
        const string MESSAGE_FOCUSIN = "focusin";

        /// <summary>
        /// The header band is 10% of a 1080-pixel screen, which is 108 pixels. DEFAULT_SIZE is then
        /// 1920 × 972, and DEFAULT_ADJUST shifts by half the header, giving (0, -54).
        /// GenerateIndicateArea_Full reuses the 108 as its top offset.
        /// </summary>
        public static readonly float DEFAULT_HEADER_PIXEL = 1080.0f * 0.1f;
        public static readonly Vector2 DEFAULT_SIZE = new Vector2(1920.0f, 1080.0f - DEFAULT_HEADER_PIXEL);
        public static readonly Vector2 DEFAULT_ADJUST = new Vector2(0f, -DEFAULT_HEADER_PIXEL * 0.5f);
        #endregion
        #region 変数宣言
        /// <summary>
        /// This plugin receives every load, navigation and resize call. Initialized creates it as a
        /// VuplexWebviewController, so it is null before that call. GenerateWebview also has a
        /// GreeWebviewController path.
        /// </summary>
        WebviewObjectBase webviewPluginAccessor;
        /// <summary>
        /// Holds the latest load progress reported by LoadProgressChanged. Close resets it to
        /// Started and 0 through ResetLoadProgress.
        /// </summary>
        ProgressChangeType loadProgressType;
        float loadProgress;
        #endregion

        #region 定数宣言
        /// <summary> リサイズ時の横幅 </summary>
        private const int RESIZEWIDTH = 960;
        /// <summary> リサイズ時の縦幅 </summary>
        private const int RESIZEHEIGHT = 640;
        #endregion

        #region 変数宣言
        /// <summary> 現在 webview の種類 </summary>
        private WebviewType webviewType = WebviewType.None;
        #endregion

        #region 変数操作
        /// <summary>
        /// 現在の webview の種類
        /// </summary>
        private WebviewType CurrentWebviewType
        {
            // The type is computed on first read and cached in webviewType; later reads return the
            // cached value. A Smartphone device whose RequestDevice is neither Android nor Ios
            // leaves the type at None, so that case is worked out again on every read. Resize does
            // nothing for None or Smartphone.
            get
            {
                if (webviewType != WebviewType.None) return webviewType;

                var deviceTypeManager = DeviceTypeManager.Instance;
                switch (deviceTypeManager.device)
                {
                    case DeviceTypeManager.Device.Pc:
                        webviewType = WebviewType.PC;
                        break;
                    case DeviceTypeManager.Device.Vive:
                        webviewType = WebviewType.Vive;
                        break;
                    case DeviceTypeManager.Device.Smartphone:
                        if (deviceTypeManager.RequestDevice == DeviceTypeManager.RequestDeviceType.Android ||
                            deviceTypeManager.RequestDevice == DeviceTypeManager.RequestDeviceType.Ios)
                        {
                            webviewType = WebviewType.Smartphone;
                        }
                        break;
                    default:
                        webviewType = WebviewType.None;
                        break;
                }
                return webviewType;
            }
        }
        /// <summary>
        /// This segment is appended straight after ServerURL with no separator, so ServerURL must
        /// end with its own slash. With ServerURL "S/", ContactURL becomes "S/web_view/contact".
        /// </summary>
        const string WEB_VIEW_DOMAIN = "web_view/";
        /// <summary>
        /// Initialized turns a null value into an empty string. Until a host is set, the URL
        /// properties therefore give relative paths such as "web_view/contact".
        /// </summary>
        public string ServerURL { get; set; }

        string WEB_VIEW_LANGUAGE
        {
            // Builds a query with the ISO code of the current ApplicationLanguage. Only HelpURL
            // and NoticeURL append it, and it is read again on each access, so a language change
            // applies to the next URL that is built.
            get { return string.Format("?language={0}", Delta.Core.Language.Code.ISO.GetLanguageCode(Singleton<ApplicationLanguage>.Instance.Language)); }
        }
        /// <summary>
        /// ヘルプ画面のURL
        /// </summary>
        /// <value>The help URL.</value>
        public string HelpURL
        {
            get { return ServerURL + WEB_VIEW_DOMAIN + "help/list" + WEB_VIEW_LANGUAGE; }
        }
        /// <summary>
        /// 問い合わせ画面のURL
        /// </summary>
        /// <value>The contact URL.</value>
        public string ContactURL
        {
            get { return ServerURL + WEB_VIEW_DOMAIN + "contact"; }
        }
        public string TermsOfServiceURL
        {
            get { return ServerURL + WEB_VIEW_DOMAIN + "termsofservice"; }
        }
        public string PrivacyPlicyURL
        {
            get { return ServerURL + WEB_VIEW_DOMAIN + "privacypolicy"; }
        }
        public string TransactionActURL
        {
            get { return ServerURL + WEB_VIEW_DOMAIN + "tokute"; }
        }
        public string SoundLicenceURL
        {
            get { return ServerURL + WEB_VIEW_DOMAIN + "consent"; }
        }
        public string LicenceURL
        {
            get { return ServerURL + WEB_VIEW_DOMAIN + "license"; }
        }
        public string FinancialURL
        {
            get { return ServerURL + WEB_VIEW_DOMAIN + "shikin"; }
        }

        public string NoticeURL
        {
            get { return ServerURL + WEB_VIEW_DOMAIN + "news/list" + WEB_VIEW_LANGUAGE; }
        }

        /// <summary>
        /// Root of the instantiated indicate-area prefab. The GenerateIndicateArea methods set it,
        /// and Close destroys it and sets it to null. LateUpdate, SetWebviewFront and SetCanvasPos
        /// work on it.
        /// </summary>
        public GameObject IndicateAreaObj { get; private set; }
        /// <summary>
        /// Makes Initialized create the prefabs, the controller and inputObject only once.
        /// </summary>
        bool isInitialized = false;

        /// <summary>
        /// True after a text field in the page gains focus. False after focus leaves a text field
        /// or after Close runs.
        /// </summary>
        public bool LastClickIsInput { get { return lastClickIsInput_; } }

        #endregion


        #region 列挙型を使った変数宣言
        /// <summary> webview の種類 </summary>
        private enum WebviewType
        {
            None,
            Smartphone,
            PC,
            Vive
        }
        #endregion

        #region 列挙型の宣言
        /// <summary>
        /// Selects which GenerateIndicateArea method WebviewIndicate calls. CloseOnly gives a
        /// header-less area with the hover close button, PikeBooth gives the booth prefab, and any
        /// other value gives the full area with a title bar.
        /// </summary>
        public enum ControllType
        {
            Default,
            CloseOnly,
            PikeBooth
        }
        /// <summary>
        /// With Booth, GenerateWebview places the page under indicateArea.Blind instead of
        /// indicateArea.webviewArea.
        /// </summary>
        public enum IndicateAreaId
        {
            Default,
            Booth
        }
        /// <summary>
        /// Kept in hideUI_ and passed to SetOtherUIActive when the panel opens and when it closes.
        /// </summary>
        public enum HideUIType
        {
            All,
            Chat
        }
        #endregion

        #region 構造体宣言
        /// <summary>
        /// Placement values for the world-space panel on Vive. SetCanvasPos applies the menu_
        /// fields to IndicateAreaObj and the other fields to indicateArea.head.
        /// </summary>
        struct WebviewWorldSpaceValue
        {
            public Vector3 menu_Position;
            public Vector2 menu_SizeDelta;
            public Vector3 menu_Scale;
            public Vector3 position;
            public Vector3 rotation;
            public float scale;
        }
        #endregion


        /// <summary>
        /// Returns true only when the plugin is a VuplexWebviewController that already holds its
        /// canvas webview prefab.
        /// </summary>
        public bool GetFullSizeWebview()
        {
            Debug.LogError("ここがいいかげんになっている可能性がある");
            if( !(webviewPluginAccessor is VuplexWebviewController) ) { return false; }
            return (((VuplexWebviewController)webviewPluginAccessor)?.GetCanvasWebViewPrefab() != null);
        }
        /// <summary>
        /// The raw Vuplex IWebView, or null when the plugin is not the Vuplex controller.
        /// InputAction calls SelectAll on it.
        /// </summary>
        public IWebView Webview
        {
            get
            {
                if( !(webviewPluginAccessor is VuplexWebviewController) ) { return null; }
                return ((VuplexWebviewController)webviewPluginAccessor)?.Webview;
            }
        }

        /// <summary>
        /// Close calls this last, so the next page starts from Started with progress 0.
        /// </summary>
        private void ResetLoadProgress()
        {
            this.loadProgressType = Vuplex.WebView.ProgressChangeType.Started;
            this.loadProgress = 0;
            UnityEngine.Debug.Log("[WebviewControl.ResetLoadProgress]");
        }

        /// <summary>
        /// Subscribed in SetupLoadedVuplexPrefab. Records the latest progress type and value that
        /// the plugin reports.
        /// </summary>
        private void LoadProgressChanged(object sender, Vuplex.WebView.ProgressChangedEventArgs args)
        {
            loadProgressType = args.Type;
            loadProgress = args.Progress;
            UnityEngine.Debug.Log("[WebviewControl.LoadProgressChanged] type: " + args.Type + ", progress: " + args.Progress);
        }

        /// <summary>
        /// Shape that JsonUtility fills from the value of a focusin message. Its public fields are
        /// matched by name against the JSON keys.
        /// </summary>
        class FOCUS_INFO
        {
            public string Type;
            public string Name;
            public string Value;
        }
        /// <summary>
        /// Handles messages that the page posts through the Vuplex bridge. A close message runs
        /// Close, a response message hands its string value to the callback given to
        /// WebviewIndicate, and other unlisted types are only logged. Every message, handled or
        /// not, is also shown through DebugOutText.
        /// </summary>
        private void MessageEmitted(object sender, Vuplex.WebView.EventArgs<string> eventArgs)
        {
            var serializedMessage = eventArgs.Value;
            var type = Vuplex.WebView.BridgeMessage.ParseType(serializedMessage);
            var value = Vuplex.WebView.StringBridgeMessage.ParseValue(serializedMessage);
            UnityEngine.Debug.Log("[WebviewControl.MessageEmitted] serializedMessage: " + serializedMessage + ", type: " + type + ", value: " + value);

            switch (type)
            {
                case MESSAGE_CLOSE:
                    Close();
                    break;
                case MESSAGE_RESPONSE:
                    // onResponseAction is null when the caller passed no responseAction, and a
                    // response message then does nothing.
                    if (onResponseAction != null)
                    {
                        onResponseAction.Invoke(value);
                    }
                    break;
                case MESSAGE_FOCUSIN:
                    var information = JsonUtility.FromJson<FOCUS_INFO>(value);
                    break;
            }
            DebugOutText.Instance.SetText("CallFromJS : [" + type + "]", 120);
        }
        /// <summary>
        /// Runs when focus moves inside the page. When a text field gains focus, it picks how text
        /// will be typed: the on-screen NodeWebViewInput on a 2D smartphone, a message to the
        /// cloud-gaming UDP controller under cloud gaming, or the VR keyboard otherwise. When focus
        /// leaves a text field, that input is undone. The smartphone test here is the exact
        /// opposite of the test in LateUpdate and TransformReset.
        /// </summary>
        private void FocusedInputFieldChanged(object sender, Vuplex.WebView.FocusedInputFieldChangedEventArgs eventArgs)
        {
            UnityEngine.Debug.Log("[WebviewControl.FocusedInputFieldChanged] type: " + eventArgs.Type);
            if (eventArgs.Type == FocusedInputFieldType.Text)
            {
                UnityEngine.Debug.Log("[WebviewControl.FocusedInputFieldChanged] Focus on input.");
                // 外部入力を開く。(スマートフォンの場合)
                if (Delta.Device.DeviceTypeManager.Instance.device >= Delta.Device.DeviceTypeManager.Device.Smartphone && Delta.Device.DeviceTypeManager.Instance.ui3D == false)
                {
                    // NodeWebViewInput スクリプトがあるかどうかで判定
                    if (inputObject.GetComponentInChildren<NodeWebViewInput>() != null)
                    {
                        // Inside the smartphone branch, cloud gaming takes priority:
                        // OnFocusInputField is sent over the custom data channel instead of
                        // opening the local input.
                        if (Delta.Core.Utility.AppConfig.IsCloudGaming)
                        {
                            Delta.CloudGaming.TencentCloudGamingUDPController.IsWebViewSendMessage = true; // WebViewから送られているなら、true
                            Delta.Core.Utility.SingletonMonoBehaviour<Delta.CloudGaming.TencentCloudGamingUDPController>.Instance.CustomDataChanelSendMessage("OnFocusInputField", "");
                        }
                        else
                        {
                            // Passes this class's own handlers, so typed text, Backspace and
                            // Delete go to the Vuplex controller. CloseAction does nothing.
                            OpenInput((VuplexWebviewController)webviewPluginAccessor, InputAction, BackSpaceAction, DeleteAction, CloseAction);
                        }
                    }
                }
                else if (Delta.Core.Utility.AppConfig.IsCloudGaming)
                {
                    Delta.CloudGaming.TencentCloudGamingUDPController.IsWebViewSendMessage = true; // WebViewから送られているなら、true
                    Delta.Core.Utility.SingletonMonoBehaviour<Delta.CloudGaming.TencentCloudGamingUDPController>.Instance.CustomDataChanelSendMessage("OnFocusInputField", "");
                }
                else
                {
                    // VR文字入力(HMD，壁)の場合
                    OpenVRInput((VuplexWebviewController)webviewPluginAccessor);
                }
                // Set on every text-focus path before the return, so the focus-out code below is
                // skipped.
                lastClickIsInput_ = true;
                return;
            }

            UnityEngine.Debug.Log("[WebviewControl.FocusedInputFieldChanged] Focus not on input.");
            // Mirror of the focus branch. Under cloud gaming it clears IsWebViewSendMessage and
            // sends OutOfFocusInputField; otherwise CloseInput closes the local input, but only if
            // this controller borrowed it.
            if (Delta.Core.Utility.AppConfig.IsCloudGaming)
            {
                Delta.CloudGaming.TencentCloudGamingUDPController.IsWebViewSendMessage = false;
                Delta.Core.Utility.SingletonMonoBehaviour<Delta.CloudGaming.TencentCloudGamingUDPController>.Instance.CustomDataChanelSendMessage("OutOfFocusInputField", "");
            }
            else
            {
                CloseInput((VuplexWebviewController)webviewPluginAccessor);
            }
            lastClickIsInput_ = false;
        }
        /// <summary>
        /// Only logs the clicked point.
        /// </summary>
        private void Clicked(object sender, Vuplex.WebView.ClickedEventArgs e)
        {
            UnityEngine.Debug.Log(string.Format("[WebviewControl.Clicked] Point: {0}, {1}", e.Point.x, e.Point.y));
        }

        /// <summary>
        /// Every navigation goes to HHIDCallback, which ignores any URL that is not its callback
        /// path.
        /// </summary>
        private void UrlChanged(object sender, UrlChangedEventArgs args)
        {
            UnityEngine.Debug.Log("[WebviewControl.UrlChange] url : " + args.Url + ", type : " + args.Type);
            HHIDCallback(args.Url);
        }

        #region 外部入力機能
        //---------------------------
        // クラウドVR用
        // スマートフォンのWebview外部入力UI表示処理
        //---------------------------

        /// <summary>
        /// 外部入力を開く。
        /// </summary>
        /// <param name="borrower"></param>
        /// <param name="inputAct">文字入力を行った時の処理、nullならデフォルトを使用</param>
        /// <param name="backspaceAct">Backspaceボタンを押した時の処理、nullならデフォルトを使用</param>
        /// <param name="closeAct">Closeボタンを押した時の処理、nullならデフォルトを使用</param>
        /// <param name="nativeAct">使わない</param>
        /// <param name="forWebView"></param>
        /// <param name="noscanfield"></param>
        public void OpenInput(VuplexWebviewController borrower, Action<string> inputAct = null, Action backspaceAct = null, Action deleteAct = null, Action closeAct = null, Action<string> nativeAct = null, bool forWebView = false, bool noscanfield = false)
        {
            // Does nothing until Initialized has created inputObject, or when no controller is
            // given. Recording the borrower lets CloseInput close the input only for the
            // controller that opened it. The null-conditional skips the open when the prefab has
            // no NodeWebViewInput.
            if (inputObject == null || borrower == null) return;

            this.inputBorrower = borrower;
            var node = inputObject.GetComponentInChildren<NodeWebViewInput>();
            node?.OpenWebViewInput(inputAct, backspaceAct, deleteAct, closeAct, nativeAct, forWebView, noscanfield);
        }
        public void OpenVRInput(VuplexWebviewController borrower)
        {
            // Uses the same guard and borrower record as OpenInput, but places the VR keyboard
            // with SetVRKeyboardFront and then activates UI_Keyboard.
            if (inputObject == null || borrower == null) return;

            this.inputBorrower = borrower;
            // VRキーボード起動
            UI_Keyboard.Instance.SetVRKeyboardFront();
            UI_Keyboard.Instance.Activate(null, true);
        }

        /// <summary>
        /// 外部入力を閉じる。
        /// </summary>
        /// <param name="viewobj"></param>
        public void CloseInput(VuplexWebviewController viewobj)
        {
            // Closes the input only when viewobj is the controller that last opened it, so a
            // different controller cannot close it.
            if (this.inputBorrower == viewobj)
            {
                var node = inputObject.GetComponentInChildren<NodeWebViewInput>();

                node?.CloseTextChatInput();
            }
        }

        /// <summary>
        /// 文字列再入力アクション。
        /// </summary>
        public void InputAction(string input)
        {
            // Everything is selected first, so the forwarded characters replace the field's
            // current text instead of adding to it. Each character is then sent as one key, and a
            // newline is sent as the Enter key. For example, input "ab\n" sends a, b, Enter.
            this.Webview.SelectAll();
            foreach (var i in input)
            {
                if (i.ToString() == "\n")
                {
                    ((VuplexWebviewController)webviewPluginAccessor).HandleKeyboardInput("Enter");
                    continue;
                }
                ((VuplexWebviewController)webviewPluginAccessor).HandleKeyboardInput(i.ToString());
            }
        }

        /// <summary>
        /// Forwards a key name, such as "Backspace" or "Delete" used below, unchanged to the Vuplex
        /// controller.
        /// </summary>
        public void InputSpecialKeyAction(string inputed)
        {
            ((VuplexWebviewController)webviewPluginAccessor).HandleKeyboardInput(inputed);
        }

        /// <summary>
        /// バックスペースアクション
        /// </summary>
        public void BackSpaceAction()
        {
            ((VuplexWebviewController)webviewPluginAccessor).HandleKeyboardInput("Backspace");
        }
        public void DeleteAction()
        {
            ((VuplexWebviewController)webviewPluginAccessor).HandleKeyboardInput("Delete");
        }
        /// <summary>
        /// Does nothing. It is passed to OpenInput as the close handler.
        /// </summary>
        public void CloseAction() { }
        #endregion


        /// <summary>
        /// Canvasをスクリーンスペースにセットする
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="render"></param>
        /// <param name="cam"></param>
        void SetScreenSpace(GameObject obj, RenderMode render, Camera cam = null)
        {
            // Does nothing for objects without a Canvas. With WorldSpace, worldCamera is the
            // camera the canvas uses for events.
            var canvas = obj.GetComponent<Canvas>();
            if (!canvas)
                return;

            canvas.renderMode = render;
            canvas.worldCamera = cam;
        }

        /// <summary>
        /// Connects the loaded prefab's events to this class once the Vuplex webview exists.
        /// Without this step, page messages, focus changes and URL callbacks would not reach here.
        /// </summary>
        private void SetupLoadedVuplexPrefab(Vuplex.WebView.BaseWebViewPrefab prefab)
        {
            UnityEngine.Debug.Log("[WebviewControl.OpenWebviewFullScreen] On Vuplex Canvas Webview Initialized.");
            prefab.WebView.LoadProgressChanged += LoadProgressChanged;
            prefab.WebView.MessageEmitted += MessageEmitted;
            prefab.WebView.FocusedInputFieldChanged += FocusedInputFieldChanged;
            prefab.WebView.UrlChanged += UrlChanged;
            prefab.Clicked += Clicked;
        }

        /// <summary>
        /// Fits the canvas webview into its area for each device. Smartphone and Pc only reset its
        /// RectTransform. Vive also places the panel in world space: if the caller gave a parent
        /// (alreadyWorldSpace_), the panel moves to local z -1 and the mask and its collider are
        /// turned on; otherwise the canvas becomes world-space and follows the head.
        /// </summary>
        private void SetupVuplexWebview(IndicateAreaId indicateAreaId)
        {
            var deviceTypeManager = DeviceTypeManager.Instance;
            switch (deviceTypeManager.device)
            {
                case DeviceTypeManager.Device.Smartphone:
                case DeviceTypeManager.Device.Pc:
                    TransformReset(((VuplexWebviewController)webviewPluginAccessor).GetCanvasWebViewPrefab().gameObject);
                    break;
                case DeviceTypeManager.Device.Vive:
                    TransformReset(((VuplexWebviewController)webviewPluginAccessor).GetCanvasWebViewPrefab().gameObject);
                    //---
                    // WEBVIEW の初期化
                    //---
                    // すでに WORLD_SPACE の場合は値をセットだけ行う( Webview は外から渡されている場合があるため。)
                    if (alreadyWorldSpace_)
                    {
                        IndicateAreaObj.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
                        SetMask(true);
                        SetMaskCollider();
                    }
                    else
                    {
                        // A scale of 0.001 per camera-rig unit turns the 1920 × 1080 canvas into
                        // 1.92 × 1.08 world units at rig scale 1. The panel is placed one unit
                        // along local -z.
                        var cameraRigScale = MoveController.Instance.CameraRigScale;
                        var value = new WebviewWorldSpaceValue()
                        {
                            menu_Position = new Vector3(0.0f, 0.0f, -1.0f),
                            menu_SizeDelta = new Vector2(1920.0f, 1080.0f),
                            menu_Scale = new Vector3(cameraRigScale * 0.001f, cameraRigScale * 0.001f, cameraRigScale * 0.001f),

                            position = new Vector3(0.0f, 0.0f, -1.0f),
                            rotation = new Vector3(0.0f, 0.0f, 0.0f),
                            scale = 1.0f
                        };
                        SetScreenSpace(IndicateAreaObj, RenderMode.WorldSpace, DeviceTypeManager.Instance.Camera_);
                        SetCanvasPos(value);
                        // Stored in the field so that LateUpdate keeps the panel in front of the
                        // head. The component is added when the prefab does not already carry one.
                        headFront = IndicateAreaObj.GetComponent<HeadFrontMoveWebview>();
                        if (!headFront)
                            headFront = IndicateAreaObj.AddComponent<HeadFrontMoveWebview>();

                        SetWebviewFront();
                    }


                    break;
            }
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialized()
        {
            // Must run before any panel is shown. It loads the three indicate-area prefabs,
            // creates the Vuplex controller and builds inputObject, whose NodeWebViewInput view
            // starts hidden. Repeated calls return at once.
            if (isInitialized) return;

            isInitialized = true;
            if (ServerURL == null)
            {
                ServerURL = string.Empty;
            }
            // Keeps this object, and inputObject under it, alive across scene loads.
            DontDestroyOnLoad(gameObject);
            loadDefaultIndicateArea = Resources.Load("Prefab/WebView/IndicateAreaCanvas") as GameObject;
            loadFullSizeIndicateArea = Resources.Load("Prefab/WebView/IndicateAreaCanvasFull") as GameObject;
            loadBoothIndicateArea = Resources.Load("Prefab/WebView/Pike_IndicateAreaCanvas") as GameObject;
            webviewPluginAccessor = new VuplexWebviewController();
            //----------
            // 以下クラウドVR追加
            // webviewプラグインコントローラーの初期化、入力オブジェクトを配置。
            //----------
            inputObject = Instantiate(Resources.Load("Prefab/Menu/_Main/WebViewInput") as GameObject, gameObject.transform);
            inputObject.name = "WebView_Input";
            inputObject.GetComponentInChildren<NodeWebViewInput>().ViewObject.SetActive(false);
            //---
            // Pikeだったら
            //---
            if( AppConfig.projectId == AppConfig.ProjectId.Pike )
            {
                Web.SetUserAgent("branoFen xR CLOUD Ver.0.0.0 emulate android mobile");// 表示のみモードでは動かないのでスマホと認識させる
                // Also sets the standalone browser's language argument to ja for this project.
                StandaloneWebView.SetCommandLineArguments("--lang=ja");
            }
        }

        /// <summary>
        /// Loaded in Initialized. Instantiate fails with a null prefab, so these must be loaded
        /// before any WebviewIndicate call.
        /// </summary>
        private GameObject loadDefaultIndicateArea;
        private GameObject loadFullSizeIndicateArea;
        private GameObject loadBoothIndicateArea;
        /// <summary>
        /// Component on IndicateAreaObj. A non-null value means a panel is open, and every
        /// GenerateIndicateArea method returns early while it is set.
        /// </summary>
        IndicateArea indicateArea;

        /// <summary>
        /// Full panel with a title bar and a close button that can be pressed.
        /// </summary>
        public void WebviewIndicate_Full(string url, Action closeAction = null, Action<string> responseAction = null, Transform parent = null )
        {
            WebviewIndicate(url, closeAction, responseAction, parent, ControllType.Default, true);
        }
        /// <summary>
        /// Booth panel. areaSize and anchor are passed on to IndicateArea.SetAreaSize.
        /// </summary>
        public void WebviewIndicate_PikeBooth(string url, Action closeAction = null, Action<string> responseAction = null, Transform parent = null, Vector2? areaSize=null, Vector2? anchor = null)
        {
            WebviewIndicate(url, closeAction, responseAction, parent, ControllType.PikeBooth, true, HideUIType.All, areaSize, anchor);
        }
        /// <summary>
        /// Header-less panel that has only the hover close button.
        /// </summary>
        public void WebviewIndicate_SimpleCloseButton(string url, Action closeAction = null, Action<string> responseAction = null, Transform parent = null, HideUIType hideUiForMac = HideUIType.All)
        {
            WebviewIndicate(url, closeAction, responseAction, parent, ControllType.CloseOnly, true, hideUiForMac);
        }
        /// <summary>
        /// Main entry point for showing a page. The callbacks are replaced on every call, even when
        /// a panel is already open; in that case the Generate methods return early and the old page
        /// stays. A null parent places the panel under this object and lets the Vive setup build a
        /// world-space canvas. A given parent is treated as already in world space.
        /// </summary>
        public void WebviewIndicate(string url, Action closeAction = null, Action<string> responseAction = null, Transform parent = null, ControllType controlType = ControllType.Default, bool enableClose = true ,HideUIType hideUIforMac = HideUIType.All, Vector2? areaSize=null, Vector2? anchor = null)
        {
            onResponseAction = responseAction;
            onCloseAction = closeAction;
            if (parent == null)
            {
                parent  = this.transform;
                alreadyWorldSpace_ = false;
            }
            else
            {
                alreadyWorldSpace_ = true;
            }

            hideUI_ = hideUIforMac;

            // currentUrl must be set first, because the Generate methods receive it and UrlLoad
            // loads it again later.
            UrlUpdate(url);
            switch (controlType)
            {
                case ControllType.CloseOnly:
                    GenerateIndicateArea_NoHeaderArea(this.currentUrl, parent);
                    break;
                case ControllType.PikeBooth:
                    GenerateIndicateAreaPikeBooth(this.currentUrl, parent, areaSize, anchor, enableClose);
                    break;
                default:
                    GenerateIndicateArea_Full(this.currentUrl, parent, enableClose);
                    break;
            }
            SetOtherUIActive(false, hideUI_);
            // Runs after the area exists, because Resize reads indicateArea.webviewArea.
            Resize();
        }
        /// <summary>
        /// Booth variant. It uses the booth prefab, places the page under Blind, and hides the
        /// hover close button when the prefab has one.
        /// </summary>
        void GenerateIndicateAreaPikeBooth(string url, Transform parent,Vector2? areaSize=null, Vector2? anchor = null, bool enableClose = true)
        {
            if (indicateArea) { return; }
            IndicateAreaObj = Instantiate(loadBoothIndicateArea, parent);
            indicateArea = IndicateAreaObj.GetComponent<IndicateArea>();
            indicateArea.InteractableTitleCloseButton(enableClose);
            indicateArea.SetAreaSize(areaSize, anchor);
            if (indicateArea.hoverCloseButton != null) indicateArea.hoverCloseButton.SetActive(false);
            GenerateWebview(url, IndicateAreaId.Booth);
        }
        /// <summary>
        /// Stretches the page area over the whole canvas (anchors 0 to 1, zero offsets) and hides
        /// the title bar, so the hover close button is the only control.
        /// </summary>
        void GenerateIndicateArea_NoHeaderArea(string url, Transform parent)
        {
            if (indicateArea) { return; }
            IndicateAreaObj = Instantiate(loadDefaultIndicateArea, parent);
            indicateArea = IndicateAreaObj.GetComponent<IndicateArea>();
            IndicateAreaObj.transform.localScale = Vector3.one;
            var webviewAreaMinimum = new Vector2(0.0f, 0.0f);
            var webviewAreaMaximum = new Vector2(1.0f, 1.0f);
            var pivot = new Vector2(0.5f, 0.5f);
            var areaoffsetMin = new Vector2(0.0f, 0.0f);
            var areaoffsetMax = new Vector2(0.0f, 0.0f);
            indicateArea.EnableTitleArea(false);
            indicateArea.SetAreaSize(webviewAreaMinimum, webviewAreaMaximum, pivot, areaoffsetMin, areaoffsetMax);
            indicateArea.hoverCloseButton.SetActive(true);
            GenerateWebview(url, IndicateAreaId.Default);
        }
        /// <summary>
        /// Same full stretch, but a top offset of -108 (DEFAULT_HEADER_PIXEL) leaves room for the
        /// title bar, which is shown. enableClose sets whether its close button can be pressed.
        /// </summary>
        void GenerateIndicateArea_Full( string url, Transform parent, bool enableClose)
        {
            if (indicateArea) { return; }
            IndicateAreaObj = Instantiate(loadDefaultIndicateArea, parent);
            indicateArea = IndicateAreaObj.GetComponent<IndicateArea>();
            IndicateAreaObj.transform.localScale = Vector3.one;
            var webviewAreaMinimum = new Vector2(0.0f, 0.0f);
            var webviewAreaMaximum = new Vector2(1.0f, 1.0f);
            var pivot = new Vector2(0.5f, 0.5f);
            var areaoffsetMin    = new Vector2(0.0f, 0.0f);
            var areaoffsetMax    = new Vector2(0.0f, -DEFAULT_HEADER_PIXEL);
            indicateArea.EnableTitleArea(true);
            indicateArea.SetAreaSize( webviewAreaMinimum, webviewAreaMaximum, pivot, areaoffsetMin, areaoffsetMax);
            indicateArea.InteractableTitleCloseButton(enableClose);
            indicateArea.hoverCloseButton.SetActive(false);
            GenerateWebview(url, IndicateAreaId.Default);
        }
        /// <summary>
        /// Asks the plugin to build its canvas webview under the area and load url. The load
        /// callback connects events: for Vuplex through SetupLoadedVuplexPrefab, and for
        /// GreeWebviewController through Init with a URL-change handler that also feeds
        /// HHIDCallback. SetupVuplexWebview runs straight after the load call, outside the
        /// callback.
        /// </summary>
        private void GenerateWebview(string url, IndicateAreaId indicateAreaId = IndicateAreaId.Default)
        {
            webviewPluginAccessor.LoadCanvasWebView(url, (UnityEngine.Object loaded) =>
            {
                if (webviewPluginAccessor is VuplexWebviewController)
                {
                    SetupLoadedVuplexPrefab((BaseWebViewPrefab)loaded);
                }
                if (webviewPluginAccessor is GreeWebviewController)
                {
                    ((WebViewObject)loaded).Init(null, false, true, "", null, null,
                        // web読み込み後に呼び出す
                        ((string msg) =>
                        {
                            Debug.Log(string.Format("CallOnLoaded[{0}]", msg));
                        }),
                        0, true, 0,
                        ((string changeUrl) =>
                        {
                            HHIDCallback(changeUrl);
                        }),
                        null);
                }
            }, null, indicateAreaId == IndicateAreaId.Booth ? indicateArea.Blind.transform :  indicateArea.webviewArea);
            if (webviewPluginAccessor is VuplexWebviewController)
            {
                SetupVuplexWebview(indicateAreaId);
            }
        }
        public void UrlUpdate(string url)
        {
            currentUrl = url;
        }
        public void UrlLoad()
        {
            // Loads the URL that UrlUpdate stored last. WebviewIndicate sets it to the URL of the
            // current panel.
            webviewPluginAccessor.LoadUrl(currentUrl);
        }

        /// <summary>
        /// Only PC resizes: the plugin gets width 960 and a height that keeps the area's aspect
        /// ratio. For a 1920 × 972 area, 972 × 960 / 1920 = 486, giving Resize(960, 486). Vive only
        /// logs, and Smartphone and None do nothing.
        /// </summary>
        void Resize()
        {
            var type = CurrentWebviewType;
            switch (type)
            {
                case WebviewType.PC:
                    // リサイズ
                    // 960, xxx;, 960 / width * height,
                    float webHeight = indicateArea.webviewArea.rect.height * RESIZEWIDTH / indicateArea.webviewArea.rect.width;
                    webviewPluginAccessor.Resize(RESIZEWIDTH, webHeight);
                    UnityEngine.Debug.Log("リサイズ");
                    break;

                case WebviewType.Vive:
                    UnityEngine.Debug.Log("リサイズ");
                    break;
            }
        }
        /// <summary>
        /// webviewを一つ戻る
        /// </summary>
        public void GoBack()
        {
            webviewPluginAccessor.GoBack();
        }
        /// <summary>
        /// webviewを一つ進む
        /// </summary>
        public void GoForward()
        {
            webviewPluginAccessor.GoForward();
        }
        /// <summary>
        /// webviewのリロードを行う
        /// </summary>
        public void Reload()
        {
            webviewPluginAccessor.Reload();
        }
        /// <summary>
        /// Webview表示を閉じる
        /// </summary>
        public void Close()
        {
            // Tears down in order. It removes the extra camera and enables the device's target
            // camera again, closes a pending input, closes the plugin, then destroys the panel and
            // clears indicateArea so the next WebviewIndicate builds a new one. The close callback
            // runs before other UI is restored. onCloseAction stays set until the next
            // WebviewIndicate replaces it.
            UnityEngine.Debug.Log("CloseAsync():Start");
            lastClickIsInput_ = false;
            //---
            // クラウドVR用追加：もしカメラファンネルにいるなら切る。
            //---
            if (cameraObject != null)
            {
                Destroy(cameraObject);
                cameraObject = null;
            }
            // Runs whether or not a camera object was removed.
            DeviceTypeManager.Instance.TargetCamera.gameObject.SetActive(true);// 元のカメラに戻す
            //--
            // クラウドVR用追加：Vuplex利用時、入力待機中だったら、入力を閉じる。
            //--
            if ((webviewPluginAccessor != null) && (webviewPluginAccessor is VuplexWebviewController))
            {
                CloseInput((VuplexWebviewController)webviewPluginAccessor);
            }
            webviewPluginAccessor.Close();
            Destroy(IndicateAreaObj);
            IndicateAreaObj = null;
            indicateArea = null;
            //---
            // コールバック
            //---
            if (onCloseAction != null)
            {
                onCloseAction();
            }
            SetOtherUIActive(true, hideUI_);
            ResetLoadProgress();
            UnityEngine.Debug.Log("CloseAsync():End");
        }

        /// <summary>
        /// Every frame outside 2D smartphone mode, keeps an open panel following the head through
        /// HeadFrontMoveWebview. headFront is set only in the Vive world-space setup.
        /// </summary>
        void LateUpdate()
        {
            if (DeviceTypeManager.Instance.device < DeviceTypeManager.Device.Smartphone ||
                DeviceTypeManager.Instance.ui3D)// スマートフォン場合かつ、2Dの場合は処理しない。
            {
                if (IndicateAreaObj != null)
                {
                    if (headFront)
                        headFront.UpdatePosition();
                }
            }

        }

        /// <summary>
        /// メニュー等のオブジェクトを非アクティブにする
        /// </summary>
        /// <param name="isActive">オブジェクトをアクティブにするフラグ</param>
        public static void SetOtherUIActive(bool isActive, HideUIType allHideUI)
        {
            //---
            // ムーブコントローラーを無効化
            //---
            if (MoveController.Instance != null)
            {
                // Turns the movement controller's objects and input and the title UI on or off
                // together. Each step is skipped when its singleton is absent.
                MoveController.Instance.SetActiveObject(isActive);
            }
            //---
            // ムーブコントローラー
            //---
            if (MoveController.Instance != null)
            {
                MoveController.Instance.EnableControl = isActive;
            }
            //---
            // タイトルのインタラクター
            //---
            if (MenuSingleton<TitleUi>.Instance != null)
            {
                if (isActive) MenuSingleton<TitleUi>.Instance.Active();
                else MenuSingleton<TitleUi>.Instance.Inactive();
            }
        }

        /// <summary>
        /// Canvasを初期トランスフォーム状態へ戻す
        /// </summary>
        /// <param name="target"></param>
        static void TransformReset(GameObject target)
        {
            // Zero offsets make the RectTransform's edges match its anchors, and scale 1 removes
            // any leftover scaling. Outside 2D smartphone mode it also moves to local z -1 with no
            // rotation, the same depth used in SetupVuplexWebview.
            var rectTrs = target.GetComponent<RectTransform>();
            if (!rectTrs)
                return;

            rectTrs.offsetMin = new Vector2(0.0f, 0.0f);
            rectTrs.offsetMax = new Vector2(0.0f, 0.0f);
            rectTrs.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            if (DeviceTypeManager.Instance.device < DeviceTypeManager.Device.Smartphone ||
                DeviceTypeManager.Instance.ui3D)// ※Hipかつ2D表示は2Dと同じで扱う。
            {
                rectTrs.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
                rectTrs.localRotation = new Quaternion(0.0f, 0.0f, 0.0f, 1.0f); // クオータニオンのアイデンティティ
            }
        }
        /// <summary>
        /// マスクのオン/オフ
        /// </summary>
        /// <param name="active"></param>
        public void SetMask(bool active)
        {
            // Checks both indicateArea and its Mask for null, so it does nothing when no panel is
            // open.
            if (indicateArea?.Mask != null) indicateArea.Mask.SetActive(active);
        }
        /// <summary>
        /// マスクのコライダーをセットする
        /// </summary>
        public void SetMaskCollider()
        {
            // Replaces any BoxCollider on the mask with UiColliderBackGround. DestroyImmediate
            // removes the old collider at once instead of at the end of the frame.
            if (!indicateArea) return;

            var maskTrs = indicateArea.Mask;
            if (maskTrs)
            {
                // マスクに透明のUIを付加
                if (maskTrs.GetComponent<BoxCollider>())
                    DestroyImmediate(maskTrs.GetComponent<BoxCollider>());

                maskTrs.AddComponent<UiColliderBackGround>();
            }
        }

        /// <summary>
        /// Moves the panel in front of the head object, passing 1.0 and the head's current height
        /// to SetMoveFront. The local headFront hides the field of the same name.
        /// </summary>
        public void SetWebviewFront()
        {
            if (IndicateAreaObj != null)
            {
                var headFront = IndicateAreaObj.GetComponent<HeadFrontMoveWebview>();
                if (headFront)
                    headFront.SetMoveFront(MoveManager.Instance.HeadObj, 1.0f, MoveManager.Instance.HeadObj.position.y);
            }
        }

        /// <summary>
        /// Applies a WebviewWorldSpaceValue. The menu_ values set IndicateAreaObj's position and
        /// scale, with identity rotation. The head RectTransform then gets the position, zero
        /// offsets, the Euler rotation, and its current scale multiplied by value.scale, so a scale
        /// of 1.0 leaves it unchanged.
        /// </summary>
        private void SetCanvasPos(WebviewWorldSpaceValue value)
        {
            // IndicateAreaObjのアイデンティティ（前に置くための処理）
            IndicateAreaObj.transform.localPosition = value.menu_Position;
            IndicateAreaObj.transform.localScale = value.menu_Scale;
            IndicateAreaObj.transform.localRotation = Quaternion.identity;
            // headのアイデンティティ（Offset含めたスケール関係を整える）
            indicateArea.head.localPosition = value.position;
            indicateArea.head.offsetMin = Vector2.zero;
            indicateArea.head.offsetMax = Vector2.zero;
            indicateArea.head.localRotation = Quaternion.Euler(value.rotation);
            indicateArea.head.localScale = new Vector3(indicateArea.head.localScale.x, indicateArea.head.localScale.y, indicateArea.head.localScale.z) * value.scale;
        }


        #region WebView
        /// <summary>
        /// Last URL passed to UrlUpdate. WebviewIndicate hands it to the Generate methods, and
        /// UrlLoad reads it.
        /// </summary>
        private string currentUrl;

        /// <summary>
        /// HHIDログイン
        /// </summary>
        public void OpenHHIDLoginWebview()
        {
            // Requests /hhid/init/login with the stored device password and location. On reply it
            // saves the returned state and hash on UserInfo and opens the returned URL in a full
            // panel with back, forward and reload hidden. HHIDCallback shows those buttons again.
            var deviceInfo = UserInfoManager.Instance.UserInfo.DeviceInfo.GetData();
            var loginRequest = HHIDContainer.GetHHIDInitRequestData(
                                deviceInfo.password,
                                deviceInfo.location);

            WebRequestManager.Instance.StartRequest("/hhid/init/login", WebRequestManager.ReceiveType.Json, loginRequest, () =>
            {
                var response = HHIDContainer.GetHHIDInitResponse(WebRequestManager.Instance.JsonText);
                if (response.__bas.result != "OK")
                {
                    UnityEngine.Debug.LogError("HHID Init Login Request Failed.");
                }
                UserInfoManager.Instance.UserInfo.hhidState = response.__dat.state;
                UserInfoManager.Instance.UserInfo.hhidHash = response.__dat.hash;
                WebviewIndicate_Full(response.__dat.url);
                // indicateArea is set at this point because WebviewIndicate_Full builds the area
                // before it returns.
                indicateArea.buttonForward.SetActive(false);
                indicateArea.buttonBack.SetActive(false);
                indicateArea.buttonReload.SetActive(false);
            }, HHIDContainer.ErrorHandling);
        }

        /// <summary>
        /// HHID登録
        /// </summary>
        public void OpenRegistrationWebview()
        {
            // Sends the same init request to /hhid/init/edit, but opens the returned URL through
            // DeltaUtility.OpenUrl instead of in the embedded panel, and stores no state or hash.
            var deviceInfo = UserInfoManager.Instance.UserInfo.DeviceInfo.GetData();
            var requestData = HHIDContainer.GetHHIDInitRequestData(
                deviceInfo.password,
                deviceInfo.location);

            WebRequestManager.Instance.StartRequest("/hhid/init/edit", WebRequestManager.ReceiveType.Json, requestData, () =>
            {
                var response = HHIDContainer.GetHHIDInitResponse(WebRequestManager.Instance.JsonText);
                if (response.__bas.result != "OK")
                {
                    UnityEngine.Debug.LogError("HHID Init Edit Request Failed.");
                }
                DeltaUtility.OpenUrl(response.__dat.url);
            }, HHIDContainer.ErrorHandling);
        }




        /// <summary>
        /// Callbacks from the last WebviewIndicate call.
        /// </summary>
        private Action<string> onResponseAction;
        private Action onCloseAction;
        /// <summary>
        /// Created under this object by Initialized. OpenInput and OpenVRInput do nothing while it
        /// is null.
        /// </summary>
        public GameObject inputObject;
        /// <summary>
        /// Controller that last opened an input. CloseInput compares its argument against it.
        /// </summary>
        private VuplexWebviewController inputBorrower;
        private GameObject cameraObject;
        /// <summary>
        /// Set by the Vive world-space setup and used by LateUpdate.
        /// </summary>
        private HeadFrontMoveWebview headFront;

        /// <summary>
        /// Inside this class it is only ever set to true, by HHIDCallback when a URL contains
        /// oauth_token.
        /// </summary>
        public bool twitterAuthenticationComplete = false;
        private bool lastClickIsInput_ = false;
        /// <summary>
        /// True when WebviewIndicate received an explicit parent. In that case the Vive setup only
        /// moves the panel instead of turning the canvas into world space.
        /// </summary>
        private bool alreadyWorldSpace_;
        private WebviewControl.HideUIType hideUI_;

        /// <summary>
        /// HHIDログイン/登録のコールバック
        /// </summary>
        /// <param name="url"></param>
        void HHIDCallback(string url)
        {
            // twitter認証完了
            if (url.Contains("oauth_token"))
            {
                // The oauth_token check runs on every URL, before the HHID path filter.
                twitterAuthenticationComplete = true;
            }

            // Only the HHID callback path continues. An event value other than LOGIN_DONE, or no
            // event at all, still restores the navigation buttons and closes the panel.
            if (!url.Contains("hhid/callback/result")) { return; }  // HHIDログイン/登録コールバック処理以外では処理しない


            // callback_resultを持っている場合、webviewを閉じる
            var query = DecodeQueryParameters(new System.Uri(url));
            if (query.ContainsKey("event"))
            {
                var sendEvent = query["event"];
                UnityEngine.Debug.Log("hhid callback result : " + sendEvent);
                if (sendEvent == "LOGIN_DONE")
                {
                    // LOGIN_DONE chains callbacks: close all popups, then fade the screen out,
                    // then mark the device UUID as no longer new, save it, and switch to
                    // Normerel_Main. Close below is called once CloseAllPopup returns, not from
                    // inside this chain.
                    PopupManager.Instance.CloseAllPopup(() =>
                    {
                        LoadManager.Instance.ScreenFadeOut(() =>
                        {
                            var deviceInfo = UserInfoManager.Instance.UserInfo.DeviceInfo;
                            var deviceData = deviceInfo.GetData();
                            deviceData.newUuid = false;
                            deviceInfo.SavePrefs();

                            SceneManager.Instance.ChangeScene(SceneManager.SceneName.Normerel_Main);
                        });
                    });

                }
            }

            // Undoes the hiding done in OpenHHIDLoginWebview before Close destroys the panel.
            indicateArea.buttonForward.SetActive(true);
            indicateArea.buttonBack.SetActive(true);
            indicateArea.buttonReload.SetActive(true);
            Close();
        }





        /// <summary>
        /// Parses the query into a dictionary. Pairs are split on &amp; or ; and each pair on =,
        /// with empty pieces dropped. A key with no value maps to "", extra = pieces are joined
        /// back into the value, and repeated keys are joined with commas. For example,
        /// ?a=1&amp;a=2;b=x=y&amp;c gives a→"1,2", b→"x=y", c→"". An empty query gives an empty
        /// dictionary.
        /// </summary>
        private static Dictionary<string, string> DecodeQueryParameters(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            if (uri.Query.Length == 0)
            {
                return new Dictionary<string, string>();
            }

            return uri.Query.TrimStart('?')
                            .Split(new[] { '&', ';' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(parameter => parameter.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries))
                            .GroupBy(parts => parts[0],
                                     parts => parts.Length > 2 ? string.Join("=", parts, 1, parts.Length - 1) : (parts.Length > 1 ? parts[1] : ""))
                            .ToDictionary(grouping => grouping.Key,
                                          grouping => string.Join(",", grouping));
        }
        #endregion
    }
}
