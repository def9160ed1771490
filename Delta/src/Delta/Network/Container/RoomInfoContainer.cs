/*
 * Fetches one room's RoomInfo by UUID or by name and parses the room field of the reply. Both keys
 * are always added, so the unused one goes out as whatever string the caller passes.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// ルーム情報の取得(room/info)
	/// </summary>
	public class RoomInfoContainer
	{
		public static RoomInfoResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<RoomInfoResponse>(json);
		}

		/// <summary>
		/// room_uuid か room_name のどちらかでルームを指す(使わない方は "")
		/// </summary>
		public static BaseRequestData GetRequestData(string room_uuid, string room_name)
		{
			var data = new BaseRequestData();
			data.AddField("room_uuid", room_uuid);
			data.AddField("room_name", room_name);
			return data;
		}
	}

	[Serializable]
	public class RoomInfoResponse : BaseResponse
	{
		public RoomInfoData __dat;
	}

	[Serializable]
	public class RoomInfoData
	{
		public RoomInfo room;
	}
}
