/*
 * Builds the request that uploads one thumbnail image for a PDF gimmick content and parses the
 * reply. The thumbnail is identified by room id, gimmick name, content number and thumbnail
 * number, and the image bytes go up as a binary part named binary_file. GetResponse maps the JSON
 * into a response whose __dat holds the saved path, a result string and the server time.
 */
using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using System;
namespace Delta.Network.Container
{
	public class GimmickContentUploadPdfThumnailContainer : 
	MonoBehaviour {

		public static string URL = "/gimmick_content/upload/pdf/thumbnail";

		public static GimmickContentUploadPdfThumnailResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<GimmickContentUploadPdfThumnailResponse>(json);
		}

		public static BaseRequestData GetRequestData(int roomId, string gimmickName, int contentNum, int thumbnailNum, byte[] texByte)
		{
			var data = new BaseRequestData();
			data.AddField("room_id", roomId);
			data.AddField("gimmick_name", gimmickName);
			data.AddField("content_number", contentNum);
			data.AddField("thumbnail_number", thumbnailNum);
			data.AddBinaryData("binary_file",texByte );
			
			return data;
		}	
	}
	[Serializable]
	public class GimmickContentUploadPdfThumnailResponse : BaseResponse 
	{
		public GimmickContentUploadPdfThumnailInfo __dat;
	}

	[Serializable]
	public class GimmickContentUploadPdfThumnailInfo
	{
		public string path = "";
		
		public long serverTime; // サーバー時刻

		public string result = "";
		
	}
}
