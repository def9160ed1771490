/*
 * Saves and loads the user's visibility and notification settings. The save side takes an
 * OptionSaveRequestParam of eight bools, all true by default. GetRequestData turns each bool into
 * 1 or 0 under a snake_case key. The load side reads the same eight settings back as ints into
 * OptionLoadDat. The save payload type has no fields.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// 公開設定と通知設定の保存(option/save)
	/// </summary>
	public class OptionSaveContainer
	{
		public static OptionSaveResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<OptionSaveResponse>(json);
		}

		/// <summary>
		/// 全て有効の設定(AppConfig の初期値と同じ)
		/// </summary>
		public static OptionSaveRequestParam GetDefaultRequestParam()
		{
			// Each call returns a new object, so a caller may change it without affecting later
			// defaults.
			return new OptionSaveRequestParam();
		}

		/// <summary>
		/// 設定はサーバーの形式に合わせて 1 / 0 で送る
		/// </summary>
		public static BaseRequestData GetRequestData(OptionSaveRequestParam param)
		{
			var data = new BaseRequestData();
			// The eight keys each have a camelCase counterpart in OptionLoadDat. For example,
			// receiveToAll set to false goes out as receive_to_all = 1 ? 0 → 0.
			data.AddField("online_public_status", param.onlinePublicStatus ? 1 : 0);
			data.AddField("friend_public_status", param.friendPublicStatus ? 1 : 0);
			data.AddField("receive_to_all", param.receiveToAll ? 1 : 0);
			data.AddField("receive_open_ticket_room", param.receiveOpenTicketRoom ? 1 : 0);
			data.AddField("receive_direct_message", param.receiveDirectMessage ? 1 : 0);
			data.AddField("receive_friend_request", param.receiveFriendRequest ? 1 : 0);
			data.AddField("receive_invite_circle", param.receiveInviteCircle ? 1 : 0);
			data.AddField("receive_circle_request", param.receiveCircleRequest ? 1 : 0);
			return data;
		}
	}

	/// <summary>
	/// 保存する設定
	/// </summary>
	public class OptionSaveRequestParam
	{
		/// <summary>
		/// Because every default is true, a param whose fields are never set saves every setting as
		/// enabled.
		/// </summary>
		public bool onlinePublicStatus = true;		//!< オンライン状態を公開する
		public bool friendPublicStatus = true;		//!< フレンド申請を受け付ける
		public bool receiveToAll = true;			//!< お知らせを受け取る
		public bool receiveOpenTicketRoom = true;	//!< イベント開始の通知を受け取る
		public bool receiveDirectMessage = true;	//!< ダイレクトメッセージの通知を受け取る
		public bool receiveFriendRequest = true;	//!< フレンド申請の通知を受け取る
		public bool receiveInviteCircle = true;		//!< サークル招待の通知を受け取る
		public bool receiveCircleRequest = true;	//!< サークル加入申請の通知を受け取る
	}

	[Serializable]
	public class OptionSaveResponse : BaseResponse
	{
		public OptionSaveDat __dat;
	}

	/// <summary>
	/// 保存の結果(読む項目は無い)
	/// </summary>
	[Serializable]
	public class OptionSaveDat
	{
	}

	/// <summary>
	/// 公開設定と通知設定の読み込み(option/load)
	/// </summary>
	public class OptionLoadContainer
	{
		public static OptionLoadResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<OptionLoadResponse>(json);
		}

		public static BaseRequestData GetRequestData()
		{
			return new BaseRequestData();
		}
	}

	[Serializable]
	public class OptionLoadResponse : BaseResponse
	{
		public OptionLoadDat __dat;
	}

	/// <summary>
	/// 読み込んだ設定(サーバーは 1 / 0 で送る。MenuOption.IsEnable で読む)
	/// </summary>
	[Serializable]
	public class OptionLoadDat
	{
		/// <summary>
		/// The same eight settings as OptionSaveRequestParam, in the same order, but held as ints.
		/// </summary>
		public int onlinePublicStatus;
		public int friendPublicStatus;
		public int receiveToAll;
		public int receiveOpenTicketRoom;
		public int receiveDirectMessage;
		public int receiveFriendRequest;
		public int receiveInviteCircle;
		public int receiveCircleRequest;
	}
}
