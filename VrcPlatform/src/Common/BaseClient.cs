/*
 * Wraps a remote avatar platform's JSON-over-HTTP endpoints, with one public method per operation,
 * and reports each outcome through a Response (or ResponseClothes) Status and Error rather than by
 * throwing. Initialize expands URL_ROOT from Category, ServiceId and APIVer. Each request method
 * then checks its inputs in a fixed order, POSTs a JSON body with the x-api-key header to URL_ROOT
 * plus an endpoint name, parses the reply with SimpleJSON and copies fields onto the result.
 * Download methods save .vrc files under _Config.LocalStorage and skip the transfer when the local
 * copy's MD5 matches the server's. Content methods read a saved file as a FlatBuffers VrcFile,
 * fetch a seed key and decrypt each recognised section with Utils.Decrypt.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text;
using Vrc.Platform.Data.File;
using Vrc.Platform.Data.Model;
using Vrc.Platform.Management;
using Vrc.Platform.Management.Model;
using Google.FlatBuffers;
using SimpleJSON;

namespace Vrc.Platform.Common
{
    /// <summary>
    /// Subclasses supply Category, ServiceId and APIVer and must set _ApiKey, which this class
    /// never assigns; until it is non-empty, every request method returns ParameterError with
    /// SDK_NOT_INITIALIZE before touching the network. Initialize must run before any method that
    /// builds a URL or reads _Config.LocalStorage. If _Config is still null, the access throws
    /// inside the method's try block and Utils.HandleException receives it.
    /// </summary>
    public abstract class BaseClient
    {
        /// <summary>
        /// Endpoint names appended directly to the expanded URL_ROOT, which ends with a slash, so
        /// URL_ROOT + URL_GET_VRCFILE addresses the getvrcfile endpoint. DeleteAvatar and
        /// DeleteAvatarAll both post to URL_DELETE_AVATAR and differ only in whether the body
        /// carries a RelationId.
        /// </summary>
        protected internal const string URL_CREATE_VRCID = "createvrcid";
        protected internal const string URL_GET_VRCFILE = "getvrcfile";
        protected internal const string URL_GET_VRCFILE_STATUS = "getvrcfilestatus";
        protected internal const string URL_GET_SEEDKEY = "getseedkey";
        protected internal const string URL_GET_SEEDKEY_SHARE = "getseedkeyshare";
        protected internal const string URL_GET_AVATAR_TIMELINE = "getavatartimeline";
        protected internal const string URL_CREATE_QRCODE = "createqrcode";
        protected internal const string URL_CREATE_AVATAR_HEAD = "createavatarhead";
        protected internal const string URL_CREATE_AVATAR_BODY = "createavatarbody";
        protected internal const string URL_CHANGE_AVATAR_CLOTHES = "changeavatarclothes";
        protected internal const string URL_CREATE_AVATAR_FULLBODY = "createavatarfullbody";
        protected internal const string URL_GET_VRCFILE_SHARE_LIST = "getvrcfilesharelist";
        protected internal const string URL_GET_VRCFILE_SHARE_REQUEST_LIST = "getvrcfilesharerequestlist";
        protected internal const string URL_GET_VRCFILE_SHARE = "getvrcfileshare";
        protected internal const string URL_GET_SHARE_AVATAR_LIST = "getshareavatarlist";
        protected internal const string URL_GET_SHARE_AVATAR_REQUEST_LIST = "getshareavatarrequestlist";
        protected internal const string URL_SHARE_AVATAR = "shareavatar";
        protected internal const string URL_CREATE_SHARE_QRCODE = "createshareqrcode";
        protected internal const string URL_DELETE_SHARE_AVATAR = "deleteshareavatar";
        protected internal const string URL_DELETE_FRIEND_SHARE_AVATAR = "deletefriendshareavatar";
        protected internal const string URL_DELETE_AVATAR = "deleteavatar";
        protected internal const string URL_GET_CLOTHES_LIST = "getclotheslist";
        protected internal const string URL_GET_VRCFILE_TRYON_CLOTHES = "getvrcfiletryonclothes";

        /// <summary>
        /// Format template with four slots: {0} takes the environment part, {1} the lowercased
        /// Category, {2} the lowercased ServiceId and {3} APIVer. Initialize overwrites this field
        /// with the expanded text, so after that call it holds a finished root rather than a
        /// template.
        /// </summary>
        protected internal string URL_ROOT = "https://platform{0}.avatar-api.example/{1}/{2}/{3}/";

        /// <summary>
        /// Sent as the x-api-key header on every platform request; the separate file-download
        /// requests to the returned Url do not carry it.
        /// </summary>
        protected internal string _ApiKey;
        /// <summary>
        /// Supplies LocalStorage, the folder where downloaded .vrc files are written and from which
        /// the content methods read them back.
        /// </summary>
        protected internal SDKConfig _Config;
        /// <summary>
        /// Optional local store of users and avatar records; every use here is null-conditional or
        /// null-checked, so with no factory the cache lookups find nothing, nothing is recorded,
        /// and every call goes to the server.
        /// </summary>
        protected internal DataFactory _dataFactory;

        /// <summary>
        /// Lowercased into the {1} slot of URL_ROOT by Initialize.
        /// </summary>
        public abstract string Category { get; }
        /// <summary>
        /// Lowercased into the {2} slot of URL_ROOT, but compared exactly against "ONLINE" and
        /// "OFFLINE" by _VrcFileSuffix. It is also stamped onto downloaded records and onto most
        /// results.
        /// </summary>
        public abstract string ServiceId { get; }
        /// <summary>
        /// Inserted unchanged into the {3} slot of URL_ROOT.
        /// </summary>
        public abstract string APIVer { get; }

        /// <summary>
        /// Letter appended to the MD5-based local file name, so the same RelationId fetched through
        /// an ONLINE client and an OFFLINE client lands in two different files. For any other
        /// ServiceId the getter throws NotImplementedException. The download methods read it only
        /// after the server reply has arrived, so the exception reaches their catch block at that
        /// point.
        /// </summary>
        private string _VrcFileSuffix
        {
            get
            {
                // Equals here is ordinal and case-sensitive, so a ServiceId of "online" matches
                // neither branch and falls through to the exception.
                if ("ONLINE".Equals(ServiceId))
                {
                    return "M";
                }
                else if ("OFFLINE".Equals(ServiceId))
                {
                    return "L";
                }
                else
                {
                    throw new NotImplementedException("ServiceId");
                }
            }
        }

        /// <summary>
        /// Reports whether path resolves to a location strictly below baseFolder. Both sides go
        /// through Path.GetFullPath, so relative parts and ".." segments are resolved before the
        /// prefix test. For example, with base "/data/store", "/data/store/a.vrc" passes, while
        /// "/data/store/../a.vrc" becomes "/data/a.vrc" and fails.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // A null or empty base folder is taken as the current working directory.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // The trailing separator stops a sibling folder with a longer name from passing
                // the prefix test: with root "/data/store/", the path "/data/store2/a.vrc" is
                // rejected, although it would pass against "/data/store".
                root += Path.DirectorySeparatorChar;
            }
            // The comparison ignores case, and the base folder itself, which lacks the trailing
            // separator after GetFullPath, does not count as inside.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Stores the configuration and expands URL_ROOT once. When the VRC_PLATFORM_URL_ROOT
        /// environment variable is set, its value replaces the built-in template and receives the
        /// same four arguments. A later call without the variable formats the already expanded
        /// root, which has no slots left, so it comes back unchanged.
        /// </summary>
        public virtual void Initialize(SDKConfig cfg)
        {
            _Config = cfg;

            // url_env stays empty, so the {0} slot expands to nothing. With Category "Avatar",
            // ServiceId "ONLINE" and APIVer "v1", the last three path segments become "avatar",
            // "online" and "v1".
            string url_env = "";
            URL_ROOT = string.Format(Environment.GetEnvironmentVariable("VRC_PLATFORM_URL_ROOT") ?? URL_ROOT, url_env, Category.ToLower(), ServiceId.ToLower(), APIVer);
        }


        /// <summary>
        /// Returns the VRC id for userId. It answers from the local store when the user is already
        /// recorded and the password matches; otherwise it asks the createvrcid endpoint to issue
        /// one and then records it. The stored password is what later calls compare against, so the
        /// local path only serves callers who give the same password as the first successful call.
        /// </summary>
        public Response CreateVrcId(string userId, string password)
        {
            var result = new Response();
            try
            {
                // Status starts as OK, so any path that returns without overwriting it reports
                // success; the checks below overwrite it only on failure.
                result.Status = StatusCode.OK;
                result.Error = "";
                // Checks run in a fixed order and the first failure decides Error, so a call
                // missing both the key and userId reports SDK_NOT_INITIALIZE.
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(userId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "USERID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "PASSWORD_IS_NULL";
                    return result;
                }

                // Check if a VRCID has already been generated for userId.
                AvatarUser au = _dataFactory?.GetAvatarUser(userId);
                // A recorded user short-circuits the server call. A different password gives
                // VRCID_AUTH_FAILED at once, with no network request.
                if (au != null)
                {
                    if (au.Password != password)
                    {
                        result.Status = StatusCode.ParameterError;
                        result.Error = "VRCID_AUTH_FAILED";
                        return result;
                    }
                    // On the local path, RelationId and OfflineQrCode are filled only when the
                    // latest avatar for this ServiceId exists and has a non-empty OfflineQrCode;
                    // otherwise the result carries just the VrcId.
                    result.VrcId = au.VrcId;
                    AvatarInfo ai = _dataFactory?.GetLatestAvatar(au.VrcId, this.ServiceId);
                    if (ai != null && !string.IsNullOrEmpty(ai.OfflineQrCode))
                    {
                        result.RelationId = ai.RelationId;
                        result.OfflineQrCode = ai.OfflineQrCode;
                    }
                    return result;
                }

                // From here on the user is unknown locally, so the id is requested from the
                // server.
                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_CREATE_VRCID);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";
                // The body maps userId to the Email key and the password to Password, assembled as
                // JSON text from the two strings as given.
                string jsonx = "{"
                    + "\"Email\":\"" + userId + "\""
                    + ",\"Password\":\"" + password + "\""
                    + "}";
                string retx = "";
                // The writer is disposed before GetResponse, so the whole body is flushed and the
                // request stream closed before the response is requested.
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                // The reply body is read to the end as UTF-8 text. An HTTP error status makes
                // GetResponse throw a WebException, which the catch below hands to
                // HandleException.
                using (WebResponse resx = reqx.GetResponse())
                using (Stream stmx = resx.GetResponseStream()) 
                        retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                // The reply has no Status check here; VrcId, RelationId and OfflineQrCode are
                // copied as the server sent them.
                JSONNode nodex = JSON.Parse(retx); 
                result.VrcId = nodex["VrcId"].Value;
                result.RelationId = nodex["RelationId"].Value;
                result.OfflineQrCode = nodex["OfflineQrCode"].Value;

                // Save VRCID and userId.
                if (_dataFactory != null)
                {
                    // Recording userId with its password and the new ids is what lets the next
                    // call for the same userId take the local path above.
                    _dataFactory.PutVrcId(
                        userId,
                        password,
                        nodex["VrcId"].Value,
                        nodex["RelationId"].Value,
                        nodex["OfflineQrCode"].Value);
                }
            }
            catch (Exception e)
            {
                // HandleException gets the result as filled so far, including any VrcId already
                // copied from the reply.
                Utils.HandleException(e, result);
            }
            return result;
        }

        /// <summary>
        /// Asks the server where an avatar file stands without downloading anything. An omitted
        /// relationId is sent as an empty RelationId. The returned Status (OK, Pending, Ready,
        /// Failed or NotFound) tells the caller whether GetVrcFile would find a file ready.
        /// </summary>
        public Response GetVrcFileStatus(string vrcId, string password, string relationId = "")
        {
            var result = new Response();
            try
            {
                result.Status = StatusCode.OK;
                result.Error = "";
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "PASSWORD_NOT_VALID";
                    return result;
                }
                // The storage folder must exist even though this method writes nothing, so
                // configuration errors show up before the first download.
                if (!Directory.Exists(this._Config.LocalStorage))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "OUTPUTPATH_NOT_EXISTS";
                    return result;
                }

                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_GET_VRCFILE_STATUS);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";
                // The body carries RelationId, VrcId and Password in the same shape GetVrcFile
                // sends, so both endpoints see the same identifiers.
                string jsonx = "{"
                    + "\"RelationId\":\"" + relationId + "\""
                    + ",\"VrcId\":\"" + vrcId + "\""
                    + ",\"Password\":\"" + password + "\""
                    + "}";

                string retx = "";
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                using (WebResponse resx = reqx.GetResponse())
                using (Stream stmx = resx.GetResponseStream())
                    retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                // Maps the reply's Status string onto StatusCode. Only exact, case-sensitive
                // matches count.
                JSONNode nodex = JSON.Parse(retx);
                string statusString = nodex["Status"].Value;
                // "Completed" and "OK" both count as success, and only this branch copies the
                // RelationId back to the caller.
                if (statusString == "Completed" || statusString == "OK")
                {
                    result.Status = StatusCode.OK;
                    result.StatusDetail = (nodex["Detail"]);
                    result.RelationId = nodex["RelationId"].Value;
                }
                else if (statusString == "Pending")
                {
                    result.Status = StatusCode.Pending;
                    result.StatusDetail = (nodex["Detail"]);
                }
                else if (statusString == "Ready")
                {
                    result.Status = StatusCode.Ready;
                    result.StatusDetail = (nodex["Detail"]);
                }
                else if (statusString == "Failed")
                {
                    result.Status = StatusCode.Failed;
                    result.StatusDetail = (nodex["Detail"]);
                }
                else if (statusString == "NotFound")
                {
                    result.Status = StatusCode.NotFound;
                    result.StatusDetail = (nodex["Detail"]);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, result);
            }
            return result;
        }

        /// <summary>
        /// Makes sure the avatar's .vrc file is present in LocalStorage and returns its name and
        /// metadata. It answers from the local record when the file is already on disk. Otherwise
        /// it asks getvrcfile for a download Url, streams the file down unless an identical copy
        /// exists, and records it through the data factory. The returned VrcFileName is what
        /// GetContents expects.
        /// </summary>
        public Response GetVrcFile(string vrcId, string password, string relationId = "")
        {
            var result = new Response();
            try
            {
                result.Status = StatusCode.OK;
                result.Error = "";
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "PASSWORD_NOT_VALID";
                    return result;
                }
                if (!Directory.Exists(this._Config.LocalStorage))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "OUTPUTPATH_NOT_EXISTS";
                    return result;
                }

                // Check if the same VRC file have already been downloaded.
                AvatarInfo ai = null;
                // Without a relationId, the newest avatar recorded for this ServiceId is used.
                // With one, the lookup is by relation id, and this call passes no ServiceId
                // filter.
                if (string.IsNullOrEmpty(relationId))
                {
                    ai = _dataFactory?.GetLatestAvatar(vrcId, this.ServiceId);
                }
                else
                {
                    ai = _dataFactory?.GetAvatarByRelationId(vrcId, relationId);
                }

                // The record alone is not enough: its file must also exist under LocalStorage. A
                // record whose file was deleted falls through to a fresh download.
                if (ai != null
                    && !string.IsNullOrEmpty(ai.VrcFileName)
                    && File.Exists(Path.Combine(this._Config.LocalStorage, ai.VrcFileName)))
                {
                    // The cached answer rebuilds the result from the record. AvatarCond gets only
                    // Body, Gender and Clothes here; Height and NumImages stay unset on this path.
                    result.VrcFileName = ai.VrcFileName;
                    result.RelationId = ai.RelationId;
                    result.AvatarCond = new Condition();
                    result.AvatarCond.Body = ai.Body;
                    result.AvatarCond.Gender = ai.Gender;
                    result.AvatarCond.Clothes = ai.Clothes;
                    result.ServiceId = ai.ServiceId;
                    result.VrcId = vrcId;
                    result.OfflineQrCode = ai.OfflineQrCode;
                    return result;
                }

                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_GET_VRCFILE);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";
                // An empty relationId is sent as-is, in the same shape as the status call above.
                string jsonx = "{"
                    + "\"RelationId\":\"" + relationId + "\""
                    + ",\"VrcId\":\"" + vrcId + "\""
                    + ",\"Password\":\"" + password + "\""
                    + "}";

                string retx = "";
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                using (WebResponse resx = reqx.GetResponse())
                using (Stream stmx = resx.GetResponseStream())
                    retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                JSONNode nodex = JSON.Parse(retx);
                string statusString = nodex["Status"].Value;
                // The success branch fixes the local file name, fills the result, and then either
                // keeps the existing file or downloads a fresh one.
                if (statusString == "Completed" || statusString == "OK")
                {
                    string url = nodex["Url"].Value;
                    // The local name is the lowercased MD5 digest of the RelationId, then the
                    // service letter, then ".vrc". For RelationId "r1" on an ONLINE client, that
                    // is the digest of "r1" followed by "M.vrc". The same RelationId always maps
                    // to the same name, so a later download overwrites it.
                    string filename = Utils.GetMD5(nodex["RelationId"].Value).ToLower()
                        + _VrcFileSuffix
                        + ".vrc";
                    string path = Path.Combine(this._Config.LocalStorage, filename);
                    result.VrcFileName = filename;
                    result.RelationId = nodex["RelationId"].Value;
                    // ServiceId comes from this client rather than the reply, matching the value
                    // the record below is stored under.
                    result.ServiceId = this.ServiceId;
                    // Cond is copied only when it is a JSON object with at least one member;
                    // otherwise AvatarCond keeps whatever the Response constructor put there.
                    if (nodex["Cond"].IsObject && nodex["Cond"].Count > 0)
                    {
                        result.AvatarCond = new Condition();
                        result.AvatarCond.Body = nodex["Cond"]["Body"].Value;
                        result.AvatarCond.Clothes = nodex["Cond"]["Clothes"].Value;
                        result.AvatarCond.Gender = nodex["Cond"]["Gender"].Value;
                        result.AvatarCond.Height = nodex["Cond"]["Height"].Value;
                        result.AvatarCond.NumImages = nodex["Cond"]["NumImages"].Value;
                    }
                    // When a file with that name exists and its MD5 equals the server's FileMd5,
                    // ignoring case so upper- and lower-case hex agree, the method returns without
                    // downloading. That return also skips UpdateAvatarInfo, so the local record is
                    // not refreshed on this path.
                    if (File.Exists(path))
                    {
                        var localMd5 = Utils.GetMD5(File.ReadAllBytes(path));
                        if (nodex["FileMd5"].Value.Equals(localMd5, StringComparison.OrdinalIgnoreCase))
                        {
                            return result;
                        }
                    }

                    // The file itself is fetched from the returned Url with a plain request that
                    // carries no api key. Its timeout of 300000 ms, five minutes, bounds how long
                    // obtaining the response may take.
                    WebRequest req = WebRequest.Create(url);
                    req.Timeout = 300000;
                    using (WebResponse res = req.GetResponse())
                    {
                        // 1048576 bytes is 1 MiB, the most read per pass of the copy loop.
                        byte[] buffer = new byte[1048576];
                        int length = 0;
                        // FileMode.Create truncates any existing file, so a copy whose MD5 did not
                        // match is replaced rather than appended to.
                        using (System.IO.FileStream fileStream = new System.IO.FileStream(path, FileMode.Create, FileAccess.Write))
                        using (Stream stm = res.GetResponseStream())
                        {
                            // Each pass writes exactly the count that Read returned. A Read of 0
                            // marks the end of the stream: that last pass writes zero bytes and
                            // ends the loop. A 2.5 MiB file takes passes of at most 1 MiB each,
                            // then a final zero-length pass. Each pass also flushes and allocates
                            // a new buffer.
                            do
                            {
                                length = stm.Read(buffer, 0, 1048576);
                                fileStream.Write(buffer, 0, length);
                                fileStream.Flush();
                                buffer = new byte[1048576];
                            } while (length > 0);
                        }
                    }
                    // The record is written only after the copy loop finishes. If the download
                    // throws, no record is stored and a later call finds no cache hit. Gender,
                    // Clothes and Body are read from Cond whether or not the branch above copied
                    // it.
                    _dataFactory?.UpdateAvatarInfo(
                        vrcId,
                        nodex["RelationId"].Value,
                        this.ServiceId,
                        filename,
                        nodex["Cond"]["Gender"].Value,
                        nodex["Cond"]["Clothes"].Value,
                        nodex["Cond"]["Body"].Value,
                        nodex["UpdateDt"].Value);
                }
                else if (statusString == "Pending")
                {
                    result.Status = StatusCode.Pending;
                    result.StatusDetail = (nodex["Detail"]);
                }
                else if (statusString == "Ready")
                {
                    result.Status = StatusCode.Ready;
                    result.StatusDetail = (nodex["Detail"]);
                }
                else if (statusString == "Failed")
                {
                    result.Status = StatusCode.Failed;
                    result.StatusDetail = (nodex["Detail"]);
                }
                else if (statusString == "NotFound")
                {
                    result.Status = StatusCode.NotFound;
                    result.StatusDetail = (nodex["Detail"]);
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, result);
            }
            return result;
        }

        /// <summary>
        /// Decrypts the sections of a downloaded .vrc file into result.DataInfo. The file is read
        /// from LocalStorage and its MD5 is sent with the ids to getseedkey. The returned SeedKey
        /// is applied with Utils.Decrypt to each recognised section. Unlike most methods here, it
        /// checks vrcId and password before the api key.
        /// </summary>
        public Response GetContents(string vrcId, string password, 
            string vrcFileName, string relationId)
        {
            var result = new Response();
            try
            {
                result.Status = StatusCode.OK;
                result.Error = "";
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "PASSWORD_NOT_VALID";
                    return result;
                }
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(vrcFileName))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCFILENAME_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(relationId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "RELATIONID_IS_NULL";
                    return result;
                }

                // vrcFileName is joined to LocalStorage as given; GetVrcFile's VrcFileName result
                // is the name this expects.
                var path = Path.Combine(this._Config.LocalStorage, vrcFileName);
                if (!File.Exists(path))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCFILE_NOT_EXISTS";
                    return result;
                }
                // The whole file is loaded into memory once. The same byte array feeds both the
                // MD5 and the FlatBuffers parse below.
                byte[] buffer = File.ReadAllBytes(path);
                
                // The digest of the exact local bytes is sent as FileMd5 along with RelationId,
                // VrcId and Password.
                var md5Value = Utils.GetMD5(buffer);
                   
                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_GET_SEEDKEY);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";
                string jsonx = "{"
                    + "\"RelationId\":\"" + relationId + "\""
                    + ",\"VrcId\":\"" + vrcId + "\""
                    + ",\"FileMd5\":\"" + md5Value + "\""
                    + ",\"Password\":\"" + password + "\""
                    + "}";
                string retx = "";
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                using (WebResponse resx = reqx.GetResponse())
                using (Stream stmx = resx.GetResponseStream())
                    retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                JSONNode nodex = JSON.Parse(retx); 
                // The reply's Status is not examined; whatever SeedKey holds is used for every
                // section of this file.
                string seedKey = nodex["SeedKey"].Value;

                // The FlatBuffers root is read over the loaded buffer in place, and each accessor
                // below reads its field from that buffer when called.
                VrcFile file = VrcFile.GetRootAsVrcFile(new ByteBuffer(buffer));

                // 3D entries are told apart by Type: "fbx" fills FbxData and "vrm" fills VrmData.
                // Other types are skipped, and a later entry of the same type overwrites an
                // earlier one. Each vector accessor returns a nullable struct; .Value on a missing
                // entry throws InvalidOperationException, which reaches the catch.
                if (file.ThreeDDataLength > 0)
                {
                    for (int i = 0; i < file.ThreeDDataLength; i++)
                    {
                        if (file.ThreeDData(i).Value.Type == "fbx")
                        {
                            result.DataInfo.FbxData = Utils.Decrypt(file.ThreeDData(i).Value.GetDataArray(), seedKey);
                        }
                        else if (file.ThreeDData(i).Value.Type == "vrm")
                        {
                            result.DataInfo.VrmData = Utils.Decrypt(file.ThreeDData(i).Value.GetDataArray(), seedKey);
                        }
                    }
                }
                // Textures are told apart by Name, using exact case-sensitive matches for "hair",
                // "head", "body" and "cloth". The Type field becomes the texture's Ext, and
                // unmatched names are ignored.
                if (file.TextureDataLength > 0)
                {
                    for (int i = 0; i < file.TextureDataLength; i++)
                    {
                        if (file.TextureData(i).Value.Name == "hair")
                        {
                            result.DataInfo.HairTexture.Ext = file.TextureData(i).Value.Type;
                            result.DataInfo.HairTexture.Data = Utils.Decrypt(file.TextureData(i).Value.GetDataArray(), seedKey);
                        }
                        else if (file.TextureData(i).Value.Name == "head")
                        {
                            result.DataInfo.HeadTexture.Ext = file.TextureData(i).Value.Type;
                            result.DataInfo.HeadTexture.Data = Utils.Decrypt(file.TextureData(i).Value.GetDataArray(), seedKey);
                        }
                        else if (file.TextureData(i).Value.Name == "body")
                        {
                            result.DataInfo.BodyTexture.Ext = file.TextureData(i).Value.Type;
                            result.DataInfo.BodyTexture.Data = Utils.Decrypt(file.TextureData(i).Value.GetDataArray(), seedKey);
                        }
                        else if (file.TextureData(i).Value.Name == "cloth")
                        {
                            result.DataInfo.ClothTexture.Ext = file.TextureData(i).Value.Type;
                            result.DataInfo.ClothTexture.Data = Utils.Decrypt(file.TextureData(i).Value.GetDataArray(), seedKey);
                        }
                    }
                }
                // Map entries follow the same rule, and only "ClothesNormalMap" and
                // "ClothesSpecularMap" are kept.
                if (file.MapDataLength > 0)
                {
                    for (int i = 0; i < file.MapDataLength; i++)
                    {
                        if (file.MapData(i).Value.Name == "ClothesNormalMap")
                        {
                            result.DataInfo.ClothesNormalMap.Ext = file.MapData(i).Value.Type;
                            result.DataInfo.ClothesNormalMap.Data = Utils.Decrypt(file.MapData(i).Value.GetDataArray(), seedKey);
                        }
                        else if (file.MapData(i).Value.Name == "ClothesSpecularMap")
                        {
                            result.DataInfo.ClothesSpecularMap.Ext = file.MapData(i).Value.Type;
                            result.DataInfo.ClothesSpecularMap.Data = Utils.Decrypt(file.MapData(i).Value.GetDataArray(), seedKey);
                        }
                    }
                }
                // Of the input entries only "FaceImage" is decrypted, so any other input data
                // stays in the file unread.
                if (file.InputDataLength > 0)
                {
                    for (int i = 0; i < file.InputDataLength; i++)
                    {
                        if (file.InputData(i).Value.Name == "FaceImage")
                        {
                            result.DataInfo.FaceImage.Ext = file.InputData(i).Value.Type;
                            result.DataInfo.FaceImage.Data = Utils.Decrypt(file.InputData(i).Value.GetDataArray(), seedKey);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A parse or decryption failure partway through leaves the sections already
                // decrypted in DataInfo when HandleException receives the result.
                Utils.HandleException(e, result);
            }
            return result;
        }

        /// <summary>
        /// Decrypts a .vrc file that another user shared. The caller's own vrcId and password go to
        /// getseedkeyshare together with the owner's shareVrcId and shareRelationId. Unlike
        /// GetContents, no file MD5 is sent. Section handling is the same as GetContents.
        /// </summary>
        public Response GetContentsShare(string vrcId, string password, 
            string vrcFileName, string shareVrcId, string shareRelationId)
        {
            var result = new Response();
            try
            {
                result.Status = StatusCode.OK;
                result.Error = "";
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "PASSWORD_NOT_VALID";
                    return result;
                }
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(vrcFileName))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCFILENAME_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(shareVrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SHARE_VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(shareRelationId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SHARE_RELATIONID_IS_NULL";
                    return result;
                }
                
                // The file is expected under LocalStorage, as saved by GetVrcFileShare.
                var path = Path.Combine(this._Config.LocalStorage, vrcFileName);
                if (!File.Exists(path))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCFILE_NOT_EXISTS";
                    return result;
                }
                byte[] buffer = File.ReadAllBytes(path);
                   
                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_GET_SEEDKEY_SHARE);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";

                // The body is built as a SimpleJSON object from "{}", with keys assigned one by
                // one and serialized with ToString.
                var jsonDoc = JSON.Parse("{}");

                jsonDoc["VrcId"] = vrcId;
                jsonDoc["Password"] = password;
                jsonDoc["ShareVrcId"] = shareVrcId;
                jsonDoc["ShareRelationId"] = shareRelationId;

                string jsonx = jsonDoc.ToString();

                string retx = "";
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                using (WebResponse resx = reqx.GetResponse())
                using (Stream stmx = resx.GetResponseStream())
                    retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                JSONNode nodex = JSON.Parse(retx); 
                // As in GetContents, the reply's Status is not checked before SeedKey is used.
                string seedKey = nodex["SeedKey"].Value;

                // From here the parse and the type and name matching repeat GetContents exactly. A
                // change to one section list has to be made in GetContents, GetContentsShare and
                // GetContentsTryonClothes alike.
                VrcFile file = VrcFile.GetRootAsVrcFile(new ByteBuffer(buffer));

                if (file.ThreeDDataLength > 0)
                {
                    for (int i = 0; i < file.ThreeDDataLength; i++)
                    {
                        if (file.ThreeDData(i).Value.Type == "fbx")
                        {
                            result.DataInfo.FbxData = Utils.Decrypt(file.ThreeDData(i).Value.GetDataArray(), seedKey);
                        }
                        else if (file.ThreeDData(i).Value.Type == "vrm")
                        {
                            result.DataInfo.VrmData = Utils.Decrypt(file.ThreeDData(i).Value.GetDataArray(), seedKey);
                        }
                    }
                }
                if (file.TextureDataLength > 0)
                {
                    for (int i = 0; i < file.TextureDataLength; i++)
                    {
                        if (file.TextureData(i).Value.Name == "hair")
                        {
                            result.DataInfo.HairTexture.Ext = file.TextureData(i).Value.Type;
                            result.DataInfo.HairTexture.Data = Utils.Decrypt(file.TextureData(i).Value.GetDataArray(), seedKey);
                        }
                        else if (file.TextureData(i).Value.Name == "head")
                        {
                            result.DataInfo.HeadTexture.Ext = file.TextureData(i).Value.Type;
                            result.DataInfo.HeadTexture.Data = Utils.Decrypt(file.TextureData(i).Value.GetDataArray(), seedKey);
                        }
                        else if (file.TextureData(i).Value.Name == "body")
                        {
                            result.DataInfo.BodyTexture.Ext = file.TextureData(i).Value.Type;
                            result.DataInfo.BodyTexture.Data = Utils.Decrypt(file.TextureData(i).Value.GetDataArray(), seedKey);
                        }
                        else if (file.TextureData(i).Value.Name == "cloth")
                        {
                            result.DataInfo.ClothTexture.Ext = file.TextureData(i).Value.Type;
                            result.DataInfo.ClothTexture.Data = Utils.Decrypt(file.TextureData(i).Value.GetDataArray(), seedKey);
                        }
                    }
                }
                if (file.MapDataLength > 0)
                {
                    for (int i = 0; i < file.MapDataLength; i++)
                    {
                        if (file.MapData(i).Value.Name == "ClothesNormalMap")
                        {
                            result.DataInfo.ClothesNormalMap.Ext = file.MapData(i).Value.Type;
                            result.DataInfo.ClothesNormalMap.Data = Utils.Decrypt(file.MapData(i).Value.GetDataArray(), seedKey);
                        }
                        else if (file.MapData(i).Value.Name == "ClothesSpecularMap")
                        {
                            result.DataInfo.ClothesSpecularMap.Ext = file.MapData(i).Value.Type;
                            result.DataInfo.ClothesSpecularMap.Data = Utils.Decrypt(file.MapData(i).Value.GetDataArray(), seedKey);
                        }
                    }
                }
                if (file.InputDataLength > 0)
                {
                    for (int i = 0; i < file.InputDataLength; i++)
                    {
                        if (file.InputData(i).Value.Name == "FaceImage")
                        {
                            result.DataInfo.FaceImage.Ext = file.InputData(i).Value.Type;
                            result.DataInfo.FaceImage.Data = Utils.Decrypt(file.InputData(i).Value.GetDataArray(), seedKey);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, result);
            }
            return result;
        }

        /// <summary>
        /// Lists the avatar files created for vrcId as VrcFileInfo entries. No Status field is
        /// checked, so the list is built from whatever Items the reply holds. Each entry's
        /// ServiceId is this client's, not a value from the reply.
        /// </summary>
        public Response GetAvatarTimeline(string vrcId, string password)
        {
            var result = new Response();
            try
            {
                result.Status = StatusCode.OK;
                result.Error = "";
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "PASSWORD_IS_NULL";
                    return result;
                }

                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_GET_AVATAR_TIMELINE);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";
                string jsonx = "{"
                    + "\"VrcId\":\"" + vrcId + "\""
                    + ",\"Password\":\"" + password + "\""
                    + "}";

                string retx = "";
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                using (WebResponse resx = reqx.GetResponse())
                using (Stream stmx = resx.GetResponseStream())
                    retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                // When Items is an empty array, VrcFileList is set to an empty list.
                JSONNode nodex = JSON.Parse(retx);
                List<VrcFileInfo> avatarList = new List<VrcFileInfo>();
                for (int i = 0; i < nodex["Items"].Count; i++)
                {
                    VrcFileInfo p = new VrcFileInfo();
                    p.VrcId = vrcId;
                    // Each JSONNode converts implicitly to a string. The item's PStatus field, not
                    // a field named Status, becomes the entry's Status.
                    p.RelationId = nodex["Items"][i]["RelationId"];
                    p.Status = nodex["Items"][i]["PStatus"];
                    p.CreateDateTime = nodex["Items"][i]["CreateDateTime"];
                    p.ServiceId = this.ServiceId;
                    avatarList.Add(p);
                }
                result.VrcFileList = avatarList;
            }
            catch (Exception e)
            {
                Utils.HandleException(e, result);
            }
            return result;
        }

        /// <summary>
        /// Lists shares tied to vrcId. Only Status "OK" fills the list. Any other value gives
        /// Failed with an empty Error and leaves VrcFileList unassigned.
        /// </summary>
        public Response GetVrcFileShareList(string vrcId, string password)
        {
            var result = new Response();
            try
            {
                result.Status = StatusCode.OK;
                result.Error = "";
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "PASSWORD_IS_NULL";
                    return result;
                }

                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_GET_VRCFILE_SHARE_LIST);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";

                var jsonDoc = JSON.Parse("{}");

                jsonDoc["VrcId"] = vrcId;
                jsonDoc["Password"] = password;

                string jsonx = jsonDoc.ToString();

                string retx = "";
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                using (WebResponse resx = reqx.GetResponse())
                using (Stream stmx = resx.GetResponseStream()) 
                        retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                JSONNode nodex = JSON.Parse(retx); 

                if (nodex["Status"].Value == "OK")
                {
                    result.Status = StatusCode.OK;
                    List<VrcFileInfo> vrcFileList = new List<VrcFileInfo>();
                    for (int i = 0; i < nodex["Items"].Count; i++)
                    {
                        VrcFileInfo p = new VrcFileInfo();
                        // Fields are crossed over: the item's ShareVrcId and ShareRelationId
                        // become the entry's VrcId and RelationId, and the item's VrcId goes to
                        // ShareToVrcId.
                        p.VrcId = nodex["Items"][i]["ShareVrcId"];
                        p.RelationId = nodex["Items"][i]["ShareRelationId"];
                        p.CreateDateTime = nodex["Items"][i]["CreateDateTime"];
                        p.ShareToVrcId = nodex["Items"][i]["VrcId"];
                        p.ShareRequestId = nodex["Items"][i]["RequestId"];
                        p.ServiceId = this.ServiceId;
                        vrcFileList.Add(p);
                    }
                    result.VrcFileList = vrcFileList;
                }
                else
                {
                    result.Status = StatusCode.Failed;
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, result);
            }
            return result;
        }

        /// <summary>
        /// Lists share requests for vrcId. It works like GetVrcFileShareList but also carries both
        /// display names. Entries get no ServiceId.
        /// </summary>
        public Response GetVrcFileShareRequestList(string vrcId, string password)
        {
            var result = new Response();
            try
            {
                result.Status = StatusCode.OK;
                result.Error = "";
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "PASSWORD_IS_NULL";
                    return result;
                }

                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_GET_VRCFILE_SHARE_REQUEST_LIST);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";

                var jsonDoc = JSON.Parse("{}");

                jsonDoc["VrcId"] = vrcId;
                jsonDoc["Password"] = password;

                string jsonx = jsonDoc.ToString();

                string retx = "";
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                using (WebResponse resx = reqx.GetResponse())
                    using (Stream stmx = resx.GetResponseStream()) 
                            retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                JSONNode nodex = JSON.Parse(retx); 

                if (nodex["Status"].Value == "OK")
                {
                    result.Status = StatusCode.OK;
                    List<VrcFileInfo> vrcFileList = new List<VrcFileInfo>();
                    for (int i = 0; i < nodex["Items"].Count; i++)
                    {
                        VrcFileInfo p = new VrcFileInfo();
                        p.ShareToVrcId = nodex["Items"][i]["VrcId"];
                        // DspName belongs to the item's VrcId side and ShareDspName to the
                        // ShareVrcId side, so Name describes the entry's VrcId.
                        p.ShareToName = nodex["Items"][i]["DspName"];
                        p.VrcId = nodex["Items"][i]["ShareVrcId"];
                        p.Name = nodex["Items"][i]["ShareDspName"];
                        p.RelationId = nodex["Items"][i]["ShareRelationId"];
                        p.ShareRequestId = nodex["Items"][i]["RequestId"];
                        p.CreateDateTime = nodex["Items"][i]["CreateDateTime"];
                        vrcFileList.Add(p);
                    }
                    result.VrcFileList = vrcFileList;
                }
                else
                {
                    result.Status = StatusCode.Failed;
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, result);
            }
            return result;
        }

        /// <summary>
        /// Downloads a file shared by another user into LocalStorage. The local name follows the
        /// same MD5-of-RelationId rule as GetVrcFile, so a shared file can take the same name as
        /// one fetched by GetVrcFile for that RelationId. There is no local cache lookup and
        /// nothing is recorded in the data factory. Any unrecognised Status maps to Failed.
        /// </summary>
        public Response GetVrcFileShare(string vrcId, string password, string shareVrcId, string shareRelationId)
        {
            var result = new Response();
            try
            {
                result.Status = StatusCode.OK;
                result.Error = "";
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "PASSWORD_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(shareVrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SHARE_VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(shareRelationId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SHARE_RELATIONID_IS_NULL";
                    return result;
                }

                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_GET_VRCFILE_SHARE);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";
                
                var jsonDoc = JSON.Parse("{}");

                jsonDoc["VrcId"] = vrcId;
                jsonDoc["Password"] = password;
                jsonDoc["ShareVrcId"] = shareVrcId;
                jsonDoc["ShareRelationId"] = shareRelationId;
                
                string jsonx = jsonDoc.ToString();

                string retx = "";
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                using (WebResponse resx = reqx.GetResponse())
                using (Stream stmx = resx.GetResponseStream()) 
                        retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                JSONNode nodex = JSON.Parse(retx); 

                string statusString = nodex["Status"].Value;

                if (statusString == "OK" || statusString == "Completed")
                {
                    result.Status = StatusCode.OK;
                    string url = nodex["Url"].Value;
                    // Same naming as GetVrcFile: the lowercased digest of the reply's RelationId,
                    // then the service letter, then ".vrc".
                    string filename = Utils.GetMD5(nodex["RelationId"].Value).ToLower()
                        + _VrcFileSuffix
                        + ".vrc";
                    string path = Path.Combine(this._Config.LocalStorage, filename);
                    // The result gets no ServiceId on this path, unlike GetVrcFile.
                    result.VrcFileName = filename;
                    result.RelationId = nodex["RelationId"].Value;
                    if (nodex["Cond"].IsObject && nodex["Cond"].Count > 0)
                    {
                        result.AvatarCond = new Condition();
                        result.AvatarCond.Body = nodex["Cond"]["Body"].Value;
                        result.AvatarCond.Clothes = nodex["Cond"]["Clothes"].Value;
                        result.AvatarCond.Gender = nodex["Cond"]["Gender"].Value;
                        result.AvatarCond.Height = nodex["Cond"]["Height"].Value;
                        result.AvatarCond.NumImages = nodex["Cond"]["NumImages"].Value;
                    }
                    // A matching MD5 returns early with the OK result and skips the download.
                    if (File.Exists(path))
                    {
                        var localMd5 = Utils.GetMD5(File.ReadAllBytes(path));
                        if (nodex["FileMd5"].Value.Equals(localMd5, StringComparison.OrdinalIgnoreCase))
                        {
                            return result;
                        }
                    }

                    WebRequest req = WebRequest.Create(url);
                    // 300 * 1000 ms is the same five-minute limit used by GetVrcFile.
                    req.Timeout = 300 * 1000;
                    using (WebResponse res = req.GetResponse())
                    {
                        // 1024 * 1024 bytes, the same 1 MiB chunk size as the other download
                        // loops.
                        byte[] buffer = new byte[1024 * 1024];
                        int length = 0;
                        using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                        using (Stream stm = res.GetResponseStream())
                        {
                            // Runs until Read returns 0, the end of the stream; that last pass
                            // writes zero bytes.
                            do
                            {
                                length = stm.Read(buffer, 0, 1024 * 1024);
                                fileStream.Write(buffer, 0, length);
                                fileStream.Flush();
                                buffer = new byte[1024 * 1024];
                            } while (length > 0);
                        }
                    }
                }
                else if (statusString == "Pending")
                {
                    result.Status = StatusCode.Pending;
                    result.StatusDetail = (nodex["Detail"]);
                }
                else if (statusString == "Ready")
                {
                    result.Status = StatusCode.Ready;
                    result.StatusDetail = (nodex["Detail"]);
                }
                else if (statusString == "Failed")
                {
                    result.Status = StatusCode.Failed;
                    result.StatusDetail = (nodex["Detail"]);
                }
                else if (statusString == "NotFound")
                {
                    result.Status = StatusCode.NotFound;
                    result.StatusDetail = (nodex["Detail"]);
                }
                else
                {
                    result.Status = StatusCode.Failed;
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, result);
            }
            return result;
        }

        /// <summary>
        /// Lists the shares of one avatar, selected by relationId, for vrcId. The fields cross over
        /// as in GetVrcFileShareList but without RequestId. Any Status other than "OK" gives
        /// Failed.
        /// </summary>
        public Response GetShareAvatarList(string vrcId, string password, string relationId)
        {
            var result = new Response();
            try
            {
                result.Status = StatusCode.OK;
                result.Error = "";
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "PASSWORD_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(relationId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "RELATIONID_IS_NULL";
                    return result;
                }

                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_GET_SHARE_AVATAR_LIST);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";
                
                var jsonDoc = JSON.Parse("{}");

                jsonDoc["VrcId"] = vrcId;
                jsonDoc["Password"] = password;
                jsonDoc["RelationId"] = relationId;
                
                string jsonx = jsonDoc.ToString();

                string retx = "";
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                using (WebResponse resx = reqx.GetResponse())
                using (Stream stmx = resx.GetResponseStream()) 
                        retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                JSONNode nodex = JSON.Parse(retx); 

                if (nodex["Status"].Value == "OK")
                {
                    result.Status = StatusCode.OK;
                    List<VrcFileInfo> vrcFileList = new List<VrcFileInfo>();
                    for (int i = 0; i < nodex["Items"].Count; i++)
                    {
                        VrcFileInfo p = new VrcFileInfo();
                        p.VrcId = nodex["Items"][i]["ShareVrcId"];
                        p.RelationId = nodex["Items"][i]["ShareRelationId"];
                        p.CreateDateTime = nodex["Items"][i]["CreateDateTime"];
                        p.ShareToVrcId = nodex["Items"][i]["VrcId"];
                        p.ServiceId = this.ServiceId;
                        vrcFileList.Add(p);
                    }
                    result.VrcFileList = vrcFileList;
                }
                else
                {
                    result.Status = StatusCode.Failed;
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, result);
            }
            return result;
        }

        /// <summary>
        /// Lists share requests for one avatar, selected by relationId, and includes the
        /// requester's DspName. Entries get no ServiceId, and any Status other than "OK" gives
        /// Failed.
        /// </summary>
        public Response GetShareAvatarRequestList(string vrcId, string password, string relationId)
        {
            var result = new Response();
            try
            {
                result.Status = StatusCode.OK;
                result.Error = "";
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "PASSWORD_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(relationId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "RELATIONID_IS_NULL";
                    return result;
                }

                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_GET_SHARE_AVATAR_REQUEST_LIST);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";
                
                var jsonDoc = JSON.Parse("{}");

                jsonDoc["VrcId"] = vrcId;
                jsonDoc["Password"] = password;
                jsonDoc["RelationId"] = relationId;
                
                string jsonx = jsonDoc.ToString();

                string retx = "";
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                using (WebResponse resx = reqx.GetResponse())
                    using (Stream stmx = resx.GetResponseStream()) 
                            retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                JSONNode nodex = JSON.Parse(retx); 

                if (nodex["Status"].Value == "OK")
                {
                    result.Status = StatusCode.OK;
                    List<VrcFileInfo> vrcFileList = new List<VrcFileInfo>();
                    for (int i = 0; i < nodex["Items"].Count; i++)
                    {
                        VrcFileInfo p = new VrcFileInfo();
                        p.ShareToVrcId = nodex["Items"][i]["VrcId"];
                        p.ShareToName = nodex["Items"][i]["DspName"];
                        p.VrcId = nodex["Items"][i]["ShareVrcId"];
                        p.RelationId = nodex["Items"][i]["ShareRelationId"];
                        p.ShareRequestId = nodex["Items"][i]["RequestId"];
                        p.CreateDateTime = nodex["Items"][i]["CreateDateTime"];
                        vrcFileList.Add(p);
                    }
                    result.VrcFileList = vrcFileList;
                }
                else
                {
                    result.Status = StatusCode.Failed;
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, result);
            }
            return result;
        }

        /// <summary>
        /// Asks the server to share the avatar identified by relationId with shareToVrcId. Only the
        /// Status comes back: "OK" maps to OK and everything else to Failed, with Error left empty.
        /// </summary>
        public Response ShareAvatar(string vrcId, string password, string relationId, string shareToVrcId)
        {
            var result = new Response();
            try
            {
                result.Status = StatusCode.OK;
                result.Error = "";
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "PASSWORD_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(relationId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "RELATIONID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(shareToVrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SHARETO_VRCID_IS_NULL";
                    return result;
                }

                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_SHARE_AVATAR);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";
                
                var jsonDoc = JSON.Parse("{}");

                jsonDoc["VrcId"] = vrcId;
                jsonDoc["Password"] = password;
                jsonDoc["RelationId"] = relationId;
                jsonDoc["ShareToVrcId"] = shareToVrcId;
                
                string jsonx = jsonDoc.ToString();

                string retx = "";
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                using (WebResponse resx = reqx.GetResponse())
                    using (Stream stmx = resx.GetResponseStream()) 
                            retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                JSONNode nodex = JSON.Parse(retx); 

                if (nodex["Status"].Value == "OK")
                {
                    result.Status = StatusCode.OK;
                }
                else
                {
                    result.Status = StatusCode.Failed;
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, result);
            }
            return result;
        }

        /// <summary>
        /// Requests a QR code for sharing one avatar. On Status "OK", the reply's QrCode value is
        /// returned in ShareQrCode; otherwise the result is Failed with no code.
        /// </summary>
        public Response CreateShareQrcode(string vrcId, string password, string relationId)
        {
            var result = new Response();
            try
            {
                result.Status = StatusCode.OK;
                result.Error = "";
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "PASSWORD_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(relationId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "RELATIONID_IS_NULL";
                    return result;
                }

                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_CREATE_SHARE_QRCODE);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";
                
                var jsonDoc = JSON.Parse("{}");

                jsonDoc["VrcId"] = vrcId;
                jsonDoc["Password"] = password;
                jsonDoc["RelationId"] = relationId;
                
                string jsonx = jsonDoc.ToString();

                string retx = "";
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                using (WebResponse resx = reqx.GetResponse())
                using (Stream stmx = resx.GetResponseStream()) 
                        retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                JSONNode nodex = JSON.Parse(retx); 

                if (nodex["Status"].Value == "OK")
                {
                    result.Status = StatusCode.OK;
                    // The value lands in ShareQrCode as the server sent it, and nothing is written
                    // to disk here.
                    string filename = nodex["QrCode"].Value;
                    result.ShareQrCode = filename;
                }
                else
                {
                    result.Status = StatusCode.Failed;
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, result);
            }
            return result;
        }

        /// <summary>
        /// Withdraws the share of the avatar at relationId from shareToVrcId. Only the reply's
        /// Status is used, and local files and records are left alone.
        /// </summary>
        public Response DeleteShareAvatar(string vrcId, string password, string relationId, string shareToVrcId)
        {
            var result = new Response();
            try
            {
                result.Status = StatusCode.OK;
                result.Error = "";
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "PASSWORD_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(relationId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "RELATIONID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(shareToVrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SHARE_TO_VRCID_IS_NULL";
                    return result;
                }

                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_DELETE_SHARE_AVATAR);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";
                
                var jsonDoc = JSON.Parse("{}");

                jsonDoc["VrcId"] = vrcId;
                jsonDoc["Password"] = password;
                jsonDoc["RelationId"] = relationId;
                jsonDoc["ShareToVrcId"] = shareToVrcId;
                
                string jsonx = jsonDoc.ToString();

                string retx = "";
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                using (WebResponse resx = reqx.GetResponse())
                using (Stream stmx = resx.GetResponseStream()) 
                        retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                JSONNode nodex = JSON.Parse(retx); 

                if (nodex["Status"].Value == "OK")
                {
                    result.Status = StatusCode.OK;
                }
                else
                {
                    result.Status = StatusCode.Failed;
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, result);
            }
            return result;
        }

        /// <summary>
        /// Removes a share the caller received, named by the owner's shareVrcId and
        /// shareRelationId, and reports only OK or Failed.
        /// </summary>
        public Response DeleteFriendShareAvatar(string vrcId, string password, string shareVrcId, string shareRelationId)
        {
            var result = new Response();
            try
            {
                result.Status = StatusCode.OK;
                result.Error = "";
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "PASSWORD_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(shareVrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SHARE_VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(shareRelationId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SHARE_RELATIONID_IS_NULL";
                    return result;
                }

                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_DELETE_FRIEND_SHARE_AVATAR);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";
                
                var jsonDoc = JSON.Parse("{}");

                jsonDoc["VrcId"] = vrcId;
                jsonDoc["Password"] = password;
                jsonDoc["ShareVrcId"] = shareVrcId;
                jsonDoc["ShareRelationId"] = shareRelationId;
                
                string jsonx = jsonDoc.ToString();

                string retx = "";
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                using (WebResponse resx = reqx.GetResponse())
                using (Stream stmx = resx.GetResponseStream()) 
                        retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                JSONNode nodex = JSON.Parse(retx); 

                if (nodex["Status"].Value == "OK")
                {
                    result.Status = StatusCode.OK;
                }
                else
                {
                    result.Status = StatusCode.Failed;
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, result);
            }
            return result;
        }

        /// <summary>
        /// Deletes one avatar on the server. The local .vrc file and the data factory record are
        /// not touched, so GetVrcFile can still answer from the cache afterwards.
        /// </summary>
        public Response DeleteAvatar(string vrcId, string password, string relationId)
        {
            var result = new Response();
            try
            {
                result.Status = StatusCode.OK;
                result.Error = "";
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "PASSWORD_NOT_VALID";
                    return result;
                }
                if (string.IsNullOrEmpty(relationId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "RELATIONID_NOT_VALID";
                    return result;
                }

                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_DELETE_AVATAR);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";

                var jsonDoc = JSON.Parse("{}");

                jsonDoc["VrcId"] = vrcId;
                jsonDoc["Password"] = password;
                jsonDoc["RelationId"] = relationId;

                string jsonx = jsonDoc.ToString();

                string retx = "";
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                using (WebResponse resx = reqx.GetResponse())
                using (Stream stmx = resx.GetResponseStream()) 
                        retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                JSONNode nodex = JSON.Parse(retx);
                string statusString = nodex["Status"].Value;
                // Only "OK" and "NotFound" change the status; the initial OK stands for any other
                // reply.
                if (statusString == "OK")
                {
                    result.Status = StatusCode.OK;
                }
                else if (statusString == "NotFound")
                {
                    result.Status = StatusCode.NotFound;
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, result);
            }
            return result;
        }


        /// <summary>
        /// Posts to the same delete endpoint as DeleteAvatar, but with no RelationId key in the
        /// body. Here any Status other than "OK" gives Failed.
        /// </summary>
        public Response DeleteAvatarAll(string vrcId, string password)
        {
            var result = new Response();
            try
            {
                result.Status = StatusCode.OK;
                result.Error = "";
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "PASSWORD_NOT_VALID";
                    return result;
                }

                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_DELETE_AVATAR);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";

                var jsonDoc = JSON.Parse("{}");

                jsonDoc["VrcId"] = vrcId;
                jsonDoc["Password"] = password;

                string jsonx = jsonDoc.ToString();

                string retx = "";
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                using (WebResponse resx = reqx.GetResponse())
                using (Stream stmx = resx.GetResponseStream()) 
                        retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                JSONNode nodex = JSON.Parse(retx); 

                if (nodex["Status"].Value == "OK")
                {
                    result.Status = StatusCode.OK;
                }
                else
                {
                    result.Status = StatusCode.Failed;
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, result);
            }
            return result;
        }

        /// <summary>
        /// Fetches the clothes catalogue for one clothesType, "1" by default. The method needs the
        /// api key but no user credentials. On Status "OK" it fills ClothesList and ResourceBaseUrl
        /// from the reply's BaseUrl. On any other Status it returns Failed with an empty list, so
        /// callers can iterate ClothesList without a null check on that path.
        /// </summary>
        public ResponseClothes GetClothesList(string clothesType = "1")
        {
            var result = new ResponseClothes();
            try
            {
                result.Status = StatusCode.OK;
                result.Error = "";
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(clothesType))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "CLOTHES_TYPE_IS_NULL";
                    return result;
                }


                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_GET_CLOTHES_LIST);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";
                
                var jsonDoc = JSON.Parse("{}");

                jsonDoc["ClothesType"] = clothesType;

                string jsonx = jsonDoc.ToString();                

                string retx = "";
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                using (WebResponse resx = reqx.GetResponse())
                using (Stream stmx = resx.GetResponseStream()) 
                        retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                JSONNode nodex = JSON.Parse(retx); 

                if (nodex["Status"].Value == "OK")
                {
                    result.Status = StatusCode.OK;
                    List<ClothesInfo> clothesList = new List<ClothesInfo>();
                    for (int i = 0; i < nodex["Items"].Count; i++)
                    {
                        ClothesInfo p = new ClothesInfo();

                        // Each field converts implicitly from its JSONNode. Thumbnail is kept as
                        // given, alongside the BaseUrl copied below.
                        p.ClothesId = nodex["Items"][i]["ClothesId"];
                        p.ClothesCd = nodex["Items"][i]["ClothesCd"];
                        p.ClothesName = nodex["Items"][i]["ClothesName"];
                        p.ClothesType = nodex["Items"][i]["ClothesType"];
                        p.Gender = nodex["Items"][i]["Gender"];
                        p.Thumbnail = nodex["Items"][i]["Thumbnail"];
                        p.CreateDT = nodex["Items"][i]["CreateDT"];
                        p.UpdateDT = nodex["Items"][i]["UpdateDT"];
                        

                        clothesList.Add(p);
                    }
                    result.ResourceBaseUrl = nodex["BaseUrl"];
                    result.ClothesList = clothesList;
                }
                else
                {
                    result.Status = StatusCode.Failed;
                    result.ClothesList = new List<ClothesInfo>();
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, result);
            }

            return result;    
        }
        
        /// <summary>
        /// Gets a try-on .vrc file that dresses the avatar at relationId in clothesId with
        /// motionId. It follows GetVrcFile's cache-then-download pattern, but the file name comes
        /// from the server reply and is checked against LocalStorage before use. The download is
        /// recorded through UpdateAvatarInfoTryon.
        /// </summary>
        public Response GetVrcFileTryonClothes(string vrcId, string password, string relationId, string clothesId, string motionId)
        {
            var result = new Response();
            
            try
            {
                result.Status = StatusCode.OK;
                result.Error = "";
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "PASSWORD_NOT_VALID";
                    return result;
                }
                if (string.IsNullOrEmpty(relationId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "RELATIONID_NOT_VALID";
                    return result;
                }
                if (string.IsNullOrEmpty(clothesId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "CLOTHESID_NOT_VALID";
                    return result;
                }
                if (string.IsNullOrEmpty(motionId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "MOTIONID_NOT_VALID";
                    return result;
                }
                if (!Directory.Exists(this._Config.LocalStorage))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "OUTPUTPATH_NOT_EXISTS";
                    return result;
                }

                // Check if the same VRC file have already been downloaded.
                AvatarInfo ai = _dataFactory?.GetAvatarByRelationId(vrcId, relationId);

                // The cache lookup is keyed on vrcId and relationId only, so clothesId and
                // motionId play no part in whether the local answer is used. A cache hit returns
                // without AvatarCond.
                if (ai != null
                    && !string.IsNullOrEmpty(ai.VrcFileName)
                    && File.Exists(Path.Combine(this._Config.LocalStorage, ai.VrcFileName)))
                {
                    result.VrcFileName = ai.VrcFileName;
                    result.RelationId = ai.RelationId;
                    result.ServiceId = ai.ServiceId;
                    result.VrcId = vrcId;
                    result.OfflineQrCode = ai.OfflineQrCode;
                    return result;
                }

                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_GET_VRCFILE_TRYON_CLOTHES);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";

                var jsonDoc = JSON.Parse("{}");

                jsonDoc["VrcId"] = vrcId;
                jsonDoc["Password"] = password;
                jsonDoc["RelationId"] = relationId;
                jsonDoc["ClothesId"] = clothesId;
                jsonDoc["MotionId"] = motionId;

                string jsonx = jsonDoc.ToString();
                

                string retx = "";
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                using (WebResponse resx = reqx.GetResponse())
                using (Stream stmx = resx.GetResponseStream())
                    retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                JSONNode nodex = JSON.Parse(retx);
                string statusString = nodex["Status"].Value;
                if (statusString == "Completed" || statusString == "OK")
                {
                    string url = nodex["Url"].Value;
                    // The name comes from the reply instead of being derived from the RelationId,
                    // so it is resolved against LocalStorage before anything is read or written.
                    // Path.Combine returns a rooted second argument unchanged, and IsInsideFolder
                    // rejects both rooted names and names like "../x.vrc" that climb out of the
                    // folder.
                    string filename = nodex["VrcFileName"].Value;
                    string path = Path.Combine(this._Config.LocalStorage, filename);
                    if (!IsInsideFolder(this._Config.LocalStorage, path))
                    {
                        // A rejected name stops the method before any download, with Failed and
                        // VRCFILENAME_NOT_VALID.
                        result.Status = StatusCode.Failed;
                        result.Error = "VRCFILENAME_NOT_VALID";
                        return result;
                    }

                    result.VrcFileName = filename;
                    result.RelationId = nodex["RelationId"].Value;
                    result.ServiceId = this.ServiceId;

                    // As in GetVrcFile, a matching local MD5 returns early and skips both the
                    // download and the record update.
                    if (File.Exists(path))
                    {
                        var localMd5 = Utils.GetMD5(File.ReadAllBytes(path));
                        if (nodex["FileMd5"].Value.Equals(localMd5, StringComparison.OrdinalIgnoreCase))
                        {
                            return result;
                        }
                    }

                    // Same five-minute download limit and 1 MiB chunks as GetVrcFile.
                    WebRequest req = WebRequest.Create(url);
                    req.Timeout = 300000;
                    using (WebResponse res = req.GetResponse())
                    {
                        byte[] buffer = new byte[1048576];
                        int length;
                        using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                        using (Stream stm = res.GetResponseStream())
                        {
                            // The loop stops on the zero-length Read that marks the end of the
                            // stream; that final pass writes nothing.
                            do
                            {
                                length = stm.Read(buffer, 0, 1048576);
                                fileStream.Write(buffer, 0, length);
                                fileStream.Flush();
                                buffer = new byte[1048576];
                            } while (length > 0);
                        }
                    }
                    // The record stores clothesId and motionId with the server's RelationId and
                    // UpdateDt, and it is written only after the download completes.
                    _dataFactory?.UpdateAvatarInfoTryon(
                        vrcId, 
                        nodex["RelationId"].Value, 
                        this.ServiceId, 
                        filename, 
                        clothesId,
                        motionId,
                        nodex["UpdateDt"].Value);
                }
                else if (statusString == "Pending")
                {
                    result.Status = StatusCode.Pending;
                    result.StatusDetail = (nodex["Detail"]);
                }
                else if (statusString == "Ready")
                {
                    result.Status = StatusCode.Ready;
                    result.StatusDetail = (nodex["Detail"]);
                }
                else if (statusString == "Failed")
                {
                    result.Status = StatusCode.Failed;
                    result.StatusDetail = (nodex["Detail"]);
                }
                else if (statusString == "NotFound")
                {
                    result.Status = StatusCode.NotFound;
                    result.StatusDetail = (nodex["Detail"]);
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, result);
            }
            
            return result;
        }
        
        /// <summary>
        /// Decrypts a try-on .vrc file by the same steps as GetContents: the same getseedkey
        /// endpoint with the file's MD5, and the same section matching. The only difference is that
        /// the body is built as a SimpleJSON object.
        /// </summary>
        public Response GetContentsTryonClothes(string vrcId, string password,
            string vrcFileName, string relationId)
        {
            var result = new Response();
            try
            {
                result.Status = StatusCode.OK;
                result.Error = "";
                if (string.IsNullOrEmpty(vrcId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCID_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(password))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "PASSWORD_NOT_VALID";
                    return result;
                }
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "SDK_NOT_INITIALIZE";
                    return result;
                }
                if (string.IsNullOrEmpty(vrcFileName))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCFILENAME_IS_NULL";
                    return result;
                }
                if (string.IsNullOrEmpty(relationId))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "RELATIONID_IS_NULL";
                    return result;
                }

                var path = Path.Combine(this._Config.LocalStorage, vrcFileName);
                if (!File.Exists(path))
                {
                    result.Status = StatusCode.ParameterError;
                    result.Error = "VRCFILE_NOT_EXISTS";
                    return result;
                }
                byte[] buffer = File.ReadAllBytes(path);
                
                // The MD5 of the local bytes goes out as FileMd5, as in GetContents.
                var md5Value = Utils.GetMD5(buffer);

                WebRequest reqx = WebRequest.Create(this.URL_ROOT + URL_GET_SEEDKEY);
                reqx.Headers.Add("x-api-key", this._ApiKey);
                reqx.Method = "POST";
                reqx.ContentType = "application/json";

                var jsonDoc = JSON.Parse("{}");

                jsonDoc["VrcId"] = vrcId;
                jsonDoc["Password"] = password;
                jsonDoc["RelationId"] = relationId;
                jsonDoc["FileMd5"] = md5Value;

                string jsonx = jsonDoc.ToString();

                string retx = "";
                using (StreamWriter sw = new StreamWriter(reqx.GetRequestStream()))
                    sw.Write(jsonx);
                using (WebResponse resx = reqx.GetResponse())
                using (Stream stmx = resx.GetResponseStream())
                    retx = new StreamReader(stmx, Encoding.UTF8).ReadToEnd().ToString();
                JSONNode nodex = JSON.Parse(retx);
                // The SeedKey is used without checking the reply's Status, as in the other content
                // methods.
                string seedKey = nodex["SeedKey"].Value;

                // From here the section handling is identical to GetContents. Entries with
                // unmatched types or names are skipped, and duplicates keep the last one read.
                VrcFile file = VrcFile.GetRootAsVrcFile(new ByteBuffer(buffer));

                if (file.ThreeDDataLength > 0)
                {
                    for (int i = 0; i < file.ThreeDDataLength; i++)
                    {
                        if (file.ThreeDData(i).Value.Type == "fbx")
                        {
                            result.DataInfo.FbxData = Utils.Decrypt(file.ThreeDData(i).Value.GetDataArray(), seedKey);
                        }
                        else if (file.ThreeDData(i).Value.Type == "vrm")
                        {
                            result.DataInfo.VrmData = Utils.Decrypt(file.ThreeDData(i).Value.GetDataArray(), seedKey);
                        }
                    }
                }
                if (file.TextureDataLength > 0)
                {
                    for (int i = 0; i < file.TextureDataLength; i++)
                    {
                        if (file.TextureData(i).Value.Name == "hair")
                        {
                            result.DataInfo.HairTexture.Ext = file.TextureData(i).Value.Type;
                            result.DataInfo.HairTexture.Data = Utils.Decrypt(file.TextureData(i).Value.GetDataArray(), seedKey);
                        }
                        else if (file.TextureData(i).Value.Name == "head")
                        {
                            result.DataInfo.HeadTexture.Ext = file.TextureData(i).Value.Type;
                            result.DataInfo.HeadTexture.Data = Utils.Decrypt(file.TextureData(i).Value.GetDataArray(), seedKey);
                        }
                        else if (file.TextureData(i).Value.Name == "body")
                        {
                            result.DataInfo.BodyTexture.Ext = file.TextureData(i).Value.Type;
                            result.DataInfo.BodyTexture.Data = Utils.Decrypt(file.TextureData(i).Value.GetDataArray(), seedKey);
                        }
                        else if (file.TextureData(i).Value.Name == "cloth")
                        {
                            result.DataInfo.ClothTexture.Ext = file.TextureData(i).Value.Type;
                            result.DataInfo.ClothTexture.Data = Utils.Decrypt(file.TextureData(i).Value.GetDataArray(), seedKey);
                        }
                    }
                }
                if (file.MapDataLength > 0)
                {
                    for (int i = 0; i < file.MapDataLength; i++)
                    {
                        if (file.MapData(i).Value.Name == "ClothesNormalMap")
                        {
                            result.DataInfo.ClothesNormalMap.Ext = file.MapData(i).Value.Type;
                            result.DataInfo.ClothesNormalMap.Data = Utils.Decrypt(file.MapData(i).Value.GetDataArray(), seedKey);
                        }
                        else if (file.MapData(i).Value.Name == "ClothesSpecularMap")
                        {
                            result.DataInfo.ClothesSpecularMap.Ext = file.MapData(i).Value.Type;
                            result.DataInfo.ClothesSpecularMap.Data = Utils.Decrypt(file.MapData(i).Value.GetDataArray(), seedKey);
                        }
                    }
                }
                if (file.InputDataLength > 0)
                {
                    for (int i = 0; i < file.InputDataLength; i++)
                    {
                        if (file.InputData(i).Value.Name == "FaceImage")
                        {
                            result.DataInfo.FaceImage.Ext = file.InputData(i).Value.Type;
                            result.DataInfo.FaceImage.Data = Utils.Decrypt(file.InputData(i).Value.GetDataArray(), seedKey);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // As elsewhere, sections decrypted before a failure remain in DataInfo when
                // HandleException receives the result.
                Utils.HandleException(e, result);
            }
            return result;
        }

    }
}
