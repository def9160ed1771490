/*
 * Wraps the social service's friend and avatar-sharing calls as synchronous HTTP requests, all
 * made through one shared instance. Initialize is expected to run first: it picks the API key and
 * fills the URL root template, taken from an environment override or the built-in default, and
 * every call then appends a fixed endpoint name to that root. Each public method follows the same
 * path: set the result to OK, reject empty inputs in a fixed order, send a JSON POST body or a GET
 * query string, read the reply as UTF-8, and map its Status text onto the result's StatusCode.
 * Exceptions are passed to Utils.HandleException together with the result, and that result is then
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.IO;
using Vrc.Platform.Common;

namespace Vrc.Platform.Social
{
    /// <summary>
    /// Class definition Social Platform Client 
    /// Social Platform API의 연동 부분을 담당하는 클래스
    /// </summary>
    public class SocialClient
    {
        #region Constants

        /// <summary>
        /// Endpoint names, each appended directly to URL_ROOT, which already ends in a slash; for
        /// example, the friend list call goes to the root followed by getfriendinfolist.
        /// </summary>
        private const string URL_REQUEST_ADD_FRIEND = "requestaddfriend";
        private const string URL_RESPONSE_ADD_FRIEND = "responseaddfriend";
        private const string URL_GET_FRIEND_INFO_LIST = "getfriendinfolist";
        private const string URL_GET_FRIEND_INFO_REQUEST_LIST = "getfriendinforequestlist";
        private const string URL_DELETE_FRIEND_INFO = "deletefriendinfo";
        private const string URL_GET_FRIEND_INFO = "getfriendinfo";
        private const string URL_UPDATE_FRIEND_INFO = "updatefriendinfo";
        private const string URL_REQUEST_SHARE_AVATAR = "requestshareavatar";
        private const string URL_RESPONSE_SHARE_AVATAR = "responseshareavatar";

        #endregion

        #region Static Fields

        /// <summary>
        /// Holds the single object handed out by Instance, since the constructor is private;
        /// URL_ROOT lives on this object, so Initialize has to be called on Instance for the other
        /// calls to see the formatted root.
        /// </summary>
        private static SocialClient mInstance = null;
        /// <summary>
        /// Static, so one key is shared by every caller; every method except ResponseShareAvatar
        /// refuses to send a request while it is empty.
        /// </summary>
        private static string _ApiKey = string.Empty;

        #endregion

        #region Fields

        /// <summary>
        /// Social Platform API 주소
        /// </summary>
        protected internal string URL_ROOT = "https://platform{0}.social-service.example/{1}/{2}/{3}/";

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// 생성자
        /// </summary>
        private SocialClient() { }

        #endregion

        #region Instance Property Get

        /// <summary>
        /// SocialClient 인스턴스
        /// </summary>
        public static SocialClient Instance
        {
            // Lazy creation without a lock; two threads arriving together can each build an
            // instance, and the later assignment wins.
            get
            {
                if (mInstance == null)
                    mInstance = new SocialClient();

                return mInstance;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Category(Z: Social)를 반환한다.
        /// </summary>
        public static string Category
        {
            get
            {
                // Initialize lowercases this value into the first path segment after the host, so
                // with ServiceId and APIVer the default root ends in z/social/v2/.
                return "Z";
            }
        }

        /// <summary>
        /// ServiceId(SOCIAL)를 반환한다.
        /// </summary>
        public static string ServiceId
        {
            get
            {
                return "SOCIAL";
            }
        }

        /// <summary>
        /// API VERSION를 반환한다.
        /// </summary>
        public static string APIVer
        {
            get
            {
                // This becomes the last path segment of the root, so changing it moves every
                // endpoint at once.
                return "v2";
            }
        }

        #endregion

        #region Public Methods and Operators
        /// <summary>
        /// Social Client의 환경설정을 초기화한다.
        /// </summary>
        /// <param name="cfg">SDK 설정값</param>
        public void Initialize(SDKConfig cfg)
        {
            // The online key wins whenever it is non-empty; the offline key is used only when the
            // online one is null or empty, and if both are empty every call returns
            // SDK_NOT_INITIALIZE.
            _ApiKey = string.IsNullOrEmpty(cfg.OnlineApiKey) ? cfg.OfflineApiKey : cfg.OnlineApiKey;

            // An empty envKind leaves nothing between "platform" and the domain, so it selects the
            // host without a suffix.
            string envKind = ""; //테스트 환경

            // Without the environment variable, the template's four placeholders get "" (envKind),
            // "z", "social" and "v2". An override is formatted with the same four arguments: one
            // with no placeholders is used as is, and one with a placeholder above {3} makes
            // string.Format throw out of Initialize, which has no catch. Calling Initialize again
            // without the variable reformats the already filled root, which has no placeholders
            // left and so stays the same.
            URL_ROOT = string.Format(Environment.GetEnvironmentVariable("VRC_SOCIAL_URL_ROOT") ?? URL_ROOT, envKind, Category.ToLower(), ServiceId.ToLower(), APIVer);
        }

        /// <summary>
        /// 친구 요청
        /// </summary>
        /// <param name="vrcId">VRCID</param>
        /// <param name="password">Password</param>
        /// <param name="friendUserId">친구아이디</param>
        /// <returns>Response객체</returns>
        public Vrc.Platform.Data.Model.ResponseFriend RequestAddFriend(string vrcId, string password, string friendUserId)
        {
            // The result is created before the try block, so the catch can still fill it and
            // return it when anything inside throws.
            var result = new Vrc.Platform.Data.Model.ResponseFriend();
            try
            {
                // Status starts as OK and is only overwritten by a failed check or by the server's
                // answer.
                result.Status = Vrc.Platform.Data.Model.StatusCode.OK;
                // Error stays empty unless a validation check or the catch handler changes it; a
                // reply the server marks as failed leaves it empty.
                result.Error = "";

                // The checks run in a fixed order and only the first failure is reported; with no
                // key and an empty vrcId the error is SDK_NOT_INITIALIZE. No request is sent when
                // any check fails, and whitespace-only values pass these checks.
                if (string.IsNullOrEmpty(_ApiKey))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";

                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";

                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "PASSWORD_IS_NULL";

                    return result;
                }
                // friendUserId is sent as FriendUserId, a different field name from the
                // FriendVrcId used by the other calls that name a friend.
                if (string.IsNullOrEmpty(friendUserId))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "USERID_IS_NULL";

                    return result;
                }

                // The endpoint name is appended to the root with nothing between them; a root
                // ending in z/social/v2/ gives a request path ending in
                // z/social/v2/requestaddfriend.
                var request = WebRequest.Create(URL_ROOT + URL_REQUEST_ADD_FRIEND);
                // Every call except ResponseShareAvatar sends the key in this header, while the
                // account password travels in the JSON body.
                request.Headers.Add("x-api-key", _ApiKey);
                request.Method = "POST";
                request.ContentType = "application/json";

                // Parsing "{}" gives an empty JSON object whose indexer adds keys, so the body
                // serialises as an object with exactly these three string fields.
                var body = SimpleJSON.JSON.Parse("{}");
                body["VrcId"] = vrcId;
                body["Password"] = password;
                body["FriendUserId"] = friendUserId;

                var postData = body.ToString();
                var data = "";


                // The body must be written and the request stream closed before GetResponse, or
                // the POST is sent incomplete.
                using (var stream = new StreamWriter(request.GetRequestStream()))
                {
                    stream.Write(postData);
                }

                // HttpWebRequest.GetResponse throws a WebException for a 4xx or 5xx reply, so a
                // server error never reaches the Status check below and goes to the catch instead.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        // The reply is decoded as UTF-8 whatever charset the server declares.
                        data = new StreamReader(stream, Encoding.UTF8).ReadToEnd().ToString();
                    }
                }

                // Only "OK" and "AlreadyExists" are mapped; any other status text, including a
                // missing Status field, becomes Failed.
                var resultJson = SimpleJSON.JSON.Parse(data)["Status"].Value;
                // The comparison is exact and case sensitive, so a Status of "ok" counts as
                // Failed.
                if (resultJson == "OK")
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.OK;
                }
                else if (resultJson == "AlreadyExists")
                {
                    // Only this method recognises AlreadyExists; the other calls fold it into
                    // Failed along with every other non-OK status.
                    result.Status = Vrc.Platform.Data.Model.StatusCode.AlreadyExists;
                }
                else
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.Failed;
                }
            }
            catch (System.Exception e)
            {
                // Network, HTTP error and parse failures all end up here, so the method returns a
                // result instead of throwing.
                Utils.HandleException(e, result);
            }

            return result;
        }

        /// <summary>
        /// 친구 요청 응답
        /// </summary>
        /// <param name="requestId">요청 아이디</param>
        /// <param name="actionId">액션 아이디</param>
        /// <returns>Response객체</returns>
        public Vrc.Platform.Data.Model.ResponseFriend ResponseAddFriend(string requestId, string actionId)
        {
            // Follows the same validate, send and map sequence as RequestAddFriend, but sends no
            // account credentials: the request is identified only by the two ids and the API key.
            var result = new Vrc.Platform.Data.Model.ResponseFriend();
            try
            {
                result.Status = Vrc.Platform.Data.Model.StatusCode.OK;
                result.Error = "";

                if (string.IsNullOrEmpty(_ApiKey))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";

                    return result;
                }
                // Only null or empty ids are rejected; any other text, including spaces, is sent
                // as given.
                if (string.IsNullOrEmpty(requestId))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "REQUESTID_IS_NULL";

                    return result;
                }
                if (string.IsNullOrEmpty(actionId))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "ACTIONID_IS_NULL";

                    return result;
                }

                // The ids are inserted unescaped, so they must already be safe to put in a query
                // string; ActionType is always sent as 0.
                var param = string.Format("?RequestId={0}&ActionId={1}&ActionType=0", requestId, actionId);

                // For requestId r1 and actionId a1, the request goes to the root plus
                // responseaddfriend?RequestId=r1&ActionId=a1&ActionType=0.
                var request = WebRequest.Create(URL_ROOT + URL_RESPONSE_ADD_FRIEND + param);
                request.Headers.Add("x-api-key", _ApiKey);
                // This call sends the ids in the query string and no body, unlike the POST calls.
                request.Method = "GET";

                var data = "";
                // No request stream is opened, so GetResponse alone sends the GET.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        data = new StreamReader(stream, Encoding.UTF8).ReadToEnd().ToString();
                    }
                }

                var resultJson = SimpleJSON.JSON.Parse(data)["Status"].Value;
                if (resultJson == "OK")
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.OK;
                }
                else
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.Failed;
                }
            }
            catch (System.Exception e)
            {
                Utils.HandleException(e, result);
            }

            return result;
        }

        /// <summary>
        /// 친구 요청 목록 보기
        /// </summary>
        /// <param name="vrcId">VRCID</param>
        /// <param name="password">password</param>
        /// <returns></returns>
        public Vrc.Platform.Data.Model.ResponseFriend GetFriendInfoRequestList(string vrcId, string password)
        {
            // Returns pending friend requests in FriendList; each entry gets VrcId, Name and
            // RequestId, and the other FriendInfo fields are left at their defaults.
            var result = new Vrc.Platform.Data.Model.ResponseFriend();
            try
            {
                result.Status = Vrc.Platform.Data.Model.StatusCode.OK;
                result.Error = "";

                if (string.IsNullOrEmpty(_ApiKey))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";

                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";

                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "PASSWORD_IS_NULL";

                    return result;
                }

                // Reading is done with a POST here as well, with the credentials in the JSON body
                // rather than in the URL.
                var request = WebRequest.Create(URL_ROOT + URL_GET_FRIEND_INFO_REQUEST_LIST);
                request.Headers.Add("x-api-key", _ApiKey);
                request.Method = "POST";
                request.ContentType = "application/json";

                var body = SimpleJSON.JSON.Parse("{}");
                body["VrcId"] = vrcId;
                body["Password"] = password;

                var postData = body.ToString();
                var data = "";


                using (var stream = new StreamWriter(request.GetRequestStream()))
                {
                    stream.Write(postData);
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        data = new StreamReader(stream, Encoding.UTF8).ReadToEnd().ToString();
                    }
                }

                // The whole document is kept because the Items array is read after the status
                // check.
                var resultJson = SimpleJSON.JSON.Parse(data);

                // Items is read only when Status is OK; a reply with any other status never
                // touches Items.
                if (resultJson["Status"].Value == "OK")
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.OK;

                    List<Vrc.Platform.Data.Model.FriendInfo> friendInfoList = new List<Vrc.Platform.Data.Model.FriendInfo>();

                    // A missing or empty Items array gives Count 0, so the list is empty rather
                    // than null when the status is OK.
                    for (var j = 0; j < resultJson["Items"].Count; j++)
                    {
                        // A new FriendInfo is made for each item, so a reply with two items yields
                        // two separate objects, in the order the server sent them.
                        Vrc.Platform.Data.Model.FriendInfo friendInfo = new Vrc.Platform.Data.Model.FriendInfo();

                        // Pending requests use the FriendVrcId and FriendName fields, unlike the
                        // friend list, which reads VrcId.
                        friendInfo.VrcId = (string)resultJson["Items"][j]["FriendVrcId"];
                        friendInfo.Name = (string)resultJson["Items"][j]["FriendName"];
                        friendInfo.RequestId = (string)resultJson["Items"][j]["RequestId"];

                        friendInfoList.Add(friendInfo);
                    }

                    // FriendList is set only on OK; on failure it keeps whatever the new
                    // ResponseFriend starts with.
                    result.FriendList = friendInfoList;
                }
                else
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.Failed;
                }
            }
            catch (System.Exception e)
            {
                Utils.HandleException(e, result);
            }

            return result;
        }

        /// <summary>
        /// 친구 목록 보기
        /// </summary>
        /// <param name="vrcId">VRCID</param>
        /// <param name="password">password</param>
        /// <returns></returns>
        public Vrc.Platform.Data.Model.ResponseFriend GetFriendInfoList(string vrcId, string password)
        {
            // Returns the caller's friends, building the list the same way as
            // GetFriendInfoRequestList; the two methods differ only in the endpoint and in which
            // item fields are copied.
            var result = new Vrc.Platform.Data.Model.ResponseFriend();
            try
            {
                result.Status = Vrc.Platform.Data.Model.StatusCode.OK;
                result.Error = "";

                if (string.IsNullOrEmpty(_ApiKey))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";

                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";

                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "PASSWORD_IS_NULL";

                    return result;
                }

                // The body is identical to the one in the request-list call, so only the endpoint
                // name determines which list the server returns.
                var request = WebRequest.Create(URL_ROOT + URL_GET_FRIEND_INFO_LIST);
                request.Headers.Add("x-api-key", _ApiKey);
                request.Method = "POST";
                request.ContentType = "application/json";

                var body = SimpleJSON.JSON.Parse("{}");
                body["VrcId"] = vrcId;
                body["Password"] = password;

                var postData = body.ToString();
                var data = "";


                using (var stream = new StreamWriter(request.GetRequestStream()))
                {
                    stream.Write(postData);
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        data = new StreamReader(stream, Encoding.UTF8).ReadToEnd().ToString();
                    }
                }

                var resultJson = SimpleJSON.JSON.Parse(data);

                if (resultJson["Status"].Value == "OK")
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.OK;

                    List<Vrc.Platform.Data.Model.FriendInfo> friendInfoList = new List<Vrc.Platform.Data.Model.FriendInfo>();

                    for (var j = 0; j < resultJson["Items"].Count; j++)
                    {
                        Vrc.Platform.Data.Model.FriendInfo friendInfo = new Vrc.Platform.Data.Model.FriendInfo();

                        // Friend list entries carry VrcId, Remark and CreateDateTime but no
                        // RequestId.
                        friendInfo.VrcId = (string)resultJson["Items"][j]["VrcId"];
                        friendInfo.Remark = (string)resultJson["Items"][j]["Remark"];
                        friendInfo.CreateDateTime = (string)resultJson["Items"][j]["CreateDateTime"];

                        friendInfoList.Add(friendInfo);
                    }

                    result.FriendList = friendInfoList;
                }
                else
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.Failed;
                }
            }
            catch (System.Exception e)
            {
                Utils.HandleException(e, result);
            }

            return result;
        }

        /// <summary>
        /// 선택된 친구 정보 보기
        /// </summary>
        /// <param name="vrcId">VRCID</param>
        /// <param name="password">Password</param>
        /// <param name="friendVrcId">친구 VRCID</param>
        /// <returns>Response객체</returns>
        public Vrc.Platform.Data.Model.ResponseFriend GetFriendInfo(string vrcId, string password, string friendVrcId)
        {
            // Fetches one friend's details into FriendInfo instead of FriendList, and is the only
            // call that reads Email and Phone.
            var result = new Vrc.Platform.Data.Model.ResponseFriend();
            try
            {
                result.Status = Vrc.Platform.Data.Model.StatusCode.OK;
                result.Error = "";

                if (string.IsNullOrEmpty(_ApiKey))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";

                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";

                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "PASSWORD_IS_NULL";

                    return result;
                }
                // FRIEND_VRCID_IS_NULL is shared by the three calls that name a friend by VrcId:
                // this one, UpdateFriendInfo and DeleteFriendInfo.
                if (string.IsNullOrEmpty(friendVrcId))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "FRIEND_VRCID_IS_NULL";

                    return result;
                }

                var request = WebRequest.Create(URL_ROOT + URL_GET_FRIEND_INFO);
                request.Headers.Add("x-api-key", _ApiKey);
                request.Method = "POST";
                request.ContentType = "application/json";

                var body = SimpleJSON.JSON.Parse("{}");
                body["VrcId"] = vrcId;
                body["Password"] = password;
                body["FriendVrcId"] = friendVrcId;

                var postData = body.ToString();
                var data = "";


                using (var stream = new StreamWriter(request.GetRequestStream()))
                {
                    stream.Write(postData);
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        data = new StreamReader(stream, Encoding.UTF8).ReadToEnd().ToString();
                    }
                }

                var resultJson = SimpleJSON.JSON.Parse(data);

                if (resultJson["Status"].Value == "OK")
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.OK;

                    Vrc.Platform.Data.Model.FriendInfo friendInfo = new Vrc.Platform.Data.Model.FriendInfo();

                    // The detail call reads a single Item object, not an Items array.
                    friendInfo.VrcId = (string)resultJson["Item"]["VrcId"];
                    friendInfo.Email = (string)resultJson["Item"]["Email"];
                    friendInfo.Phone = (string)resultJson["Item"]["Phone"];
                    friendInfo.Remark = (string)resultJson["Item"]["Remark"];
                    friendInfo.CreateDateTime = (string)resultJson["Item"]["CreateDateTime"];

                    // FriendInfo is set only on OK; a Failed reply leaves it at the ResponseFriend
                    // default.
                    result.FriendInfo = friendInfo;
                }
                else
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.Failed;
                }
            }
            catch (System.Exception e)
            {
                Utils.HandleException(e, result);
            }

            return result;
        }


        /// <summary>
        /// 선택된 친구 정보 비고란 수정
        /// </summary>
        /// <param name="vrcId">VRCID</param>
        /// <param name="password">Password</param>
        /// <param name="friendVrcId">친구 VRCID</param>
        /// <param name="friendRemark">친구 비고</param>
        /// <returns>Response객체</returns>
        public Vrc.Platform.Data.Model.ResponseFriend UpdateFriendInfo(string vrcId, string password, string friendVrcId, string friendRemark)
        {
            // Sends a new remark for the friend named by friendVrcId; the checks allow remarks of
            // 1 to 20 characters, so "teammate" (8 characters) is sent, while an empty remark or
            // one of 21 characters returns ParameterError without any request.
            var result = new Vrc.Platform.Data.Model.ResponseFriend();
            try
            {
                result.Status = Vrc.Platform.Data.Model.StatusCode.OK;
                result.Error = "";

                if (string.IsNullOrEmpty(_ApiKey))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";

                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";

                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "PASSWORD_IS_NULL";

                    return result;
                }
                if (string.IsNullOrEmpty(friendVrcId))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "FRIEND_VRCID_IS_NULL";

                    return result;
                }
                // An empty remark is rejected, so this call cannot clear a remark to blank.
                if (string.IsNullOrEmpty(friendRemark))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "FRIEND_REMARK_IS_NULL";

                    return result;
                }
                // The limit counts UTF-16 characters, so a remark of exactly 20 characters passes
                // and one of 21 is rejected.
                if (friendRemark.Length > 20)
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "FRIEND_REMARK_TOO_LONG";

                    return result;
                }

                var request = WebRequest.Create(URL_ROOT + URL_UPDATE_FRIEND_INFO);
                request.Headers.Add("x-api-key", _ApiKey);
                request.Method = "POST";
                request.ContentType = "application/json";

                var body = SimpleJSON.JSON.Parse("{}");
                body["VrcId"] = vrcId;
                body["Password"] = password;
                body["FriendVrcId"] = friendVrcId;
                // The remark is sent exactly as given, including leading or trailing spaces, since
                // only emptiness and length were checked.
                body["FriendRemark"] = friendRemark;

                var postData = body.ToString();

                var data = "";
                using (var stream = new StreamWriter(request.GetRequestStream()))
                {
                    stream.Write(postData);
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        data = new StreamReader(stream, Encoding.UTF8).ReadToEnd().ToString();
                    }
                }

                // Only Status is read from the reply; this call never sets FriendInfo or
                // FriendList.
                var resultJson = SimpleJSON.JSON.Parse(data)["Status"].Value;
                if (resultJson == "OK")
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.OK;
                }
                else
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.Failed;
                }
            }
            catch (System.Exception e)
            {
                Utils.HandleException(e, result);
            }

            return result;
        }

        /// <summary>
        /// 친구 삭제
        /// </summary>
        /// <param name="vrcId">VRCID</param>
        /// <param name="password">Password</param>
        /// <param name="friendVrcId">친구 VRCID</param>
        /// <returns>Response객체</returns>
        public Vrc.Platform.Data.Model.ResponseFriend DeleteFriendInfo(string vrcId, string password, string friendVrcId)
        {
            // Has the same shape as UpdateFriendInfo without the remark: key, vrcId, password and
            // friendVrcId checks, then a POST to deletefriendinfo.
            var result = new Vrc.Platform.Data.Model.ResponseFriend();
            try
            {
                result.Status = Vrc.Platform.Data.Model.StatusCode.OK;
                result.Error = "";

                if (string.IsNullOrEmpty(_ApiKey))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";

                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";

                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "PASSWORD_IS_NULL";

                    return result;
                }
                if (string.IsNullOrEmpty(friendVrcId))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "FRIEND_VRCID_IS_NULL";

                    return result;
                }

                var request = WebRequest.Create(URL_ROOT + URL_DELETE_FRIEND_INFO);
                request.Headers.Add("x-api-key", _ApiKey);
                request.Method = "POST";
                request.ContentType = "application/json";

                var body = SimpleJSON.JSON.Parse("{}");
                body["VrcId"] = vrcId;
                body["Password"] = password;
                body["FriendVrcId"] = friendVrcId;

                var postData = body.ToString();

                var data = "";
                using (var stream = new StreamWriter(request.GetRequestStream()))
                {
                    stream.Write(postData);
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        data = new StreamReader(stream, Encoding.UTF8).ReadToEnd().ToString();
                    }
                }

                // Any status text other than OK becomes Failed, so a caller cannot tell different
                // server reasons apart from Status alone.
                var resultJson = SimpleJSON.JSON.Parse(data)["Status"].Value;
                if (resultJson == "OK")
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.OK;
                }
                else
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.Failed;
                }
            }
            catch (System.Exception e)
            {
                Utils.HandleException(e, result);
            }

            return result;
        }

        /// <summary>
        /// 아바타 공유 요청
        /// </summary>
        /// <param name="vrcId">VRCID</param>
        /// <param name="password">Password</param>
        /// <param name="shareQrcode">shareQrcode</param>
        /// <returns>Response객체</returns>
        public Vrc.Platform.Data.Model.Response RequestShareAvatar(string vrcId, string password, string shareQrcode)
        {
            // Returns Response rather than ResponseFriend and fills only Status and Error.
            var result = new Vrc.Platform.Data.Model.Response();
            try
            {
                result.Status = Vrc.Platform.Data.Model.StatusCode.OK;
                result.Error = "";

                if (string.IsNullOrEmpty(_ApiKey))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";

                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    // The avatar-sharing calls report failures with *_NOT_VALID codes instead of
                    // *_IS_NULL, and return the plain Response type.
                    result.Error = "VRCID_NOT_VALID";

                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "PASSWORD_NOT_VALID";

                    return result;
                }
                if (string.IsNullOrEmpty(shareQrcode))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "SHARE_QRCODE_NOT_VALID";

                    return result;
                }

                var request = WebRequest.Create(URL_ROOT + URL_REQUEST_SHARE_AVATAR);
                request.Headers.Add("x-api-key", _ApiKey);
                request.Method = "POST";
                request.ContentType = "application/json";

                var body = SimpleJSON.JSON.Parse("{}");
                body["VrcId"] = vrcId;
                body["Password"] = password;
                // The QR code string is sent unchanged under ShareQrcode; the only check before
                // this rejected null or empty values.
                body["ShareQrcode"] = shareQrcode;

                var postData = body.ToString();

                var data = "";
                using (var stream = new StreamWriter(request.GetRequestStream()))
                {
                    stream.Write(postData);
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        data = new StreamReader(stream, Encoding.UTF8).ReadToEnd().ToString();
                    }
                }

                var resultJson = SimpleJSON.JSON.Parse(data)["Status"].Value;
                if (resultJson == "OK")
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.OK;
                }
                else
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.Failed;
                }
            }
            catch (System.Exception e)
            {
                Utils.HandleException(e, result);
            }

            return result;
        }

        /// <summary>
        /// 아바타 공유 요청 응답
        /// </summary>
        /// <param name="requestId">요청 아이디</param>
        /// <param name="actionId">액션 아이디</param>
        /// <returns>Response객체</returns>
        public Vrc.Platform.Data.Model.Response ResponseShareAvatar(string requestId, string actionId)
        {
            // Answers an avatar share request by ids in the query string, like ResponseAddFriend
            // but with *_NOT_VALID error codes and a Response result.
            var result = new Vrc.Platform.Data.Model.Response();
            try
            {
                result.Status = Vrc.Platform.Data.Model.StatusCode.OK;
                result.Error = "";

                // There is no API key check here, and the request below is sent without the
                // x-api-key header.
                if (string.IsNullOrEmpty(requestId))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "REQUEST_ID_NOT_VALID";

                    return result;
                }
                if (string.IsNullOrEmpty(actionId))
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.ParameterError;
                    result.Error = "ACTION_ID_NOT_VALID";

                    return result;
                }

                // The query has the same shape as in ResponseAddFriend, including the fixed
                // ActionType=0; only the endpoint name differs.
                var param = string.Format("?RequestId={0}&ActionId={1}&ActionType=0", requestId, actionId);

                var request = WebRequest.Create(URL_ROOT + URL_RESPONSE_SHARE_AVATAR + param);
                request.Method = "GET";
                // ContentType is set even though a GET sends no body.
                request.ContentType = "application/json";

                var data = "";
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        data = new StreamReader(stream, Encoding.UTF8).ReadToEnd().ToString();
                    }
                }

                // The result is mapped with the same two-way split used by the other calls: OK
                // when Status is OK, Failed otherwise.
                var resultJson = SimpleJSON.JSON.Parse(data)["Status"].Value;
                if (resultJson == "OK")
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.OK;
                }
                else
                {
                    result.Status = Vrc.Platform.Data.Model.StatusCode.Failed;
                }
            }
            catch (System.Exception e)
            {
                Utils.HandleException(e, result);
            }

            return result;
        }

        #endregion
    }
}
