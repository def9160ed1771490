/*
 * Runs and displays a network connection test inside a Unity scroll view, with subclasses
 * supplying the actual steps through ClearInfo and ExecuteTest. Initialize binds the progress
 * text, content object and scrollbar, then clears state and moves the step to GET_SERVER.
 * DownloadServerList fills serverData_ from a downloaded CSV and records the outcome in
 * serverTestState_. CreateText and CreateButton append prefab rows to contentObj_ and mirror their
 * text into textDataList. DotLeder and ConnectTest animate and then finalize the last row.
 * ResultContentView closes the run, and the result and inquiry text are posted to the web API
 * through WebRequestManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Net.NetworkInformation;
using System.IO;
using Delta.Network.Container;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Network.WebRequest;
using Newtonsoft.Json;
using Delta.Ui.Title;
using System;
using System.Diagnostics;

namespace Delta.Ui.Common.NetworkTest
{
    public abstract class BenchmarkBase : MonoBehaviour
    {
        /// <summary>
        /// Opened by the network environment button that ResultContentView adds.
        /// </summary>
        public const string NetworkErrorPDF = "https://webserver.example/xrcloud/network/network.pdf";
        // The test data's host comes from the setting DELTA_NETWORK_TEST_SERVER (default: its own host).
        protected static string GetServerUrl { get { return (Environment.GetEnvironmentVariable("DELTA_NETWORK_TEST_SERVER") ?? "https://webserver.example") + "/NetworkTest/serverData_"; } }
        protected const int ConnectTimeOut = 10 * 1000;
        protected const int ServerTimeOut = 5 * 1000;
        /// <summary>
        /// Shown in the failure popup of InquirySend so the user can send the results by hand.
        /// </summary>
        protected const string InquiryMailAddress = "support@inquiry.example";
        /// <summary>
        /// DotLeder leaves any row whose text contains this marker alone.
        /// </summary>
        protected const string Mbps = "Mbps";

        protected static readonly int[] NetworkSpeedCheck = new int[] { 10, 30 };

        protected const int SpeedTestValueCount = 10;
        public static readonly int[] StartDialogValue = { 40, 15 };

        public enum PopupType
        {
            SELECT,
            NETWORK_TEST
        }
        public class Param
        {
            public string title; //ボタンの名前
            public string se; //ボタンを押した時に再生するSE
            public System.Action action; //ボタンを押した時に実行する処理
            public bool isClose; //ボタンを押した時に自身のPopupを閉じるかどうか
            /// <summary>
            /// When called with only a title, the button has no action, closes its popup, and plays
            /// no sound effect.
            /// </summary>
            public Param(string _title, System.Action _action = null, bool close = true, string _se = "")
            {
                title = _title;
                action = _action;
                isClose = close;
                se = _se;
            }
        }

        public enum Error_Code
        {
            Error00,
            Error01,
            Error02,
            Error03,
            Error04,
            Error05,
            Error06,
            Error07
        }

        /// <summary>
        /// The constructor that runs decides the row kind. C# prefers the overload that needs no
        /// default arguments, so one argument gives Normal, two give ConnectTest and three give
        /// SpeedTest. CreateText then picks the prefab from type.
        /// </summary>
        public class LogTextParam //ログ文字列リスト
        {
            public TextType type;//文字列のタイプ
            public string logText = "";//ログテキスト
            public string logText2 = "";//ログテキスト2
            public string logText3 = "";//ログテキスト3
            public LogTextParam(string log = "")
            {
                logText = log;
                type = TextType.Normal;
            }
            public LogTextParam(string log = "", string result = "")
            {
                logText = log;
                logText2 = result;
                type = TextType.ConnectTest;
            }

            public LogTextParam(string text = "", string text2 = "", string text3 = "")
            {
                logText = text;
                logText2 = text2;
                logText3 = text3;
                type = TextType.SpeedTest;
            }
        }

        public enum TextType
        {
            Normal,
            ConnectTest,
            SpeedTest,
        }

        public enum ButtonType
        {
            SINGLE,
            DOUBLE,
            SIDE_TEXT,
            TOGGLE,
        }

        /// <summary>
        /// As with LogTextParam, the overload picks the kind. A name and an action give SINGLE, and
        /// two names with their actions give DOUBLE. A name, an action and a string give SIDE_TEXT,
        /// and a string with an int gives TOGGLE.
        /// </summary>
        public class LogButtonParam　//ボタンリスト
        {
            public ButtonType type;//ボタンのタイプ
            public string buttonName1 = "";//ボタン名前１
            public string buttonName2 = "";//ボタン名前２

            public string sideText = "";//横の文字列

            public UnityAction action1;
            public UnityAction action2;

            /// <summary>
            /// Passed to SetToggleNum when this toggle turns on, and stored in pushToggleNo_.
            /// </summary>
            public int toggleNo;

            public LogButtonParam(string name = "", UnityAction act = null)
            {
                buttonName1 = name;
                action1 = act;
                type = ButtonType.SINGLE;
            }
            public LogButtonParam(string name1 = "", string name2 = "", UnityAction act1 = null, UnityAction act2 = null)
            {
                buttonName1 = name1;
                buttonName2 = name2;
                action1 = act1;
                action2 = act2;
                type = ButtonType.DOUBLE;
            }
            public LogButtonParam(string btnName = "", UnityAction act = null, string text = "")
            {
                buttonName1 = btnName;
                action1 = act;
                sideText = text;
                type = ButtonType.SIDE_TEXT;
            }
            public LogButtonParam(string text = "", int no = 0)
            {
                sideText = text;
                toggleNo = no;
                type = ButtonType.TOGGLE;
            }
        }

        /// <summary>
        /// Read-only views of the protected state below. Only isFinished can also be set from
        /// outside.
        /// </summary>
        public GameObject contentObj { get { return contentObj_; } }
        public float resultContentHeight { get { return resultContentHeight_; } }
        public TestStep currentStep { get { return currentStep_; } }

        public TestType currentTestType { get { return currentTestType_; } }
        public TestState resultTestState { get { return resultTestState_; } }
        public int currentServerNo { get { return currentServerNo_; } }
        public bool completedTestFlag { get { return completedTestFlag_; } }
        public bool startTestFlag { get { return startTestFlag_; } }

        public bool isFinished { get { return isFinished_; } set { isFinished_ = value; } }
        public enum ServerTestType
        {
            CDN,
            WebServer,
            AppAPIServer,
            AppRTProxyServer,
            VoiceChatRTProxyServer,
            AppRTServer,
            VoiceChatRTServer,
            VideoServer
        }

        /// <summary>
        /// Initialize moves to GET_SERVER only for the two non-video types. VIDEO keeps whatever
        /// step it had.
        /// </summary>
        public enum TestType
        {
            SIMPLE, // 簡易試験
            DETAIL, // 詳細試験
            VIDEO,  // 動画再生
        }

        public enum TestState
        {
            PLAY,
            CLEAR,
            FAILED
        }

        /// <summary>
        /// One CSV data row, parsed by DownloadServerList. adrress holds the domain column, or the
        /// IP column when the domain is empty. ports comes from one column split on '/', so
        /// "80/443" becomes two entries.
        /// </summary>
        public class ServerData
        {
            public string id;
            public string name;
            public string adrress;
            public string protocols;
            public string[] ports;
            public string type;
            public ServerData() { }
        }

        public class ResultServerData
        {
            public string host;
            public string port;
            public string status;
            public ResultServerData(string addr, string portNo, string result)
            {
                host = addr;
                port = portNo;
                status = result;
            }
        }


        public class ErrorData
        {
            public string serverName;
            public string ipAddress;
            public string message;
            public string serverType;

            public ErrorData(string name, string ip, string msg, string type)
            {
                serverName = name;
                ipAddress = ip;
                message = msg;
                serverType = type;
            }
        }

        /// <summary>
        /// Serialized as indented JSON by SaveTestData. Newtonsoft uses the member names as the
        /// JSON keys.
        /// </summary>
        public class JsonSendResult
        {
            public string getServerList;
            public string connectSpeed;
            public List<ResultServerData> serverData = new List<ResultServerData>();
        }

        /// <summary>
        /// Stays NONE until Initialize runs. The retry dialog's OK sets it back to GET_SERVER
        /// before clearing.
        /// </summary>
        public enum TestStep
        {
            NONE = -1,
            GET_SERVER,
            SERVER_CHECK,
            TEST_RESULT,
            MAX,
        }
        protected GameObject contentObj_;
        protected Scrollbar scrollbar_;
        /// <summary>
        /// Set by ConnectTest once the last row holds its final OK or NG result.
        /// </summary>
        protected bool testLogDotKeepFlag_ = false;
        protected float resultContentHeight_;
        protected bool serverNonConnectFlag_ = true;
        protected float networkSpeed_;
        protected System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
        protected Color halfClearBlue_ = new Color32(0, 0, 255, 128);
        protected Color halfClearBlack_ = new Color32(0, 0, 0, 128);
        protected TestType currentTestType_ = TestType.SIMPLE;
        protected TestStep currentStep_ = TestStep.NONE;
        /// <summary>
        /// PLAY while the server list is loading. DownloadServerList ends it as CLEAR or FAILED.
        /// </summary>
        protected TestState serverTestState_ = TestState.PLAY;
        protected TestState resultTestState_ = TestState.PLAY;
        protected Text progressText_;
        protected int progressBaseCount_;
        protected System.Net.NetworkInformation.Ping pingSystem = new System.Net.NetworkInformation.Ping();
        protected List<int> pingSystemList = new List<int>();
        protected List<ErrorData> errorCodeList = new List<ErrorData>();
        protected int currentServerNo_ = 0;
        /// <summary>
        /// Number of the toggle most recently switched on. SetToggleNum never resets it when a
        /// toggle turns off.
        /// </summary>
        protected int pushToggleNo_ = 0;
        protected bool completedTestFlag_ = false;
        protected bool startTestFlag_ = false;
        protected int paketCount = 0;
        protected int missCount = 0;
        protected bool appRTConnectFlag_ = false;
        protected bool vcRTConnectFlag_ = false;
        protected int typeCount_ = 0;
        protected int typeMaxCount_ = 0;

        protected JsonSendResult sendResult = new JsonSendResult();
        /// <summary>
        /// Joined with newlines into the inquiry popup body, and serialized as a JSON array when
        /// the inquiry is sent.
        /// </summary>
        protected List<string> inquiryTextList_ = new List<string>();
        protected InquiryTestPopup inquiryTest_ = new InquiryTestPopup();
        protected Button inquiryButton_;
        protected int speedTestValue;
        /// <summary>
        /// elapsedTime, dotLeader and timeOut drive the DotLeder animation. elapsedTime adds up
        /// Time.deltaTime and is compared with timeOut, so the dots step about every half second.
        /// </summary>
        protected float elapsedTime = 0;
        protected string dotLeader = "";
        protected float timeOut = 0.5f;
        /// <summary>
        /// Each downloaded line split on commas. DownloadServerList treats the first row as a
        /// header.
        /// </summary>
        protected List<string[]> csvDatas = new List<string[]>();
        public List<ServerData> serverData_ = new List<ServerData>();

        /// <summary>
        /// Plain-text copy of the log rows. ConnectTest overwrites an entry by the index of its
        /// content row.
        /// </summary>
        protected List<string> textDataList = new List<string>();
        protected bool isFinished_;

        /// <summary>
        /// Called by Initialize and by the retry dialog's OK, so subclasses must reset their own
        /// run state here.
        /// </summary>
        public abstract void ClearInfo();    // 情報のクリア
        public abstract void ExecuteTest();  // 接続テストの実行

        public void Initialize(GameObject progressObj, GameObject scrollViewObj, GameObject contenObj)   // 初期化
        {
            // Depends on the prefab layout: the progress object's first child carries the Text
            // used for progress.
            GameObject Text1 = progressObj.transform.GetChild(0).gameObject;
            Text1.SetActive(true);
            progressText_ = Text1.GetComponent<Text>();

            scrollViewObj.SetActive(true);
            contentObj_ = contenObj;
            // The scroll view's second child is expected to hold the Scrollbar.
            scrollbar_ = scrollViewObj.transform.GetChild(1).GetComponent<Scrollbar>();
            // Runs after contentObj_ is bound, so a subclass can clear the existing rows here.
            ClearInfo();
            if (currentTestType_ != TestType.VIDEO)
            {
                // A top-left pivot lets the content grow downward as rows are appended. Both
                // branches set the same pivot.
                contentObj_.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
                currentStep_ = TestStep.GET_SERVER;
            }
            else
            {
                contentObj_.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
            }

            // Set last, after the state is cleared and the step is chosen.
            startTestFlag_ = true;
        }
        /// <summary>
        /// Appends the closing block in display order: a blank spacer, the message, a network-info
        /// button, an explanation, an inquiry button and a retry button. It then marks the test
        /// complete, posts the results and sets isFinished_.
        /// </summary>
        protected void ResultContentView(string msg)  //結果表示欄
        {
            CreateText(new LogTextParam(""), 40, TextAnchor.UpperLeft, 1350);
            CreateText(new LogTextParam(string.Format(msg)), 40, TextAnchor.UpperLeft, 1350);
            LogButtonParam logNetWork = new LogButtonParam("ネットワーク環境について", () =>
            {
                Application.OpenURL(NetworkErrorPDF);
            });
            CreateButton(logNetWork);

            CreateText(new LogTextParam(string.Format("ネットワークに関してメールでのお問い合わせを希望する場合は、下のお問い合わせボタンからテスト結果を送信してください。")), 40, TextAnchor.UpperLeft, 1350);

            LogButtonParam log = new LogButtonParam("メールでのお問い合わせ", () =>
            {
                // The inquiry popup is built only when the button is pressed, so it shows the log
                // text as it stands at that moment.
                var popup = (InquiryTestPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Inquiry_Test", true, false);
                inquiryTest_ = popup;
                inquiryButton_ = popup.eventbtn.gameObject.GetComponent<Button>();
                InquiryTestPopup.Param popup5 = new InquiryTestPopup.Param("送信", () =>
                    {
                        // The address is read when Send is pressed, not when the popup opens.
                        InquirySend(popup.mailAddress.text, popup);
                    });
                string inquiryText = "";
                // Each entry ends with a newline. For the entries "a" and "b" the body becomes
                // "a\nb\n".
                for (int i = 0; i < inquiryTextList_.Count; i++)
                {
                    inquiryText += inquiryTextList_[i] + "\n";
                }
                popup?.Initialize("", inquiryText, popup5);
            });
            CreateButton(log);


            LogButtonParam log2 = new LogButtonParam("テストの再試行", () =>
            {
                // Asks for confirmation first. The test restarts only after OK.
                ReCheckTest();
            });
            CreateButton(log2);
            // Set before SaveTestData, so the flag is already true while the upload is still
            // pending.
            completedTestFlag_ = true;

            SaveTestData();

            isFinished_ = true;
        }

        /// <summary>
        /// Wraps text in a rich-text color tag. ("OK", "0000ff") gives
        /// "&lt;color=#0000ff&gt;OK&lt;/color&gt;".
        /// </summary>
        protected string AddColorText(string msg = "", string colorCode = "")
        {
            return string.Format("<color=#{1}>{0}</color>", msg, colorCode);
        }

        /// <summary>
        /// Removes only the opening tag for the given color, but every closing tag in the string.
        /// </summary>
        protected string RemoveColorText(string msg = "", string colorCode = "")
        {
            return msg.Replace(string.Format("<color=#{0}>", colorCode), "").Replace(string.Format("</color>"), "");
        }
        public static void DestroyImmediateChildObject(Transform parent_trans)
        {
            // Walks from the last child down to the first. DestroyImmediate removes a child at
            // once, so counting upward would skip the children whose indices shift.
            for (var i = parent_trans.childCount - 1; i >= 0; --i)
            {
                GameObject.DestroyImmediate(parent_trans.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// 処理が行われる関数内でコールしてお使いください。
        /// </summary>
        public void DotLeder()
        {
            // Must be called once per frame for the time to add up. The dots step only after
            // timeOut seconds have passed.
            elapsedTime += Time.deltaTime;
            if (elapsedTime >= timeOut)
            {
                // Targets the most recently added content row.
                int? childCount = contentObj_?.transform?.childCount - 1;

                // When childCount has no value, the ternary's else branch evaluates to -1.
                Text dotText = GetDotText(childCount.HasValue ? childCount.GetValueOrDefault() : 0 - 1);
                dotText = dotText ?? null;
                Text text = dotText;

                // Rows whose text contains Mbps are left unchanged. This also keeps the decimal
                // point in a speed reading from being stripped by the dot removal below.
                if (!text.text.Contains(Mbps))
                {
                    text.text = text.text.Replace(".", "");
                    elapsedTime = 0;
                    // The leader cycles ".", "..", "...", then empty, and repeats. Every dot
                    // already in the text is removed first, so the dots do not pile up.
                    if (dotLeader.Length < 3)
                    {
                        dotLeader += ".";
                    }
                    else
                    {
                        dotLeader = "";
                    }

                    text.text = text.text + dotLeader;
                }
            }
        }

        /// <summary>
        /// 指定した項目のドットテキストを返す。
        /// </summary>
        /// <param name="contentNo"></param>
        /// <returns></returns>
        protected Text GetDotText(int contentNo)
        {
            // Reads the first child of the row's second child. In a TestLogText row this is the
            // slot CreateText fills with logText2.
            return contentObj_.transform.GetChild(contentNo).transform.GetChild(1).GetChild(0).GetComponent<Text>();
        }

        /// <summary>
        /// 指定した項目のテストの結果のテキストを返す。
        /// </summary>
        /// <param name="contentNo"></param>
        /// <returns></returns>
        protected Text GetServerResultText(int contentNo)
        {
            // Reads the first child of the row's third child. The row prefab must have at least
            // three children.
            return contentObj_.transform.GetChild(contentNo).transform.GetChild(2).GetChild(0).GetComponent<Text>();
        }

        /// <summary>
        /// 文字列リストデータを追加
        /// </summary>
        protected void CreateText(LogTextParam param, int fontSize = 40, TextAnchor anchor = TextAnchor.UpperLeft, float width = 1350)
        {
            switch (param.type)
            {
                case TextType.Normal://文字列作成
                    {
                        // Non-breaking spaces stop the UI Text from wrapping a line at an ordinary
                        // space.
                        param.logText = param.logText.Replace(" ", "\u00A0");
                        // Only Normal rows skip empty text. The other kinds always add an entry to
                        // textDataList.
                        if (!string.IsNullOrEmpty(param.logText))
                        {
                            textDataList.Add(param.logText);
                        }
                        // Each row is a new instance of a Resources prefab, added as the last
                        // child of contentObj_. The last child is the row that DotLeder and
                        // ConnectTest work on.
                        GameObject duplicateLogText = (GameObject)Instantiate(Resources.Load("Prefab/Menu/_Main/ContentLogText"));
                        duplicateLogText.transform.SetParent(contentObj_.transform);
                        duplicateLogText.transform.localScale = Vector3.one;
                        Text logText = duplicateLogText.GetComponent<Text>();
                        logText.rectTransform.sizeDelta = new Vector2(width, logText.rectTransform.sizeDelta.y);
                        logText.text = param.logText;
                        logText.fontSize = fontSize;
                        logText.alignment = anchor;
                    }
                    break;
                case TextType.ConnectTest:
                    {
                        // ConnectTest rows show logText in the first slot and logText2 in the
                        // second. The second slot is what GetDotText later updates.
                        param.logText = param.logText.Replace(" ", "\u00A0");
                        textDataList.Add(param.logText);
                        GameObject duplicateTestLogText = (GameObject)Instantiate(Resources.Load("Prefab/Menu/_Main/TestLogText"));
                        duplicateTestLogText.transform.SetParent(contentObj_.transform);
                        duplicateTestLogText.transform.localScale = Vector3.one;
                        Text logText = duplicateTestLogText.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Text>();
                        logText.text = param.logText;
                        logText.fontSize = fontSize;
                        Text logText2 = duplicateTestLogText.transform.GetChild(1).GetChild(0).gameObject.GetComponent<Text>();
                        logText2.text = param.logText2;
                        logText2.fontSize = fontSize;
                    }
                    break;
                case TextType.SpeedTest:
                    {
                        // Speed rows keep their spaces. The middle text keeps the prefab's font
                        // size, while the first and third use fontSize.
                        textDataList.Add(param.logText);
                        GameObject duplicateSpeedLogText = (GameObject)Instantiate(Resources.Load("Prefab/Menu/_Main/SpeedTestLogText"));
                        duplicateSpeedLogText.transform.SetParent(contentObj_.transform);
                        duplicateSpeedLogText.transform.localScale = Vector3.one;
                        Text logText = duplicateSpeedLogText.transform.GetChild(0).gameObject.GetComponent<Text>();

                        logText.text = param.logText;
                        logText.fontSize = fontSize;
                        Text logText2 = duplicateSpeedLogText.transform.GetChild(1).gameObject.GetComponent<Text>();
                        logText2.text = param.logText2;
                        Text logText3 = duplicateSpeedLogText.transform.GetChild(2).gameObject.GetComponent<Text>();
                        logText3.text = param.logText3;
                        logText3.fontSize = fontSize;
                    }
                    break;
            }
        }

        protected void CreateButton(LogButtonParam param)
        {
            GameObject duplicateButton = null;

            switch (param.type)
            {
                case ButtonType.SINGLE://ボタン作成
                    {
                        duplicateButton = (GameObject)Instantiate(Resources.Load("Prefab/Menu/_Main/SingleLogButton"));
                        duplicateButton.transform.SetParent(contentObj_.transform);
                        duplicateButton.transform.localScale = Vector3.one;

                        Button button = duplicateButton.transform.GetChild(0).gameObject.GetComponent<Button>();
                        button.onClick.AddListener(param.action1);
                        button.GetComponentInChildren<Text>().text = param.buttonName1;

                        var rectTransform = button.gameObject.GetComponent<RectTransform>();
                        // Long labels widen the button by half the label width. A 600-wide label
                        // on a 500-wide button gives 800. Shorter labels get a fixed width of 500.
                        if (button.GetComponentInChildren<Text>().preferredWidth > 400)
                        {
                            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x + (button.GetComponentInChildren<Text>().preferredWidth / 2), rectTransform.sizeDelta.y);
                        }
                        else
                        {
                            rectTransform.sizeDelta = new Vector2(500, rectTransform.sizeDelta.y);
                        }
                        break;
                    }
                case ButtonType.DOUBLE:
                    {
                        duplicateButton = (GameObject)Instantiate(Resources.Load("Prefab/Menu/_Main/DoubleLogButton"));
                        duplicateButton.transform.SetParent(contentObj_.transform);
                        duplicateButton.transform.localScale = Vector3.one;

                        Button button = duplicateButton.transform.GetChild(0).gameObject.GetComponent<Button>();
                        // The two halves have separate listeners. A null action2 still gets added.
                        button.onClick.AddListener(param.action1);
                        button.GetComponentInChildren<Text>().text = param.buttonName1;
                        Button button2 = duplicateButton.transform.GetChild(1).gameObject.GetComponent<Button>();
                        button2.onClick.AddListener(param.action2);
                        button2.GetComponentInChildren<Text>().text = param.buttonName2;
                        break;
                    }
                case ButtonType.SIDE_TEXT:
                    {
                        duplicateButton = (GameObject)Instantiate(Resources.Load("Prefab/Menu/_Main/ButtonSideTextLog"));
                        duplicateButton.transform.SetParent(contentObj_.transform);
                        duplicateButton.transform.localScale = Vector3.one;

                        Button button = duplicateButton.transform.GetChild(0).gameObject.GetComponent<Button>();
                        button.onClick.AddListener(param.action1);
                        button.GetComponentInChildren<Text>().text = param.buttonName1;
                        Text Text = duplicateButton.transform.GetChild(1).gameObject.GetComponent<Text>();
                        Text.text = param.sideText;

                        var rectTransform = button.gameObject.GetComponent<RectTransform>();
                        // Side-text buttons always widen by half their label's preferred width,
                        // with no minimum.
                        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x + (button.GetComponentInChildren<Text>().preferredWidth / 2), rectTransform.sizeDelta.y);
                        break;
                    }
                case ButtonType.TOGGLE:
                    {
                        // Toggles share one ToggleGroup child of the content, created on first
                        // use. This lets only one of them be on at a time.
                        GameObject ToggleGroupObject = contentObj_?.transform?.Find("ToggleGroup")?.gameObject;

                        ToggleGroupObject = ToggleGroupObject ?? null;

                        GameObject ToggleGroup = ToggleGroupObject;

                        if (ToggleGroup == null)
                        {
                            ToggleGroup = new GameObject("ToggleGroup");
                            ToggleGroup.AddComponent<UnityEngine.UI.ToggleGroup>();
                            // The fitter and the vertical layout size the group to its stacked
                            // toggles as more are added.
                            ToggleGroup.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                            var verticalLayoutGropu = ToggleGroup.AddComponent<VerticalLayoutGroup>();
                            verticalLayoutGropu.childControlWidth = verticalLayoutGropu.childControlHeight = false;
                            ToggleGroup.transform.SetParent(contentObj_.transform);
                            var rectTransform = ToggleGroup.GetComponent<RectTransform>();
                            rectTransform.pivot = new Vector2(0, 1);
                            rectTransform.transform.position = Vector3.zero;
                            rectTransform.transform.localScale = Vector3.one;
                        }

                        duplicateButton = (GameObject)Instantiate(Resources.Load("Prefab/Menu/_Main/TestLogToggle"));
                        duplicateButton.transform.SetParent(ToggleGroup.transform);
                        duplicateButton.transform.localScale = Vector3.one;

                        Text Text = duplicateButton.transform.GetChild(1).gameObject.GetComponent<Text>();
                        Text.text = param.sideText;
                        Toggle toggle = duplicateButton.GetComponent<Toggle>();
                        // Starts off, so no toggle is selected until the user picks one.
                        toggle.isOn = false;
                        toggle.group = ToggleGroup.GetComponent<UnityEngine.UI.ToggleGroup>();
                        // The closure captures this param's toggleNo, so each toggle reports its
                        // own number.
                        toggle.onValueChanged.AddListener((bool val) => { SetToggleNum(param.toggleNo, toggle.isOn); });
                        break;
                    }
                default:
                    {
                        UnityEngine.Debug.LogError("ボタンの生成失敗");
                    }
                    break;
            }
        }
        private void SetToggleNum(int num, bool isOn)
        {
            // Only a toggle turning on updates pushToggleNo_. The off event from the previous
            // toggle in the group is ignored.
            if (isOn)
                pushToggleNo_ = num;
        }
        protected void ReCheckTest()
        {
            var popupBase = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false);
            Common2ButtonPopup popup1 = popupBase.GetComponentInChildren<Common2ButtonPopup>();
            Common2ButtonPopup.Param pram1 = new Common2ButtonPopup.Param("OK", () =>
            {
                // The step is reset before ClearInfo runs, so the subclass's clearing sees
                // GET_SERVER. Cancel has no action.
                currentStep_ = TestStep.GET_SERVER;
                ClearInfo();
            });
            Common2ButtonPopup.Param pram2 = new Common2ButtonPopup.Param("キャンセル", null);
            popup1.Initialize("確認", string.Format("接続テストを初めから再試行しますか？"), pram1, pram2, 1000);
        }

        /// <summary>
        /// Finalizes the last content row. It fills the dot slot with "..." and builds the red NG
        /// or blue OK label. It then stores "server text + ... + label" in textDataList at the
        /// row's index and returns the colored label.
        /// </summary>
        protected string ConnectTest(bool result)
        {
            string resultText = "";
            dotLeader = "...";
            GetDotText(contentObj_.transform.childCount - 1).text = dotLeader;
            if (result)
            {
                resultText += AddColorText("OK", "0000ff");
            }
            else
            {
                resultText += AddColorText("NG", "ff0000");
            }

            // The row's first child holds the server name text shown in front of the dots.
            Text serverText = contentObj_.transform.GetChild(contentObj_.transform.childCount - 1).GetChild(0).GetChild(0).GetComponent<Text>();
            // Indexes textDataList by the content row number, so it needs one list entry for every
            // row up to this one.
            textDataList[contentObj_.transform.childCount - 1] = serverText.text + dotLeader + resultText;
            // Cleared so the next row's animation starts from no dots.
            dotLeader = "";
            testLogDotKeepFlag_ = true;

            return resultText;
        }

        /// <summary>
        /// Copies the text to the system clipboard, then confirms with a popup. msg names what was
        /// copied.
        /// </summary>
        protected void CopyStringData(string copyText, string msg)
        {
            GUIUtility.systemCopyBuffer = copyText;
            var popupBase = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
            PopupCommonOk popup1 = popupBase.GetComponentInChildren<PopupCommonOk>();
            popup1.Initialize("確認", string.Format("{0}をクリップボードにコピーしました。", msg), null);
            return;
        }

        protected string GetErrorCode(BenchmarkBase.Error_Code code, string localiz)
        {
            // The code name is shown in red, followed by the localized text for the key. Error02
            // gives "<color=#ff0000>Error02</color>:" plus that text.
            return string.Format("{0}:{1}", AddColorText(code.ToString(), "ff0000"), Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText(localiz));
        }

        private string AddressCheck(string domain, string ip)
        {
            // An empty or null domain falls back to the IP column.
            string address = domain;
            if (string.IsNullOrEmpty(domain))
            {
                address = ip;
            }

            return address;
        }

        protected bool PushInquiry(InquiryTestPopup popup)
        {
            // Clamped to 0 so that the last-character check has a valid index even for an empty
            // address.
            int addressCount = popup.mailAddress.text.Length - 1;
            if (addressCount < 0)
            {
                addressCount = 0;
            }
            // Accepts text that contains "@" not at either end. "a@b" passes, while "@b" and "a@"
            // fail. An empty string fails on the Contains check before any indexing.
            if (popup.mailAddress.text.Contains("@") && (popup.mailAddress.text[0] != '@') && (popup.mailAddress.text[addressCount] != '@'))
            {
                return true;
            }

            return false;
        }

        public void SaveTestData()
        {
            // Posts the whole sendResult as indented JSON. The success callback only logs whether
            // the server replied OK.
            BaseRequestData requestData = BenchmarkSendResultContainer.GetRequestData(JsonConvert.SerializeObject(sendResult, Formatting.Indented));
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("/benchmark/send/result", WebRequestManager.ReceiveType.Json, requestData,
            () => //成功
            {
                BenchmarkSendResultContainer.Response response = BenchmarkSendResultContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                if (response.__bas.result == "OK")
                {
                    UnityEngine.Debug.Log("テスト内容をサーバーへ保存しました。");
                }
                else
                {
                    UnityEngine.Debug.Log("テスト内容の保存に失敗しました。");
                }
            },
            null //ErrorPopupが表示されるので,ここではNull
            );
        }

        /// <summary>
        /// Downloads a CSV server list and ends with serverTestState_ set. An HTTP or network error
        /// gives FAILED, a row that cannot be parsed gives FAILED, and a full parse gives CLEAR.
        /// </summary>
        protected IEnumerator DownloadServerList(string url)
        {
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                // Callers running this as a coroutine resume only after the request finishes.
                yield return request.SendWebRequest();
                if (request.isHttpError || request.isNetworkError)
                {
                    serverTestState_ = TestState.FAILED;
                    yield break;
                }
                StringReader reader = new StringReader(request.downloadHandler.text);
                // Peek returns -1 at the end of the text, so every line, including a blank one,
                // becomes a row.
                while (reader.Peek() != -1)
                {
                    string line = reader.ReadLine();
                    csvDatas.Add(line.Split(','));
                }

                // Only serverData_ is cleared here. csvDatas keeps what it already held.
                serverData_.Clear();
                // Row i+1 is read so the first row is skipped as a header. For four rows, i runs
                // from 0 to 2 and rows 1 to 3 are parsed.
                for (int i = 0; i < csvDatas.Count - 1; i++)
                {
                    try
                    {
                        var serverData = new ServerData();
                        serverData.id = csvDatas[i + 1][0];
                        serverData.name = csvDatas[i + 1][1];
                        serverData.adrress = AddressCheck(csvDatas[i + 1][2], csvDatas[i + 1][3]);
                        // A port column such as "80/443" becomes { "80", "443" }.
                        serverData.ports = csvDatas[i + 1][4].Split('/');
                        serverData.protocols = csvDatas[i + 1][5];
                        serverData.type = csvDatas[i + 1][6];

                        serverData_.Add(serverData);
                    }
                    catch
                    {
                        serverTestState_ = TestState.FAILED;
                        yield break;
                    }
                }

                serverTestState_ = TestState.CLEAR;
            }
        }

        private void InquirySend(string mailAddress, InquiryTestPopup popup)
        {
            // The same JSON is sent to the server and, on failure, offered for copying.
            string text = JsonConvert.SerializeObject(inquiryTextList_, Formatting.Indented);
            BaseRequestData requestData = BenchmarkSendInquiryContainer.GetRequestData(mailAddress, text);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("/benchmark/send/inquiry", WebRequestManager.ReceiveType.Json, requestData,
            () => //成功
            {
                var response = BenchmarkSendInquiryContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                // Success needs both an OK reply and TitleUi.inquiryConnectFlag. Otherwise the
                // failure popup is shown even if the server replied OK.
                if (response.__bas.result == "OK" && TitleUi.inquiryConnectFlag)
                {
                    var popupBase = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
                    PopupCommonOk popup1 = popupBase.GetComponentInChildren<PopupCommonOk>();
                    popup1.Initialize("確認", "お問い合わせを送信しました。", null, () =>
                     {
                         // The inquiry popup closes only after the user dismisses the
                         // confirmation.
                         popup.Close();
                     });
                }
                else
                {
                    var popupBase = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/InquiryFailedPopup", true, false);
                    InquiryFailedPopup popup1 = popupBase.GetComponentInChildren<InquiryFailedPopup>();
                    InquiryFailedPopup.Param pram = new InquiryFailedPopup.Param("テスト結果をコピー", () =>
                    {
                        // Copies the serialized log text, so the user can send it by hand to
                        // InquiryMailAddress.
                        CopyStringData(text, "テスト結果");
                    }, false);

                    popup1.Initialize("確認", "お問い合わせの送信に失敗しました。\nお手数ですが、お問い合わせを希望される場合は以下のメールアドレスにテスト結果を送信してください。", InquiryMailAddress, pram, new InquiryFailedPopup.Param("閉じる"));
                }
            },
            null //ErrorPopupが表示されるので,ここではNull
            );
        }
    }
}
