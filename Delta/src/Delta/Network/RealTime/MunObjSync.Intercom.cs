/*
 * Runs the intercom call flow between guests and booth staff over the real-time channel. Each
 * RpcSend method packs a payload with MrsGen and sends it either by unicast to chosen entities or
 * by area broadcast. Each RpcReceive method unpacks the payload in the same field order, checking
 * with HasBytes before reading each variable-length field. It then updates the shared
 * CallIntercomManager singleton (normalUserController on guests, boothStaffController on staff),
 * joins the private text chat and shows log popups. Most payloads are a u16 reserved field, fixed
 * 64-byte uuid fields, then an i32 length and a gimmick name padded by 20 bytes.
 */
using AvatarMr = Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Ui.GameMenu;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Delta.Ui.World;
using Delta.Ui;

namespace Delta.Network.RealTime
{
	public partial class MunObjSync : MonoBehaviour
	{
		// コールスタッフの声がけを開始できるか問い合わせ
		private void RpcReceive_CallIntercom_Start(byte[] _data, uint _ofs)
		{
			// Any null along the singleton chain gives an empty string, so the id checks below
			// compare against an empty id rather than throwing.
			string playerId = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? string.Empty;

			string staffId = "";
			string userId = "";
			string gimmickName = "";
			// The reserved u16 is read only to move the offset. The fixed header is 2+64+64+4 =
			// 134 bytes, and HasBytes guards only the name field that follows it.
			ushort reserv = MrsGen.get_u16(_data, _ofs); _ofs += 2;
			MrsGen.get_str(_data, _ofs, ref staffId, 64); _ofs += 64;
			MrsGen.get_str(_data, _ofs, ref userId, 64); _ofs += 64;
			uint gimmickNameLen = (uint)MrsGen.get_i32(_data, _ofs); _ofs += 4;
			// The length comes from the sender as an i32 cast to uint, so a negative value turns
			// huge and HasBytes rejects it. The message is then dropped without any effect.
			if (!HasBytes(_data, _ofs, gimmickNameLen)) return;
			MrsGen.get_str(_data, _ofs, ref gimmickName, gimmickNameLen); _ofs += gimmickNameLen;

			// 該当ユーザーか判定
			if (playerId == userId && !SingletonMonoBehaviour<CallIntercomManager>.Instance.normalUserController.startDataFlag)
			{
				// 一般ユーザーにマッチングしたスタッフ情報を保存
				Ui.Common.Intercom.IntercomStart_Data start_data = new Ui.Common.Intercom.IntercomStart_Data();
				// startDataFlag set below makes any later Start for this user skip this block
				// until something else clears the flag.
				start_data.user_uuid = userId;
				start_data.staff_uuid = staffId;
				// NameToUUIDConvert returns the display name found in room info for the uuid, or
				// an empty string.
				start_data.staff_name = NameToUUIDConvert(staffId);
				SingletonMonoBehaviour<CallIntercomManager>.Instance.normalUserController.startData = start_data;
				SingletonMonoBehaviour<CallIntercomManager>.Instance.normalUserController.startDataFlag = true;

				// 連続での呼び出しを制限する
				int gimmickNumber = SingletonMonoBehaviour<CallIntercomManager>.Instance.IntercomGetNumber(gimmickName);
				// The index is used only when it lies within intercomData, so a negative or too
				// large result from IntercomGetNumber leaves every button untouched.
				if (gimmickNumber >= 0 && gimmickNumber < SingletonMonoBehaviour<CallIntercomManager>.Instance.intercomData.Count())
				{
					SingletonMonoBehaviour<CallIntercomManager>.Instance.intercomData[gimmickNumber].useButtonFlag = false;
				}

				// 呼び出し中表示
				SingletonMonoBehaviour<CallIntercomManager>.Instance.normalUserController.ResponceCallStaff();
			}
		}

