/*
 * Static handlers for incoming network messages, each keyed by a connection id that is resolved to
 * an engine through MMVVEngine.GetEngineByConn; a message for an unknown connection is ignored.
 * Voice cast packets pass a chain of filters and then get a stereo balance and a distance
 * attenuation before they go to ReceiveEncodedBytes. Membership messages create, update or delete
 * room members and parse their JSON app data. A successful join also requests the mic holder list.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace mmvv
{
	public class ClientReceiver
	{
		/// <summary>
		/// Passes the pong's sequence number and timestamp to the engine unchanged.
		/// </summary>
		public static void recv_pong(long conn, uint seq, ulong ts)
		{
			var mmvv = MMVVEngine.GetEngineByConn(conn);
			if (null==mmvv)
			{
				return;
			}
			
			mmvv.ReceivePong(seq, ts);
		}

		public static void recv_cast(long conn, uint senderUserId, uint senderUserAppIntId, short mag10cm, ushort seqnum,
			ushort seqnum_sub, ushort video_width, ushort video_height, byte options, byte[] data)
		{
			var mmvv = MMVVEngine.GetEngineByConn(conn);
			if (null == mmvv)
			{
				return;
			}

			// When a data callback is set, it receives the raw packet, and muting, buffer checks,
			// counters and attenuation are all skipped.
			if (mmvv.RecvDataCallback != null)
			{
				mmvv.RecvDataCallback(mmvv, data, seqnum, seqnum_sub, senderUserId, senderUserAppIntId);
				return;
			}

			if(mmvv.IsExistLocalMuteUser(senderUserAppIntId))
			{
				return;
			}

			// The sender must already have a receive buffer slot (index 0 or more), or the packet
			// is dropped.
			if (mmvv.FindRecvBufferIndex(senderUserId)<0)
			{
				return;
			}

			if (mmvv.recvCastVoiceEnabled)
			{
				// The threshold is 8+16+8 = 32 bytes. A 31-byte packet is dropped only when the
				// sender has no receive buffer yet.
				if (!mmvv.IsExistRecvBuffer(senderUserId) && (data.Length < (8 + 16 + 8)))
				{
					// 最後の無音一個だけ
					return;
				}
			}
			else
			{
				return;
			}
			
			//===============================================================
			// 通信相手の情報取得
			//===============================================================
			
			// 相手の空間情報取得
			RoomMember remoteMember = null;
			for (int i=0; i<mmvv.members.Count; i++)
			{
				if (mmvv.members[i].appUserIntId == senderUserAppIntId)
				{
					remoteMember = mmvv.members[i];
					break;
				}
			}
			
			// The position comes from the location info entry if there is one, otherwise from the
			// room member, and otherwise it is the origin.
			var locationInfos = mmvv.GetLocationInfos();
			MMVVEngine.LocationInfo locInfo = null;
			
			Vector3 remoteMemberPositon;
			if ( (null != locationInfos) && locationInfos.ContainsKey(senderUserAppIntId))
			{
				locInfo = locationInfos[senderUserAppIntId];
				remoteMemberPositon=locInfo.pos;
			}
			else if (null!=remoteMember)
			{
				remoteMemberPositon = remoteMember.pos;
			}
			else
			{
				remoteMemberPositon = Vector3.zero;
			}

			//===============================================================
			// ステレオ処理およびモノラルの場合のステレオ解除
			//===============================================================
			var playbackBalanceLeft = 0.0f;
			var playbackBalanceRight = 0.0f;
			// Only Monaural and Stereo set the balances. Any other method, or Stereo with no
			// matching room member, leaves both at 0, so the left and right gains passed on are
			// zero.
			if (mmvv.listenerPlaybackMethod == MMVVEngine.PlaybackMethod.Monaural)
			{
				playbackBalanceLeft = 1.0f;
				playbackBalanceRight = 1.0f;
			}
			else if (mmvv.listenerPlaybackMethod == MMVVEngine.PlaybackMethod.Stereo)
			{
				if (null!=remoteMember)
				{
					var memForwardNor = mmvv.listenerAtOrient.normalized;
					var memToMemberNor = (remoteMemberPositon - mmvv.listenerPos).normalized;
					// This is the Y component of the cross product in the XZ plane, and its sign
					// picks a side. For example, forward (0,0,1) and direction (1,0,0) give -1, so
					// left = max(0, 1-2) = 0 and right = 1. A magnitude of 0.5 or more silences
					// the far channel.
					var cross = memForwardNor.x*memToMemberNor.z - memForwardNor.z*memToMemberNor.x;
				
					if (cross < 0)
					{
						playbackBalanceLeft = Mathf.Max(0.0f, 1.0f - Mathf.Abs(cross)*2);
						playbackBalanceRight = 1.0f;
					}
					else 
					{
						playbackBalanceLeft = 1.0f;
						playbackBalanceRight = Mathf.Max(0.0f, 1.0f - Mathf.Abs(cross)*2);
					}
				}
			}
			
			//===============================================================
			// データを再生する
			//===============================================================
			
			mmvv.totalCastReceived++;
			mmvv.totalCastReceivedBytes += (uint)data.Length;


			//===============================================================
			// 距離による減衰処理
			//===============================================================
			float decayRatio = 0.0f;

			// A distance below the conversational distance gives 1, and the value falls linearly
			// to 0 at the audible distance. For example, conversational 5, audible 15 and distance
			// 10 give 1 - 5/10 = 0.5. With no room member the ratio stays 0. It also stays 0 when
			// the audible distance is not greater than the conversational distance and the member
			// is at or beyond the conversational distance. A stored location distance takes
			// precedence over the computed one.
			if (mmvv.distanceAttenuationEnabled)
			{
				if (null != remoteMember)
				{
					float distance = 0.0f;
					if (null != locInfo)
					{
						distance = locInfo.distance;
					}
					else
					{
						distance = (remoteMemberPositon - mmvv.listenerPos).magnitude;
					}

					if (distance < mmvv.audibleDistance)
					{
						if (distance < mmvv.conversationalDistance)
						{
							decayRatio = (1.0f);
						}
						else if (mmvv.audibleDistance > mmvv.conversationalDistance)
						{
							decayRatio = (1.0f - (distance - mmvv.conversationalDistance) /
							             (mmvv.audibleDistance - mmvv.conversationalDistance));
							if (decayRatio < 0.0f)
							{
								decayRatio = 0.0f;
							}
						}
					}
				}
			}
			else
			{
				decayRatio = (1.0f);
			}

			// The overall ratio is passed first, then the left and right gains, which are the
			// ratio scaled by each balance.
			mmvv.ReceiveEncodedBytes(
				senderUserId, senderUserAppIntId,
				seqnum,
				data,
				decayRatio, decayRatio * playbackBalanceLeft, decayRatio * playbackBalanceRight);
		}

		public static void recv_position_changed(long conn, uint user_id, uint user_app_int_id, int x, int y, int z)
		{
			var mmvv = MMVVEngine.GetEngineByConn(conn);
			if (null == mmvv)
			{
				return;
			}

			// Makes sure the member exists, using the placeholder values -100, a null name and
			// 3.0f, before its position is updated. Each coordinate is divided by 10, so x = 125
			// becomes 12.5.
			mmvv.EnsureRoomMember(user_id, -100, null, user_app_int_id, 3.0f);
			mmvv.UpdateRoomMemberPosition(user_id, new Vector3(x/10.0f, y/10.0f, z/10.0f));
		}

		public static void recv_join_result(long conn, uint userId, ResultCode result)
		{
			var mmvv = MMVVEngine.GetEngineByConn(conn);
			if (null == mmvv)
			{
				return;
			}

			Debug.Log("recv_join_result ret:"+ result + " userid:"+userId);


			// A result other than SUCCESS is only logged.
			if (result == ResultCode.SUCCESS)
			{
				mmvv.OnJoin(conn, userId);

				Client.send_request_mic_holder_list(conn);
			}
		}
		
		public static void recv_mic_holder_list(long conn, MicHolder[] holders)
		{
			var mmvv = MMVVEngine.GetEngineByConn(conn);
			if (null == mmvv)
			{
				return;
			}
			
			var micListLog = new StringBuilder("recv_mic_list len:" + holders.Length);
			foreach (var holder in holders)
			{
				micListLog.Append(" "+holder.user_id+":"+Encoding.UTF8.GetString(holder.app_user_id));
			}
			Debug.Log(micListLog.ToString());
			
			// The holder array is passed through after each entry's id and UTF-8 app user id are
			// logged.
			mmvv.UpdateMicHolders(holders);
			
		}
		
		/// <summary>
		/// Count results are ignored.
		/// </summary>
		public static void recv_count_result(long conn, byte[] app_uid, uint member_num)
		{
		}

		public static void recv_user_joined(long conn, uint user_id, byte[] app_user_id, uint app_user_int_id, byte[] app_data)
		{
			var mmvv = MMVVEngine.GetEngineByConn(conn);
			if (null == mmvv)
			{
				return;
			}

			Debug.Log("recv_user_joined "+user_id+" str:"+app_user_id);
			// Here the app user id is decoded as ASCII, while app data is decoded as UTF-8.
			mmvv.EnsureRoomMember(user_id, -100, Encoding.ASCII.GetString(app_user_id),app_user_int_id, 3.0f);

			// If the JSON parse throws, the exception is logged and the member keeps its earlier
			// appData.
			try
			{
				var member = mmvv.GetRoomMember(user_id);
				
				if (member!=null)
				{
					if (app_data != null)
					{
						var app_dataStr = Encoding.UTF8.GetString(app_data);
						member.appData = JsonUtility.FromJson<MMVVEngine.AppData>(app_dataStr);
					}
				}
			}
			catch (System.Exception e) {
				Debug.LogException(e);
			}
		}
		
		public static void recv_user_left(long conn, uint user_id, byte[] app_user_id, uint app_user_int_id)
		{
			var mmvv = MMVVEngine.GetEngineByConn(conn);
			if (null == mmvv)
			{
				return;
			}
			
			Debug.Log("recv_user_left "+user_id);
			// Removes the member by server user id. The app ids are not used.
			mmvv.DeleteRoomMember(user_id);
		}
		
		public static void recv_user_list_entry(long conn, uint uid, byte[] app_uid, uint app_user_int_id, byte[] app_data)
		{
			var mmvv = MMVVEngine.GetEngineByConn(conn);
			if (null == mmvv)
			{
				return;
			}

			var app_uid_str = Encoding.ASCII.GetString(app_uid);
			Debug.Log("recv_user_list_entry: uid:"+uid+" str:"+app_uid_str);
			// A list entry is handled like a join, but without the join log.
			mmvv.EnsureRoomMember(uid, -100, app_uid_str, app_user_int_id, 3.0f);

			try
			{
				var member = mmvv.GetRoomMember(uid);

				if (member != null)
				{
					if (app_data != null)
					{
						var app_dataStr = Encoding.UTF8.GetString(app_data);
						member.appData = JsonUtility.FromJson<MMVVEngine.AppData>(app_dataStr);
					}
				}
			}
			catch (System.Exception e) {
				Debug.LogException(e);
			}
		}
		
		public static void recv_app_data_updated(long conn, uint user_id, byte[] app_user_id, uint app_user_int_id, byte[] app_data)
		{
			var mmvv = MMVVEngine.GetEngineByConn(conn);
			if (null == mmvv)
			{
				return;
			}
			
			Debug.Log("recv_app_data_updated len:"+(app_data != null ? app_data.Length : 0));
			try
			{
				// Unlike a join, an update only applies to an existing member and never creates
				// one.
				var member = mmvv.GetRoomMember(user_id);

				if (member != null)
				{
					if (app_data != null)
					{
						var app_dataStr = Encoding.UTF8.GetString(app_data);
						member.appData = JsonUtility.FromJson<MMVVEngine.AppData>(app_dataStr);
					}
				}
			}
			catch (System.Exception e) {
				Debug.LogException(e);
			}
		}

		public static void recv_nearcast_circle_change(long conn, uint circle, uint ratio)
		{
			var mmvv = MMVVEngine.GetEngineByConn(conn);
			if (null == mmvv)
			{
				return;
			}

			// The ratio arrives in thousandths. For example, ratio 750 gives 0.75, and circle 200
			// then gives a revised radius of 150.
			mmvv.nearcastCircleRatio = (float)ratio / 1000.0f;
			mmvv.nearcastCircleRadiusOrg = circle;
			mmvv.nearcastCircleRadiusRev = mmvv.nearcastCircleRadiusOrg * mmvv.nearcastCircleRatio;
			Debug.Log("recv_nearcast_circle_change() : circle="+circle+" : ratio="+ratio+ " ("+mmvv.nearcastCircleRatio + ") : circleRev="+mmvv.nearcastCircleRadiusRev);

		}
	}

}
