/*
 * Sends changes to the no-speaking areas and declares the real-time message that carries their
 * states. The request serializes a NotSpeakerAreaEditList to JSON and sends that text as one
 * field. The update reply has no payload beyond BaseResponse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// 発言禁止エリアの有効状態の更新(gimmick_content/voice_chat/update)
	/// </summary>
	public class NotSpeakerAreaUpdateContainer
	{
		public static NotSpeakerAreaUpdateResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<NotSpeakerAreaUpdateResponse>(json);
		}

		/// <summary>
		/// 変更したエリアの一覧をJSONで送る
		/// </summary>
		public static BaseRequestData GetRequestData(NotSpeakerAreaEditList editList)
		{
			var data = new BaseRequestData();
			// JsonUtility cannot serialize a bare List, so the list is wrapped in
			// NotSpeakerAreaEditList and sent as one string under list. Its JSON keys come from
			// the snake_case field names of NotSpeakerAreaEditElement.
			data.AddField("list", JsonUtility.ToJson(editList));
			return data;
		}
	}

	[Serializable]
	public class NotSpeakerAreaUpdateResponse : BaseResponse
	{
	}

	/// <summary>
	/// 変更したエリアの一覧
	/// </summary>
	[Serializable]
	public class NotSpeakerAreaEditList
	{
		/// <summary>
		/// Starts as an empty list, so callers can Add at once and an untouched edit list
		/// serializes as an empty array.
		/// </summary>
		public List<NotSpeakerAreaEditElement> list = new List<NotSpeakerAreaEditElement>();
	}

	/// <summary>
	/// 変更したエリア1つ(is_enable は 0 / 1)
	/// </summary>
	[Serializable]
	public class NotSpeakerAreaEditElement
	{
		public string gimmick_name;
		public int is_enable;
	}

	/// <summary>
	/// リアルタイムで届く発言禁止エリアの有効状態
	/// </summary>
	[Serializable]
	public class NotSpeakerAreaRTResponse
	{
		/// <summary>
		/// Same element type as GimmickContentListData.gimmickVoiceChatArea, so both sources yield
		/// GimmickVoiceChatAreaInfo entries.
		/// </summary>
		public List<GimmickVoiceChatAreaInfo> gimmickVoiceChatArea;
	}
}