		// エリア内全体配信
		public void RpcSend_CallIntercom_Reply(string from_uuid, string to_uuid, string gimmick_name)
		{
			// The length field carries the UTF-8 byte count plus 20 bytes of slack. For example
			// "Booth1" is 6 bytes, giving 26. The buffer is then 4+128+26+2 = 160, which equals
			// the 2+64+64+4+26 bytes written.
			int gimmickNameLen = MrsGen.UTF8.GetByteCount(gimmick_name) + 20;
			byte[] data = new byte[(uint)(4 + 128 + gimmickNameLen + 2)];
			uint ofs = 0u;
			MrsGen.set_u16(data, ofs, 0); ofs += 2;
			MrsGen.set_str(data, ofs, from_uuid, 64); ofs += 64;
			MrsGen.set_str(data, ofs, to_uuid, 64); ofs += 64;
			MrsGen.set_i32(data, ofs, gimmickNameLen); ofs += 4;
			MrsGen.set_str(data, ofs, gimmick_name, (uint)gimmickNameLen); ofs += (uint)gimmickNameLen;

			// Recipients are the caller from from_uuid plus every support staff member of this
			// intercom found in the room. If the caller is not in the room, nothing is sent at
			// all.
			List<int> entityIdList = new List<int>();

			RoomUserinfo info = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(from_uuid);
			if (info != null)
			{
				entityIdList.Add(info.characterId);
				AreaIntecom areaIntercom = new AreaIntecom();
				areaIntercom = SingletonMonoBehaviour<CallIntercomManager>.Instance.intercomData[SingletonMonoBehaviour<CallIntercomManager>.Instance.IntercomGetNumber(gimmick_name)];

				// ｲﾝﾀｰｺﾝの対応可能スタッフ
				string[] supportStaffList = areaIntercom.characterUuids;

				// Staff uuids with no room entry are skipped, so absent staff get no message.
				for (int i = 0; i < supportStaffList.Length; i++)
				{
					RoomUserinfo targetInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(supportStaffList[i]);
					if (targetInfo != null)
					{
						entityIdList.Add(targetInfo.characterId);
					}
				}

				for (int i = 0; i < entityIdList.Count; i++)
				{
					// Each recipient gets its own unicast of the same buffer.
					OnUserUnicast((ulong)entityIdList[i], (ushort)NearcastType.CALLINTERCOM_REPLY, data);
				}
			}
		}

		// コールスタッフの声がけに応じる
		private void RpcReceive_CallIntercom_Reply(byte[] _data, uint _ofs)
		{
			// Unlike the Start and Done handlers, this one reads the first uuid as the user and
			// the second as the staff, matching RpcSend_CallIntercom_Reply, which writes the
			// caller first.
			string playerId = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? string.Empty;

			string staffId = "";
			string userId = "";
			string gimmickName = "";
			ushort reserv = MrsGen.get_u16(_data, _ofs); _ofs += 2;
			MrsGen.get_str(_data, _ofs, ref userId, 64); _ofs += 64;
			MrsGen.get_str(_data, _ofs, ref staffId, 64); _ofs += 64;
			uint gimmickNameLen = (uint)MrsGen.get_i32(_data, _ofs); _ofs += 4;
			if (!HasBytes(_data, _ofs, gimmickNameLen)) return;
			MrsGen.get_str(_data, _ofs, ref gimmickName, gimmickNameLen); _ofs += gimmickNameLen;

			// A guest only reacts to a reply addressed to itself. A staff client only reacts when
			// the reply names the intercom it holds.
			if (SingletonMonoBehaviour<CallIntercomManager>.Instance.userType == USER_TYPE.Guest)
			{
				// 該当ユーザーか判定
				if (playerId == userId)
				{
					// 呼び出し中表示
					SingletonMonoBehaviour<CallIntercomManager>.Instance.normalUserController.StartCallSet();

					// 成立したので、テキストチャットにフォーカスを置く(通信失敗対策にまだテキストチャットに参加していない場合、テキストチャットに参加する)
					if (SingletonMonoBehaviour<PrivateTextChatManager>.Instance.GetParticipationInfo(staffId) == null)
					{
						// The chat is joined only when no participation exists yet for that staff,
						// so a duplicate reply does not join twice.
						SingletonMonoBehaviour<PrivateTextChatManager>.Instance.CommonAccept(staffId);
					}
				}
			}
			else
			{
				// 該当ゲームオブジェクトか判定
				if (SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.haveIntecomName == gimmickName)
				{
					// 該当スタッフか判定
					if (playerId == staffId)
					{
						// ボタン無効解除情報を初期化
						Ui.Common.Intercom.IntercomData user_data = new Ui.Common.Intercom.IntercomData();

						// 対応スタッフとして情報保存
						user_data.user_uuid = userId;
						// Only the matched staff stores the caller's name and join number as start
						// data before moving to the booth.
						user_data.user_name = NameToUUIDConvert(userId);
						user_data.user_no = SingletonMonoBehaviour<CallIntercomManager>.Instance.JoinNumberConvert(userId);
						SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.startData = user_data;

						// 連続での声がけを制限する
						SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.startPopupFlag = false;

						// 成立したので、テキストチャットにフォーカスを置く(通信失敗対策にまだテキストチャットに参加していない場合、テキストチャットに参加する)
						if (SingletonMonoBehaviour<PrivateTextChatManager>.Instance.GetParticipationInfo(userId) == null)
						{
							SingletonMonoBehaviour<PrivateTextChatManager>.Instance.CommonAccept(userId);
						}

						// ブースへ移動
						SingletonMonoBehaviour<CallIntercomManager>.Instance.MoveBoothStaff();
					}
					else
					{
						// This return ends the method, so a staff with callSetting set also keeps
						// its popup and applyData.
						if (SingletonMonoBehaviour<CallIntercomManager>.Instance.callSetting == true) return; // 声掛け側のスタッフはログ表示しない

						// 誰の呼び出しに対応しているか
						string user_name = NameToUUIDConvert(userId);
						string log = "";
						if (string.IsNullOrEmpty(user_name))
						{
							// An empty user name selects the shorter message that names only the
							// staff member.
							log = string.Format("担当者 {0} \nが呼び出しに対応しました。", NameToUUIDConvert(staffId));
						}
						else
						{
							log = string.Format("担当者 {0} が\n{1} 様の呼び出しに対応しました。", NameToUUIDConvert(staffId), user_name);
						}
						// 対応スタッフであっても該当ログを表示する
						SingletonMonoBehaviour<CallIntercomManager>.Instance.LogPopup(log);

						// 該当スタッフ以外のスタッフには声がけポップアップを閉じさせる
						UnityEngine.Object.Destroy(SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.popupObj);

						// もし自分の呼び出しをほかのスタッフが対応していた場合予定中の情報を取り消し
						SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.applyData = null;

						// ボタン無効解除情報を初期化
						SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.startPopupFlag = false;
					}
				}
			}
		}

