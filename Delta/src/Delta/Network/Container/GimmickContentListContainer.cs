/*
 * Builds the request for a room's gimmick-content list and parses its reply. GetRequestData packs
 * the device password, device location and room id into a BaseRequestData. GetResponse turns the
 * reply text into GimmickContentListResponse with Unity's JsonUtility. The reply nests by gimmick
 * kind: the data object holds one array per kind, and each entry names a gimmick and carries one
 * content array per kind. The voice-chat area states come as a separate list. JsonUtility matches
 * JSON keys to these public field names, so renaming a field changes which key is read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// ルームのギミックに登録したコンテンツの一覧(gimmick_content/list)
	/// </summary>
	public class GimmickContentListContainer
	{
		/// <summary>
		/// Static but not const or readonly, so any code can reassign this path at run time.
		/// </summary>
		public static string URL = "gimmick_content/list";

		public static GimmickContentListResponse GetResponse(string json)
		{
			// The result type decides which keys are read; JSON keys with no matching public field
			// are ignored.
			return JsonUtility.FromJson<GimmickContentListResponse>(json);
		}

		public static BaseRequestData GetRequestData(string devicePassword, string deviceLocation, int roomId)
		{
			var data = new BaseRequestData();
			data.AddField("device_password", devicePassword);
			data.AddField("device_location", deviceLocation);
			// room_id goes through the int overload of AddField, while the two device values go in
			// as strings.
			data.AddField("room_id", roomId);
			return data;
		}
	}

	[Serializable]
	public class GimmickContentListResponse : BaseResponse
	{
		/// <summary>
		/// The payload is read from the key __dat, so this field name has to stay exactly as
		/// written.
		/// </summary>
		public GimmickContentListData __dat;
	}

	/// <summary>
	/// ギミックの種類ごとの一覧
	/// </summary>
	[Serializable]
	public class GimmickContentListData
	{
		public GimmickContentListInfo[] gimmickPdf;
		public GimmickContentListInfo[] gimmickMovieOnDemand;
		public GimmickContentListInfo[] gimmickMovieLive;
		public GimmickContentListInfo[] gimmickWebview;
		public GimmickContentListInfo[] gimmickBrowser;
		public GimmickContentListInfo[] gimmickImage;
		public GimmickContentListInfo[] gimmickShareCamera;
		public GimmickContentListInfo[] gimmickPikeViewer;
		/// <summary>
		/// Unlike the other kinds this is a List of GimmickVoiceChatAreaInfo rather than an array
		/// of GimmickContentListInfo, the same element type NotSpeakerAreaRTResponse holds.
		/// </summary>
		public List<GimmickVoiceChatAreaInfo> gimmickVoiceChatArea;	//!< 発言禁止エリアの有効状態
	}

	/// <summary>
	/// ギミック1つとそのコンテンツ(種類に合う一覧だけが入る)
	/// </summary>
	[Serializable]
	public class GimmickContentListInfo
	{
		public string gimmickName;
		public GimmickPdfContentInfo[] gimmickPdfContentList;
		public GimmickMovieOnDemandContentInfo[] gimmickMovieOnDemandContentList;
		/// <summary>
		/// Live movies reuse GimmickMovieOnDemandContentInfo, so a live entry carries the same
		/// range, sync, loop and auto-play fields as an on-demand one.
		/// </summary>
		public GimmickMovieOnDemandContentInfo[] gimmickMovieLiveContentList;
		public GimmickWebviewContentInfo[] gimmickWebviewContentList;
		public GimmickBrowserContentInfo[] gimmickBrowserContentList;
		public GimmickImageContentInfo[] gimmickImageContentList;
		public GimmickShareCameraContentInfo[] gimmickShareCameraContentList;
		public GimmickPikeViewerContentInfo[] gimmickPikeViewerContentList;
	}

	[Serializable]
	public class GimmickPdfContentInfo
	{
		public int contentNumber;					//!< コンテンツ番号
		public string path;							//!< PDFのパス
		public string fileName;						//!< ファイル名(URLエスケープ)
		public int thumbnailNumber;					//!< サムネイルのページ
		public string thumbnailPath;				//!< サムネイルのパス
		public string thumbnailFileName;			//!< サムネイルのファイル名(URLエスケープ)
		public bool isPdfDownload;					//!< ダウンロードできるか
		public bool isPdfSync;						//!< ページを同期するか
		public bool isPdfSyncAvailableToAllUsers;	//!< 誰でも同期操作できるか
	}

	[Serializable]
	public class GimmickMovieOnDemandContentInfo
	{
		public int contentNumber;
		public string path;						//!< 動画のURL
		public string thumbnailPath;
		public string thumbnailFileName;
		public float playMovieRange;			//!< 再生する距離
		public bool isMovieSync;				//!< 再生位置を同期するか
		public bool isMovieLoop;				//!< ループするか
		public bool isMovieAutoPlay;			//!< 自動再生するか
	}

	[Serializable]
	public class GimmickWebviewContentInfo
	{
		public int contentNumber;
		public string path;
		public string thumbnailPath;
		public string thumbnailFileName;
	}

	[Serializable]
	public class GimmickBrowserContentInfo
	{
		public int contentNumber;
		public string path;
		public string thumbnailPath;
		public string thumbnailFileName;
	}

	[Serializable]
	public class GimmickImageContentInfo
	{
		public int contentNumber;
		public string path;
		public string fileName;
		public string thumbnailPath;
		public string thumbnailFileName;
		public bool isImageFullScreen;			//!< 全画面表示できるか
		public float dispImageRange;			//!< 表示する距離
	}

	[Serializable]
	public class GimmickShareCameraContentInfo
	{
		public int contentNumber;
		public string path;
		public string thumbnailPath;
		public string thumbnailFileName;
		public float playShareCameraRange;		//!< 表示する距離
		public bool isAvailableToAllUsers;		//!< 誰でも配信できるか
		public int shareCameraBitrate;			//!< ビットレート
	}

	[Serializable]
	public class GimmickPikeViewerContentInfo
	{
		public int contentNumber;
		public string path;
		public string url;						//!< 開くURL
		public string fileName;
		public string thumbnailPath;
		public string thumbnailFileName;
		public bool isPdfDownload;				//!< ダウンロードできるか
	}

	/// <summary>
	/// 発言禁止エリア1つの有効状態(isEnable は 0 / 1)
	/// </summary>
	[Serializable]
	public class GimmickVoiceChatAreaInfo
	{
		public string gimmickName;
		/// <summary>
		/// Kept as an int so the numeric value is stored as sent; a number other than 0 or 1 would
		/// also pass through unchanged.
		/// </summary>
		public int isEnable;
	}
}
