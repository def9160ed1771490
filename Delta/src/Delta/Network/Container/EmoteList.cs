/*
 * Fetches the owned emotes and the three shortcut ids from emote/list and keeps the raw answer in
 * static fields shared by every caller. Request sets once as soon as it starts. On success it
 * stores the JSON in jsonData before parsing it with GetResponse, so later code can parse jsonData
 * again without asking the server.
 */
using System;
using UnityEngine;
using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
	/// <summary>
	/// 持っているエモートとショートカットの一覧(emote/list)。
	/// 一度だけ取得し、受け取ったJSONを jsonData に残す(届くまでは "")
	/// </summary>
	public class EmoteList
	{
		public const string URL = "emote/list";

		/// <summary>取得を始めたか</summary>
		public static bool once = false;

		/// <summary>受け取ったJSON(届くまでは "")</summary>
		public static string jsonData = "";

		public static EmoteListResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<EmoteListResponse>(json);
		}

		public static void Request(Action<EmoteListResponse> success, Action<int, ErrorContainer> failure = null)
		{
			// Set before the request is sent, so it stays true even when the request fails and
			// jsonData is never filled.
			once = true;
			WebRequestManager.Instance.StartRequest(URL, WebRequestManager.ReceiveType.Json, new BaseRequestData(), () =>
			{
				jsonData = WebRequestManager.Instance.JsonText;
				success?.Invoke(GetResponse(jsonData));
			}, failure);
		}
	}

	[Serializable]
	public class EmoteListResponse : BaseResponse
	{
		public EmoteListData __dat;
	}

	[Serializable]
	public class EmoteListData
	{
		public EmoteUserInfo[] userEmoteList;	//!< 持っているエモート
		public EmoteShortcutInfo shortcut;		//!< ショートカット
	}

	/// <summary>
	/// 持っているエモート1つ
	/// </summary>
	[Serializable]
	public class EmoteUserInfo
	{
		public int emoteId;		//!< エモートのマスターID
		public bool isUsable;	//!< 使えるか
	}

	/// <summary>
	/// エモートのショートカット3つ(エモートのマスターID、空きは 0)
	/// </summary>
	[Serializable]
	public class EmoteShortcutInfo
	{
		public int shortcut1Id;
		public int shortcut2Id;
		public int shortcut3Id;
	}
}
