/*
 * Packs and unpacks the small fixed-layout byte payloads that an avatar's sync component exchanges
 * with nearby or specific peers, and routes incoming chat text. Each send method writes its fields
 * at fixed offsets with MrsGen and passes the buffer to EntityNearcast, OnNearcast or
 * OnUserUnicast. The matching receive method reads the same offsets in the same order, so any
 * layout change must be made to both sides. Jump, chair and speed data are stored in fields, and
 * chat is filtered, shown as a callout or toast, and written to the RT log. Waiting-line and
 * private-chat receivers first drop packets sent by the local character or not meant for it, then
 * hand the data to their managers.
 */
namespace Delta.Network.RealTime{
	using System.Linq;
	using IwSdk.Common.Constant;
	using System.Text;
	using System.Collections.Generic;
	using UnityEngine;
	using Delta.VtClient;
	using Delta.VtClient.Gimmick;
	using Delta.Avatar;
	using Delta.Avatar.Animation;
	using Delta.Core.Language;
	using Delta.Core.GameTime;
	using Delta.Network.Container;
	using UnityEngine.Events;
	using Delta.Ui.Common;
	using Delta.Ui.World;
	using Delta.Ui.GameMenu;
	using Delta.WaitingLine;
	using Delta.Device;
	using Utility = Delta.Core.Utility;
	using static IWClient;

	public partial class MunObjSync : MonoBehaviour
	{
		public void RpcRecv_ChangeAuthorityInfo(byte[] _data)
		{
			// Layout: u64 id at 0, then a u32 length at 8 followed by the UTF-8 trigger name in a
			// 64-byte slot, a bool at 72, and i32 values at 73 and 77.
			uint ofs = 0;
			ulong id = 0;
			uint len = 0;
			string szTriggerName = "";
			bool isOwner = false;
			
			id = MrsGen.get_u64(_data,ofs);
			ofs += 8;

			len = MrsGen.get_u32(_data,ofs);
			// The name starts 4 bytes past the length prefix. The offset then jumps a fixed 64
			// bytes whatever len is, so with len 5 the bytes 12..16 are read and the owner flag is
			// still taken from offset 72.
			szTriggerName = ((Encoding)MrsGen.UTF8).GetString(_data, (int)ofs + 4, (int)len);
			ofs += 64;

			isOwner = MrsGen.get_bool(_data, ofs);
			ofs += 1;

			var x32 = MrsGen.get_i32(_data, ofs);
			ofs += 4;
			var z32 = MrsGen.get_i32(_data, ofs);

			// The owner ID array is copied into a list for editing and written back as a new array
			// only when membership actually changes. Adding an ID that is already present, or
			// removing one that is absent, leaves the array untouched.
			List<int> list = new List<int>(UserInfoManager.getInstance.UserInfo.JoinRoomInfo.ownerCharacterIds);
			if (isOwner)
			{
				if (!list.Contains((int)id))
				{
					list.Add((int)id);
					UserInfoManager.getInstance.UserInfo.JoinRoomInfo.ownerCharacterIds = list.ToArray();
				}
			}
			else
			{
				if (list.Contains((int)id))
				{
					list.Remove((int)id);
					UserInfoManager.getInstance.UserInfo.JoinRoomInfo.ownerCharacterIds = list.ToArray();
				}
			}
			// Authority and the world authority area are re-evaluated after every packet, even
			// when the owner list did not change.
			UserInfoManager.getInstance.UserAuthorityUpdate();
			IW_BridgeGimmick.instance.WorldAuthorityAreaCheck();
			return;
		}
		
		public void RpcSend_JumpInfo(Vector3 _jumpStartPos)
		{
			// The local start position is stored before sending. Peers get three floats at offsets
			// 0, 4 and 8 in a JUMP_LEN buffer, which their receiver checks against the same
			// length.
			jumpStartPos = _jumpStartPos;

			var data = new byte[JUMP_LEN];
			uint ofs = 0;
			MrsGen.set_f32(data,ofs, _jumpStartPos.x);
			ofs += 4;
			MrsGen.set_f32(data,ofs, _jumpStartPos.y);
			ofs += 4;
			MrsGen.set_f32(data,ofs, _jumpStartPos.z);
			
			EntityNearcast(NearcastType.JUMP_INFO, data, 0f);
		}
		
		//移動速度設定(>1.0:速 <1.0:遅)
		public void RpcSend_MoveSpeedRate(float rate)
		{
			this.moveSpeedRate = rate;
			// Both speeds scale from the MoveManager bases; a rate of 1.5 gives 1.5 × MOVE_SPEED
			// and 1.5 × RUN_SPEED. The rate is applied as given here, while the receiver replaces
			// any non-positive rate with 1.
			moveSpeed = MoveManager.MOVE_SPEED * moveSpeedRate;
			runSpeed = MoveManager.RUN_SPEED * moveSpeedRate;
			var data = new byte[4];
			MrsGen.set_f32(data, 0, rate);
			EntityNearcast(NearcastType.MOVE_SPEED_RATE, data, 0f);
		}

