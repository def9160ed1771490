/*
 * Client for an online avatar service. Each public method checks its arguments in a fixed order
 * and, on the first bad one, returns a Response with ParameterError and an error code. It then
 * POSTs JSON metadata with the x-api-key header to URL_ROOT plus an endpoint path, and reads one
 * or two upload URLs and a RelationId from the JSON reply. Next it PUTs raw bytes to each URL and,
 * after a successful upload, records the avatar through _dataFactory when one is set. The one
 * piece of state shared by all methods is _ApiKey, so Initialize must run with a non-empty
 * OnlineApiKey first; any exception ends up in the returned Response instead of escaping.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Globalization;
using SimpleJSON;
using Vrc.Platform.Data.Model;
using Vrc.Platform.Common;

namespace Vrc.Platform.Common
{
    /// <summary>
    /// URL_ROOT, the endpoint path constants, _ApiKey and _dataFactory are not declared in this
    /// class and come from BaseClient; within this class only Initialize writes _ApiKey, and every
    /// other member only reads these values.
    /// </summary>
    public class OnlineBaseClient : BaseClient
    {
		public override string Category { get { throw new NotImplementedException(); } }
		/// <summary>
		/// The same literal "ONLINE" is passed as the source argument in every PutAvatarInfo call
		/// below.
		/// </summary>
		public override string ServiceId { get { return "ONLINE"; } }
		public override string APIVer { get { throw new NotImplementedException(); } }

		/// <summary>
		/// Runs the base setup first, then copies cfg.OnlineApiKey into _ApiKey; until this has run
		/// with a non-empty key, each request method returns SDK_NOT_INITIALIZE before any network
		/// traffic.
		/// </summary>
		public override void Initialize(SDKConfig cfg)
		{
			base.Initialize(cfg);

			// A null or empty OnlineApiKey is stored as it is and is only caught later, by the
			// first check in each request method.
			this._ApiKey = cfg.OnlineApiKey;
		}


		/// <summary>
		/// Creates a head avatar from one image file in three steps: validate, POST the metadata to
		/// get an upload URL and a RelationId, then PUT the file to that URL. Status stays OK only
		/// if every step succeeds. RelationId is filled in as soon as the POST reply is parsed, so
		/// it can be set even when the upload later fails. The hair value defaults to H0 and is
		/// sent without any check.
		/// </summary>
		public Response CreateAvatarHead(string imagePath, string vrcId, string gender, string clothes, string body, string hair = "H0")
        {
            Response respFinal = new Response();

            try
            {
                // Status starts as OK and each failure below overwrites Status and Error before
                // returning, so the first failing check decides the single error code the caller
                // sees.
                respFinal.Status = StatusCode.OK;
                respFinal.Error = "";
                #region Param Check
                // The checks run in order: key, vrcId, gender, clothes, body, then image. A call
                // with both an empty vrcId and a missing file reports only VRCID_IS_NULL.
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "SDK_NOT_INITIALIZE";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "VRCID_IS_NULL";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(gender))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "GENDER_IS_NULL";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(clothes))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "CLOTHES_IS_NULL";
                    return respFinal;
                }
                // body must be exactly one of the letters S, M, L or R. The IsNullOrEmpty test has
                // to come first, because "SMLR".IndexOf("") returns 0 and an empty body would
                // otherwise pass. For example, "M" gives index 1 and passes, while "SM" fails on
                // length even though it occurs in the string.
                if (string.IsNullOrEmpty(body) || body.Length > 1 || "SMLR".IndexOf(body) == -1)
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "BODY_NOT_VALID";
                    return respFinal;
                }
                // File.Exists returns false for a directory path as well as for a missing file, so
                // both cases end here with the same code.
                if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "IMAGEPATH_NOT_EXISTS";
                    return respFinal;
                }
                // The extension is lowercased, so Photo.JPG and photo.jpg both map to jpg. Because
                // .jpeg is folded into jpg, ImgExt only ever carries png or jpg.
                var ext = Path.GetExtension(imagePath).ToLower();
                var imgExt = "";
                if (ext.Equals(".png"))
                    imgExt = "png";
                else if (ext.Equals(".jpg") || ext.Equals(".jpeg"))
                    imgExt = "jpg";
                else
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "IMAGE_EXT_NOT_VALID";
                    return respFinal;
                }
                #endregion

                // The key stored by Initialize travels in the x-api-key header of this metadata
                // request; the later PUT to the returned URL carries no such header.
                WebRequest request = WebRequest.Create(URL_ROOT + URL_CREATE_AVATAR_HEAD);
                request.Headers.Add("x-api-key", this._ApiKey);
                request.Method = "POST";
                request.ContentType = "application/json";

                // The request body is a SimpleJSON object with six string fields. SimpleJSON
                // serialises the values itself, whereas the other methods build their request text
                // by string concatenation.
                JSONNode nodeReq = JSON.Parse("{}");
                nodeReq["VrcId"] = vrcId;
                nodeReq["Gender"] = gender;
                nodeReq["Body"] = body;
                nodeReq["ImgExt"] = imgExt;
                nodeReq["Clothes"] = clothes;
                // hair is not validated; when the caller omits it, the default H0 is what the
                // server receives.
                nodeReq["Hair"] = hair;

                string strData = nodeReq.ToString();

                string json = "";
                // Disposing the writer closes the request stream, which completes the body. This
                // has to happen before GetResponse is called.
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(strData);
                }
                // For HTTP error statuses GetResponse throws WebException, so a rejected POST goes
                // straight to the catch block and does not reach the parsing below.
                using (var response = request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        json = new StreamReader(stream, Encoding.UTF8).ReadToEnd().ToString();
                    }
                }
                // The reply is expected to be a JSON object whose Url field is the PUT target and
                // whose RelationId is returned to the caller and stored with the avatar info.
                JSONNode nodeCreate = JSON.Parse(json);
                string urlUpload = nodeCreate["Url"].Value;
                // RelationId is copied before the upload starts, so the caller receives it whether
                // or not the upload succeeds.
                respFinal.RelationId = nodeCreate["RelationId"].Value;

                // The image file is opened read-only and held open for the whole upload, then
                // closed when the using block ends.
                using (FileStream fs = new FileStream(imagePath, FileMode.Open, FileAccess.Read))
                {
                    HttpWebRequest uploadFileRequest = (HttpWebRequest)WebRequest.Create(urlUpload);
                    // ContentLength is fixed to the file size and write buffering is switched off,
                    // so bytes go out as they are written instead of being collected in memory
                    // first. The total written must equal this length.
                    uploadFileRequest.ContentLength = fs.Length;
                    uploadFileRequest.AllowWriteStreamBuffering = false;
                    uploadFileRequest.Method = "PUT";

                    using (Stream stream = uploadFileRequest.GetRequestStream())
                    {
                        // The copy uses a 1,048,576-byte buffer; a 2.5 MiB file typically takes
                        // reads of 1 MiB, 1 MiB and 0.5 MiB, and the loop stops when Read returns
                        // 0.
                        byte[] buffer = new byte[1 * 1024 * 1024];
                        int readedLen = 0;
                        while ((readedLen = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            stream.Write(buffer, 0, readedLen);
                        }
                    }
                    using (HttpWebResponse response = (HttpWebResponse)uploadFileRequest.GetResponse())
                    {
                        // Status codes 200, 201 and 204 count as success. Error statuses already
                        // raise WebException inside GetResponse, so the else branch handles
                        // non-error statuses outside these three, such as 202.
                        if(response.StatusCode == HttpStatusCode.OK ||
						   response.StatusCode == HttpStatusCode.Created ||
						   response.StatusCode == HttpStatusCode.NoContent)
                        {
                            // The avatar is recorded only after the upload succeeds. The
                            // null-conditional call skips this step when _dataFactory is not set,
                            // and the caller's body letter is stored as given.
                            _dataFactory?.PutAvatarInfo(vrcId, gender, clothes, body, nodeCreate["RelationId"].Value, "ONLINE", "");
						}
                        else
                        {
                            // This early return leaves the RelationId from the POST reply in the
                            // response next to the UPLOAD_IMAGE_FAILED code.
                            respFinal.Status = StatusCode.WebException;
                            respFinal.Error = "UPLOAD_IMAGE_FAILED";
                            return respFinal;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the checks, the network calls, file access or JSON handling
                // is passed together with the response to Utils.HandleException, and that same
                // response object is then returned.
                Utils.HandleException(ex, respFinal);
            }

            return respFinal;
        }

        /// <summary>
        /// Follows the same flow as the file-path overload, but the image bytes come from memory
        /// and the format comes from ext. ext is matched without a leading dot, against png, jpg or
        /// jpeg in any case, so passing ".png" fails with IMAGE_EXT_NOT_VALID.
        /// </summary>
        public Response CreateAvatarHead(byte[] imageData, string vrcId, string gender, string clothes, string body, string ext = "jpg", string hair = "H0")
        {
            Response respFinal = new Response();

            try
            {
                respFinal.Status = StatusCode.OK;
                respFinal.Error = "";
                #region Param Check
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "SDK_NOT_INITIALIZE";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "VRCID_IS_NULL";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(gender))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "GENDER_IS_NULL";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(clothes))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "CLOTHES_IS_NULL";
                    return respFinal;
                }
                // This is the same single-letter S/M/L/R rule as the file-path overload, with the
                // empty check again placed before IndexOf.
                if (string.IsNullOrEmpty(body) || body.Length > 1 || "SMLR".IndexOf(body) == -1)
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "BODY_NOT_VALID";
                    return respFinal;
                }
                // An empty array is rejected as well as null, so a zero-length PUT is never sent.
                if (imageData == null || imageData.Length == 0)
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "IMAGEDATA_NOT_EXISTS";
                    return respFinal;
                }
                var imgExt = "";
                // ext is lowercased without a null check. A null ext therefore throws
                // NullReferenceException here, and the catch block returns that as the response.
                if (ext.ToLower().Equals("png"))
                    imgExt = "png";
                else if (ext.ToLower().Equals("jpg") || ext.ToLower().Equals("jpeg"))
                    imgExt = "jpg";
                else
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "IMAGE_EXT_NOT_VALID";
                    return respFinal;
                }
                #endregion

                // From here on the request, parsing and recording match the file-path overload;
                // only the source of the uploaded bytes differs.
                WebRequest request = WebRequest.Create(URL_ROOT + URL_CREATE_AVATAR_HEAD);
                request.Headers.Add("x-api-key", this._ApiKey);
                request.Method = "POST";
                request.ContentType = "application/json";

                JSONNode nodeReq = JSON.Parse("{}");
                nodeReq["VrcId"] = vrcId;
                nodeReq["Gender"] = gender;
                nodeReq["Body"] = body;
                nodeReq["ImgExt"] = imgExt;
                nodeReq["Clothes"] = clothes;
                nodeReq["Hair"] = hair;

                string strData = nodeReq.ToString();

                string json = "";
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(strData);
                }
                using (var response = request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        json = new StreamReader(stream, Encoding.UTF8).ReadToEnd().ToString();
                    }
                }
                JSONNode nodeCreate = JSON.Parse(json);
                string urlUpload = nodeCreate["Url"].Value;
                respFinal.RelationId = nodeCreate["RelationId"].Value;

                // The array is wrapped in a MemoryStream so the same chunked copy loop can be
                // used, and ContentLength equals imageData.Length.
                using (MemoryStream fs = new MemoryStream(imageData))
                {
                    HttpWebRequest uploadFileRequest = WebRequest.Create(urlUpload) as HttpWebRequest;
                    uploadFileRequest.ContentLength = fs.Length;
                    uploadFileRequest.AllowWriteStreamBuffering = false;
                    uploadFileRequest.Method = "PUT";

                    using (Stream stream = uploadFileRequest.GetRequestStream())
                    {
                        byte[] buffer = new byte[1 * 1024 * 1024];
                        int readedLen = 0;
                        while ((readedLen = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            stream.Write(buffer, 0, readedLen);
                        }
                    }
                    // A success status here triggers the same PutAvatarInfo call as the file-path
                    // overload, with the caller's body letter.
                    using (HttpWebResponse response = (HttpWebResponse)uploadFileRequest.GetResponse())
                    {
						if(response.StatusCode == HttpStatusCode.OK ||
						   response.StatusCode == HttpStatusCode.Created ||
						   response.StatusCode == HttpStatusCode.NoContent)
                        {
                            _dataFactory?.PutAvatarInfo(vrcId, gender, clothes, body, nodeCreate["RelationId"].Value, "ONLINE", "");
                        }
                        else
                        {
                            // On a non-success status RelationId is still set, and the code is
                            // UPLOAD_IMAGE_FAILED, the same as in the file-path overload.
                            respFinal.Status = StatusCode.WebException;
                            respFinal.Error = "UPLOAD_IMAGE_FAILED";
                            return respFinal;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, respFinal);
            }

            return respFinal;
        }

        /// <summary>
        /// Creates a body avatar linked to an existing avatar, relationIdOrg, from exactly eight
        /// image files. The images are combined into one buffer and sent with a single PUT. The
        /// RelationId from the server is returned to the caller, and the body is always recorded as
        /// the fixed letter R.
        /// </summary>
        public Response CreateAvatarBody(string[] imagePath, string vrcId, string relationIdOrg, string gender, string clothes, int height = 100)
        {
            Response respFinal = new Response();

            try
            {
                respFinal.Status = StatusCode.OK;
                respFinal.Error = "";
                #region Param Check
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "SDK_NOT_INITIALIZE";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "VRCID_IS_NULL";
                    return respFinal;
                }
                // relationIdOrg is checked only for being non-empty; whether it refers to a known
                // avatar is left to the server.
                if (string.IsNullOrEmpty(relationIdOrg))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "RELATIONID_IS_NULL";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(gender))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "GENDER_IS_NULL";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(clothes))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "CLOTHES_IS_NULL";
                    return respFinal;
                }
                // height must lie between 90 and 220 inclusive. It is later sent divided by 100,
                // so 175 becomes "1.75".
                if (height < 90 || height > 220)
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "HEIGHT_NOT_VALID";
                    return respFinal;
                }
                // Exactly eight paths are required; seven or nine fail here before any file is
                // touched.
                if (imagePath == null || imagePath .Length != 8)
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "IMAGEPATH_NOT_VALID";
                    return respFinal;
                }
                // Each path is checked in array order for existence, extension and size, and the
                // first bad one ends the call. A null entry makes File.Exists return false, so it
                // is reported as IMAGE_NOT_EXISTS.
                foreach(var p in imagePath)
                {
                    if(!File.Exists(p))
                    {
                        respFinal.Status = StatusCode.ParameterError;
                        respFinal.Error = "IMAGE_NOT_EXISTS";
                        return respFinal;
                    }
                    FileInfo fi = new FileInfo(p);
                    var ext2 = fi.Extension;
                    // Only .jpg, .jpeg and .png are accepted, compared in lowercase; a file with
                    // no extension has Extension "" and fails here.
                    if (!ext2.ToLower().Equals(".jpg") && !ext2.ToLower().Equals(".jpeg") && !ext2.ToLower().Equals(".png"))
                    {
                        respFinal.Status = StatusCode.ParameterError;
                        respFinal.Error = "IMAGE_NOT_SUPPORT";
                        return respFinal;
                    }
                    // This uses integer division, so the size is floored to whole MiB before the
                    // comparison. A file of 11,534,335 bytes floors to 10 and passes, while
                    // 11,534,336 bytes gives 11 and is rejected.
                    if (fi.Length / 1024 / 1024 > 10)
                    {
                        respFinal.Status = StatusCode.ParameterError;
                        respFinal.Error = "IMAGE_TOO_LARGE";
                        return respFinal;
                    }
                }
                #endregion

                // Only metadata goes to URL_CREATE_AVATAR_BODY; the images themselves travel in
                // the later PUT.
                WebRequest request = WebRequest.Create(URL_ROOT + URL_CREATE_AVATAR_BODY);
                request.Headers.Add("x-api-key", this._ApiKey);
                request.Method = "POST";
                request.ContentType = "application/json";

                // The JSON is assembled by concatenation, with Height as a quoted string rather
                // than a number. InvariantCulture keeps a dot as the decimal separator, so 175
                // gives "1.75" even under a culture that writes 1,75, and 100 gives "1".
                var strData = "{\"VrcId\":\"" + vrcId + "\",\"RelationIdOrg\":\"" + relationIdOrg +
                    "\",\"Gender\":\"" + gender + "\",\"Height\":\"" + ((double)height/100).ToString(CultureInfo.InvariantCulture) + "\",\"Clothes\":\"" + clothes + "\"}";

                string json = "";
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(strData);
                }
                using (var response = request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        json = new StreamReader(stream, Encoding.UTF8).ReadToEnd().ToString();
                    }
                }
                JSONNode nodeCreate = JSON.Parse(json);
                string urlUpload = nodeCreate["Url"].Value;
                respFinal.RelationId = nodeCreate["RelationId"].Value;

                // The eight images go up as the one buffer that Utils.CreateZipBuffer builds from
                // the paths, so the whole buffer is in memory before the upload starts.
                using (MemoryStream fs = new MemoryStream(Utils.CreateZipBuffer(imagePath)))
                {
                    HttpWebRequest uploadFileRequest = WebRequest.Create(urlUpload) as HttpWebRequest;
                    // ContentLength is taken from the built buffer, not from the sum of the eight
                    // file sizes.
                    uploadFileRequest.ContentLength = fs.Length;
                    uploadFileRequest.AllowWriteStreamBuffering = false;
                    uploadFileRequest.Method = "PUT";

                    using (Stream stream = uploadFileRequest.GetRequestStream())
                    {
                        byte[] buffer = new byte[1 * 1024 * 1024];
                        int readedLen = 0;
                        while ((readedLen = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            stream.Write(buffer, 0, readedLen);
                        }
                    }
                    using (HttpWebResponse response = (HttpWebResponse)uploadFileRequest.GetResponse())
                    {
						if(response.StatusCode == HttpStatusCode.OK ||
						   response.StatusCode == HttpStatusCode.Created ||
						   response.StatusCode == HttpStatusCode.NoContent)
                        {
                            // The body is recorded as the fixed letter R, since this method takes
                            // no body argument.
                            _dataFactory?.PutAvatarInfo(vrcId, gender, clothes, "R", nodeCreate["RelationId"].Value, "ONLINE", "");
                        }
                        else
                        {
                            // This step reports UPLOAD_BODY_IMAGE_FAILED, while the zip-path
                            // overload reports UPLOAD_IMAGE_FAILED for the same step.
                            respFinal.Status = StatusCode.WebException;
                            respFinal.Error = "UPLOAD_BODY_IMAGE_FAILED";
                            return respFinal;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from CreateZipBuffer also land here, because the buffer is built
                // inside the try block.
                Utils.HandleException(ex, respFinal);
            }

            return respFinal;
        }

        /// <summary>
        /// Does the same as the eight-image overload, but takes an existing .zip file and streams
        /// it from disk. Only the file's existence and extension are checked; its contents are not
        /// inspected here.
        /// </summary>
        public Response CreateAvatarBody(string imageZipPath, string vrcId, string relationIdOrg, string gender, string clothes, int height = 100)
        {
            Response respFinal = new Response();

            try
            {
                respFinal.Status = StatusCode.OK;
                respFinal.Error = "";
                #region Param Check
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "SDK_NOT_INITIALIZE";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "VRCID_IS_NULL";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(relationIdOrg))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "RELATIONID_IS_NULL";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(gender))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "GENDER_IS_NULL";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(clothes))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "CLOTHES_IS_NULL";
                    return respFinal;
                }
                // The height rules match the eight-image overload: 90 to 220 inclusive, sent as
                // height divided by 100.
                if (height < 90 || height > 220)
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "HEIGHT_NOT_VALID";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(imageZipPath) || !File.Exists(imageZipPath))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "IMAGEPATH_NOT_EXISTS";
                    return respFinal;
                }
                // Path.GetExtension returns the last extension with its dot, so "shots.ZIP" passes
                // and "shots.zip.bak" fails.
                if (!".zip".Equals(Path.GetExtension(imageZipPath).ToLower()))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "IMAGE_ZIP_NOT_VALID";
                    return respFinal;
                }
                #endregion

                WebRequest request = WebRequest.Create(URL_ROOT + URL_CREATE_AVATAR_BODY);
                request.Headers.Add("x-api-key", this._ApiKey);
                request.Method = "POST";
                request.ContentType = "application/json";

                // The metadata request is identical to the eight-image overload, so the server
                // receives no indication of which overload produced the upload.
                var strData = "{\"VrcId\":\"" + vrcId + "\",\"RelationIdOrg\":\"" + relationIdOrg +
                    "\",\"Gender\":\"" + gender + "\",\"Height\":\"" + ((double)height / 100).ToString(CultureInfo.InvariantCulture) + "\",\"Clothes\":\"" + clothes + "\"}";

                string json = "";
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(strData);
                }
                using (var response = request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        json = new StreamReader(stream, Encoding.UTF8).ReadToEnd().ToString();
                    }
                }
                JSONNode nodeCreate = JSON.Parse(json);
                string urlUpload = nodeCreate["Url"].Value;
                respFinal.RelationId = nodeCreate["RelationId"].Value;

                // The zip is streamed directly from disk in 1 MiB chunks, so no full in-memory
                // copy is built, unlike the array overload.
                using (FileStream fs = new FileStream(imageZipPath, FileMode.Open, FileAccess.Read))
                {
                    HttpWebRequest uploadFileRequest = WebRequest.Create(urlUpload) as HttpWebRequest;
                    uploadFileRequest.ContentLength = fs.Length;
                    uploadFileRequest.AllowWriteStreamBuffering = false;
                    uploadFileRequest.Method = "PUT";

                    using (Stream stream = uploadFileRequest.GetRequestStream())
                    {
                        byte[] buffer = new byte[1 * 1024 * 1024];
                        int readedLen = 0;
                        while ((readedLen = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            stream.Write(buffer, 0, readedLen);
                        }
                    }
                    using (HttpWebResponse response = (HttpWebResponse)uploadFileRequest.GetResponse())
                    {
						if(response.StatusCode == HttpStatusCode.OK ||
						   response.StatusCode == HttpStatusCode.Created ||
						   response.StatusCode == HttpStatusCode.NoContent)
                        {
                            // The body is again recorded as R, using the RelationId returned by
                            // the POST.
                            _dataFactory?.PutAvatarInfo(vrcId, gender, clothes, "R", nodeCreate["RelationId"].Value, "ONLINE", "");
                        }
                        else
                        {
                            respFinal.Status = StatusCode.WebException;
                            respFinal.Error = "UPLOAD_IMAGE_FAILED";
                            return respFinal;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, respFinal);
            }

            return respFinal;
        }

        /// <summary>
        /// Creates a full-body avatar from one face image plus eight body images, with no existing
        /// relation id. One POST returns two upload URLs, FaceUrl and BodyUrl. The body buffer is
        /// uploaded first, then the face file, and a failed body upload returns before the face
        /// upload is tried. After both succeed, the avatar info has been recorded twice with the
        /// same RelationId, once after each upload.
        /// </summary>
        public Response CreateAvatarFullBody(string faceImagePath, string[] bodyImagePath, string vrcId, string gender, string clothes, int height = 100)
        {
            Response respFinal = new Response();

            try
            {
                respFinal.Status = StatusCode.OK;
                respFinal.Error = "";
                #region Param Check
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "SDK_NOT_INITIALIZE";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "VRCID_IS_NULL";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(gender))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "GENDER_IS_NULL";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(clothes))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "CLOTHES_IS_NULL";
                    return respFinal;
                }
                // The range here is 30 to 300 inclusive, wider than the 90 to 220 of
                // CreateAvatarBody; 300 is sent as "3" and 30 as "0.3".
                if (height < 30 || height > 300)
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "HEIGHT_NOT_VALID";
                    return respFinal;
                }
                // The face file is checked for existence here, but its extension is checked only
                // after all eight body images pass.
                if (string.IsNullOrEmpty(faceImagePath) || !File.Exists(faceImagePath))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "FACE_IMAGEPATH_NOT_EXISTS";
                    return respFinal;
                }
                // The body-image rules match CreateAvatarBody (eight entries, jpg/jpeg/png, size
                // floored to whole MiB at most 10), but the error codes carry a BODY_ prefix.
                if (bodyImagePath == null || bodyImagePath.Length != 8)
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "BODY_IMAGEPATH_NOT_VALID";
                    return respFinal;
                }
                foreach (var p in bodyImagePath)
                {
                    if (!File.Exists(p))
                    {
                        respFinal.Status = StatusCode.ParameterError;
                        respFinal.Error = "BODY_IMAGE_NOT_EXISTS";
                        return respFinal;
                    }
                    FileInfo fi = new FileInfo(p);
                    var ext2 = fi.Extension;
                    if (!ext2.ToLower().Equals(".jpg") && !ext2.ToLower().Equals(".jpeg") && !ext2.ToLower().Equals(".png"))
                    {
                        respFinal.Status = StatusCode.ParameterError;
                        respFinal.Error = "BODY_IMAGE_NOT_SUPPORT";
                        return respFinal;
                    }
                    if (fi.Length / 1024 / 1024 > 10)
                    {
                        respFinal.Status = StatusCode.ParameterError;
                        respFinal.Error = "BODY_IMAGE_TOO_LARGE";
                        return respFinal;
                    }
                }

                // The face extension is the last check, so a bad face extension is reported only
                // when every body image is acceptable.
                var ext = Path.GetExtension(faceImagePath).ToLower();
                var imgExt = "";
                if (ext.Equals(".png"))
                    imgExt = "png";
                else if (ext.Equals(".jpg") || ext.Equals(".jpeg"))
                    imgExt = "jpg";
                else
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "FACE_IMAGE_EXT_NOT_VALID";
                    return respFinal;
                }
                #endregion

                WebRequest request = WebRequest.Create(URL_ROOT + URL_CREATE_AVATAR_FULLBODY);
                request.Headers.Add("x-api-key", this._ApiKey);
                request.Method = "POST";
                request.ContentType = "application/json";

                // Unlike CreateAvatarBody, no RelationIdOrg is sent, and ImgExt describes only the
                // face image, not the body images.
                var strData = "{\"VrcId\":\"" + vrcId + "\"" +
                    ",\"Gender\":\"" + gender + "\",\"Height\":\"" + ((double)height / 100).ToString(CultureInfo.InvariantCulture) + "\",\"Clothes\":\"" + clothes + "\"" +
                    ",\"ImgExt\":\"" + imgExt + "\"}";

                string json = "";
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(strData);
                }
                using (var response = request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        json = new StreamReader(stream, Encoding.UTF8).ReadToEnd().ToString();
                    }
                }
                JSONNode nodeCreate = JSON.Parse(json);
                // The reply carries separate URLs for the face and body uploads, plus one
                // RelationId shared by both.
                string urlFaceUpload = nodeCreate["FaceUrl"].Value;
                string urlBodyUpload = nodeCreate["BodyUrl"].Value;
                respFinal.RelationId = nodeCreate["RelationId"].Value;

                // The body images go first, as the single buffer built by Utils.CreateZipBuffer
                // and sent to BodyUrl.
                using (MemoryStream fs = new MemoryStream(Utils.CreateZipBuffer(bodyImagePath)))
                {
                    HttpWebRequest uploadFileRequest = WebRequest.Create(urlBodyUpload) as HttpWebRequest;
                    uploadFileRequest.ContentLength = fs.Length;
                    uploadFileRequest.AllowWriteStreamBuffering = false;
                    uploadFileRequest.Method = "PUT";

                    using (Stream stream = uploadFileRequest.GetRequestStream())
                    {
                        byte[] buffer = new byte[1 * 1024 * 1024];
                        int readedLen = 0;
                        while ((readedLen = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            stream.Write(buffer, 0, readedLen);
                        }
                    }
                    using (HttpWebResponse response = (HttpWebResponse)uploadFileRequest.GetResponse())
                    {
						if(response.StatusCode == HttpStatusCode.OK ||
						   response.StatusCode == HttpStatusCode.Created ||
						   response.StatusCode == HttpStatusCode.NoContent)
                        {
                            // This record is written as soon as the body upload succeeds, before
                            // the face upload. If the face upload then fails, the record remains
                            // while the response reports UPLOAD_FACE_IMAGE_FAILED.
                            _dataFactory?.PutAvatarInfo(vrcId, gender, clothes, "R", nodeCreate["RelationId"].Value, "ONLINE", "");
                        }
                        else
                        {
                            respFinal.Status = StatusCode.WebException;
                            respFinal.Error = "UPLOAD_BODY_IMAGE_FAILED";
                            return respFinal;
                        }
                    }
                }

                // The face image is streamed from disk to FaceUrl only after the body upload has
                // returned a success status.
                using (FileStream fs = new FileStream(faceImagePath, FileMode.Open, FileAccess.Read))
                {
                    HttpWebRequest uploadFileRequest = WebRequest.Create(urlFaceUpload) as HttpWebRequest;
                    uploadFileRequest.ContentLength = fs.Length;
                    uploadFileRequest.AllowWriteStreamBuffering = false;
                    uploadFileRequest.Method = "PUT";

                    using (Stream stream = uploadFileRequest.GetRequestStream())
                    {
                        byte[] buffer = new byte[1 * 1024 * 1024];
                        int readedLen = 0;
                        while ((readedLen = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            stream.Write(buffer, 0, readedLen);
                        }
                    }
                    using (HttpWebResponse response = (HttpWebResponse)uploadFileRequest.GetResponse())
                    {
						if(response.StatusCode == HttpStatusCode.OK ||
						   response.StatusCode == HttpStatusCode.Created ||
						   response.StatusCode == HttpStatusCode.NoContent)
                        {
                            // This second record uses respFinal.RelationId, which holds the same
                            // value as the nodeCreate["RelationId"] used in the first record.
                            _dataFactory?.PutAvatarInfo(vrcId, gender, clothes, "R", respFinal.RelationId, "ONLINE", "");
                        }
                        else
                        {
                            respFinal.Status = StatusCode.WebException;
                            respFinal.Error = "UPLOAD_FACE_IMAGE_FAILED";
                            return respFinal;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, respFinal);
            }

            return respFinal;
        }

        /// <summary>
        /// Follows the same body-then-face upload sequence as the eight-image overload, but the
        /// body part is an existing .zip streamed from disk. Avatar info is recorded only once,
        /// after the face upload succeeds.
        /// </summary>
        public Response CreateAvatarFullBody(string faceImagePath, string bodyImageZipPath, string vrcId, string gender, string clothes, int height = 100)
        {
            Response respFinal = new Response();

            try
            {
                respFinal.Status = StatusCode.OK;
                respFinal.Error = "";
                #region Param Check
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "SDK_NOT_INITIALIZE";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "VRCID_IS_NULL";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(gender))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "GENDER_IS_NULL";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(clothes))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "CLOTHES_IS_NULL";
                    return respFinal;
                }
                if (height < 30 || height > 300)
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "HEIGHT_NOT_VALID";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(faceImagePath) || !File.Exists(faceImagePath))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "FACE_IMAGEPATH_NOT_EXISTS";
                    return respFinal;
                }
                // The zip is checked for existence before its extension, so a missing "x.zip"
                // reports BODY_IMAGEPATH_NOT_EXISTS rather than BODY_IMAGE_ZIP_NOT_VALID.
                if (string.IsNullOrEmpty(bodyImageZipPath) || !File.Exists(bodyImageZipPath))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "BODY_IMAGEPATH_NOT_EXISTS";
                    return respFinal;
                }
                if (!".zip".Equals(Path.GetExtension(bodyImageZipPath).ToLower()))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "BODY_IMAGE_ZIP_NOT_VALID";
                    return respFinal;
                }

                var ext = Path.GetExtension(faceImagePath).ToLower();
                var imgExt = "";
                if (ext.Equals(".png"))
                    imgExt = "png";
                else if (ext.Equals(".jpg") || ext.Equals(".jpeg"))
                    imgExt = "jpg";
                else
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "FACE_IMAGE_EXT_NOT_VALID";
                    return respFinal;
                }
                #endregion

                WebRequest request = WebRequest.Create(URL_ROOT + URL_CREATE_AVATAR_FULLBODY);
                request.Headers.Add("x-api-key", this._ApiKey);
                request.Method = "POST";
                request.ContentType = "application/json";

                // The request text matches the eight-image overload exactly, and the same endpoint
                // is used.
                var strData = "{\"VrcId\":\"" + vrcId + "\"" +
                    ",\"Gender\":\"" + gender + "\",\"Height\":\"" + ((double)height / 100).ToString(CultureInfo.InvariantCulture) + "\",\"Clothes\":\"" + clothes + "\"" +
                    ",\"ImgExt\":\"" + imgExt + "\"}";

                string json = "";
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(strData);
                }
                using (var response = request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        json = new StreamReader(stream, Encoding.UTF8).ReadToEnd().ToString();
                    }
                }
                JSONNode nodeCreate = JSON.Parse(json);
                string urlFaceUpload = nodeCreate["FaceUrl"].Value;
                string urlBodyUpload = nodeCreate["BodyUrl"].Value;
                respFinal.RelationId = nodeCreate["RelationId"].Value;

                // The zip goes to BodyUrl first; its size is not limited here and comes straight
                // from the file length.
                using (FileStream fs = new FileStream(bodyImageZipPath, FileMode.Open, FileAccess.Read))
                {
                    HttpWebRequest uploadFileRequest = WebRequest.Create(urlBodyUpload) as HttpWebRequest;
                    uploadFileRequest.ContentLength = fs.Length;
                    uploadFileRequest.AllowWriteStreamBuffering = false;
                    uploadFileRequest.Method = "PUT";

                    using (Stream stream = uploadFileRequest.GetRequestStream())
                    {
                        byte[] buffer = new byte[1 * 1024 * 1024];
                        int readedLen = 0;
                        while ((readedLen = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            stream.Write(buffer, 0, readedLen);
                        }
                    }
                    using (HttpWebResponse response = (HttpWebResponse)uploadFileRequest.GetResponse())
                    {
						// A successful body upload only lets the method go on to the face upload;
						// nothing is recorded at this point.
						if(response.StatusCode == HttpStatusCode.OK ||
						   response.StatusCode == HttpStatusCode.Created ||
						   response.StatusCode == HttpStatusCode.NoContent)
                        {
                        }
                        else
                        {
                            respFinal.Status = StatusCode.WebException;
                            respFinal.Error = "UPLOAD_BODY_IMAGE_FAILED";
                            return respFinal;
                        }
                    }
                }

                using (FileStream fs = new FileStream(faceImagePath, FileMode.Open, FileAccess.Read))
                {
                    HttpWebRequest uploadFileRequest = WebRequest.Create(urlFaceUpload) as HttpWebRequest;
                    uploadFileRequest.ContentLength = fs.Length;
                    uploadFileRequest.AllowWriteStreamBuffering = false;
                    uploadFileRequest.Method = "PUT";

                    using (Stream stream = uploadFileRequest.GetRequestStream())
                    {
                        byte[] buffer = new byte[1 * 1024 * 1024];
                        int readedLen = 0;
                        while ((readedLen = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            stream.Write(buffer, 0, readedLen);
                        }
                    }
                    using (HttpWebResponse response = (HttpWebResponse)uploadFileRequest.GetResponse())
                    {
						if(response.StatusCode == HttpStatusCode.OK ||
						   response.StatusCode == HttpStatusCode.Created ||
						   response.StatusCode == HttpStatusCode.NoContent)
                        {
                            // This is the single record for this overload. It is written only when
                            // both uploads have succeeded, with the body as R.
                            _dataFactory?.PutAvatarInfo(vrcId, gender, clothes, "R", respFinal.RelationId, "ONLINE", "");
                        }
                        else
                        {
                            respFinal.Status = StatusCode.WebException;
                            respFinal.Error = "UPLOAD_FACE_IMAGE_FAILED";
                            return respFinal;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, respFinal);
            }

            return respFinal;
        }

        /// <summary>
        /// A variant of the full-body flow in which the body part is a .mp4 or .mov video of at
        /// most 50 MiB. It uses the same endpoint and the same body-then-face upload order, and
        /// records avatar info only after the face upload succeeds.
        /// </summary>
        public Response CreateAvatarFullBodyFromVideo(string faceImagePath, string bodyVideoPath, string vrcId, string gender, string clothes, int height = 100)
        {
            Response respFinal = new Response();

            try
            {
                respFinal.Status = StatusCode.OK;
                respFinal.Error = "";
                #region Param Check
                if (string.IsNullOrEmpty(this._ApiKey))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "SDK_NOT_INITIALIZE";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(vrcId))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "VRCID_IS_NULL";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(gender))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "GENDER_IS_NULL";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(clothes))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "CLOTHES_IS_NULL";
                    return respFinal;
                }
                if (height < 30 || height > 300)
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "HEIGHT_NOT_VALID";
                    return respFinal;
                }
                if (string.IsNullOrEmpty(faceImagePath) || !File.Exists(faceImagePath))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "FACE_IMAGEPATH_NOT_EXISTS";
                    return respFinal;
                }
                // The video is checked in order for existence, extension and size, and each
                // failure has its own BODY_VIDEO code.
                if (string.IsNullOrEmpty(bodyVideoPath) || !File.Exists(bodyVideoPath))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "BODY_VIDEO_NOT_EXISTS";
                    return respFinal;
                }
                // ext keeps its leading dot and is later sent as VideoExt, for example ".mov",
                // whereas ImgExt is sent without a dot, for example "jpg".
                var ext = Path.GetExtension(bodyVideoPath).ToLower();
                if (!".mp4".Equals(ext) && !".mov".Equals(ext))
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "BODY_VIDEO_NOT_VALID";
                    return respFinal;
                }
                FileInfo fiVideo = new FileInfo(bodyVideoPath);
                // The limit is 50 × 1024 × 1024 = 52,428,800 bytes; a file of exactly that size
                // passes because the test is strictly greater than.
                if (fiVideo.Length > 50 * 1024 * 1024)
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "BODY_VIDEO_TOO_LARGE";
                    return respFinal;
                }

                var extImage = Path.GetExtension(faceImagePath).ToLower();
                var imgExt = "";
                if (extImage.Equals(".png"))
                    imgExt = "png";
                else if (extImage.Equals(".jpg") || extImage.Equals(".jpeg"))
                    imgExt = "jpg";
                else
                {
                    respFinal.Status = StatusCode.ParameterError;
                    respFinal.Error = "FACE_IMAGE_EXT_NOT_VALID";
                    return respFinal;
                }

                #endregion

                WebRequest request = WebRequest.Create(URL_ROOT + URL_CREATE_AVATAR_FULLBODY);
                request.Headers.Add("x-api-key", this._ApiKey);
                request.Method = "POST";
                request.ContentType = "application/json";

                // This request differs from the image-based full-body requests only by the extra
                // VideoExt field.
                var strData = "{\"VrcId\":\"" + vrcId + "\"" +
                    ",\"Gender\":\"" + gender + "\",\"Height\":\"" + ((double)height / 100).ToString(CultureInfo.InvariantCulture) + "\",\"Clothes\":\"" + clothes + "\"" +
                    ",\"VideoExt\":\"" + ext +"\",\"ImgExt\":\"" + imgExt + "\"}";

                string json = "";
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(strData);
                }
                using (var response = request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        json = new StreamReader(stream, Encoding.UTF8).ReadToEnd().ToString();
                    }
                }
                JSONNode nodeCreate = JSON.Parse(json);
                string urlFaceUpload = nodeCreate["FaceUrl"].Value;
                string urlBodyUpload = nodeCreate["BodyUrl"].Value;
                respFinal.RelationId = nodeCreate["RelationId"].Value;

                // The video is streamed from disk in 1 MiB chunks, so even a 52,428,800-byte file
                // is never held fully in memory.
                using (FileStream fs = new FileStream(bodyVideoPath, FileMode.Open, FileAccess.Read))
                {
                    HttpWebRequest uploadFileRequest = WebRequest.Create(urlBodyUpload) as HttpWebRequest;
                    uploadFileRequest.ContentLength = fs.Length;
                    uploadFileRequest.AllowWriteStreamBuffering = false;
                    uploadFileRequest.Method = "PUT";

                    using (Stream stream = uploadFileRequest.GetRequestStream())
                    {
                        byte[] buffer = new byte[1 * 1024 * 1024];
                        int readedLen = 0;
                        while ((readedLen = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            stream.Write(buffer, 0, readedLen);
                        }
                    }
                    using (HttpWebResponse response = (HttpWebResponse)uploadFileRequest.GetResponse())
                    {
						if(response.StatusCode == HttpStatusCode.OK ||
						   response.StatusCode == HttpStatusCode.Created ||
						   response.StatusCode == HttpStatusCode.NoContent)
                        {
                        }
                        else
                        {
                            // The code UPLOAD_BODY_VIDEO_FAILED is returned before the face upload
                            // starts, with RelationId already set from the POST reply.
                            respFinal.Status = StatusCode.WebException;
                            respFinal.Error = "UPLOAD_BODY_VIDEO_FAILED";
                            return respFinal;
                        }
                    }
                }

                using (FileStream fs = new FileStream(faceImagePath, FileMode.Open, FileAccess.Read))
                {
                    HttpWebRequest uploadFileRequest = WebRequest.Create(urlFaceUpload) as HttpWebRequest;
                    uploadFileRequest.ContentLength = fs.Length;
                    uploadFileRequest.AllowWriteStreamBuffering = false;
                    uploadFileRequest.Method = "PUT";

                    using (Stream stream = uploadFileRequest.GetRequestStream())
                    {
                        byte[] buffer = new byte[1 * 1024 * 1024];
                        int readedLen = 0;
                        while ((readedLen = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            stream.Write(buffer, 0, readedLen);
                        }
                    }
                    using (HttpWebResponse response = (HttpWebResponse)uploadFileRequest.GetResponse())
                    {
						if(response.StatusCode == HttpStatusCode.OK ||
						   response.StatusCode == HttpStatusCode.Created ||
						   response.StatusCode == HttpStatusCode.NoContent)
                        {
                            // Avatar info is recorded with body R and the shared RelationId, only
                            // after both the video and the face uploads have succeeded.
                            _dataFactory?.PutAvatarInfo(vrcId, gender, clothes, "R", respFinal.RelationId, "ONLINE", "");
                        }
                        else
                        {
                            respFinal.Status = StatusCode.WebException;
                            respFinal.Error = "UPLOAD_FACE_IMAGE_FAILED";
                            return respFinal;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, respFinal);
            }

            return respFinal;
        }

		/// <summary>
		/// Sends a single POST for an existing avatar, relationIdOrg, with new clothes and a body
		/// letter; no file is uploaded. The RelationId in the reply is returned to the caller and
		/// recorded together with the caller's body letter.
		/// </summary>
		public Response ChangeAvatarClothes(string vrcId, string relationIdOrg, string gender, string clothes, string body)
        {
			Response rspObj = new Response();
			rspObj.Status = StatusCode.OK;
            try
			{
				rspObj.Error = "";
				#region Param Check
				if (string.IsNullOrEmpty(this._ApiKey))
				{
					rspObj.Status = StatusCode.ParameterError;
					rspObj.Error = "SDK_NOT_INITIALIZE";
					return rspObj;
				}
				if (string.IsNullOrEmpty(vrcId))
				{
					rspObj.Status = StatusCode.ParameterError;
					rspObj.Error = "VRCID_IS_NULL";
					return rspObj;
				}
				// relationIdOrg is required here just as in CreateAvatarBody; this check comes
				// after vrcId and before gender.
				if (string.IsNullOrEmpty(relationIdOrg))
				{
					rspObj.Status = StatusCode.ParameterError;
					rspObj.Error = "RELATIONID_IS_NULL";
						return rspObj;
				}
				if (string.IsNullOrEmpty(gender))
				{
					rspObj.Status = StatusCode.ParameterError;
					rspObj.Error = "GENDER_IS_NULL";
					return rspObj;
				}
				if (string.IsNullOrEmpty(clothes))
				{
					rspObj.Status = StatusCode.ParameterError;
					rspObj.Error = "CLOTHES_IS_NULL";
					return rspObj;
				}
				// This is the same single-letter S/M/L/R rule as CreateAvatarHead, with the empty
				// check again placed before IndexOf.
				if (string.IsNullOrEmpty(body) || body.Length > 1 || "SMLR".IndexOf(body)==-1)
				{
					rspObj.Status = StatusCode.ParameterError;
					rspObj.Error = "BODY_NOT_VALID";
					return rspObj;
				}
				#endregion

				WebRequest request = WebRequest.Create(URL_ROOT + URL_CHANGE_AVATAR_CLOTHES);
				request.Headers.Add("x-api-key", this._ApiKey);
				request.Method = "POST";
				request.ContentType = "application/json";

				// The JSON is built by concatenation in the order VrcId, RelationIdOrg, Gender,
				// Body, Clothes; all values are sent as strings.
				var strData = "{\"VrcId\":\"" + vrcId + "\"" +
					",\"RelationIdOrg\":\"" + relationIdOrg +
					"\",\"Gender\":\"" + gender + "\",\"Body\":\"" + body + "\",\"Clothes\":\"" + clothes + "\"}";

				string json = "";
				using (var streamWriter = new StreamWriter(request.GetRequestStream()))
				{
					streamWriter.Write(strData);
				}
				// Here the status of the POST itself decides success. Error statuses still arrive
				// as WebException in the catch block, and a non-error status outside 200, 201 and
				// 204 gives AVATAR_GENERATE_FAILED.
				using (var response = (HttpWebResponse)request.GetResponse())
				{
					if(response.StatusCode == HttpStatusCode.OK ||
					   response.StatusCode == HttpStatusCode.Created ||
					   response.StatusCode == HttpStatusCode.NoContent)
					{
						using (var stream = response.GetResponseStream())
							{
								json = new StreamReader(stream, Encoding.UTF8).ReadToEnd().ToString();
							}
						// The reply body is read only on the success path; on the failure path
						// RelationId stays unset.
						JSONNode nodeCreate = JSON.Parse(json);
						string url = nodeCreate["Url"].Value;
						rspObj.RelationId = nodeCreate["RelationId"].Value;

						// Unlike the body methods, this stores the caller's body letter rather
						// than a fixed R.
						_dataFactory?.PutAvatarInfo(vrcId, gender, clothes, body, nodeCreate["RelationId"].Value, "ONLINE", "");
					}
					else
					{
						rspObj.Status = StatusCode.WebException;
						// This branch does not return early, so control reaches the single return
						// after the catch block with this status in place.
						rspObj.Error = "AVATAR_GENERATE_FAILED";
					}
				}
			}
			catch (Exception ex)
            {
                // As in the other methods, any exception is passed with rspObj to
                // Utils.HandleException, and rspObj is then returned.
                Utils.HandleException(ex, rspObj);
            }
            return rspObj;
        }

	}
}
