/*
 * Handles app launches through custom-scheme deep links and turns the link's query string into a
 * shared key/value store that the rest of the app reads. DeepLinkManager calls LinkActivated,
 * which cleans the URI, checks it against the scheme and host for the current project and server
 * type, and replaces the static parameter dictionary with the decoded query. When an event code is
 * present outside cloud gaming, DirectLinkAllow posts the event code and token to the server and
 * copies the reply into AppConfig and UserInfoManager. Its callback then routes the player to the
 * title flow or the main scene depending on login state and the link's user id. Initialize must
 * run to subscribe to link events, and OnDestroy unsubscribes.
 */
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.GameMenu;
using Delta.Ui.Title;
using ImaginationOverflow.UniversalDeepLinking;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

namespace Delta.Ui.Common
{
    /// <summary>
    /// UniversalDeepLinkingManager.
    /// </summary>
    public class UniversalDeepLinkManager : SingletonMonoBehaviour<UniversalDeepLinkManager>
    {
        #region パブリック定数
        /// <summary>
        /// Scheme names, one per project; URLSchemeName chooses among them, and DebugUri's header
        /// shows the full link shape built from them.
        /// </summary>
        public const string URLSchemeNameDelta = "xrcloud";
        public const string URLSchemeNamePike = "zalvivex";
        public const string URLSchemeNameLife = "melsarix";
        public const string URLSchemeNameChemistry = "melvirel";
        public const string URLSchemeHost = "launch";
        /// <summary>
        /// Query keys looked up in the decoded parameters; they must match the link's keys exactly,
        /// because dictionary lookups are case-sensitive.
        /// </summary>
        public const string SelectWorldStartKey = "rm";
        public const string CreateWorldCheckKey = "ch";
        public const string WorldNearCastKey = "nc";
        public const string EventCodeKey = "ec";
        public const string ClientLaunchModeKey = "m";
        public const string MobileControlKey = "mobile";
		public const string TcgUserIdKey = "tcg_user_id";
        public const string TokenKey = "token";
        public const string UserIdKey = "user_id";
        public const string Parallelkey = "parallel";

        /// <summary>
        /// UniversalDeepLink定義するURLSchemeの名前を取得
        /// </summary>
        static private string URLSchemeName
        {
            // Chooses the scheme from AppConfig.projectId and falls back to the Delta scheme for
            // any other project, then adds a server-type suffix outside Release builds.
            get
            {
                // The result is cached in urlSchemeName after the first call, so later changes to
                // projectId or URLtype do not change the scheme.
                if (!String.IsNullOrEmpty(urlSchemeName)) { return urlSchemeName; }

                switch (AppConfig.projectId)
                {
                    case AppConfig.ProjectId.Delta:
                        urlSchemeName = URLSchemeNameDelta;
                        break;
                    case AppConfig.ProjectId.Pike:
                        urlSchemeName = URLSchemeNamePike;
                        break;
                    case AppConfig.ProjectId.Life:
                        urlSchemeName = URLSchemeNameLife;
                        break;
                    case AppConfig.ProjectId.Chemistry:
                        urlSchemeName = URLSchemeNameChemistry;
                        break;
                    default:
                        urlSchemeName = URLSchemeNameDelta;
                        break;
                }

                // For a non-Release type the enum name is appended after a hyphen and the whole
                // string is lowercased: a type named Dev on Delta gives "xrcloud-dev".
                if (WebRequestManager.URLtype != WebRequestManager.ConnectURLtype.Release)
                {
                    urlSchemeName += "-" + WebRequestManager.URLtype.ToString();
                    urlSchemeName = urlSchemeName.ToLower();
                }

                return urlSchemeName;
            }
        }

        /// <summary>
        /// パラメータが存在するか
        /// </summary>
        static public bool IsDefaultStart { get { return parameters.Count == 0; } }
        #endregion

        #region パブリック変数
        /// <summary>
        /// ディープリンクで引き渡されたスキームの取得
        /// </summary>
        public static string URLScheme { get { return URLSchemeName + "://" + URLSchemeHost; } }

        /// <summary>
        /// ディープリンクで引き渡された認証情報を取得
        /// </summary>
        public DirectLinkAllowResourceData GetDirectLinkAllowEventData { get; private set; }

        /// <summary>
        /// イベントコードでディープリンク
        /// </summary>
        public static bool IsLaunchWithEventCode { get { return IsExistsKey(EventCodeKey); } }