		public void RpcSend_OnChair(bool onChair)
		{
			// The sender updates its own chair flag at once, whereas a received chair state only
			// queues a request through SetRequestSitChair.
			this.isOnChair = onChair;
			var data = new byte[1];
			MrsGen.set_bool(data, 0, onChair);
			EntityNearcast(NearcastType.CHAIR_SYNC, data, 0f);
		}

		public void OnShowChatScrenn(ClientReceiver.ChannelType type, string msg)
		{
			// The channel is passed to handlers as its int value, and nothing happens when no
			// handler is attached.
			if(OnShowChatMessageScreen != null)
			{
				OnShowChatMessageScreen(msg, (int) type, this);
			}
			
		}

		/// <summary>
		/// チャットメッセージ受信
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="type"></param>
		/// <param name="msg"></param>
		public void Recv_ChatText(ulong userID, ClientReceiver.ChannelType type, string msg)
		{
			// The text is expected to be JSON for TextChatMessage. If parsing throws, the raw text
			// is wrapped in a fallback message whose id is the hash of "userID-gameUnixTime" and
			// whose target and system flags are empty or false.
			TextChatMessage chatMessage = null;
			try {
				chatMessage = JsonUtility.FromJson<TextChatMessage>(msg);
				msg = chatMessage.text;
			} catch (System.Exception e) {
				chatMessage = new TextChatMessage(
					string.Format("{0}-{1}",
						userID.ToString(),
						Utility.SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime()
					).GetHashCode().ToString(),
					msg,
					"",
					"",
					"",
					"",
					false,
					false
				);
				Debug.LogWarning(e);
			}


			// These two values decide who the RT log entry is attributed to. They are filled only
			// on the branches below and stay 0 and null otherwise.
			ulong localUserID = 0;
			string localUUID = null;
			ENTITY_TYPE entityType = EntityType;
			string myCharacterUUID = Utility.SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
			bool isOtherPlayerCharacter = false;
			var uuid = CharacterID ?? "";
			RTLogCommandId commandId = RTLogCommandId.None; // コマンド保存用

			// Any message whose send_uuid differs from the local login character is treated as
			// another player's, even when this component belongs to the local player, and the
			// sender UUID is used from then on. When the login UUID is null, this entity's own
			// type is kept.
			if(myCharacterUUID != null) {
				if (myCharacterUUID != chatMessage.send_uuid) {
					entityType = ENTITY_TYPE.OtherPlayerCharacter;
					isOtherPlayerCharacter = true;
					uuid = chatMessage.send_uuid;
				}
			}
			
			if(entityType == ENTITY_TYPE.MyPlayerCharacter) {
				var info = UserInfoManager.getInstance?.UserInfo?.LoginInfo;
				if(null != info) {
					localUserID = (ulong)info.characterId;
					localUUID = info.characterUuid;
				}
				// Command detection rewrites msg through the out parameter, so later steps see the
				// text without command decoration.
				commandId = RTLogManager.Instance.GetRTLogCommandId(localUUID, msg, out msg);
				// Broadcast command: one leading "/all " or "/eventall " prefix is stripped and
				// the text becomes a 10-second toast plus the system attention text. The method
				// then returns, so the message is not logged. Replace removes every occurrence, so
				// "/all hi /all x" becomes "hi x".
				if (commandId == RTLogCommandId.All)
				{
					// 10秒固定で表示する
					if(msg.StartsWith("/all "))
					{
						msg = msg.Replace("/all ", "");
					}
					else if (msg.StartsWith("/eventall "))
					{
						msg = msg.Replace("/eventall ", "");
					}
					// A message that is empty once spaces are removed, such as "   ", shows no
					// toast, but the attention text is still set.
					if (ToastMessageManager.HasInstance && !string.IsNullOrEmpty(msg.Replace(" ", "")))
					{
						ToastMessageManager.Instance.Show(msg, 10f);
					}
					AttentionManager.Instance.SetText(AttentionManager.TextId.System, msg);
					return;
				}
			} else if(entityType == ENTITY_TYPE.OtherPlayerCharacter) {

				//ブロックリストチェック
				if (isOtherPlayerCharacter)
				{
					if ( Utility.SingletonMonoBehaviour<ReportManager>.Instance.IsExistBlockList(chatMessage.send_uuid) ) {
						return;
					}
				}else if(CharacterID != null && Utility.SingletonMonoBehaviour<ReportManager>.Instance.IsExistBlockList(CharacterID))
				{
					return;
				}
				
				commandId = RTLogManager.Instance.GetRTLogCommandId(uuid, msg, out msg);
				// The callout is shown here only for a plain, non-direct message where the sender
				// was not re-identified. Messages from a mismatched sender get their callout
				// later, in the non-direct branch.
				if(commandId == RTLogCommandId.None && chatMessage.to_uuid == "" && isOtherPlayerCharacter == false) {
					ShowChatText(msg, (int)type);
				} else if(commandId == RTLogCommandId.All)	{
					// 10秒固定で表示する
					if (msg.StartsWith("/all ")) {
						msg = msg.Replace("/all ", "");
					} else if (msg.StartsWith("/eventall ")) {
						msg = msg.Replace("/eventall ", "");
					}
					if(ToastMessageManager.HasInstance && !string.IsNullOrEmpty(msg.Replace(" ", ""))) {
						ToastMessageManager.Instance.Show(msg, 10f);
					}
					AttentionManager.Instance.SetText(AttentionManager.TextId.System, msg);
					return;
				}
				// Other-player messages are attributed to this entity's UserID, with the UUID
				// replaced by the sender's UUID when the sender differed.
				localUserID = UserID;
				localUUID = uuid;
				if(isOtherPlayerCharacter)
				{
					localUUID = chatMessage.send_uuid;
				}
			}

			// A non-empty to_uuid marks a direct message. Every path in this block returns, so
			// direct messages go to the direct chat log and never reach the RT log below.
			if (chatMessage.to_uuid != "") {
				// The area-move command is honoured only in the Ticket flow, only from a sender
				// with Manager authority, and only when it is addressed to the local character.
				if ((Utility.AppConfig.flowType == Utility.AppConfig.FlowType.Ticket)
					&& (RoomInfoManager.Instance.GetSearchAuthority(chatMessage.send_uuid) == IW_AuthorityType.IW_AuthorityType_Manager)
					&& msg.StartsWith("/areamove")) {							
					// 指定したイベントメンバーだけで動作する。
					// /areamove roomuuid spawnparameter
					// とりあえず該当イベントスペースに移動させて
					// spawnparameterで自動追従かけます
					if (chatMessage.to_uuid != (UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "")) {
						
						return;
					}

					// Example parse: "/areamove R1 spawnA" leaves " R1 spawnA". The first loop
					// skips one leading space and collects "R1" up to the next space.
					var param = msg.Replace("/areamove", "");
					var roomUUID = "";
					var objName = "";
					var eventTicketInfo = UserInfoManager.Instance?.eventTicketInfo;
					if (eventTicketInfo == null) {
						eventTicketInfo = null;
					}
					var info = eventTicketInfo;

					Container.EventAreaInfo areainfo = null;
					
					for(int i = 0;i < param.Length; i++) {
						var npc = param.Substring(i, 1);
						
						if (npc == " ") {
							if (i == 0) {
								continue;
							} else {
								break;
							}
						} else {
							roomUUID += npc;
						}
					}

					// Removing the room UUID leaves "  spawnA". The second loop tolerates spaces
					// only at indexes 0 and 1, so objName becomes "spawnA", and a space anywhere
					// later ends the name.
					param = param.Replace(roomUUID, "");

					for(int i = 0;i < param.Length; i++) {
						var npc = param.Substring(i, 1);
						
						if (npc == " ") {
							switch (i) {
								case 0:
									continue;
								case 1:
									continue;
							}
							break;
						} else {
							objName  += npc;
						}
					}

					if(info == null) {
						return;
					}

					// The parsed room UUID must match the roomUuid of one of the ticket's event
					// areas. Without ticket info or a match, nothing happens.
					for(int i = 0; i < info.eventAreaInfos.Length; i++) {
						var uuidcheck = info.eventAreaInfos[i]?.roomUuid ?? "";
						if(roomUUID == uuidcheck) {
							areainfo = info.eventAreaInfos[i];
							break;
						}
					}

					if(areainfo == null) {
						return;
					}

					// The spawn object name is stored before the confirmation popup appears. OK
					// keeps it and travels to the area, while Cancel clears it again.
					FrontierNetworkManager.Instance.joinSpawnObjName = objName;
					((Common2ButtonPopup)PopupManager.Instance.OpenPopup(
							"Prefab/Menu/_Main/PopupCommon_2Button",
							isWorldView: false,
							isAnimation: false))
						?.Initialize(
							Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
							Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_munobjsync_1_1"),
							new Common2ButtonPopup.Param(
								Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
								() => {
									var areaDetail = (AreaDetail)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AreaDetail", isAnimation:false);
									// With its scale at zero, the area detail popup stays
									// invisible while it is initialised and GoWorld starts the
									// move.
									areaDetail.transform.localScale = UnityEngine.Vector3.zero;
									areaDetail.isFocusClose = true;
									areaDetail.InitializeEventAreaInfo(
										areainfo,
										null,
										0,
										null,
										null
									);
									areaDetail.GoWorld();
								},
								close:true,
								_se:"se_common_ok"),
							new Common2ButtonPopup.Param(
								Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
								() => {
									FrontierNetworkManager.Instance.joinSpawnObjName = "";
								},
								close:true,
								_se:"se_common_cancel"
							),
							maxWord: 1000
					);
					
					return;
				}
				// Every direct message that is not an area move is recorded in the direct chat
				// log, whoever it is addressed to.
				Utility.SingletonMonoBehaviour<UiRTDirectTextChatLog>.Instance.LogSet(chatMessage.uuid,
					chatMessage.send_uuid,
					chatMessage.my_name,
					chatMessage.to_uuid,
					chatMessage.to_name,
					chatMessage.text);
				// A direct message gets a callout only when it is addressed to the local
				// character, shown on another player's entity, and sent by someone other than the
				// local character.
				if(chatMessage.to_uuid == (UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "") && EntityType == ENTITY_TYPE.OtherPlayerCharacter) {
					if (isOtherPlayerCharacter) {
						ShowChatText(msg, (int) type);
					}
				}
				return;
			} else {
				// Public messages on another player's entity show a callout unless they are
				// flagged as system messages. Execution then continues to logging.
				if(EntityType == ENTITY_TYPE.OtherPlayerCharacter && chatMessage.isSystemMessage == false) {
					ShowChatText(msg, (int) type);
				}
			}
			
			var _date = Utility.SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime();
			// The entry records this entity, the attributed user, the command-stripped text, the
			// message id, the game time, the command and the message flags.
			var data = new RTLogData(
				0,
				EntityID,
				(int)entityType,
				localUserID,
				localUUID,
				string.Empty,
				877,
				null,
				msg,
				chatMessage.uuid,
				_date,
				commandId,
				chatMessage.isSystemMessage,
				chatMessage.isBehaviorMessage);
			if(isOtherPlayerCharacter)
			{
				data.SetAccountName(chatMessage.my_name);
			}
			// b_value is true only for the personal channel.
			data.b_value = (type == ClientReceiver.ChannelType.C_PERSONAL) ? true : false;
			// The log type is the channel value plus one, so a channel with value 0 is logged
			// under RTLogType value 1. The two enums must stay aligned for this to work.
			RTLogType logType = (RTLogType)System.Enum.ToObject(typeof(RTLogType), (int)type + 1);
			RTLogManager.Instance.Add(logType, data);
		}

