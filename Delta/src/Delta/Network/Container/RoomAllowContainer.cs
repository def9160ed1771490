/*
 * Asks whether the user may enter a room and, if so, returns where to connect. GetRequestData
 * sends the room UUID, event id and password as strings. GetResponse parses RoomAllowData, which
 * holds the real-time server host and port, the WebSocket host, the parallel-room number and
 * offsets, voice and camera server info, and the tip-equipment data with its two master tables.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// ルームへの入室許可(room/allow)
	/// </summary>
	public class RoomAllowContainer
	{
		public static RoomAllowResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<RoomAllowResponse>(json);
		}

		public static BaseRequestData GetRequestData(string room_uuid, string event_id, string room_password)
		{
			var data = new BaseRequestData();
			data.AddField("room_uuid", room_uuid);
			// event_id goes out as a string here, unlike the int event ids of the mission calls.
			data.AddField("event_id", event_id);
			data.AddField("room_password", room_password);
			return data;
		}
	}

	[Serializable]
	public class RoomAllowResponse : BaseResponse
	{
		public RoomAllowData __dat;
	}

	/// <summary>
	/// 入室先の接続情報
	/// </summary>
	[Serializable]
	public class RoomAllowData
	{
		public string allowJoin;				//!< "true" で入室可能
		public string host;						//!< リアルタイムサーバーのホスト
		/// <summary>
		/// Port arrives as a string and needs parsing before it can be used as a number.
		/// </summary>
		public string port;						//!< ポート
		public string wsHost;					//!< WebSocketのホスト
		public int parallelRoomNum;				//!< 並列ルーム番号
		/// <summary>
		/// Only X and Z offsets are carried; nothing is sent for Y.
		/// </summary>
		public float parallelOffsetX;			//!< 並列ルームの位置のずれ
		public float parallelOffsetZ;
		public bool is3dVoiceDisabled;			//!< 3D空間の音声をOFFにするか
		public ShareCameraServerInfo shareCameraServerInfo;
		public VoiceChatServerInfo[] loudspeakerVoiceChatServerInfos;
		public VoiceChatServerInfo[] pvcVoiceChatServerInfos;
		public VoiceChatServerInfo[] threeDVoiceChatServerInfos;
		/// <summary>
		/// The three tip arrays link by their equipment master id: TipEquipment.mstTipEquipmentId,
		/// MstTipEquipment.id and MstTipEquipmentLevel.mstTipEquipmentId.
		/// </summary>
		public TipEquipment[] tipEquipmentList;					//!< キャストの装備中のチップ
		public MstTipEquipment[] mstTipEquipmentList;				//!< チップ装備のマスター
		public MstTipEquipmentLevel[] mstTipEquipmentLevelList;	//!< チップ装備レベルのマスター
	}

	/// <summary>
	/// キャストの装備中のチップ(CastManager が読む)
	/// </summary>
	[Serializable]
	public class TipEquipment
	{
		public string characterUuid;		//!< キャストのキャラクターUUID
		public int mstTipEquipmentId;		//!< 装備のマスターID
		public int totalPoint;				//!< 累計ポイント
		public int level;					//!< 今のレベル
	}

	/// <summary>
	/// チップ装備のマスター(CastManager が読む)
	/// </summary>
	[Serializable]
	public class MstTipEquipment
	{
		public int id;						//!< マスターID
		public string styleName;			//!< 装飾の名前
	}

	/// <summary>
	/// チップ装備レベルのマスター(CastManager が読む)
	/// </summary>
	[Serializable]
	public class MstTipEquipmentLevel
	{
		public int mstTipEquipmentId;		//!< 装備のマスターID
		public int level;					//!< レベル
		public int point;					//!< このレベルに要る累計ポイント
		public string effectName;			//!< 付ける装飾エフェクトのプレハブ名
	}
}