        /// <summary>
        /// ゲスト認証でディープリンクか
        /// </summary>
        public static bool IsGuestDirectLink { get { return !IsExistsKey(TokenKey); } }
        #endregion

        #region パブリック変数(エディタ用)
        /// <summary>
        /// Progress flags for DirectLinkAllow: isEndDirectLinkAllow turns true only after a
        /// successful server reply, and isReDirectLinkAllow marks a link received while a character
        /// or room was already set. Initialize resets both.
        /// </summary>
        [HideInInspector]
        public bool isEndDirectLinkAllow = false;
        [HideInInspector]
        public bool isReDirectLinkAllow = false;
        [SerializeField, Header("入力フォーマット [ xrcloud://launch?ec=event_????&m=cg ]")]
        private string debugUri;
        #endregion

        #region オーバーライドパブリック関数
        /// <summary>
        /// URLのクエリ文字列をキーとバリューの辞書型に変換する
        /// </summary>
        /// <param name="uri">変換するURL</param>
        /// <returns>クエリのキーとバリューを格納した辞書型</returns>
        static public Dictionary<string, string> DecodeQueryParameters(Uri uri)
        {
            // A null uri throws, but a foreign URI is not an error and yields an empty dictionary.
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            // Only links whose scheme and host match exactly and that carry a query are decoded;
            // anything else returns no parameters, which makes IsDefaultStart true.
            if (uri.Scheme != URLSchemeName || uri.Host != URLSchemeHost || uri.Query.Length == 0)
            {
                return new Dictionary<string, string>();
            }

            // Splits pairs on '&' or ';' and each pair on '='. Text after the first '=' is kept,
            // and a bare key maps to "". Repeated keys are joined with commas:
            // "?ec=a&token=x=y&ec=b&flag" gives ec="a,b", token="x=y", flag="".
            return uri.Query.TrimStart(new char[] { '?' })
                .Split(new char[] { '&', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select((parameter) => parameter.Split(new char[] { '=' }, StringSplitOptions.None))
                .GroupBy((parts) => parts[0], (parts) => parts.Length > 2 ? string.Join("=", parts, 1, parts.Length - 1) : (parts.Length > 1 ? parts[1] : ""))
                .ToDictionary((grouping) => grouping.Key, (grouping) => string.Join(",", grouping));
        }

        /// <summary>
        /// ディープリンクされた際に対象の入力値があるかを判定する
        /// </summary>
        /// <param name="key">判定する入力値</param>
        public static bool IsExistsKey(string key)
        {
            // Reads the static dictionary, so it reflects the most recent link or any SetParameter
            // and RemoveParameter calls since.
            return (parameters.Count != 0 && parameters.ContainsKey(key));
        }

        /// <summary>
        /// ディープリンクされた際に入力されたパラメータを取得
        /// </summary>
        /// <param name="key">取得する入力値</param>
        public static string GetParameter(string key)
        {
            if (IsExistsKey(key))
            {
                switch (key)
                {
                    // The token is unescaped again on each read and has trailing '/' removed.
                    // Other values are returned as decoded by LinkActivated.
                    case TokenKey:
                        // ゲスト認証用の文字列はURLデコードする
                        return UnityWebRequest.UnEscapeURL(parameters[key]).TrimEnd(new [] { '/' });
                    default:
                        return parameters[key];
                }
            }
            else
            {
                // A missing key gives an empty string rather than null, so callers test with
                // IsNullOrEmpty.
                return "";
            }
        }

        /// <summary>
        /// ディープリンクの値をセットする
        /// </summary>
        /// <param name="key">入力パラメータのキー</param>
        /// <param name="value">入力パラメータの値</param>
        public static void SetParameter(string key, string value)
        {
            // Adds or overwrites, so setting the same key twice keeps only the last value.
            if (parameters.ContainsKey(key))
            {
                parameters[key] = value;
            }
            else
            {
                parameters.Add(key, value);
            }
        }

        /// <summary>
        /// ディープリンクされた際に対象の入力値を削除する
        /// </summary>
        /// <param name="key">削除するパラメータのキー</param>
        public static void RemoveParameter(string key)
        {
            // Removing a key that is absent does nothing.
            if (parameters.ContainsKey(key))
            {
                parameters.Remove(key);
            }
        }

        /// <summary>
        /// ディープリンクされた際に入力されたパラメータを削除
        /// </summary>
        public static void RemoveAllParameter()
        {
            // After this, IsDefaultStart is true and IsGuestDirectLink is true until another link
            // arrives.
            parameters.Clear();
        }

        /// <summary>
        /// UniversalDeepLinkの初期化
        /// </summary>
        public void Initialize()
        {
            Debug.Log("[UniversalDeepLinkingManager.Initialize] Initialize");

            // Keeps the manager alive across scene loads so links that arrive after the title
            // scene still reach LinkActivated.
            DontDestroyOnLoad(this);

            // Paired with the unsubscribe in OnDestroy.
            DeepLinkManager.Instance.LinkActivated += LinkActivated;

            isEndDirectLinkAllow = false;
            isReDirectLinkAllow = false;
        }
        #endregion

        #region プライベート変数定数
        // ディープリンクで引き渡された際の値
        static private  Dictionary<string, string> parameters = new Dictionary<string, string>();
        /// <summary>
        /// Cache for URLSchemeName; null means the scheme is not computed yet.
        /// </summary>
        static private string urlSchemeName = null;
        #endregion
        #region プライベート関数
        /// <summary>
        /// 逆初期化
        /// </summary>
        private void OnDestroy()
        {
            // Detaches from the singleton DeepLinkManager so a destroyed instance no longer
            // receives links.
            DeepLinkManager.Instance.LinkActivated -= LinkActivated;
        }

        /// <summary>
        /// ログ出力用にトークンの値を伏せる
        /// </summary>
        /// <param name="text">出力する文字列</param>
        private static string MaskToken(string text)
        {
            if (string.IsNullOrEmpty(text)) { return text; }

            // Masks each token value up to the next '&' or ';', ignoring case:
            // "launch?ec=1&token=abc&m=cg" logs as "launch?ec=1&token=***&m=cg".
            return Regex.Replace(text, TokenKey + "=[^&;]*", TokenKey + "=***", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// リンクで起動された際にコールするメソッド
        /// </summary>
        public void LinkActivated(LinkActivation s)
        {
            Debug.Log("[UniversalDeepLinkingManager.LinkActivated] Uri : " + MaskToken(s.Uri));
            Debug.Log("[UniversalDeepLinkingManager.LinkActivated] RawQueryString : " + MaskToken(s.RawQueryString));

            // A blank link leaves the current parameters untouched.
            if (String.IsNullOrWhiteSpace(s.Uri)) { return; }

            // The whole URI is unescaped before parsing, and trailing '/' and line breaks are
            // stripped so the last value is not polluted: "…&m=cg/" yields m="cg". The prefix
            // check that follows ignores case, but DecodeQueryParameters compares scheme and host
            // exactly.
            string uriStr = UnityWebRequest.UnEscapeURL(s.Uri).TrimEnd(new[] { '/' }).Replace("\n", "").Replace("\r", "");
            Debug.Log("[UniversalDeepLinkingManager.LinkActivated] Uri : " + MaskToken(uriStr));

            // UniversalDeepLinkのキー文字列に一致するしないか
            if (!uriStr.StartsWith(URLScheme, StringComparison.InvariantCultureIgnoreCase)) { return; }

            // UniversalDeepLinkからパラメータを抽出
            parameters = DecodeQueryParameters(new Uri(uriStr));

            // The decoded dictionary has just replaced the old one, so values set earlier through
            // SetParameter are gone. The token value is masked in this log.
            foreach (var param in parameters)
            {
                Debug.Log("[UniversalDeepLinkingManager.LinkActivated] Parameters - Key : " + param.Key + ", Value : " + (param.Key == TokenKey ? "***" : param.Value));
            }

            // Both stay null when UserInfoManager has no instance yet. Otherwise they snapshot the
            // current login and joined room.
            LoginInfomation loginInfo = null;
            RoomInfo roomInfo = null;

            if (UserInfoManager.HasInstance)
            {
                roomInfo = UserInfoManager.Instance.UserInfo.JoinRoomInfo;
                loginInfo = UserInfoManager.Instance.UserInfo.LoginInfo;
            }

            // Runs for every link with the expected scheme prefix, before and regardless of the
            // event-code branch below.
            AppStarter.Instance.VersionCheck();

            /**
             *  スケカム対応でAPIを局度性がかり処理の分岐を行う
             */
            if (!AppConfig.IsCloudGaming && IsExistsKey(EventCodeKey))
            {
                // With no character yet, only the allow request runs and the title screen rechecks
                // the launch. With a character or room already set, the callback decides between
                // reconnecting and returning to the title.
                if (string.IsNullOrEmpty(loginInfo.characterUuid))
                {
                    // ゲスト認証
                    DirectLinkAllow(apiCompleteCallback: () =>
                    {
                        if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Title)
                        {
                            TitleUi.Instance.CheckDirectLinkLaunch();
                        }
                    });
                }
                else if (!string.IsNullOrEmpty(loginInfo.characterUuid) || !string.IsNullOrEmpty(roomInfo.roomUuid))
                {
                    // ディープリンクからの起動実行
                    DirectLinkAllow(apiCompleteCallback: () =>
                    {
                        // Set inside the callback, so it only becomes true after a successful
                        // allow reply.
                        isReDirectLinkAllow = true;

                        var userId = GetParameter(UserIdKey);

                        // A user_id matching the logged-in character keeps the session, and a
                        // different one sends a player in the main scene back to the title. With
                        // no user_id the link is treated as belonging to the current character.
                        if (!String.IsNullOrEmpty(userId))
                        {
                            // ユーザーIDがあるとき
                            if (loginInfo.characterUuid == userId)
                            {
                                // キャラクターIDが一緒の場合はそのまま再接続
                                if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Title)
                                {
                                    TitleUi.Instance.CheckDirectLinkLaunch();
                                }
                                else
                                {
                                    StartCoroutine(MainScene.Instance.ReDirectLinkAutoTransition());
                                }
                            }
                            else
                            {
                                // キャラクターIDが違う場合はタイトルに戻って起動処理
                                if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Title)
                                {
                                    TitleUi.Instance.CheckDirectLinkLaunch();
                                }
                                else
                                {
                                    SingletonMonoBehaviour<Ui.GameMenu.MainScene>.Instance.BackToTitle();
                                }
                            }
                        }
                        else
                        {
                            // ユーザーIDがないときはディープリンクでIDが含まれていない
                            if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Title)
                            {
                                TitleUi.Instance.CheckDirectLinkLaunch();
                            }
                            else
                            {
                                StartCoroutine(MainScene.Instance.ReDirectLinkAutoTransition());
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// ディープリンク起動の認証、許可
        /// </summary>
        /// <param name="apiCompleteCallback">APIの処理後にコールするコールバック</param>
        public void DirectLinkAllow(System.Action apiCompleteCallback = null)
        {
            // Cleared first so anything polling the flag waits for this request's reply.
            isEndDirectLinkAllow = false;

            // Both values come from the current parameters, and a missing key sends an empty
            // string.
            var eventCode = GetParameter(EventCodeKey);
            var token = GetParameter(TokenKey);

            Debug.Log("初期イベント " + eventCode);

            // 情報作成、設定
            var requestData = DirectLinkAllowContainer.GetRequestData(eventCode, token);
            // The request is queued on the WebRequestManager singleton. On success, the reply is
            // read from that manager's JsonText.
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                            "/direct_link/allow",
                            WebRequestManager.ReceiveType.Json,
                            requestData,
                            onSuccess: () =>
                            {
                        // 初回起動時のレスポンス取得
                        var res = DirectLinkAllowContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                                var roomUuid = res.__dat.roomUuid;

                                // Reply fields overwrite the launch settings in AppConfig, and the
                                // room uuid becomes the world to enter after login.
                                AppConfig.LinkClicked = true;
                                AppConfig.IsJoinGuest = res.__dat.isJoinGuest;
                                AppConfig.IsProfileExchange = res.__dat.isProfileExchange;
                                AppConfig.IsUseAllAbility = res.__dat.isUseAllAbility;
                                AppConfig.TicketURL = res.__dat.ticketURL;
                                AppConfig.AvatarBinaryCode = res.__dat.avatarBinaryCode;
                                AppConfig.EventCode = eventCode;
                                GetDirectLinkAllowEventData = res.__dat;
                                UserInfoManager.Instance.LoginWorldUuid = roomUuid;
                                Debug.Log("初期ワールド " + roomUuid);

                                // The callback runs before isEndDirectLinkAllow is set, so inside
                                // it the flag still reads false.
                                if (apiCompleteCallback != null) { apiCompleteCallback(); }

                                // Set only on success; after an error the flag stays false.
                                isEndDirectLinkAllow = true;
                            },
                            onError: (i, err) =>
                            {
                                // On failure it logs the error code, clears the manager's request
                                // queue, and does not call the callback.
                                Debug.LogError(string.Format("DirectLinkAllowContainer ErrorCode : {0}", err.errCode));
                        WebRequestManager.Instance.ClearRequests();
                            });
        }
        #endregion
    }
}