		public void ShowChatText(string _text, int _callout)
		{
			// The app config switch turns off every callout. A missing text component is also
			// skipped without error.
			if (!Utility.AppConfig.Instance.showChatCallout)
			{
				return;
			}
			textChatText?.ShowText(_text, _callout);
		}

		
		public void HideChatText()
		{
			textChatText?.HideText();
		}

		//#マイクアイコン表示(送信)
		public void RpcSend_MicIcon( bool vcMicMute )
		{
			// Payload is a single bool at offset 0, which RpcRecv_MicIcon reads back.
			var data = new byte[1];

			MrsGen.set_bool( data, 0, vcMicMute );
			
			EntityNearcast( NearcastType.MIC, data, 0f );
		}
	
		//#マイクアイコン表示(受信)
		public void RpcRecv_MicIcon( byte[] _data )
		{
			bool vcMicMute = MrsGen.get_bool( _data, 0 );
			// The received mute state is stored and then pushed to the voice chat display.
			isMicMuted_ = vcMicMute;
			SetVoiceChatInfoMicMuted(isMicMuted_);
		}
		
		//#カメラアイコン表示(送信)
		public void RpcSend_CamIcon( bool camMute )
		{
			var data = new byte[1];

			// Sending camera mute also updates the local display; the mic sender does not.
			MrsGen.set_bool( data, 0, camMute );
			
			EntityNearcast( NearcastType.CAM, data, 0f );
			SetVoiceChatInfoCamMuted(camMute);
		}
	