		// エリア内全体配信
		public void RpcSend_CallIntercom_Done(string from_uuid, string user_uuid, string gimmick_name)
		{
			// The layout is the same as in the Reply payload: 134 fixed bytes plus the padded name
			// length.
			int gimmickNameLen = MrsGen.UTF8.GetByteCount(gimmick_name) + 20;
			byte[] data = new byte[(uint)(4 + 128 + gimmickNameLen + 2)];
			uint ofs = 0u;
			MrsGen.set_u16(data, ofs, 0); ofs += 2;
			MrsGen.set_str(data, ofs, from_uuid, 64); ofs += 64;
			MrsGen.set_str(data, ofs, user_uuid, 64); ofs += 64;
			MrsGen.set_i32(data, ofs, gimmickNameLen); ofs += 4;
			MrsGen.set_str(data, ofs, gimmick_name, (uint)gimmickNameLen); ofs += (uint)gimmickNameLen;

			List<int> entityIdList = new List<int>();
			// The recipient list starts from user_uuid rather than from_uuid. The sender's uuid is
			// written first, so receivers read it as the staff id.
			RoomUserinfo info = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(user_uuid);
			if (info != null)
			{
				entityIdList.Add(info.characterId);
				AreaIntecom areaIntercom = new AreaIntecom();
				areaIntercom = SingletonMonoBehaviour<CallIntercomManager>.Instance.intercomData[SingletonMonoBehaviour<CallIntercomManager>.Instance.IntercomGetNumber(gimmick_name)];
				for (int i = 0; i < areaIntercom.characterUuids.Length; i++)
				{
					RoomUserinfo targetInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(areaIntercom.characterUuids[i]);
					if (targetInfo != null)
					{
						entityIdList.Add(targetInfo.characterId);
					}
				}

				for (int i = 0; i < entityIdList.Count; i++)
				{
					OnUserUnicast((ulong)entityIdList[i], (ushort)NearcastType.CALLINTERCOM_DONE, data);
				}
			}
		}

