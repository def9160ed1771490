/*
 * Turns text and live speech into translations through a remote translation service and passes
 * each result on to SpeechToTextManager. RozettaProgramManager is the single entry point. It picks
 * a key list based on the build's connection type, adds the text and voice worker components on
 * demand, and exposes inspector flags for manual tests. RozettaTextChangeAPI signs and POSTs a
 * translation request, retries with the next key when a key is rejected, and stores every result.
 * RozettaVoiceChangeTextAPI streams microphone audio over a WebSocket from a background thread and
 * reads recognition results on a second thread. Update picks those results up on the main thread
 * and feeds them back through the manager's text translation path.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Security.Cryptography;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net.WebSockets;
using System.Threading;
using Debug = UnityEngine.Debug;
using StreamingSTT.Models;
using System.Threading.Tasks;
using mmvv;
using Delta.Core.Utility;
using Delta.SpeechToText;

namespace Delta.RozettaAPI
{
    /// <summary>
    /// Scene-wide singleton. It owns the text and voice worker components, creating each one lazily
    /// on its own GameObject. Workers always receive the first entry of the active key list.
    /// </summary>
    public class RozettaProgramManager : SingletonMonoBehaviour<RozettaProgramManager>
    {
        //認証キーリスト
        private static readonly List<AuthenticationData> AUTHENTICATION_KEYS = new List<AuthenticationData>()
        {
            new AuthenticationData() {
                // Entry order matters: index 0 is used for every new request, and when a key is
                // rejected the text path moves on to the entry after it. An entry without contract
                // ids leaves them empty, so no contract id is sent with that key.
                accessKey = "YOUR_ACCESS_KEY_1",
                secretKey = "YOUR_SECRET_KEY_1",
                vctContractId = "YOUR_VCT_CONTRACT_ID",
                tcContractId = "YOUR_TC_CONTRACT_ID" },
            //前の使っていた際のID
            new AuthenticationData() {
                accessKey = "YOUR_ACCESS_KEY_2",
                secretKey = "YOUR_SECRET_KEY_2" },
             //最新の契約用ID
            new AuthenticationData() {
                accessKey = "YOUR_ACCESS_KEY_3",
                secretKey = "YOUR_SECRET_KEY_3",
                vctContractId = "YOUR_VCT_CONTRACT_ID",
                tcContractId = "YOUR_TC_CONTRACT_ID" }
        };

        //ロゼッタ認証キーリスト
        private static readonly List<AuthenticationData> RELEASE_AUTHENTICATION_KEYS = new List<AuthenticationData>()
        {
            new AuthenticationData() {
                // Used instead of AUTHENTICATION_KEYS only when WebRequestManager.URLtype is
                // Release. The same ordering rules apply.
                accessKey = "YOUR_ACCESS_KEY_1",
                secretKey = "YOUR_SECRET_KEY_1",
                vctContractId = "YOUR_VCT_CONTRACT_ID",
                tcContractId = "YOUR_TC_CONTRACT_ID" },
            //前の使っていた際のID
            new AuthenticationData() {
                accessKey = "YOUR_ACCESS_KEY_2",
                secretKey = "YOUR_SECRET_KEY_2" },
             //最新の契約用ID
            new AuthenticationData() {
                accessKey = "YOUR_ACCESS_KEY_3",
                secretKey = "YOUR_SECRET_KEY_3",
                vctContractId = "YOUR_VCT_CONTRACT_ID",
                tcContractId = "YOUR_TC_CONTRACT_ID" }
        };

        /// <summary>
        /// Maps Japanese display names to the field ids the translation API expects. The debug
        /// menus read the "全体" entry as their default field.
        /// </summary>
        public static readonly Dictionary<string, string> FIELDIDS = new Dictionary<string, string>()
        {
            { "全体", "1" },
            { "HP・会社案内・広報・PR", "3" },
            { "商業・貿易", "12" },
            { "一般・趣味・娯楽", "414" },
            { "人文・社会", "454" },
            { "医薬・化学・環境", "475" },
            { "ＩＴ・機械・電気電子", "1538" },
            { "ビジネス専門", "2570" }
        };

        /// <summary>
        /// Maps Japanese display names to two-letter ISO 639-1 codes. The text path compares codes
        /// against the "日本語" and "英語" entries to decide which side of a translation is Japanese and
        /// which is English.
        /// </summary>
        public static readonly Dictionary<string, string> LANGUAGES = new Dictionary<string, string>()
        {
            { "日本語", "ja" },
            { "英語", "en" },
            { "アラビア語", "ar" },
            { "イタリア語", "it" },
            { "ドイツ語", "de" },
            { "ギリシャ語", "el" },
            { "韓国語", "ko" },
            { "ラテン語", "la" },
            { "エスペラント語", "eo" },
            { "マレー語", "ms" },
            { "スペイン語", "es" },
            { "ロシア語", "ru" },
            { "フランス語", "fr" },
            { "中国語", "zh" }
        };

        //翻訳をおこなうクラス
        [Header("Rozettaのテキスト翻訳クラス格納用")]
        [SerializeField]
        private RozettaTextChangeAPI textChangeAPI;

        //音声認識テキスト→テキストを行うクラス
        [Header("Rozettaの音声認識テキスト変換クラス格納用")]
        [SerializeField]
        private RozettaVoiceChangeTextAPI voiceTextChangeAPI;

        //デバッグ用クラス
        [Header("エディタ動作確認用(Debugメニュー)")]
        [SerializeField]
        private DebugMenu debugMenu = new DebugMenu();

        /// <summary>
        /// Polls the inspector debug flags once per frame. Each raised flag triggers one action and
        /// is cleared first, so a single tick in the inspector fires exactly one request.
        /// </summary>
        void Update()
        {
            // The menu is serialized and normally present, but a null menu disables all debug
            // triggers.
            if (debugMenu == null) return;

            if (debugMenu.textAPIDebugMenu != null && debugMenu.textAPIDebugMenu.textChangeAPIStart)
            {
                // The flag is cleared before the request goes out, so the request runs only once
                // even if it fails.
                debugMenu.textAPIDebugMenu.textChangeAPIStart = false;
                // Builds one custom-data entry per test text, so index i of the texts pairs with
                // index i of the custom data when results are stored.
                var testcustomdate = new List<CustomTextChangeData>();
                for (int i = 0; i < debugMenu.textAPIDebugMenu.changeTexts.Count; i++)
                {
                    var customdata = CustomTextDataCreate("Test用");
                    testcustomdate.Add(customdata);
                }

                // Each setting is a code string, for example field "1", source "en" and target
                // "ja" from the default menu.
                RequestRozettaTextChange(debugMenu.textAPIDebugMenu.textChangeFieldID, debugMenu.textAPIDebugMenu.textChangeOld, debugMenu.textAPIDebugMenu.textChangeUpdate, debugMenu.textAPIDebugMenu.changeTexts.ToArray(), testcustomdate);
            }

            if (debugMenu.voiceAPIDebugMenu != null)
            {
                if (debugMenu.voiceAPIDebugMenu.voiceChangeAPIStart)
                {
                    // Cleared before starting. StartSpeechClient returns at its first await, so
                    // the flag is already reset on the next frame.
                    debugMenu.voiceAPIDebugMenu.voiceChangeAPIStart = false;
                    StartSpeechClient(debugMenu.voiceAPIDebugMenu.voiceChangefieldID,debugMenu.voiceAPIDebugMenu.voiceChangeOld,debugMenu.voiceAPIDebugMenu.voiceChangeUpdate);
                }
                if(debugMenu.voiceAPIDebugMenu.voiceChangeAPIStop)
                {
                    // A stop request with no voice component is a no-op inside StopSpeechClient.
                    debugMenu.voiceAPIDebugMenu.voiceChangeAPIStop = false;
                    StopSpeechClient();
                }
            }
        }

        /// <summary>
        /// Starts a streaming session only when no voice component exists. If a live component is
        /// still attached, the call does nothing. Once StopSpeechClient has run, the component
        /// destroys itself, and in Unity a destroyed component compares equal to null, so the next
        /// call creates a fresh one.
        /// </summary>
        public async void StartSpeechClient(string rozettafieldid, string oldlanguagecode, string updatelanguagecode)
        {
            if (voiceTextChangeAPI == null)
            {
                // The voice component is added to this GameObject, so it shares the manager's
                // lifetime.
                voiceTextChangeAPI = gameObject.AddComponent<RozettaVoiceChangeTextAPI>();
                if (voiceTextChangeAPI == null) return;

                var authenticationDatas = GetAuthenticationKeys();
                // Uses the first key of the active list and its speech contract id; the voice path
                // has no key fallback.
                voiceTextChangeAPI.initialize(authenticationDatas[0].accessKey, authenticationDatas[0].secretKey, rozettafieldid, oldlanguagecode, updatelanguagecode, authenticationDatas[0].vctContractId);

                // Runs connection, the handshake commands and thread start-up. This method returns
                // to the caller at the first await inside.
                await voiceTextChangeAPI.SpeechToText();
            }
        }

        /// <summary>
        /// Forwards a stop to the voice component. The component then closes its socket and
        /// schedules its own destruction.
        /// </summary>
        public void StopSpeechClient()
        {
            if (voiceTextChangeAPI == null) return;
            voiceTextChangeAPI.StopSpeechClient();
        }

        /// <summary>
        /// Creates per-text metadata holding a timestamp and a speaker tag. The text path stores it
        /// alongside each translation.
        /// </summary>
        public CustomTextChangeData CustomTextDataCreate(string speakeruuid = "")
        {
            CustomTextChangeData customdata = new CustomTextChangeData();
            // Built as year:month:day:longtime with no zero padding, so month 3 and day 7 appear
            // as "3" and "7". ToLongTimeString follows the current culture.
            customdata.setTime = DateTime.Now.Year.ToString() + ":" + DateTime.Now.Month.ToString() + ":" + DateTime.Now.Day.ToString() + ":" + DateTime.Now.ToLongTimeString();
            customdata.speakerUUID = speakeruuid;
            return customdata;
        }

        /// <summary>
        /// Entry point for text translation from both the debug menu and the voice path. It ensures
        /// a text component exists, picks the first active key and starts the request coroutine on
        /// this manager.
        /// </summary>
        public void RequestRozettaTextChange(string fieldid, string sourceLang, string targetlang, string[] chengetexts, List<CustomTextChangeData> customdata = null, Action success = null, Action failure = null)
        {
            if (textChangeAPI == null)
            {
                // Created lazily on first use, so the inspector slot may stay empty.
                textChangeAPI = gameObject.AddComponent<RozettaTextChangeAPI>();
            }
            if (textChangeAPI == null) return;
            // An empty key list stops the request here, and neither callback is invoked.
            var authenticationDatas = GetAuthenticationKeys();
            if (authenticationDatas.Count <= 0)
            {
                Debug.Log("RozettaTextChangeAPI.co RequestRozettaTextChange() : 認証キーは必ず一つは設定してください。");
                return;
            }
            // The coroutine runs on the manager, not on the text component. Retries started inside
            // it run on the text component.
            StartCoroutine(textChangeAPI.RozettaTextChange(fieldid, sourceLang, targetlang, chengetexts, customdata, success, failure, authenticationDatas[0].accessKey, authenticationDatas[0].secretKey,authenticationDatas[0].tcContractId));
        }

        /// <summary>
        /// Chooses the key list from the build's connection type. The same list object is returned
        /// every time, so callers that index into it all see the same order.
        /// </summary>
        public static List<AuthenticationData> GetAuthenticationKeys()
        {
            List<AuthenticationData> result = AUTHENTICATION_KEYS;
            if (Delta.Network.WebRequest.WebRequestManager.URLtype == Delta.Network.WebRequest.WebRequestManager.ConnectURLtype.Release)
            {
                result = RELEASE_AUTHENTICATION_KEYS;
            }

            return result;
        }
    }

    /// <summary>
    /// Groups the text and voice test settings so they appear as one foldout on the manager's
    /// inspector.
    /// </summary>
    [Serializable]
    public class DebugMenu
    {
        [Header("テキスト翻訳API用")]
        public TextChangeAPIDebugMenu textAPIDebugMenu = new TextChangeAPIDebugMenu();
        [Header("音声認識翻訳API用")]
        public VoiceChangeAPIDebugMenu voiceAPIDebugMenu = new VoiceChangeAPIDebugMenu();
    }

    /// <summary>
    /// Inspector settings for a manual text translation. Raising textChangeAPIStart sends
    /// changeTexts once with these codes.
    /// </summary>
    [Serializable]
    public class TextChangeAPIDebugMenu
    {
        [Header("テキスト翻訳API翻訳モード")]
        public string textChangeFieldID;
        [Header("テキスト翻訳API翻訳前言語")]
        public string textChangeOld;
        [Header("テキスト翻訳API翻訳後言語")]
        public string textChangeUpdate;
        [Header("テキスト翻訳APIで翻訳するテキストの配列")]
        public List<string> changeTexts;

        [Header("テキスト翻訳API実行フラグ")]
        public bool textChangeAPIStart;

        /// <summary>
        /// Defaults to English to Japanese in the general field with two sample sentences. The
        /// inspector can override them after construction.
        /// </summary>
        public TextChangeAPIDebugMenu()
        {
            textChangeFieldID = RozettaProgramManager.FIELDIDS["全体"];
            textChangeOld = RozettaProgramManager.LANGUAGES["英語"];
            textChangeUpdate = RozettaProgramManager.LANGUAGES["日本語"];

            var texts = new List<string>(2);
            texts.Add("This is a pen.");
            texts.Add("I like apple.");
            changeTexts = texts;
        }

    }

    /// <summary>
    /// Inspector start and stop flags for a manual speech session. The defaults are Japanese to
    /// English in the general field.
    /// </summary>
    [Serializable]
    public class VoiceChangeAPIDebugMenu
    {
        [Header("音声認識翻訳API開始フラグ")]
        public bool voiceChangeAPIStart;
        [Header("音声認識翻訳API停止フラグ")]
        public bool voiceChangeAPIStop;
        [Header("音声認識翻訳API翻訳モード")]
        public string voiceChangefieldID = RozettaProgramManager.FIELDIDS["全体"];
        [Header("音声認識翻訳API翻訳前言語")]
        public string voiceChangeOld = RozettaProgramManager.LANGUAGES["日本語"];
        [Header("音声認識翻訳API翻訳後言語")]
        public string voiceChangeUpdate = RozettaProgramManager.LANGUAGES["英語"];
    }

    /// <summary>
    /// One stored translation: source and target codes, the source and translated strings, and the
    /// custom data paired by index. Default empty strings keep the fields non-null when a response
    /// omits them.
    /// </summary>
    [Serializable]
    public class CustomTextInfo
    {
        [Header("翻訳前の文字コード")]
        public string oldLang = "";
        [Header("翻訳前の文字列")]
        public string oldText = "";
        [Header("翻訳後の文字コード")]
        public string changeLang = "";
        [Header("翻訳後の文字列")]
        public string changeText = "";
        [Header("カスタム情報")]
        public CustomTextChangeData customData = new CustomTextChangeData();
    }

    /// <summary>
    /// Sends signed translation requests and appends each translated sentence to changeTexts, which
    /// callers read through GetCustomTextInfos. The list only grows.
    /// </summary>
    public class RozettaTextChangeAPI : MonoBehaviour
    {
        //現在のテキストを取得するプロパティ
        public List<CustomTextInfo> GetCustomTextInfos { get { return changeTexts; } }

        //ロゼッタテキスト翻訳URL
        // The service's base URL comes from the setting DELTA_TRANSLATE_SERVER (default: its own host).
        private static string ROSETTA_TEXT_CHANGE_URL { get { return (Environment.GetEnvironmentVariable("DELTA_TRANSLATE_SERVER") ?? "https://translate.rozetta-api.io") + "/api/v1/translate"; } }

        //翻訳したテキストの情報
        [Header("翻訳したテキスト格納用リスト")]
        [SerializeField]
        private List<CustomTextInfo> changeTexts = new List<CustomTextInfo>();

        /// <summary>
        /// テキスト翻訳API実行クラス
        /// </summary>
        /// <param name="sourceLang">変換前言語id(日本語がいい)</param>
        /// <param name="chengetexts">変換前文字列</param>
        /// <param name="success">成功時</param>
        /// <param name="failure">失敗時</param>
        /// <returns></returns>
        public IEnumerator RozettaTextChange(string fieldid,string sourceLang,string targetlang, string[] chengetexts, List<CustomTextChangeData> customdata = null,Action success = null, Action failure = null,string accesskey = "",string secretkey = "",string contractid = "")
        {

            // Builds the JSON body, signs it with HMAC-SHA256 over nonce plus URL path, and posts
            // it. On a key rejection it chains a retry with the next key; otherwise it reports
            // failure, or stores each result and invokes success.
            var requestData = new RequestData();
            requestData.fieldId = fieldid;
            requestData.text = chengetexts;
            requestData.targetLang = targetlang;
            requestData.sourceLang = sourceLang;

            //contractIdがないときのJson変換修正
            if (contractid != "")
            {
                // With an empty contract id the field keeps its default empty value.
                requestData.contractid = contractid;
            }

            // Serialized with Unity's JsonUtility, so the JSON keys match the RequestData field
            // names exactly.
            string json = UnityEngine.JsonUtility.ToJson(requestData);
            byte[] jsonData = System.Text.Encoding.UTF8.GetBytes(json);

            // Only the path and query are signed. For the default URL this is "/api/v1/translate",
            // and any base URL taken from the environment variable keeps the same suffix.
            string generatepath = (new System.Uri(ROSETTA_TEXT_CHANGE_URL)).PathAndQuery;
            // Millisecond Unix time with "00" appended. For example, 1234 ms gives the nonce
            // "123400". The same string is both signed and sent in the nonce header.
            string nonce = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString() + "00";//ナンス
            string signature = "";

            // The secret key is the HMAC key, and the message is the nonce followed by the path,
            // both UTF-8 encoded.
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretkey)))
            {
                byte[] computehashtype = hmac.ComputeHash(Encoding.UTF8.GetBytes(nonce + generatepath));
                StringBuilder sb = new StringBuilder(computehashtype.Length * 2);
                foreach (byte b in computehashtype)
                {
                    // Each of the 32 hash bytes becomes two lowercase hex digits, giving a
                    // 64-character signature.
                    sb.AppendFormat("{0:x2}", b);
                }
                signature = sb.ToString();
            }

            //UnityWebRequestの定義
            UnityWebRequest www = UnityWebRequest.Post(ROSETTA_TEXT_CHANGE_URL, "POST");
            // The raw JSON bytes replace the upload handler created by Post, and a buffer handler
            // keeps the response body readable as text.
            www.uploadHandler = new UploadHandlerRaw(jsonData);
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Content-Type", "application/json");

            // The access key, nonce and signature travel as headers. The server checks the
            // signature against the nonce and path.
            www.SetRequestHeader("accessKey", accesskey);
            www.SetRequestHeader("nonce", nonce);
            www.SetRequestHeader("signature", signature);

            // Yields until the request completes. Everything after this line runs on a later
            // frame.
            yield return www.SendWebRequest();
            // Both network failures and HTTP error statuses land here. The body is inspected only
            // to detect a rejected key.
            if (www.isNetworkError || www.isHttpError)
            {
                //40401なら次のキーで挑戦する
                if (IsKeyRejected(www.downloadHandler.text))
                {
                    //authenticationの指定しているキーを探す
                    var authenticationDatas = RozettaProgramManager.GetAuthenticationKeys();
                    // Finds where the rejected key sits in the active list, then moves one past
                    // it.
                    int count = 0;
                    for (int i = 0; i < authenticationDatas.Count; i++)
                    {
                        if (authenticationDatas[i].accessKey == accesskey)
                        {
                            count = i;
                            // For example, rejecting the key at index 0 sets count to 1, so the
                            // retry uses the second entry.
                            count++;//次のキー
                            break;
                        }
                    }
                    // When the rejected key was the last entry, count equals the list size and no
                    // retry is possible.
                    if (count < authenticationDatas.Count)
                    {
                        // The retry is a new coroutine carrying the same callbacks, so success or
                        // failure is reported by the retry rather than by this call.
                        StartCoroutine(RozettaTextChange(fieldid, sourceLang, targetlang, chengetexts, customdata, success, failure, authenticationDatas[count].accessKey, authenticationDatas[count].secretKey, authenticationDatas[count].tcContractId));
                    }
                    else
                    {
                        // Every key has now been rejected; the error and body are logged before
                        // failure is reported.
                        Debug.Log(www.error);
                        Debug.Log(www.downloadHandler.text);
                        if (failure != null)
                        {
                            failure.Invoke();
                        }
                    }
                }
                else
                {
                    // Any other error ends the request immediately without trying more keys.
                    Debug.Log(www.error);
                    Debug.Log(www.downloadHandler.text);
                    if (failure != null)
                    {
                        failure.Invoke();
                    }
                }
            }
            else
            {
                ///----取得したデータをテキストに
                var changetext = JsonUtility.FromJson<SuccessResponseData>(www.downloadHandler.text);
                // Walks the input texts by index. A missing or shorter result array means that
                // only the returned entries are stored.
                for (int i = 0; i < chengetexts.Length; i++)
                {
                    // A malformed response stops the loop, but success is still invoked below.
                    if (changetext == null || changetext.data == null || changetext.data.translationResult == null)
                    {
                        break;
                    }
                    // Results are matched to inputs by position, and texts beyond the returned
                    // count are skipped.
                    if (i < changetext.data.translationResult.Length)
                    {
                        CustomTextInfo customTextInfo = new CustomTextInfo();
                        customTextInfo.oldLang = sourceLang;
                        customTextInfo.changeLang = targetlang;
                        customTextInfo.oldText = changetext.data.translationResult[i].sourceText;
                        customTextInfo.changeText = changetext.data.translationResult[i].translatedText;
                        if (customdata != null)
                        {
                            if (i < customdata.Count)
                            {
                                // Custom data is paired by index. When it is shorter or null, the
                                // entry keeps a fresh default CustomTextChangeData.
                                customTextInfo.customData = customdata[i];
                            }
                        }
                        // Stored before forwarding, so GetCustomTextInfos already includes this
                        // entry when SpeechToTextManager receives it.
                        changeTexts.Add(customTextInfo);

                        // 音声認識テキスト用に翻訳テキストを送信
                        string inputText = "";
                        string recognizedText = "";

                        // inputText collects the Japanese side and recognizedText the English
                        // side. For en to ja, the source goes to recognizedText and the
                        // translation to inputText.
                        if (customTextInfo.oldLang == RozettaProgramManager.LANGUAGES["日本語"])
                        {
                            inputText = customTextInfo.oldText;
                        }
                        else if(customTextInfo.oldLang == RozettaProgramManager.LANGUAGES["英語"])
                        {
                            recognizedText = customTextInfo.oldText;
                        }

                        // Checked after the source, so when both codes are the same language the
                        // translated text overwrites the source text in that slot.
                        if (customTextInfo.changeLang == RozettaProgramManager.LANGUAGES["日本語"])
                        {
                            inputText = customTextInfo.changeText;
                        }
                        else if (customTextInfo.changeLang == RozettaProgramManager.LANGUAGES["英語"])
                        {
                            recognizedText = customTextInfo.changeText;
                        }
                        
                        // Forwarded even when neither code is Japanese or English, in which case
                        // both strings stay empty.
                        SpeechToTextManager.Instance.SendSpeechToText(inputText, recognizedText);
                    }
                }

                // Invoked once per successful response, after every returned sentence has been
                // stored and forwarded.
                if (success != null)
                {
                    success.Invoke();
                }
            }
        }

        /// <summary>
        /// Reports whether an error body carries the ROZETTA_ERROR_40401 code, which the caller
        /// treats as a rejected key.
        /// </summary>
        private static bool IsKeyRejected(string text)
        {
            try
            {
                var failureData = JsonUtility.FromJson<FailureResponseData>(text);
                // A body that parses but has no data object, or carries any other code, counts as
                // not rejected.
                return failureData != null && failureData.data != null && failureData.data.code == (int)ROZETTA_ERROR_CODE.ROZETTA_ERROR_40401;
            }
            catch (ArgumentException)
            {
                // JsonUtility throws ArgumentException on text that is not valid JSON, such as an
                // HTML error page, and that case is treated as not rejected.
                return false;
            }
        }
    }

    /// <summary>
    /// 認証キーのデータの形
    /// </summary>
    public class AuthenticationData
    {
        //認証キー
        public string accessKey = "";
        /// <summary>
        /// HMAC key used to sign requests made with the paired access key.
        /// </summary>
        public string secretKey = "";
        /// <summary>
        /// Contract id for the speech stream. StartSpeechClient passes it to the voice component.
        /// </summary>
        public string vctContractId = "";
        /// <summary>
        /// Contract id for text translation. When empty, the request omits it and keeps the
        /// default.
        /// </summary>
        public string tcContractId = "";
    }

    /// <summary>
    /// リンクへの送信の形
    /// </summary>
    public class RequestData
    {
        //言語コードの指定リストを取得し対象の言語コードを入力する
        public string fieldId = "";
        //輸出文面
        public string[] text = new string[0];
        //翻訳後言語コード
        public string targetLang = "";
        //翻訳前言語コード
        public string sourceLang = "";
        //契約コード
        public string contractid = "";
    }

    /// <summary>
    /// リクエスト結果のデータの形
    /// </summary>
    public class SuccessResponseData
    {
        // ステータス
        public string status = "";
        // 内容取得
        public MainData data = new MainData();
    }

    /// <summary>
    /// Marked Serializable so JsonUtility fills it as a nested field of the success response.
    /// </summary>
    [Serializable]
    public class MainData
    {
        // 翻訳文字数
        public int wordCount;
        // 固有のID
        public string taskId = "";
        // 翻訳結果
        public TranslationResult[] translationResult = new TranslationResult[0];
    }

    /// <summary>
    /// One input sentence and its translation, kept in the same order as the request's text array.
    /// </summary>
    [Serializable]
    public class TranslationResult
    {
        // 翻訳前の文章
        public string sourceText = "";
        // 翻訳後の文章
        public string translatedText = "";
    }

    /// <summary>
    /// リクエスト結果の形
    /// </summary>
    public class FailureResponseData
    {
        // ステータス
        public string status = "";
        // 内容取得
        public FailureData data = new FailureData();
    }

    /// <summary>
    /// Error payload of a failed request. Only code is read, to detect a rejected key.
    /// </summary>
    [Serializable]
    public class FailureData
    {
        public int code = 0;
        public string message = "";
    }

    /// <summary>
    /// Runs one speech-recognition session. It fetches a token, opens a WebSocket, sends the
    /// language and sampling-rate commands, then starts a send thread and a receive thread.
    /// Recognized text crosses to the main thread through stackText, where Update sends it to text
    /// translation. Stopping closes the socket and lets Update destroy the component.
    /// </summary>
    public class RozettaVoiceChangeTextAPI : MonoBehaviour
    {
        /// <summary>
        /// The default host for the speech service, used when DELTA_SPEECH_SERVER is not set.
        /// </summary>
        private static readonly string host = "translate.classiii.io";
        private static readonly string path = "/api/v1/translate/stt-streaming";
        // The service's base URL comes from the setting DELTA_SPEECH_SERVER (default: https:// and the host); the
        // stream is its ws:// or wss:// form.
        private static string server { get { return Environment.GetEnvironmentVariable("DELTA_SPEECH_SERVER") ?? "https://" + host; } }
        private static string sttEndpoint { get { return "ws" + server.Substring(4) + path; } }

        /// <summary>
        /// Token endpoint on the same base URL as the stream; the token is requested over HTTP(S).
        /// </summary>
        private static string jwtEndpoint { get { return server + "/api/v1/token"; } }

        // Threadの終了制御フラグ
        private bool threadLoop_ = false;
        /// <summary>
        /// Background threads for audio upload and result reading. Both exit when threadLoop_ or
        /// sendStopFlag says so, or when the socket leaves the Open state.
        /// </summary>
        private Thread threadSendLoop_ = null;
        private Thread threadReadLoop_ = null;

        /// <summary>
        /// Its token cancels pending receives and sends on the worker threads. It is created once
        /// per component and reused.
        /// </summary>
        private CancellationTokenSource clientAsyncTokenSource;
        private CancellationToken cancelAsyncToken;
        /// <summary>
        /// Volatile because the main thread and both worker threads read these fields. sendStopFlag
        /// is set only by the stop paths and never reset, so a stopped component cannot restart.
        /// </summary>
        private volatile ClientWebSocket client = null;
        private volatile Queue audioBuffers = null;
        private volatile bool sendStopFlag = false;

        //削除するかどうか
        private volatile bool destroyFlag = false;

        //サーバーと通信中かどうか
        [Header("現在音声認識サーバーと繋がっているかどうかのフラグ")]
        [SerializeField]
        private volatile bool socketComFlag = false;

        //テキスト再度送らないように設定
        [Header("サーバーから帰ってきた音声認識テキスト格納用")]
        [SerializeField]
        private volatile string stackText = "";
        /// <summary>
        /// Holds the last text handed to translation, so an identical result arriving right after
        /// it is not translated twice.
        /// </summary>
        private string oldtext = "";

        //スタック時間
        [Header("音声認識テキストスタック用")]
        [SerializeField]
        private float stackTime;
        private float maxStackTime = 3.5f;

        private string rozettaAccessKey
        {
            get; set;
        } = "";
        private string rozettaSecretKey
        {
            get; set;
        } = "";

        private string rozettaContractId
        {
            get; set;
        } = "";

        //言語コードの指定リストを取得し対象の言語コードを入力する
        private string rozettaFieldID
        {
            get;set;
        } = "";

        //翻訳前言語コード LANGUAGES
        private string oldLanguageCode
        {
            get; set;
        } = "";

        //翻訳後言語コード
        private string updateLanguageCode
        {
            get; set;
        } = "";

        // 微分値を認識できるmic選択するための
        [Header("現在使用中のマイクデバイス名")]
        [SerializeField]
        private string nowMicDeviceName = "";

        //socket通信フラグ取得するプロパティ
        public bool getSocketComFlag { get { return socketComFlag; } }

        /// <summary>
        /// Runs on the main thread. It stops the session when the network is lost, forwards newly
        /// recognized text to translation, and handles deferred self-destruction after a stop.
        /// </summary>
        void Update()
        {
            
            // Runs every frame while offline, so the session is stopped and marked for destruction
            // as soon as connectivity drops.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                StopSpeechClient();
            }

            // The read thread writes stackText, and only this method consumes it. An empty string
            // means nothing new has arrived.
            if (stackText != "")
            {
                //テキストが変わったら物
                if (oldtext != stackText)
                {
                    // Records the text before translating it, so a later identical result is
                    // ignored.
                    oldtext = stackText;
                    //選んだ言語から翻訳へ

                    TextChangeAPICool(stackText, oldLanguageCode, updateLanguageCode);
                }
                // Cleared whether or not the text was new, so each result is handled at most once.
                stackText = "";
            }

            // Set by StopSpeechClient. The this check guards against running after Unity has
            // already destroyed the component.
            if (destroyFlag && this != null)
            {
                if (client != null)
                {
                    //ロゼッタ側が繋がっている間は切らない
                    if (client.State.Equals(WebSocketState.Open))
                    {
                        StopSpeechClient();
                        return;
                    }
                }
                // Reached only when the socket is absent or no longer Open; an Open socket is
                // closed first and destruction waits for a later frame.
                Destroy(this);
            }
        }

        /// <summary>
        /// Ensures the socket close and thread-stop flags also run when the component is removed by
        /// other means.
        /// </summary>
        private void OnDestroy()
        {
            StopSpeechClient();
        }

        /// <summary>
        /// Must run before SpeechToText, which reads these values to request the token, set the
        /// language and route recognized text to translation.
        /// </summary>
        public void initialize(string accessKey, string secretKey, string rozettafieldid, string oldlanguagecode, string updatelanguagecode, string contractId = "")
        {
            rozettaAccessKey = accessKey;
            rozettaSecretKey = secretKey;
            rozettaContractId = contractId;
            rozettaFieldID = rozettafieldid;
            oldLanguageCode = oldlanguagecode;
            updateLanguageCode = updatelanguagecode;
        }

        //セッション開始のたびにアクセストークンを作成し設定する
        //GenerateJwtDataAsync()関数を使ってJWTを発行しインターネット経由で通信
        public async Task SpeechToText()
        {
            // Offline start-up is abandoned at once, and the stop path marks the component for
            // destruction.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                StopSpeechClient();
                return;
            }

            string sttpathendpoint = "";
            // The token is requested with the access and secret keys and a lifetime argument of 60
            // * 3, which is 180.
            string jwtString = await common.HttpUtils.GenerateJwtDataAsync(rozettaAccessKey, rozettaSecretKey, 60 * 3, jwtEndpoint);
            // The JWT is passed as a token query parameter with a "Bearer " prefix on the
            // WebSocket URL.
            sttpathendpoint = sttEndpoint + "?token=Bearer " + jwtString;

            //clientSocketのキャンセルされたか否かの通知と終了処理を行う
            if (clientAsyncTokenSource == null)
            {
                // Created only once, so any token handed to the threads stays tied to this one
                // source.
                clientAsyncTokenSource = new CancellationTokenSource();
            }
            cancelAsyncToken = clientAsyncTokenSource.Token;


            if (client == null)
            {
                // One socket per component. After a stop the component is destroyed rather than
                // reconnected.
                client = new ClientWebSocket();
            }
            try
            {
                // The handshake runs in a fixed order: connect, then language, then sampling rate.
                // Each command waits for its reply before the next is sent.
                await client.ConnectAsync(new Uri(sttpathendpoint), CancellationToken.None);
                var result = await SetLanguageAsync(oldLanguageCode);
                // 16000 samples per second is sent as the sampling rate of the audio stream.
                var result2 = await SetSamplingRateAsync(16000);

                // A stop during the handshake, including a null language reply, skips thread
                // start-up.
                if (!sendStopFlag)
                {
                    Debug.Log("（音声認識：認識中です。）");
                    // Turns on recognition in MMVVEngineManager, which supplies the audio buffers
                    // the send thread reads.
                    MMVVEngineManager.Instance.voiceRecognitionEnabled = true;//音声認識の開始

                    //スレッドの作成、開始
                    threadLoop_ = true;
                    // threadLoop_ is raised before the threads start, because each loop exits as
                    // soon as it sees the flag false.
                    threadSendLoop_ = new Thread(new ThreadStart(InitSendLoopThread));
                    threadReadLoop_ = new Thread(new ThreadStart(InitReadLoopThread));
                    threadSendLoop_.Start();
                    threadReadLoop_.Start();
                }
            }
            catch (OperationCanceledException)
            {
                StopSpeechClient();
            }
            catch (WebSocketException)
            {
                StopSpeechClient();
            }
        }

        /// <summary>
        /// Idempotent and callable from any path: it raises both stop flags, closes an Open socket,
        /// and schedules destruction for Update.
        /// </summary>
        public void StopSpeechClient()
        {
            // Also ends SendCommand's receive loop and blocks the handshake from starting threads.
            sendStopFlag = true;
            // スレッドの終了
            threadLoop_ = false;

            if (client != null)
            {
                if (client.State.Equals(WebSocketState.Open))
                {
                    socketComFlag = false;
                    // The close is started but not awaited, so the socket may still be Open on the
                    // next frame; Update then calls this again and waits before destroying.
                    client.CloseAsync(WebSocketCloseStatus.NormalClosure, "OK", CancellationToken.None);
                    Debug.Log("（音声認識：サーバとの通信を止めました。）");
                }
            }
            // Destroy is deferred to Update because this method can also run during the handshake
            // off the main frame loop.
            destroyFlag = true; //destroyを後で行う命令

        }

        //commandによってクライアントの状態を把握する
        //待ち状態、次の処理送ります状態などの
        private async Task<ResponseData> SendCommand(StreamingSTT.Models.RequestData data)
        {
            //通信用に記録
            var sendBytes = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data));

            //クライアント通信に送信内容を送る
            await client.SendAsync(new ArraySegment<byte>(sendBytes), WebSocketMessageType.Text, true, CancellationToken.None);

            //クライアントからの受信内容を記録する
            StringBuilder strBuilder = new StringBuilder();
            // Reads 1024-byte chunks and appends them until the reply frame ends or a stop is
            // requested.
            while (!sendStopFlag)
            {
                // A fresh buffer each pass; only result.Count bytes of it are decoded.
                var buffer = new ArraySegment<byte>(new byte[1024]);
                var result = await client.ReceiveAsync(buffer, cancelAsyncToken);
                strBuilder.Append(Encoding.UTF8.GetString(buffer.Array, 0, result.Count));
                if (result.EndOfMessage) break;
            }
            // The reply is parsed with Newtonsoft, so its field names come from ResponseData.
            return JsonConvert.DeserializeObject<ResponseData>(strBuilder.ToString());
        }

        private async Task<bool> SetLanguageAsync(string language)
        {
            //通信の記録用の物
            var data = new StreamingSTT.Models.RequestData { command = "SET_LANGUAGE", value = language };
            var resp = await SendCommand(data);

            // A null reply stops the session before the sampling-rate command, and the threads are
            // never started.
            if (resp == null)
            {
                sendStopFlag = true;
                Debug.Log("SpeechClient.cs SetLanguageAsync() : response null");
            }

            // Destroys the component immediately instead of waiting for Update.
            if (resp == null && this != null)
            {
                Destroy(this);
                return false;
            }

            // True only when the server answers with type LANGUAGE_READY.
            return resp.type != null && resp.type.Equals("LANGUAGE_READY");
        }

        //サンプリングレートの設定
        private async Task<bool> SetSamplingRateAsync(int rate)
        {
            var data = new StreamingSTT.Models.RequestData { command = "SET_SAMPLING_RATE", value = rate };
            var resp = await SendCommand(data);

            // A stop during the exchange returns false without reading the reply.
            if (sendStopFlag)
            {
                return false;
            }

            // True only for type SAMPLING_RATE_READY.
            return resp.type != null && resp.type.Equals("SAMPLING_RATE_READY");
        }

        // ロゼッタのWebSocketサーバーへ送信を行うメソッド
        // 音声認識テキスト送信用スレット
        private void InitSendLoopThread()
        {
            // Send thread. Every 100 ms it takes the latest audio buffer from MMVVEngineManager
            // and sends it as one binary frame until stopped or the socket leaves Open.
            Debug.Log("（音声認識：InitSendLoopThread(): Start）");
            Debug.Log($"sendStopFlag={sendStopFlag}");

            // 音声認識のバッファクリア
            MMVVEngineManager.Instance.ClearVoiceRecognitionBuffer();

            // socketComFlag is true only while this loop can run, and getSocketComFlag exposes it
            // to callers.
            socketComFlag = true;
            // Either flag ends the loop. StopSpeechClient clears threadLoop_ and sets sendStopFlag
            // together.
            while (threadLoop_ && !sendStopFlag)
            {
                // 音声認識送信スリープ
                Thread.Sleep(100);

                //通信が閉じた場合
                if (!client.State.Equals(WebSocketState.Open))
                {
                    Debug.Log($"client.State={client.State}");
                    break;
                }

                // 音声データ取得
                byte[] buffer = MMVVEngineManager.Instance.GetVoiceRecognitionBuffer();
                // nullチェック
                if (buffer == null || buffer.Length == 0) { continue; }

                // 音声認識サーバーへ送信
                try
                {
                    // Blocks this thread until the frame is sent; a cancelled or failed send
                    // surfaces as an AggregateException.
                    client.SendAsync(new ArraySegment<byte>(buffer), WebSocketMessageType.Binary, true, cancelAsyncToken).Wait();
                }
                catch (AggregateException)
                {
                    // A failed send ends the upload loop, and the read thread then stops once the
                    // socket is no longer Open.
                    break;
                }
            }
            // Cleared on every exit path of the loop.
            socketComFlag = false;

            Debug.Log("（音声認識：InitSendLoopThread(): End）");
        }

        // ロゼッタのWebSocketサーバーへの受信を行うメソッド
        // 音声認識テキスト受信用スレット
        private void InitReadLoopThread()
        {
            Debug.Log("（音声認識：InitReadLoopThread(): Start）");

            // Receive thread. It assembles each server message from 1024-byte frames, parses it
            // and hands recognized text to Update through stackText.
            while (threadLoop_ && !sendStopFlag)
            {
                // 音声認識サーバーから受信する スリープ
                Thread.Sleep(100);

                //通信が閉じた場合
                var clientstate = client.State;
                // The state is read once per pass, so a socket closed mid-message is detected on
                // the next pass.
                if (!clientstate.Equals(WebSocketState.Open))
                {
                    Debug.Log($"client.State={client.State}");
                    break;
                }

                // 音声認識サーバーから受信する
                var strBuilder = new StringBuilder();
                ArraySegment<byte> buffer;
                Task<WebSocketReceiveResult> task;
                // Concatenates chunks until EndOfMessage, so a long result spanning several frames
                // is decoded as one JSON string.
                do
                {
                    buffer = new ArraySegment<byte>(new byte[1024]);
                    task = client.ReceiveAsync(buffer, cancelAsyncToken);

                    // タスク完了待ち　受信した値が来るまで
                    while (!task.IsCompleted)
                    {
                        // Polls the pending receive every 100 ms instead of blocking on it.
                        Thread.Sleep(100);
                    }
                    // Only the received byte count is decoded, so leftover zeros in the buffer are
                    // ignored.
                    strBuilder.Append(Encoding.UTF8.GetString(buffer.Array, 0, task.Result.Count));

                }
                while (!task.Result.EndOfMessage);//サーバーでメッセージが終わるまで

                //通信結果を渡す
                var resp = JsonConvert.DeserializeObject<ResponseData>(strBuilder.ToString());

                // Null replies are skipped, and the loop waits for the next message.
                if (resp != null)
                {
                    string recognition = "";

                    // Only RECOGNITION_RESULT replies carry text; any other type leaves
                    // recognition empty.
                    if (resp.type != null && resp.type.Equals("RECOGNITION_RESULT"))
                    {
                        recognition = resp.value;
                    }

                    Debug.Log($"音声認識：認識結果 [{resp.status}] → {recognition}");
                    // Only final results with status "recognized" reach stackText. An empty
                    // recognition is written too, and Update ignores it.
                    if (resp.status == "recognized")
                    {
                        // 認識結果格納
                        stackText = recognition;
                    }
                }
            }
            Debug.Log("（音声認識：InitReadLoopThread(): End）");
        }

        /// <summary>
        /// ロゼッタ テキスと翻訳APIに読み込ませる
        /// </summary>
        /// <param name="output"></param>
        /// <param name="sourceLang"></param>
        /// <param name="targetlang"></param>
        private void TextChangeAPICool(string output,string sourceLang,string targetlang)
        {
            // Wraps one recognized sentence with one custom-data entry so the pair lines up at
            // index 0 in the text path.
            var testcustomdate = new List<CustomTextChangeData>();

            var customdata = RozettaProgramManager.Instance.CustomTextDataCreate("これは音声翻訳のTest");
            testcustomdate.Add(customdata);

            List<string> testtexts = new List<string>();
            testtexts.Add(output);

            // Uses the field id given to initialize. The manager picks the key, and its text path
            // then forwards the translation to SpeechToTextManager.
            RozettaProgramManager.Instance.RequestRozettaTextChange(rozettaFieldID, sourceLang, targetlang, testtexts.ToArray(), testcustomdate);
        }

        /// <summary>
        /// Rozetta APIのSignature文字列を生成する
        /// </summary>
        /// <param name="nonce"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private string GenerateSignature(string nonce, string path)
        {
            // Same scheme as the text request: HMAC-SHA256 keyed with the secret key over nonce
            // plus path, written as lowercase hex.
            using (var hmac = new System.Security.Cryptography.HMACSHA256(Encoding.UTF8.GetBytes(rozettaSecretKey)))
            {
                // For nonce "123" and path "/p", the signed message is "123/p".
                var hash = hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(nonce + path));
                var sb = new StringBuilder();
                for (var i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Rozetta APIの認証JSONデータを生成する
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private AuthData GenerateAuthData(string path, string accessKey, string secretKey, string contractId)
        {
            // Unlike the text path, the nonce here is plain milliseconds with no "00" suffix.
            string nonce = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString();
            return new AuthData()
            {
                accessKey = accessKey,
                nonce = nonce,
                signature = GenerateSignature(nonce, path),
                remoteUrl = path,
                contractId = contractId
            };
        }

        /// <summary>
        /// Rozetta APIの認証Base64文字列を生成する
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private string GenerateAuthString(AuthData data)
        {
            // The auth object is serialized with Newtonsoft, then UTF-8 encoded and Base64
            // encoded.
            var jsonData = JsonConvert.SerializeObject(data);
            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(jsonData));
        }



    }
}