		//#カメラアイコン表示(受信)
		public void RpcRecv_CamIcon( byte[] _data )
		{
			bool camMute = MrsGen.get_bool( _data, 0 );
			isCamMuted_ = camMute;
			SetVoiceChatInfoCamMuted(camMute);
		}
		//#カメラ上下左右反転(送信)
		public void RpcSend_CamFlip( bool flipH, bool flipV )
		{
			var data = new byte[2];

			// Horizontal flip goes at byte 0 and vertical flip at byte 1, matching the receive
			// order.
			MrsGen.set_bool( data, 0, flipH );
			MrsGen.set_bool( data, 1, flipV );
			
			EntityNearcast( NearcastType.CAM_FLIP, data, 0f );
		}
	
		//#カメラ上下左右反転(受信)
		public void RpcRecv_CamFlip( byte[] _data )
		{
			bool flipH	= MrsGen.get_bool( _data, 0 );
			bool flipV	= MrsGen.get_bool( _data, 1 );
			SetVoiceChatInfoCamFlip( flipH, flipV );
		}
		//#カメラ解像度(送信)
		public void RpcSend_CamResolution( int w, int h )
		{
			var data = new byte[8];

			// Width and height are sent as i32 values at offsets 0 and 4.
			MrsGen.set_i32( data, 0, w );
			MrsGen.set_i32( data, 4, h );
			
			EntityNearcast( NearcastType.CAM_RESOLUTION, data, 0f );
		}
	