		// 対応完了を通知
		private void RpcReceive_CallIntercom_Done(byte[] _data, uint _ofs)
		{
			// The field order matches RpcSend_CallIntercom_Done: staff first, then user.
			string playerId = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? string.Empty;

			string staffId = "";
			string userId = "";
			string gimmickName = "";
			ushort reserv = MrsGen.get_u16(_data, _ofs); _ofs += 2;
			MrsGen.get_str(_data, _ofs, ref staffId, 64); _ofs += 64;
			MrsGen.get_str(_data, _ofs, ref userId, 64); _ofs += 64;
			uint gimmickNameLen = (uint)MrsGen.get_i32(_data, _ofs); _ofs += 4;
			if (!HasBytes(_data, _ofs, gimmickNameLen)) return;
			MrsGen.get_str(_data, _ofs, ref gimmickName, gimmickNameLen); _ofs += gimmickNameLen;

			if(SingletonMonoBehaviour<CallIntercomManager>.Instance.userType == USER_TYPE.Guest)
			{
				// 該当ユーザーか判定
				if (playerId == userId)
				{
					// 呼び出し中表示
					SingletonMonoBehaviour<CallIntercomManager>.Instance.normalUserController.DoneCallSet();
				}
			}
			else
			{
				// 該当ゲームオブジェクトか判定
				if (SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.haveIntecomName == gimmickName)
				{
					// The handling staff clears both pending and active call data. It still falls
					// through to the log below unless callSetting is set.
					if (playerId == staffId)
					{
						// 該当スタッフ

						// もし自分の呼び出しをほかのスタッフが対応していた場合予定中の情報を取り消し
						SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.applyData = null;
						// startData is cleared here as well as applyData.
						SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.startData = null;

						// 劇場版周回の場合ワールドログを削除
						if(SingletonMonoBehaviour<CallIntercomManager>.Instance.worldMessageFlag == true)
						{
							// The manager is cleared and then initialized again only while
							// worldMessageFlag is set. The flag is then reset so this runs once
							// per completion.
							SingletonMonoBehaviour<CallIntercomManager>.Instance.Clear();
							SingletonMonoBehaviour<CallIntercomManager>.Instance.Initialize();
							SingletonMonoBehaviour<CallIntercomManager>.Instance.worldMessageFlag = false;
						}
					}

					// Every staff at the matching intercom, including the handling one, gets the
					// completion log unless callSetting is set.
					if (SingletonMonoBehaviour<CallIntercomManager>.Instance.callSetting == true) return; // 声掛け側のスタッフはログ表示しない

					string user_name = NameToUUIDConvert(userId);
					string log = "";
					if (string.IsNullOrEmpty(user_name))
					{
						log = string.Format("担当者 {0} が呼び出し対応完了しました。", NameToUUIDConvert(staffId));
					}
					else
					{
						log = string.Format("担当者 {0} が\n{1} 様の呼び出し対応完了しました。", NameToUUIDConvert(staffId), user_name);
					}
					// 対応スタッフであっても該当ログ
					SingletonMonoBehaviour<CallIntercomManager>.Instance.LogPopup(log);
				}
			}
		}

		// サーバへ任意の呼出機側リセットを問い合わせ
		public void RpcSend_CallIntercom_Reset(string gimmick_name, bool responseFlag)
		{
			// The buffer is 4+L+2+2 bytes and the writes take 2+4+L+2, so they fill it exactly.
			// The bool occupies a 2-byte slot.
			int gimmickNameLen = MrsGen.UTF8.GetByteCount(gimmick_name) + 20;
			byte[] data = new byte[(uint)(4 + gimmickNameLen + 2 + 2)];
			uint ofs = 0u;
			MrsGen.set_u16(data, ofs, 0); ofs += 2;
			MrsGen.set_i32(data, ofs, gimmickNameLen); ofs += 4;
			MrsGen.set_str(data, ofs, gimmick_name, (uint)gimmickNameLen); ofs += (uint)gimmickNameLen;
			MrsGen.set_bool(data, ofs, responseFlag); ofs += 2;
			// Unlike the other sends, this goes out as an area broadcast instead of per-entity
			// unicasts.
			EntityBroadcast(NearcastType.CALLINTERCOM_RESET, data, 0f);
		}

