/*
 * Relays callbacks from the iw networking layer into the rest of the client. Most callbacks are
 * forwarded to a public static delegate with the same signature, and other code must assign that
 * delegate before traffic arrives. Most wrappers catch and log any exception so a failing handler
 * does not escape into the caller. Voice routing, personal-chat setup and text-chat callbacks go
 * to IWClient or its Voice component. World notifications are decoded from UTF-8 and dispatched by
 * a numeric type code to UI, video and gimmick singletons. All members are static, so there is one
 * set of handlers per process.
 */
using iw;
using iw_voice;
using System;
using Delta.VtClient.Gimmick;
using IwSdk.Component.Gimmick;
using UnityEngine;
using Delta.WaitingLine;
using Delta.Core.Utility;
using System.Text;
using Delta.Ui.World;
using Delta.Core;

public class ClientReceiver : Mrs
{
    /// <summary>
    /// Target of JsonUtility.FromJson in world message type 1; the public field is filled from the
    /// JSON key of the same name.
    /// </summary>
    [SerializeField]
    class WorldMessageData
    {
        public string tchatUuid;
    }

    [SerializeField]
    class VideoMessageData
    {
    }

    /// <summary>
    /// Built by casting the raw channel byte from chat callbacks, so 0 is world, 1 guild and 2
    /// personal; a byte outside 0 to 2 yields an unnamed enum value rather than an error.
    /// </summary>
    public enum ChannelType
    {
        C_WORLD,
        C_GUILD,
        C_PERSONAL
    }

    public delegate void JoinResultDelegate(System.IntPtr co, iw.ResultCode result_code, ulong entity_id);
    /// <summary>
    /// Each static delegate field here is one handler slot: assigning replaces the handler, while
    /// += chains several. They run in order when the matching recv_ wrapper invokes the delegate,
    /// and an exception in one stops the rest.
    /// </summary>
    public static JoinResultDelegate join_result;
    public static void recv_join_result(System.IntPtr co, iw.ResultCode result_code, ulong entity_id)
    {
        // If join_result is still null, invoking it throws NullReferenceException, which lands in
        // this catch and is logged like any handler error; the same holds for every wrapper below
        // that uses try.
        try
        {
            join_result(co, result_code, entity_id);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }
    }

    public delegate void EntityUpdateDelegate(System.IntPtr co, ulong server_eid, ushort offset, byte[] data);
    public static EntityUpdateDelegate entity_update;
    public static void recv_entity_update(System.IntPtr co, ulong server_eid, ushort offset, byte[] data)
    {
        try
        {
            entity_update(co, server_eid, offset, data);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }
    }

    public delegate void EntityPositionDelegate(System.IntPtr co, ulong server_eid, int x, int y, int z);
    public static EntityPositionDelegate entity_position;
    public static void recv_entity_position(System.IntPtr co, ulong server_eid, int x, int y, int z)
    {
        try
        {
            entity_position(co, server_eid, x, y, z);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }
    }

    public delegate void EntityCreateResultDelegate(System.IntPtr co, ulong server_eid, double create_time, ushort len);
    public static EntityCreateResultDelegate entity_create_result;
    public static void recv_entity_create_result(System.IntPtr co, ulong server_eid, double create_time, ushort len)
    {
        try
        {
            entity_create_result(co, server_eid, create_time, len);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }
    }

    public delegate void EntityRemoveNotifyDelegate(System.IntPtr co, ulong server_eid);
    public static EntityRemoveNotifyDelegate entity_remove_notify;
    public static void recv_entity_remove_notify(System.IntPtr co, ulong server_eid)
    {
        try
        {
            entity_remove_notify(co, server_eid);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }
    }

    public delegate void SystemMessageDelegate(System.IntPtr co, ushort type, byte[] data);
    public static SystemMessageDelegate sys_msg;
    public static void recv_sys_msg(System.IntPtr co, ushort type, byte[] data)
    {
        try
        {
            sys_msg(co, type, data);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }
    }

    public delegate void RoomNotifyDelegate(System.IntPtr co, ulong user_id);
    public static RoomNotifyDelegate join_notify;
    public static void recv_join_notify(System.IntPtr co, ulong user_id)
    {
        try
        {
            join_notify(co, user_id);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }
    }

    /// <summary>
    /// Shares RoomNotifyDelegate with join_notify, so one method signature can serve both join and
    /// leave notices.
    /// </summary>
    public static RoomNotifyDelegate leave_notify;
    public static void recv_leave_notify(System.IntPtr co, ulong user_id)
    {
        try
        {
            leave_notify(co, user_id);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }
    }