		//#カメラ解像度(受信)
		public void RpcRecv_CamResolution( byte[] _data )
		{
			int w	= MrsGen.get_i32( _data, 0 );
			int h	= MrsGen.get_i32( _data, 4 );
			SetVoiceChatInfoCamResolution( w, h );
		}
		
		/// <summary>
		/// ジャンプ情報受け取り
		/// </summary>
		/// <param name="_data"></param>
		public void RpcRecv_JumpInfo( byte[] _data )
		{
			// Packets shorter than the jump payload are dropped before any read, so a truncated
			// packet cannot be read past its end.
			if( _data.Length < JUMP_LEN ) return;

			if(isOnChair)
			{
				//椅子に座っていて変な位置に飛ぶ場合の考慮
				return;
			}
			
			uint ofs = 0;
			// The position is adjusted by AdjustAreaDist before use. Only a flag is raised here;
			// the jump itself is not performed in this method.
			jumpStartPos.x = MrsGen.get_f32(_data, ofs);
			ofs += 4;
			jumpStartPos.y = MrsGen.get_f32(_data, ofs);
			ofs += 4;
			jumpStartPos.z = MrsGen.get_f32(_data, ofs);
			jumpStartPos = AdjustAreaDist(jumpStartPos);

			recvedJump = true;
		}

		/// <summary>
		/// 移動速度設定受け取り(>1.0:速い <1.0:遅い)
		/// </summary>
		/// <param name="_data"></param>
		public void RpcRecv_MoveSpeedRate(byte[] _data)
		{
			moveSpeedRate = MrsGen.get_f32(_data, 0);
			// Zero or negative rates fall back to 1, so speeds return to the base values, while a
			// rate of 0.5 halves both speeds.
			if (moveSpeedRate <= 0f) {
				moveSpeedRate = 1f;
			}
			moveSpeed = MoveManager.MOVE_SPEED * moveSpeedRate;
			runSpeed = MoveManager.RUN_SPEED * moveSpeedRate;
		}

		public void RpcRecv_ChairSync(byte[] _data) {
			var isOnChair = MrsGen.get_bool(_data, 0);
			// The received chair state is only queued here, not applied directly.
			SetRequestSitChair(isOnChair);
		}
		
		private void SetRequestSitChair(bool isChair) {
			// Without an avatar (a destroyed object counts as none), the chair flag is set
			// immediately. The request is recorded either way.
			if(!avatarParam) {
				isOnChair = isChair;
			}

			requestSitChair_ = true;
			requestOnChair_ = isChair;
		}

		private void SetChairSync(bool isChair) {
			// Nothing happens when the state is unchanged. Sitting turns off IK sync and gravity,
			// and standing turns them back on.
			if(isOnChair == isChair) {
				return;
			}

			avatarParam.IKSync = !isChair;

			// The chair flag and the animator parameter change only when the avatar has an
			// animation manager.
			if(avatarParam && avatarParam.AnimationManager) {
				isOnChair = isChair;
				var animParam = avatarParam.AnimationManager?.AnimationParamMgr;
				isGracityEnable = !isOnChair;
				animParam?.SetAnimationParameter(AnimationManager.AnimationParameterType.IsOnChair, isChair);
			}
		}
		
		
		//#VRM同期フラグ切り替え(送信)
		public void RpcSend_VRMIsSync( bool vrmSync )
		{
			var data = new byte[1];

			// Payload is a single bool at offset 0 sent as VRM_SYNC.
			MrsGen.set_bool( data, 0, vrmSync );
			
			EntityNearcast( NearcastType.VRM_SYNC, data, 0f );
		}
		
		//#VRM同期フラグ切り替え(受信)
		public void RpcRecv_VRMIsSync( byte[] _data, uint ofs )
		{
		}
		
