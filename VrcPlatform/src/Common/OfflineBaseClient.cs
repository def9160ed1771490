/*
 * A client for the offline service that requests a QR code for a user and returns it. Initialize
 * must run first, because it loads the offline API key that CreateQrCode checks. CreateQrCode then
 * checks its inputs, posts a JSON body to the QR endpoint with the key in a header and parses the
 * reply. It copies the relation id and QR code into the Response and, when a data factory is set,
 * caches them. Failures come back inside the Response rather than being thrown.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using SimpleJSON;
using Vrc.Platform.Common;
using Vrc.Platform.Data.Model;

namespace Vrc.Platform.Common
{
    public class OfflineBaseClient : BaseClient
    {
        protected internal OfflineBaseClient():base()
        {}
        public override string Category
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public override string ServiceId
        {
            get
            {
                return Constants.SERVICEID_OFFLINE;
            }
        }

        public override string APIVer
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The base setup runs first, then _ApiKey is set to the offline key. Until this leaves a
        /// non-empty key, CreateQrCode returns SDK_NOT_INITIALIZE.
        /// </summary>
        public override void Initialize(SDKConfig cfg)
        {
            base.Initialize(cfg);

            _ApiKey = cfg.OfflineApiKey;
        }

        //
        // QrCode取得
        // input : VRCID
        // input : Password
        // output : RelationId
        // output : QrCode
        //
        public Response CreateQrCode(string vrcId, string password,string relationId = "")
        {
            Response ret = new Response();

            try
            {
                // Status starts as OK, and the checks below run in order (key, vrcId, password).
                // The first failure returns ParameterError with its code; relationId may be empty.
                ret.Status = StatusCode.OK;
                ret.Error = "";

                // Apikey
                if (string.IsNullOrEmpty(_ApiKey))
                {
                    ret.Status = StatusCode.ParameterError;
                    ret.Error = "SDK_NOT_INITIALIZE";
                    return ret;
                }

                // VRCID
                if (string.IsNullOrEmpty(vrcId))
                {
                    ret.Status = StatusCode.ParameterError;
                    ret.Error = "VRCID_IS_NULL";
                    return ret;
                }

                // パスワード
                if (string.IsNullOrEmpty(password))
                {
                    ret.Status = StatusCode.ParameterError;
                    ret.Error = "PASSWORD_IS_NULL";
                    return ret;
                }

                WebRequest request = WebRequest.Create(URL_ROOT + URL_CREATE_QRCODE);
                request.Headers.Add("x-api-key", _ApiKey);
                request.Method = "POST";
                request.ContentType = "application/json";

                // The JSON is concatenated by hand, so each value goes through EscapeJson; a
                // password such as a"b becomes a\"b and cannot end its string early.
                string strBody = "{\"VrcId\":\"" + EscapeJson(vrcId) + "\",\"Password\":\"" + EscapeJson(password) + "\",\"RelationId\":\"" + EscapeJson(relationId) + "\"}";

                string strRtn = "";

                // Disposing the writer before GetResponse flushes the body and closes the request
                // stream so the request can be sent.
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(strBody);
                }
                using (var response = request.GetResponse())
                using (Stream dataStream = response.GetResponseStream())
                    strRtn = new StreamReader(dataStream, System.Text.Encoding.UTF8).ReadToEnd().ToString();

                // Json解析
                JSONNode jsonNode = JSON.Parse(strRtn);

                ret.RelationId = jsonNode["RelationId"].Value;
                ret.OfflineQrCode = jsonNode["OfflineQrCode"].Value;

                // When _dataFactory is null the caching is skipped; otherwise the returned
                // relation id and QR code are stored under the offline service id.
                _dataFactory?.PutAvatarInfo(vrcId, "", "", "", jsonNode["RelationId"].Value, Constants.SERVICEID_OFFLINE, jsonNode["OfflineQrCode"].Value);
            }
            catch (Exception ex)
            {
                // Network, HTTP and parse errors all land here and are recorded in ret, so the
                // caller must inspect Status rather than catch.
                Utils.HandleException(ex, ret);
            }

            return ret;
        }

        private static string EscapeJson(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }

            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
