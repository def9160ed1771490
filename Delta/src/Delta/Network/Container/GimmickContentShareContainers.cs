/*
 * Holds the request builders and reply types for gimmick-content operations: a permission check, a
 * reset, and play, status and stop for PDF sharing and for camera sharing. Every GetRequestData
 * starts from GimmickContentRequest.Create, which fills room_id and gimmick_name. The PDF play and
 * camera play builders then add their own fields to that object. Each GetResponse parses the reply
 * with JsonUtility into a type that names only the payload it needs. Reset and PDF play read just
 * BaseResponse, and the two status calls share GimmickContentShareStatusData.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// ギミックの操作権限の確認(gimmick_content/permission)
	/// </summary>
	public class GimmickContentPermissionContainer
	{
		public static string URL = "gimmick_content/permission";

		public static GimmickContentPermissionResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<GimmickContentPermissionResponse>(json);
		}

		public static BaseRequestData GetRequestData(int roomId, string gimmickName)
		{
			// Room id and gimmick name are all this call sends, so the shared helper's result is
			// returned as is.
			return GimmickContentRequest.Create(roomId, gimmickName);
		}
	}

	[Serializable]
	public class GimmickContentPermissionResponse : BaseResponse
	{
		public GimmickContentPermissionData __dat;
	}

	[Serializable]
	public class GimmickContentPermissionData
	{
		public bool isPermission;	//!< 操作できるか
	}

	/// <summary>
	/// ギミックのコンテンツを初期状態に戻す(gimmick_content/reset)
	/// </summary>
	public class GimmickContentResetContainer
	{
		public static string URL = "gimmick_content/reset";

		public static BaseResponse GetResponse(string json)
		{
			// Reset has no payload type of its own, so the reply is read as plain BaseResponse.
			return JsonUtility.FromJson<BaseResponse>(json);
		}

		public static BaseRequestData GetRequestData(int roomId, string gimmickName)
		{
			return GimmickContentRequest.Create(roomId, gimmickName);
		}
	}

	/// <summary>
	/// PDF共有の開始(gimmick_content/share_pdf/play)
	/// </summary>
	public class GimmickContentSharePdfPlayContainer
	{
		public static string URL = "gimmick_content/share_pdf/play";

		public static BaseResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<BaseResponse>(json);
		}

		public static BaseRequestData GetRequestData(int roomId, string gimmickName, int shareType)
		{
			// The helper's object is extended rather than rebuilt, so share_type is added after
			// room_id and gimmick_name.
			var data = GimmickContentRequest.Create(roomId, gimmickName);
			data.AddField("share_type", shareType);
			return data;
		}
	}

	/// <summary>
	/// PDF共有の状態(gimmick_content/share_pdf/status)
	/// </summary>
	public class GimmickContentSharePdfStatusContainer
	{
		public static string URL = "gimmick_content/share_pdf/status";

		public static GimmickContentSharePdfStatusResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<GimmickContentSharePdfStatusResponse>(json);
		}

		public static BaseRequestData GetRequestData(int roomId, string gimmickName)
		{
			return GimmickContentRequest.Create(roomId, gimmickName);
		}
	}

	[Serializable]
	public class GimmickContentSharePdfStatusResponse : BaseResponse
	{
		/// <summary>
		/// Shares GimmickContentShareStatusData with the camera status reply, so a change to that
		/// class affects both replies.
		/// </summary>
		public GimmickContentShareStatusData __dat;
	}

	/// <summary>
	/// PDF共有の終了(gimmick_content/share_pdf/stop)
	/// </summary>
	public class GimmickContentSharePdfStopContainer
	{
		public static string URL = "gimmick_content/share_pdf/stop";

		public static GimmickContentSharePdfStopResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<GimmickContentSharePdfStopResponse>(json);
		}

		public static BaseRequestData GetRequestData(int roomId, string gimmickName)
		{
			return GimmickContentRequest.Create(roomId, gimmickName);
		}
	}

	[Serializable]
	public class GimmickContentSharePdfStopResponse : BaseResponse
	{
		public GimmickContentSharePdfStopData __dat;
	}

	/// <summary>
	/// カメラ共有の開始(gimmick_content/share_camera/play)
	/// </summary>
	public class GimmickContentShareCameraPlayContainer
	{
		public static string URL = "gimmick_content/share_camera/play";

		public static GimmickContentShareCameraPlayResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<GimmickContentShareCameraPlayResponse>(json);
		}

		public static BaseRequestData GetRequestData(int roomId, string gimmickName, int resolutionWidth, int resolutionHeight, int cameraFlip)
		{
			var data = GimmickContentRequest.Create(roomId, gimmickName);
			data.AddField("resolution_width", resolutionWidth);
			data.AddField("resolution_height", resolutionHeight);
			// camera_flip is sent as an int; GimmickContentShareStatusData.cameraFlip reads the
			// state back with 1 meaning mirrored.
			data.AddField("camera_flip", cameraFlip);
			return data;
		}
	}

	/// <summary>
	/// Empty subclass: only the BaseResponse fields are read from the camera play reply.
	/// </summary>
	[Serializable]
	public class GimmickContentShareCameraPlayResponse : BaseResponse
	{
	}

	/// <summary>
	/// カメラ共有の状態(gimmick_content/share_camera/status)
	/// </summary>
	public class GimmickContentShareCameraStatusContainer
	{
		public static string URL = "gimmick_content/share_camera/status";

		public static GimmickContentShareCameraStatusResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<GimmickContentShareCameraStatusResponse>(json);
		}

		public static BaseRequestData GetRequestData(int roomId, string gimmickName)
		{
			return GimmickContentRequest.Create(roomId, gimmickName);
		}
	}

	[Serializable]
	public class GimmickContentShareCameraStatusResponse : BaseResponse
	{
		public GimmickContentShareStatusData __dat;
	}

	/// <summary>
	/// カメラ共有の終了(gimmick_content/share_camera/stop)
	/// </summary>
	public class GimmickContentShareCameraStopContainer
	{
		public static string URL = "gimmick_content/share_camera/stop";

		public static GimmickContentShareCameraStopResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<GimmickContentShareCameraStopResponse>(json);
		}

		public static BaseRequestData GetRequestData(int roomId, string gimmickName)
		{
			return GimmickContentRequest.Create(roomId, gimmickName);
		}
	}

	/// <summary>
	/// Empty like the play reply; the stop reply is read only for its BaseResponse fields.
	/// </summary>
	[Serializable]
	public class GimmickContentShareCameraStopResponse : BaseResponse
	{
	}

	/// <summary>
	/// 共有の状態(status が 1 で共有中。カメラでは共有者と解像度も入る)
	/// </summary>
	[Serializable]
	public class GimmickContentShareStatusData
	{
		public int status;					//!< 1 で共有中
		public string shareCharacterUuid;	//!< 共有しているキャラクター
		public int resolutionWidth;			//!< カメラの幅
		public int resolutionHeight;		//!< カメラの高さ
		public int cameraFlip;				//!< 1 で左右反転
	}

	/// <summary>
	/// ルームとギミック名を指すリクエスト
	/// </summary>
	internal static class GimmickContentRequest
	{
		/// <summary>
		/// Internal, so only code in this assembly calls it; every GetRequestData in this file
		/// starts from its result.
		/// </summary>
		public static BaseRequestData Create(int roomId, string gimmickName)
		{
			// A new object on each call, so the builders that add share_type or resolution fields
			// never touch another request's data.
			var data = new BaseRequestData();
			data.AddField("room_id", roomId);
			data.AddField("gimmick_name", gimmickName);
			return data;
		}
	}
}