		public void RpcSend_SyncHost(string hostuuid, uint waitobjid, string syncparam) {

			// The string length is measured in UTF-8 bytes, not characters, and is extended by
			// VRM_FACERIG_MOUTH_LEN. The same value is both written as the length field and used
			// as the string slot size.
			int syncparamlen = ((Encoding)MrsGen.UTF8).GetByteCount(syncparam);
			
			int paramLength = syncparamlen + VRM_FACERIG_MOUTH_LEN;

			// Layout: a zero u16 at 0, the host UUID in a 64-byte slot at 2, the u32 object ID at
			// 66, the i32 length at 70 and the string from 74.
			var data = new byte[CAST_LEVEL_UP_LEN + paramLength + 2];
			uint ofs = 0;
			MrsGen.set_u16(data, ofs, (ushort)0);
			ofs += 2;
			MrsGen.set_str(data,ofs, hostuuid,64);
			ofs += 64;
			MrsGen.set_u32(data, ofs, waitobjid);
			ofs += 4;
			MrsGen.set_i32(data, ofs, paramLength);
			ofs += 4;
			MrsGen.set_str(data, ofs, syncparam, (uint)paramLength);
			ofs += (uint)paramLength;
			OnNearcast.Invoke(
							this,
							884,
							0,
							data,
							false,
							true);
			
			// 自分ではRPCを投げているので、受け取りは通知を行わない
		}

		private void RpcReceive_SyncHost(byte[] _data, uint _ofs) {

			// A missing login counts as an empty UUID, so the host check below still works.
			var myuuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid;

			if (myuuid == null) {
				myuuid = "";
			}
			
			uint ofs = _ofs;
			string hostuuid = "";
			uint waitobjid = 0;
			string syncparam = "";		

			// The leading u16 is skipped and the rest is read in send order, with the string
			// length taken from the packet itself.
			MrsGen.get_u16(_data, ofs);
			ofs += 2;
			MrsGen.get_str(_data,ofs,ref hostuuid,64);
			ofs += 64;
			waitobjid = MrsGen.get_u32(_data, ofs);
			ofs += 4;
			uint syncparamLength = (uint)MrsGen.get_i32(_data, ofs);
			ofs += 4;
			MrsGen.get_str(_data, ofs, ref syncparam, syncparamLength);

			// The host itself ignores its own sync; every other receiver forwards it to the
			// waiting-line manager.
			if(myuuid == hostuuid) {
				return;
			}

			WaitingLineManager.Instance.ReceiveSyncHostRPC(waitobjid, syncparam, hostuuid);
		}

		public void RpcSend_JoinWaitingLine(string hostuuid, string guestuuid, uint waitobjid, ulong referenceid) {
			// 198 bytes = 2 (u16) + 64 host + 64 guest + 4 object ID + 64 for the reference ID
			// written as a decimal string.
			var data = new byte[198];
			uint ofs = 0;
			MrsGen.set_u16(data, ofs, (ushort)0);
			ofs += 2;
			MrsGen.set_str(data, ofs, hostuuid, 64);
			ofs += 64;
			MrsGen.set_str(data, ofs, guestuuid, 64);
			ofs += 64;
			MrsGen.set_u32(data, ofs, waitobjid);
			ofs += 4;
			MrsGen.set_str(data, ofs, referenceid.ToString(), 64);
			ofs += 64;
			OnNearcast.Invoke(
							this,
							885,
							0,
							data,
							false,
							true);
			
			// 自分ではRPCを投げているので、受け取りは通知を行わない
		}

		private void RpcReceive_JoinWaitingLine(byte[] _data, uint _ofs) {
			var myuuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
			
			uint ofs = _ofs;
			string hostuuid = "";
			string guestuuid = "";
			string guestcachedid="";
			uint waitobjid = 0;
			
			MrsGen.get_u16(_data, ofs);
			ofs += 2;
			MrsGen.get_str(_data,ofs,ref hostuuid,64);
			ofs += 64;
			MrsGen.get_str(_data,ofs,ref guestuuid,64);
			ofs += 64;		
			waitobjid = MrsGen.get_u32(_data, ofs);
			ofs += 4;
			MrsGen.get_str(_data, ofs, ref guestcachedid, 64);
		
			//自分は自分の信号は受け取らない
			if(myuuid == guestuuid) {
				return;
			}

			//ホスト以外は通知先ではない
			if(myuuid != hostuuid) {
				return;
			}

			// The reference ID is parsed back from its decimal text, and Convert.ToUInt64 throws
			// if that field is not numeric.
			WaitingLineManager.Instance.ReceiveJoinWaitingLineRPC(guestuuid, waitobjid, System.Convert.ToUInt64(guestcachedid));
		}

		public void RpcSend_WaitingLineExit(string hostuuid, string guestuuid, uint waitobjid) {
			// 134 bytes = 2 + 64 host + 64 guest + 4 object ID.
			var data = new byte[134];
			uint ofs = 0;
			MrsGen.set_u16(data, ofs, (ushort)0);
			ofs += 2;
			MrsGen.set_str(data, ofs, hostuuid,64);
			ofs += 64;
			MrsGen.set_str(data, ofs, guestuuid, 64);
			ofs += 64;
			MrsGen.set_u32(data, ofs, waitobjid);
			ofs += 4;
			OnNearcast.Invoke(
							this,
							886,
							0,
							data,
							false,
							true);
			
			// 自分ではRPCを投げているので、受け取りは通知を行わない
		}