		// 任意の呼出機インターコムの皇初期化
		private void RpcReceive_CallIntercom_Reset(byte[] _data, uint _ofs)
		{
			// Read order matches RpcSend_CallIntercom_Reset: reserved u16, i32 length, name, then
			// the bool.
			string gimmickName = "";
			bool responseFlag = false;
			ushort rev = MrsGen.get_u16(_data, _ofs); _ofs += 2;
			uint gimmickNameLen = (uint)MrsGen.get_i32(_data, _ofs); _ofs += 4;
			if (!HasBytes(_data, _ofs, gimmickNameLen)) return;
			MrsGen.get_str(_data, _ofs, ref gimmickName, gimmickNameLen); _ofs += gimmickNameLen;
			// Only one byte is required for the bool even though the sender reserves two.
			if (!HasBytes(_data, _ofs, 1)) return;
			responseFlag = MrsGen.get_bool(_data, _ofs);

			// 近くに人がいるかは考慮しない

			// 皇初期化
			if (SingletonMonoBehaviour<CallIntercomManager>.Instance.userType == USER_TYPE.Guest)
			{
				// Guests disable the button for the named intercom whatever responseFlag says.
				int gimmickNumber = SingletonMonoBehaviour<CallIntercomManager>.Instance.IntercomGetNumber(gimmickName);
				if (gimmickNumber >= 0 && gimmickNumber < SingletonMonoBehaviour<CallIntercomManager>.Instance.intercomData.Count())
				{
					SingletonMonoBehaviour<CallIntercomManager>.Instance.intercomData[gimmickNumber].useButtonFlag = false;
				}
			}
			else if (responseFlag == false && SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.haveIntecomName == gimmickName)
			{
				// Staff act only when responseFlag is false. Without callSetting the no-response
				// popup opens. With callSetting set, the flag is cleared only if no call has
				// started.
				if (SingletonMonoBehaviour<CallIntercomManager>.Instance.callSetting == false)
				{
					// 該当スタッフのみに不応答ポップアップを表示
					SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.NotResponse();
				}
				else
				{
					if(SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.startData == null)
					{
						SingletonMonoBehaviour<CallIntercomManager>.Instance.callSetting = false;
					}
				}
			}
		}

		// エリア内配信
		public void RpcSend_CallIntercom_ExitStaff(string from_uuid, string staff_name, string gimmick_name)
		{
			// Both strings carry 20 bytes of slack. With a 10-byte staff name (30) and a 6-byte
			// gimmick name (26), the buffer is 68+30+4+26+2 = 130, the same as 2+64+4+30+4+26.
			int staffNameLen = MrsGen.UTF8.GetByteCount(staff_name) + 20;
			int gimmickNameLen = MrsGen.UTF8.GetByteCount(gimmick_name) + 20;
			byte[] data = new byte[(uint)(68 + staffNameLen + 4 + gimmickNameLen + 2)];
			uint ofs = 0u;
			MrsGen.set_u16(data, ofs, 0); ofs += 2;
			MrsGen.set_str(data, ofs, from_uuid, 64); ofs += 64;
			MrsGen.set_i32(data, ofs, staffNameLen); ofs += 4;
			MrsGen.set_str(data, ofs, staff_name, (uint)staffNameLen); ofs += (uint)staffNameLen;
			MrsGen.set_i32(data, ofs, gimmickNameLen); ofs += 4;
			MrsGen.set_str(data, ofs, gimmick_name, (uint)gimmickNameLen); ofs += (uint)gimmickNameLen;

			// Only the intercom's support staff in the room receive this. The sender is not
			// checked against room info here.
			List<int> entityIdList = new List<int>();
			AreaIntecom areaIntercom = new AreaIntecom();
			areaIntercom = SingletonMonoBehaviour<CallIntercomManager>.Instance.intercomData[SingletonMonoBehaviour<CallIntercomManager>.Instance.IntercomGetNumber(gimmick_name)];
			for (int i = 0; i < areaIntercom.characterUuids.Length; i++)
			{
				RoomUserinfo targetInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(areaIntercom.characterUuids[i]);
				if (targetInfo != null)
				{
					entityIdList.Add(targetInfo.characterId);
				}
			}

			for (int i = 0; i < entityIdList.Count; i++)
			{
				OnUserUnicast((ulong)entityIdList[i], (ushort)NearcastType.CALLINTERCOM_EXITSTAFF, data);
			}
		}

