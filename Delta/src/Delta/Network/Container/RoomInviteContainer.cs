/*
 * Groups two invite calls as nested classes, each with a request builder and a GetResponse that
 * reads plain BaseResponse. Both send room_uuid; Invite adds target_character_uuid and
 * InviteRequest adds invite_uuid.
 */
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// ルームへの招待
	/// </summary>
	public class RoomInviteContainer
	{
		/// <summary>
		/// 自分のいるルームに招待する(room/invite)
		/// </summary>
		public class Invite
		{
			public static BaseResponse GetResponse(string json)
			{
				return JsonUtility.FromJson<BaseResponse>(json);
			}

			public static BaseRequestData GetRequestData(string room_uuid, string target_character_uuid)
			{
				var data = new BaseRequestData();
				data.AddField("room_uuid", room_uuid);
				data.AddField("target_character_uuid", target_character_uuid);
				return data;
			}
		}

		/// <summary>
		/// ルームへの招待を依頼する(room/_invite)
		/// </summary>
		public class InviteRequest
		{
			/// <summary>
			/// Same parsing as Invite: neither reply has a payload type.
			/// </summary>
			public static BaseResponse GetResponse(string json)
			{
				return JsonUtility.FromJson<BaseResponse>(json);
			}

			public static BaseRequestData GetRequestData(string room_uuid, string invite_uuid)
			{
				var data = new BaseRequestData();
				data.AddField("room_uuid", room_uuid);
				data.AddField("invite_uuid", invite_uuid);
				return data;
			}
		}
	}
}