		private void RpcReceive_WaitingLineExit(byte[] _data, uint _ofs) {
			var myuuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
			
			uint ofs = _ofs;
			string hostuuid = "";
			string guestuuid = "";
			uint waitobjid = 0;
			
			MrsGen.get_u16(_data, ofs);
			ofs += 2;
			MrsGen.get_str(_data,ofs,ref hostuuid,64);
			ofs += 64;
			MrsGen.get_str(_data,ofs,ref guestuuid,64);
			ofs += 64;
			waitobjid = MrsGen.get_u32(_data, ofs);
			ofs += 4;
			
			//自分は自分の信号は受け取らない
			if(myuuid == guestuuid) {
				return;
			}

			if(myuuid != hostuuid) {
				return;
			}

			WaitingLineManager.Instance.ReceiveWaitingLineExit(guestuuid, waitobjid);

		}

		public void RpcSend_WaitingLineGuestRemove(string hostuuid, ulong guestwaitingid, uint waitobjid, bool rearrange) {
			// Same header as the exit packet, with the waiting ID as decimal text and a bool at
			// 134. The two extra bytes bring the size to 136.
			var data = new byte[136];
			uint ofs = 0;
			MrsGen.set_u16(data, ofs, (ushort)0);
			ofs += 2;
			MrsGen.set_str(data, ofs, hostuuid, 64);
			ofs += 64;
			MrsGen.set_str(data, ofs, guestwaitingid.ToString(), 64);
			ofs += 64;
			MrsGen.set_u32(data, ofs, waitobjid);
			ofs += 4;
			MrsGen.set_bool(data, ofs, rearrange);
			ofs += 2;
			OnNearcast.Invoke(
							this,
							887,
							0,
							data,
							false,
							true);
			
			// 自分ではRPCを投げているので、受け取りは通知を行わない
		}

		private void RpcReceive_WaitingLineGuestRemove(byte[] _data, uint _ofs) {
			var myuuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

			uint ofs = _ofs;
			string hostuuid = "";
			string waitingid = "";
			uint waitobjid = 0;
			bool rearrange = false;
			
			MrsGen.get_u16(_data, ofs);
			ofs += 2;
			MrsGen.get_str(_data,ofs,ref hostuuid,64);
			ofs += 64;
			MrsGen.get_str(_data, ofs, ref waitingid, 64);
			ofs += 64;
			waitobjid = MrsGen.get_u32(_data, ofs);
			ofs += 4;
			rearrange = MrsGen.get_bool(_data, ofs);
			ofs += 2;

			// Every receiver except the host applies the removal, and the waiting ID is converted
			// back to a number first.
			if(myuuid == hostuuid) {
				return;
			}
			
			WaitingLineManager.Instance.ReceiveWaitingLineGuestRemove(System.Convert.ToUInt64(waitingid), waitobjid, rearrange);

		}

		public void RpcSend_PrivateVoiceChat_Apply(string from_uuid, string to_uuid, string channelId)
		{
			// 330 bytes = 2 + 64 sender + 64 recipient + 200 channel ID.
			var data = new byte[330];
			uint ofs = 0;
			MrsGen.set_u16( data, ofs, (ushort)0 );
			ofs += 2;
			MrsGen.set_str( data, ofs, from_uuid, 64 );
			ofs += 64;		
			MrsGen.set_str( data, ofs, to_uuid, 64 );
			ofs += 64;
			MrsGen.set_str( data, ofs, channelId, 200 );
			ofs += 200;
			
			RoomUserinfo roomUserInfo = Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance?.GetRoomUserinfo(to_uuid);

			// The invite is unicast to the recipient's character ID, and nothing is sent if the
			// recipient has no room entry.
			if(roomUserInfo == null) {
				return;
			}

			OnUserUnicast.Invoke((ulong)roomUserInfo.characterId, 889, data);
		}
		private void RpcReceive_PrivateVoiceChat_Apply(byte[] _data, uint _ofs)
		{
			var myuuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

			uint ofs = _ofs;
			string from_uuid = "";
			string to_uuid = "";
			string channelId = "";
			
			MrsGen.get_u16(_data, ofs);
			ofs += 2;
			MrsGen.get_str(_data,ofs,ref from_uuid,64);
			ofs += 64;
			MrsGen.get_str( _data, ofs, ref to_uuid, 64 );
			ofs += 64;
			MrsGen.get_str( _data, ofs, ref channelId, 200 );
			ofs += 200;

			// The invite is processed only by its addressee, and only when the sender is present
			// in the room info.
			if(myuuid != to_uuid) {
				return;
			}

			var roomUserInfo = Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(from_uuid);

			if(roomUserInfo == null) {
				return;
			}

			var logInfo = new PrivateVoiceChatLogInfo();
			logInfo.id = PrivateVoiceChatLogId.RecvApply;
			logInfo.channelId = channelId;
			logInfo.from_uuid = from_uuid;
			logInfo.to_uuid = to_uuid;
			logInfo.msg = Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_munobjsync_3_1");
			logInfo.name = roomUserInfo.name;
			var json = JsonUtility.ToJson(logInfo);
			
			Utility.SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.RecvPrivateVoiceChatInvite(roomUserInfo, logInfo);
		}