		// スタッフ退出
		private void RpcReceive_CallIntercom_ExitStaff(byte[] _data, uint _ofs)
		{
			// This handler reads its own layout: uuid, then a length-prefixed staff name, then a
			// length-prefixed gimmick name.
			string playerId = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid;
			string staffUuid = "";
			string staffName = "";
			string gimmickName = "";
			ushort rev = MrsGen.get_u16(_data, _ofs); _ofs += 2;
			MrsGen.get_str(_data, _ofs, ref staffUuid, 64); _ofs += 64;
			uint staffNameLen = (uint)MrsGen.get_i32(_data, _ofs); _ofs += 4;
			if (!HasBytes(_data, _ofs, staffNameLen)) return;
			MrsGen.get_str(_data, _ofs, ref staffName, staffNameLen); _ofs += staffNameLen;
			// The second length field is checked separately because the first variable field may
			// end the buffer.
			if (!HasBytes(_data, _ofs, 4)) return;
			uint gimmickNameLen = (uint)MrsGen.get_i32(_data, _ofs); _ofs += 4;
			if (!HasBytes(_data, _ofs, gimmickNameLen)) return;
			MrsGen.get_str(_data, _ofs, ref gimmickName, gimmickNameLen); _ofs += gimmickNameLen;

			if (SingletonMonoBehaviour<CallIntercomManager>.Instance.userType == USER_TYPE.Staff
				&& SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.haveIntecomName == gimmickName)
			{
				// Only staff assigned to the named intercom see the exit log, and callSetting
				// suppresses it.
				if (SingletonMonoBehaviour<CallIntercomManager>.Instance.callSetting == true) return; // 声掛け側のスタッフはログ表示しない

				// 誰の呼び出しに対応しているか
				string user_name = NameToUUIDConvert(staffUuid);
				string log = "";
				if (string.IsNullOrEmpty(user_name))
				{
					log = string.Format("対応中の担当者 {0} がエリアから退出しました。", staffName);
				}
				else
				{
					log = string.Format("{0} 様対応中の\n担当者 {1} がエリアから退出しました。", user_name, staffName);
				}
				// 対応スタッフであっても該当ログを表示する
				SingletonMonoBehaviour<CallIntercomManager>.Instance.LogPopup(log);
			}
		}

		// 対応したスタッフの再入室通知の応答
		public void RpcSend_CallIntercom_ReJoin(string from_uuid, string to_uuid)
		{
			// The fixed payload is 2+64+64 = 130 bytes, with no gimmick name.
			byte[] data = new byte[(uint)130];
			uint ofs = 0u;
			MrsGen.set_u16(data, ofs, 0); ofs += 2;
			MrsGen.set_str(data, ofs, from_uuid, 64); ofs += 64;
			MrsGen.set_str(data, ofs, to_uuid, 64); ofs += 64;

			RoomUserinfo info = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(to_uuid);
			if (info != null)
			{
				// Only to_uuid receives it, and nothing is sent if that uuid has no room entry.
				OnUserUnicast((ulong)info.characterId, (ushort)NearcastType.CALLINTERCOM_REJOIN, data);
			}
		}

		// 対応者として再入室を許可する
		private void RpcReceive_CallIntercom_ReJoin(byte[] _data, uint _ofs)
		{
			// The first uuid is the sender and is read as the user. The second is the addressee,
			// read as the staff.
			string playerId = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? string.Empty;
			string userUuid = "";
			string staffUuid = "";
			ushort rev = MrsGen.get_u16(_data, _ofs); _ofs += 2;
			MrsGen.get_str(_data, _ofs, ref userUuid, 64); _ofs += 64;
			MrsGen.get_str(_data, _ofs, ref staffUuid, 64); _ofs += 64;

			// 再入室の通知が自分が出したか
			if (playerId == userUuid) return;

			// 初期化未終了防止
			if (SingletonMonoBehaviour<CallIntercomManager>.Instance.isWorld == false)
			{
				UnityEngine.Debug.LogError("初期化処理が呼ばれていない");
				return;
			}

			// 該当ユーザーか判定
			if (playerId == staffUuid)
			{
				// Pending data that still exists ends processing quietly, so the stored state is
				// never overwritten.
				if(SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.applyData != null)
				{
					// 双方の通知が成功して1人目の入室許可で保存情報削除済みのはずだが
					// 成功失敗にかかわらず予定情報を消しに来ているだけの可能性があるため
					// 例外は吐かずに実行を止めるだけにする
					return;
				}

				// 再入室通知を受け取ったことを通知情報に記録(ゲームオブジェクト復元時に再入室通知を投げるかの判定に使う)
				SingletonMonoBehaviour<CallIntercomManager>.Instance.joinReadFlag = true;

				// このデータが入った状態だと入室のタイミングで対応中スタックにあるだけの人に強制テキストチャットが張られてしまう
				// 対応前情報を更新
				Ui.Common.Intercom.IntercomData user_data = new Ui.Common.Intercom.IntercomData();
				// applyData holds the pending user without a join number, while startData below
				// also carries user_no.
				user_data.user_uuid = userUuid;
				user_data.user_name = NameToUUIDConvert(userUuid);
				user_data.staff_uuid = staffUuid;
				SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.applyData = user_data;

				Ui.Common.Intercom.IntercomData u_data = new Ui.Common.Intercom.IntercomData();
				u_data.user_uuid = userUuid;
				u_data.user_name = NameToUUIDConvert(userUuid);
				u_data.user_no = SingletonMonoBehaviour<CallIntercomManager>.Instance.JoinNumberConvert(userUuid);
				u_data.staff_uuid = staffUuid;
				SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.startData = u_data;

				// 一度確認表示するようにする
				SingletonMonoBehaviour<CallIntercomManager>.Instance.callSetting = true;
			}
		}

