/*
 * Builds the request that uploads a single PDF into a numbered gimmick content slot and parses the
 * reply. GetRequestData sends the room id, gimmick name and content number, and attaches the file
 * with the application/pdf type. GetResponse maps the JSON into GimmickContentUploadPdfResponse,
 * whose __dat returns the room, content number, gimmick name and stored path.
 */
using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using System;
namespace Delta.Network.Container
{
	public class GimmickContentUploadPdfContainer : 
	MonoBehaviour {

		public static string URL = "/gimmick_content/upload/pdf";

		public static GimmickContentUploadPdfResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<GimmickContentUploadPdfResponse>(json);
		}

		public static BaseRequestData GetRequestData(int roomId, string gimmickName, int contentNum, byte[] bytes, string fileName)
		{
			var data = new BaseRequestData();
			data.AddField("room_id", roomId);
			data.AddField("gimmick_name", gimmickName);
			data.AddField("content_number", contentNum);
			// Unlike the combined update upload, the file name is passed as given, without URL
			// escaping.
			data.AddBinaryData("pdf_file", bytes, fileName, "application/pdf");
			
			return data;
		}	
	}
	[Serializable]
	public class GimmickContentUploadPdfResponse : BaseResponse 
	{
		public GimmickContentUploadPdfInfo __dat;
	}
	
	[Serializable]
	public class GimmickContentUploadPdfData
	{
		public GimmickContentUploadPdfInfo info;
	}
	
	[Serializable]
	public class GimmickContentUploadPdfInfo
	{
		public int roomId;
		
		public int contentNumber;

		public string gimmickName = "";

		public string path = "";

	}
}