		public void RpcSend_PrivateVoiceChat_Leave(string uuid, string channelId)
		{
			// 266 bytes = 2 + 64 UUID + 200 channel ID.
			var data = new byte[266];
			uint ofs = 0;
			MrsGen.set_u16( data, ofs, (ushort)0 );
			ofs += 2;
			MrsGen.set_str( data, ofs, uuid, 64 );
			ofs += 64;		
			MrsGen.set_str( data, ofs, channelId, 200 );
			ofs += 200;
			OnNearcast.Invoke(
							this,
							890,
							0,
							data,
							false,
							true);
			
			// 自分ではRPCを投げているので、受け取りは通知を行わない
		}
		private void RpcReceive_PrivateVoiceChat_Leave(byte[] _data, uint _ofs)
		{
			var uuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

			uint ofs = _ofs;
			string szUUID = "";
			string channelId = "";
			
			MrsGen.get_u16(_data, ofs);
			ofs += 2;
			MrsGen.get_str(_data,ofs,ref szUUID,64);
			ofs += 64;
			MrsGen.get_str( _data, ofs, ref channelId, 200 );
			ofs += 200;
			
			// The sender ignores its own leave notice.
			if(uuid == szUUID) {
				return;
			}
			
			
			Utility.SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.RecvLeave(szUUID, channelId);

		}
		
		public void RpcSend_PrivateTextChat_Request(string from_uuid, string to_uuid)
		{
			// Only the sender UUID is encoded; the recipient is implied by the unicast target.
			var data = new byte[66];
			uint ofs = 0;
			MrsGen.set_u16( data, ofs, (ushort)0 );
			ofs += 2;
			MrsGen.set_str( data, ofs, from_uuid, 64 );
			ofs += 64;
			
			RoomUserinfo roomUserInfo = Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(to_uuid);
			
			if(roomUserInfo != null) {
				OnUserUnicast.Invoke((ulong)roomUserInfo.characterId, 910, data);
			}
		}
		private void RpcReceive_PrivateTextChat_Request(byte[] _data, uint _ofs)
		{
			var myuuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid;

			uint ofs = _ofs;
			string from_uuid = "";
			string to_uuid = "";
			
			MrsGen.get_u16(_data, ofs);
			ofs += 2;
			MrsGen.get_str(_data,ofs,ref from_uuid,64);
			ofs += 64;
			
			// to_uuid stays empty because the payload does not carry it, and requests from users
			// not in the room are ignored.
			var roomUserInfo = Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(from_uuid);
			
			if(roomUserInfo != null) {

				var logInfo = new PrivateTextChatLogInfo();
				logInfo.id = PrivateTextChatLogId.RecvRequest;
				logInfo.from_uuid = from_uuid;
				logInfo.to_uuid = to_uuid;
				logInfo.msg = Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_munobjsync_3_1");
				logInfo.name = roomUserInfo.name;

				// In the Life project the user is shown an invite; in any other project the
				// request is accepted automatically.
				if(Utility.AppConfig.projectId == Utility.AppConfig.ProjectId.Life) {
					Utility.SingletonMonoBehaviour<PrivateTextChatManager>.Instance.RecvPrivateTextChatInvite(roomUserInfo, logInfo);
				} else {
					//他案件では申請OKを送信
					Utility.SingletonMonoBehaviour<PrivateTextChatManager>.Instance.SendAccept(from_uuid);
				}

			}
		}
		
		public void RpcSend_PrivateTextChat_Accept(string from_uuid, string to_uuid)
		{
			// Same 66-byte layout as the request, sent to the requester's character ID.
			var data = new byte[66];
			uint ofs = 0;
			MrsGen.set_u16( data, ofs, (ushort)0 );
			ofs += 2;
			MrsGen.set_str( data, ofs, from_uuid, 64 );
			ofs += 64;

			RoomUserinfo roomUserInfo = Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(to_uuid);
			
			if(roomUserInfo != null) {
				OnUserUnicast.Invoke((ulong)roomUserInfo.characterId, 911, data);
			}
		}
	}
}