		// 再入室/重複入室通知
		public void RpcSend_CallIntercom_ReStart(string from_uuid, string to_uuid, string gimmick_name)
		{
			int gimmickNameLen = MrsGen.UTF8.GetByteCount(gimmick_name) + 20;
			// The size is 134+L, as in Reply and Done, written here without the uint cast.
			byte[] data = new byte[4 + 128 + gimmickNameLen + 2];
			uint ofs = 0u;
			MrsGen.set_u16(data, ofs, 0); ofs += 2;
			MrsGen.set_str(data, ofs, from_uuid, 64); ofs += 64;
			MrsGen.set_str(data, ofs, to_uuid, 64); ofs += 64;
			MrsGen.set_i32(data, ofs, gimmickNameLen); ofs += 4;
			MrsGen.set_str(data, ofs, gimmick_name, (uint)gimmickNameLen); ofs += (uint)gimmickNameLen;

			List<int> entityIdList = new List<int>();
			RoomUserinfo info = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(to_uuid);
			if (info != null)
			{
				// Recipients are the user in to_uuid plus the intercom's support staff in the
				// room.
				entityIdList.Add(info.characterId);
				AreaIntecom areaIntercom = new AreaIntecom();
				areaIntercom = SingletonMonoBehaviour<CallIntercomManager>.Instance.intercomData[SingletonMonoBehaviour<CallIntercomManager>.Instance.IntercomGetNumber(gimmick_name)];
				for (int i = 0; i < areaIntercom.characterUuids.Length; i++)
				{
					RoomUserinfo targetInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(areaIntercom.characterUuids[i]);
					if (targetInfo != null)
					{
						entityIdList.Add(targetInfo.characterId);
					}
				}

				for (int i = 0; i < entityIdList.Count; i++)
				{
					OnUserUnicast((ulong)entityIdList[i], (ushort)NearcastType.CALLINTERCOM_RESTART, data);
				}
			}
		}

		// 再入室/重複入室通知受け取り
		private void RpcReceive_CallIntercom_ReStart(byte[] _data, uint _ofs)
		{
			string playerId = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? string.Empty;
			string staffUuid = "";
			string userUuid = "";
			string gimmickName = "";
			ushort rev = MrsGen.get_u16(_data, _ofs); _ofs += 2;
			// The sender's uuid is read as the staff and the addressee's as the user.
			MrsGen.get_str(_data, _ofs, ref staffUuid, 64); _ofs += 64;
			MrsGen.get_str(_data, _ofs, ref userUuid, 64); _ofs += 64;
			uint gimmickNameLen = (uint)MrsGen.get_i32(_data, _ofs); _ofs += 4;
			if (!HasBytes(_data, _ofs, gimmickNameLen)) return;
			MrsGen.get_str(_data, _ofs, ref gimmickName, gimmickNameLen); _ofs += gimmickNameLen;

			// スタッフ判定
			// 退室時と同じ挙動にする
			if (SingletonMonoBehaviour<CallIntercomManager>.Instance.userType == USER_TYPE.Staff
				&& SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.haveIntecomName == gimmickName)
			{
				// このタイミングが一番確実にテキストチャットに繋げることができる
				if (playerId == staffUuid && SingletonMonoBehaviour<PrivateTextChatManager>.Instance.GetParticipationInfo(userUuid) == null)
				{
					// The addressed staff joins the user's chat here if not yet joined, before the
					// callSetting check can return.
					SingletonMonoBehaviour<PrivateTextChatManager>.Instance.CommonAccept(userUuid);
				}

				// This return exits the whole method, so the user-side steps below are also
				// skipped on this client.
				if (SingletonMonoBehaviour<CallIntercomManager>.Instance.callSetting == true) return; // 声掛け側のスタッフはログ表示しない
				// 誰の呼び出しに対応しているか
				string user_name = NameToUUIDConvert(userUuid);
				string log = "";
				if (string.IsNullOrEmpty(user_name))
				{
					// The same empty-name rule as elsewhere chooses between the two re-entry
					// messages.
					log = string.Format("対応中の担当者 {0} がエリアに再入室しました。", NameToUUIDConvert(staffUuid));
				}
				else
				{
					log = string.Format("{0} 様対応中の\n担当者 {1} がエリアに再入室しました。", user_name, NameToUUIDConvert(staffUuid));
				}
				// 対応スタッフであっても該当ログを表示する
				SingletonMonoBehaviour<CallIntercomManager>.Instance.LogPopup(log);
			}

			// ユーザー判定
			if (playerId != userUuid) return;
			// 再入室通知を受け取ったことを通知情報に記録(ゲームオブジェクト復元時に再入室通知を投げるかの判定に使う)
			SingletonMonoBehaviour<CallIntercomManager>.Instance.joinReadFlag = true;

			// 重複参加の場合テキストチャットを貼りなおす
			// 成立したので、テキストチャットにフォーカスを置く(通信失敗対策にまだテキストチャットに参加していない場合、テキストチャットに参加する)
			if (SingletonMonoBehaviour<PrivateTextChatManager>.Instance.GetParticipationInfo(staffUuid) == null)
			{
				// The user joins the staff's chat only when no participation exists yet.
				SingletonMonoBehaviour<PrivateTextChatManager>.Instance.CommonAccept(staffUuid);
			}
		}

