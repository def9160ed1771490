/*
 * Builds the multipart form for uploading or updating one gimmick content entry and parses the
 * server's reply. GetRequestData turns device, room and gimmick identity plus PDF, movie, web,
 * image and camera settings into named form fields. GetResponse reads the reply JSON into a
 * GimmickContentUpdateResponse. Its __dat carries the stored room id, content number, gimmick
 * name, content path and thumbnail path.
 */
using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using System;
namespace Delta.Network.Container
{
	public class GimmickContentUpdateContainer : MonoBehaviour {

		public static string URL = "/gimmick_content/upload";

		[Serializable]
		public class GimmickContentUpdateResponse : BaseResponse 
		{
			public GimmickContentData __dat;
		}

		[Serializable]
		public class GimmickContentData
		{
			public int roomId;				// ルームID
			public int contentNumber;		// コンテンツ番号
			public string gimmickName;			// ギミック名
			public string path;				// コンテンツのパス
			public string thumbnailPath;		// サムネイルのパス
		}
		

		/// <summary>
		/// JsonUtility matches JSON keys to field names exactly, so the reply must use keys such as
		/// __dat, roomId and thumbnailPath; keys it lacks leave the fields at their defaults.
		/// </summary>
		public static GimmickContentUpdateResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<GimmickContentUpdateResponse>(json);
		}

		/// <summary>
		/// Flags such as isPdfSave, isMovieLoop and isAvailableToAllUsers are ints sent unchanged.
		/// The three file parts are optional, while every scalar field is always added, even when
		/// its string is null or empty.
		/// </summary>
		public static BaseRequestData GetRequestData(
			string devicePassword,
			string deviceLocation,
			int roomId,
			int gimmickType,
			string gimmickName,
			string thumbnailFileName,
			byte[] thumbnailFileBytes,
			string pdfFileName,
			byte[] pdfFileBytes,
			int isPdfSave,
			string movieUrl,
			int isMovieLoop,
			int isMovieSync,
			string playMovieRange,
			string webviewUrl,
			string browserUrl,
			int isImageFullScreen,
			string imageFileName,
			byte[] imageFileBytes,
			string dispImageRange,
			string playShareCameraRange,
			int isAvailableToAllUsers,
			int shareCameraBitrate,
			int isMovieAutoPlay)
		{
			var data = new BaseRequestData();
			data.AddField("device_password", devicePassword);
			data.AddField("device_location", deviceLocation);
			data.AddField("room_id", roomId);
			data.AddField("gimmick_type", gimmickType);
			data.AddField("gimmick_name", gimmickName);
			// Each file part is added only when its bytes are non-null, so a null array drops both
			// the part and its name. The name is passed through UnityWebRequest.EscapeURL, which
			// percent-encodes characters that are not URL-safe.
			if(thumbnailFileBytes != null) { data.AddBinaryData("thumbnail_byte_file", thumbnailFileBytes, UnityWebRequest.EscapeURL(thumbnailFileName)); }
			if(pdfFileBytes != null) { data.AddBinaryData("pdf_byte_file", pdfFileBytes, UnityWebRequest.EscapeURL(pdfFileName)); }
			// The isPdfSave argument goes out under the key is_pdf_download, so the parameter name
			// and the wire name differ.
			data.AddField("is_pdf_download", isPdfSave);
			data.AddField("is_movie_loop", isMovieLoop);
			data.AddField("is_movie_sync", isMovieSync);
			data.AddField("play_movie_range", playMovieRange);
			data.AddField("movie_url", movieUrl);
			data.AddField("webview_url", webviewUrl);
			data.AddField("browser_url", browserUrl);
			data.AddField("is_image_full_screen", isImageFullScreen);
			if(imageFileBytes != null) { data.AddBinaryData("image_byte_file", imageFileBytes, UnityWebRequest.EscapeURL(imageFileName)); }
			data.AddField("disp_image_range", dispImageRange);
			data.AddField("play_share_camera_range", playShareCameraRange);
			data.AddField("is_available_to_all_users", isAvailableToAllUsers);
			data.AddField("share_camera_bitrate", shareCameraBitrate);
			data.AddField("is_movie_auto_play", isMovieAutoPlay);
			
			return data;
		}	
	}
}