    public delegate void EntityHolderDelegate(System.IntPtr co, ulong server_eid, ulong holder_eid);
    public static EntityHolderDelegate entity_holder;
    public static void recv_entity_holder(System.IntPtr co, ulong server_eid, ulong holder_eid)
    {
        try
        {
            entity_holder(co, server_eid, holder_eid);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }
    }

    public delegate void PongDelegate(System.IntPtr co, float send_time, double current_time);
    public static PongDelegate pong;
    public static void recv_pong(System.IntPtr co, float send_time, double current_time)
    {
        // Unlike the other delegate relays there is no try/catch here, so an exception from the
        // pong handler, including the one thrown when pong is null, propagates to the caller of
        // recv_pong.
        pong(co, send_time, current_time);
    }

    public delegate void EntityQueryDelegate(System.IntPtr co, ulong server_eid, ulong uuid, ulong holder_eid, int et, byte[] data);
    public static EntityQueryDelegate entity_query;
    public static void recv_entity_query_result(System.IntPtr co, ulong server_eid, ulong uuid, ulong holder_eid, int et, byte[] data)
    {
        try
        {
            entity_query(co, server_eid, uuid, holder_eid, et, data);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }
    }

    public delegate void UnicastDelegate(System.IntPtr co, ulong from_user_id, ulong from_entity_id, ushort offset, byte[] data);
    public static UnicastDelegate unicast_result;
    public static void recv_unicast_result(System.IntPtr co, ulong from_user_id, ulong from_entity_id, ushort offset, byte[] data)
    {
        try
        {
            unicast_result(co, from_user_id, from_entity_id, offset, data);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }
    }

    public static void recv_guild_mixing(System.IntPtr co, ushort addr_port)
    {
        Debug.Log($"recv_guild_mixing: {addr_port}");
        // The null-conditional call drops voice routing without error when IWClient has no Voice;
        // the same applies to the world, map and personal channel relays below.
        IWClient.Voice?.GuildChannel(addr_port);
    }

    public static void recv_mixing_addr(System.IntPtr co, ushort[] list)
    {
        IWClient.Voice?.WorldChannel(list);
    }

    public static void recv_map_update(System.IntPtr co, byte[] ftsv_index)
    {
        IWClient.Voice?.MapUpdate(ftsv_index);
    }

    public static void recv_pchat_ask(System.IntPtr co, ulong userID)
    {
        Debug.Log($"recv_pchat_ask: {userID}");
        // Only when an IWClient instance exists is the requester stored as the current chat
        // partner and a success reply sent, echoing the requester's ID alongside this client's
        // own; otherwise no reply is sent from here.
        if (IWClient.InstanceExist)
        {
            IWClient.Instance.CurrentChatUserID = userID;
            iw.Client.send_pchat_ask_result(co, iw.ResultCode.RESULTCODE_SUCCESS, userID, IWClient.Instance.UserID);
        }
    }

    public static void recv_pchat_request_fail(System.IntPtr co)
    {
        Debug.Log($"recv_pchat_request_fail");
        // Failure and stop results reach the IWClient instance only if one exists; otherwise they
        // are just logged.
        if (IWClient.InstanceExist)
        {
            IWClient.Instance.OnPersonalVoiceFail();
        }
    }

    public static void recv_pchat_request_result(System.IntPtr co, ushort addr_port)
    {
        Debug.Log($"recv_pchat_request_result: {addr_port}");
        IWClient.Voice?.PersonalChannel(addr_port);
    }

    public static void recv_pchat_stop_result(System.IntPtr co)
    {
        Debug.Log($"recv_pchat_stop_result");
        if (IWClient.InstanceExist)
        {
            IWClient.Instance.OnPersonalVoiceStop();
        }
    }

    public static void recv_tchat_result(System.IntPtr co, ulong userID, byte type, byte[] data)
    {
        try
        {
            // txt stays empty unless decoding yields at least one field; only the first field from
            // WordChecker.SplitFieldString is passed on and any further fields are discarded.
            string txt = "";
            UTF8Encoding utf8 = new UTF8Encoding(false);
            if (utf8 != null)
            {
                string[] tmp = WordChecker.SplitFieldString(utf8.GetString(data));
                if (tmp != null)
                {
                    txt = tmp.Length > 0 ? tmp[0] : string.Empty;
                }
            }
            // The type byte selects the channel, so a byte of 1 reaches OnChat listeners as
            // C_GUILD together with the sender ID and text.
            ChannelType currentChat = (ChannelType)type;
            IWClient.OnChat?.Invoke(userID, currentChat, txt);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }
    }