		// 受信データの残りが指定バイト数以上あるか
		private static bool HasBytes(byte[] data, uint ofs, uint len)
		{
			// The offset is checked against the length before the subtraction, so the unsigned
			// difference cannot wrap. With a 200-byte buffer, ofs 134 and len 26, 26 ≤ 66 gives
			// true. With ofs 210 the result is false before any subtraction.
			return data != null && ofs <= (uint)data.Length && len <= (uint)data.Length - ofs;
		}

		// ユーザー名取得 IDからユーザー名を取得
		private string NameToUUIDConvert(string uuid)
		{
			string name = "";
			// Room info is tried first. The local player's own name is used only when the uuid has
			// no room entry and matches the logged-in character.
			RoomUserinfo info = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(uuid);
			if (info == null)
			{
				var playerId = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? string.Empty;
				if (playerId == uuid) return GetPlayerName(); // 自分だったら名前はここからでる
			}
			name = info?.name ?? "";
			if (string.IsNullOrEmpty(name) == false) return name;
			else
			{
				// A missing or empty name is logged and returned as an empty string, which callers
				// use to pick their shorter message.
				UnityEngine.Debug.LogError("ユーザー名取得失敗");
				return "";
			}
		}

		protected void SetAvatarParam(GameObject gObj)
		{
			// The first AvatarParameter found under gObj is cached. Later calls keep it, and
			// Unity's bool conversion treats a destroyed gObj as false.
			if (gObj && avatarParam == null)
			{
				avatarParam = gObj.GetComponentInChildren<Delta.Avatar.AvatarParameter>();
			}
		}

		protected void SetOtherPlayer()
		{
			// Only name plates of other players get the OtherPlayer component, and it is stored on
			// both this object and the name plate.
			if (namePlate != null && namePlate.isSelfPlayer == false && otherPlayer == null)
			{
				otherPlayer = GetComponent<Delta.Avatar.OtherPlayer>();
				namePlate.otherPlayer = otherPlayer;
			}
		}
		protected Delta.Avatar.OtherPlayer GetOtherPlayer()
		{
			if (otherPlayer == null)
			{
				// The result can still be null when the name plate is missing or belongs to the
				// local player.
				SetOtherPlayer();
			}

			return otherPlayer;
		}

		/// <summary>
		/// SEND WORLDDAT を受信して呼ぶ
		/// </summary>
		/// <param name="data"></param>
		public void RecieveInitData(byte[] data)
		{
			// The loop follows Enum.GetValues order and stops entirely at MAX_, so values sorted
			// after it are never dispatched.
			foreach (NearcastType item in Enum.GetValues(typeof(NearcastType)))
			{
				if (item == NearcastType.MAX_)
				{
					return;
				}

				ushort type = (ushort)item;
				// Each type gets a copy of data starting at the index equal to its numeric value.
				// For example, type 3 receives data from index 3 onward.
				RecieveData(type, data.Skip((int)type).ToArray());
			}
		}
	}
}