    public static void recv_tchat_limit(System.IntPtr co, byte type, byte period, byte times)
    {
        try
        {
            // period and times are passed to OnChatLimit unchanged; this method applies no limit
            // itself.
            ChannelType currentChat = (ChannelType)type;
            Debug.Log($"ChatLimit: {currentChat} p: {period} t: {times}");
            IWClient.OnChatLimit?.Invoke(currentChat, period, times);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }
    }

    public static void recv_get_serial_number_result(System.IntPtr co, ulong serial_number)
    {
        Debug.Log("待機列用の整理券番号を取得しました : " + serial_number);
        // No try/catch wraps this call, so an exception from the WaitingLineManager goes back to
        // the caller.
        SingletonMonoBehaviour<WaitingLineManager>.Instance.ReceiveReferenceID(serial_number);
    }

    // ワールド全体の通知
    public static void recv_world_message(System.IntPtr co, ushort type, byte[] data)
    {
        // Decoded once as UTF-8; cases 1, 3, 7 and 8 parse the string as JSON, the others hand the
        // raw string on.
        string str = new UTF8Encoding(false).GetString(data);
        Debug.Log($"ワールド通知を受け取りました : {type} , {str}");
        // Type codes not listed here are logged above and otherwise ignored.
        switch (type)
        {
            // 動画更新
            case 0:
                VideoSelector.OnReloadLocal(str);
                break;
            // TCHAT削除
            case 1:
                var tchat = JsonUtility.FromJson<WorldMessageData>(str);
                SingletonMonoBehaviour<Delta.Ui.GameMenu.MainScene>.Instance.DeleteLog(tchat.tchatUuid);
                break;
            // 動画受信
            case 2:
                VideoSelector.ReceiveMessage(str);
                break;
            // インターホン受信
            case 3:
                Delta.Ui.GameMenu.IntercomMessageData intercomDataWorld =
                JsonUtility.FromJson<Delta.Ui.GameMenu.IntercomMessageData>(str);
                // The world-message flag is set even when the intercom popup is then skipped
                // because callSetting is true.
                SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.worldMessageFlag = true;
                if (SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.callSetting == false)
                    SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.
                        WorldMessageIntercom(intercomDataWorld);
                break;
            // LowLatency動画更新
            case 4:
                VideoSelector.OnReloadLowLatency(str);
                break;
            // LowLatency動画更新(投降管理用)
            case 5:
                // Types 4 and 5 run the same reload.
                VideoSelector.OnReloadLowLatency(str);
                break;
            // ギミック設定サムネイル変更
            case 6:
                Delta.Ui.GameMenu.ShareContent.GimmickSettingPopup.OnChangeThumbnailAction(str);
                break;
            // ミッションランキング作成通知を受け取る
            case 7:
                {
                    var missionRankingOpenData = JsonUtility.FromJson<Delta.Network.Container.MissionRankingCreate>(str);
                    IW_BridgeGimmick.instance.ApplyWorldRankingBoard(missionRankingOpenData.key, missionRankingOpenData.list);
                    break;
                }
            // 話者取得エリア更新
            case 8:
                {
                    var response = JsonUtility.FromJson<Delta.Network.Container.NotSpeakerAreaRTResponse>(str);
                    SingletonMonoBehaviour<Delta.EditMode.EditModeManager>.Instance.ReceiveNotSpeakerAreaEdit(response);
                }
                break;
        }
    }

    /// <summary>
    /// The iw_voice callbacks from here to the end have empty bodies, so mixed voice data and
    /// channel, mute, priority and radius results have no effect in this client.
    /// </summary>
    public static void recv_mixed_voice(System.IntPtr co, byte type, uint seqnum, byte[] data)
    { }

    public static void recv_channel_result(System.IntPtr co, iw_voice.ResultCode result, ulong user_id, byte type, ulong id)
    { }

    public static void recv_mute_result(System.IntPtr co, iw_voice.ResultCode result, ulong user_id, byte mute)
    { }

    public static void recv_user_priority_result(System.IntPtr co, iw_voice.ResultCode result, uint role, byte priority)
    { }

    public static void recv_voice_radius_result(System.IntPtr co, iw_voice.ResultCode result, float radius)
    { }
}
