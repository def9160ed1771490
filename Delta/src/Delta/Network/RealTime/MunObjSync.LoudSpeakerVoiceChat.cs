/*
 * Sends and receives peer messages for private text chat, loudspeaker voice chat, raised hands,
 * voice chat state, communicator hearts, profile trades, private speak areas and speech-to-text.
 * It also holds SetAvatarObj, which rebuilds a remote avatar. Each RpcSend packs fields with
 * MrsGen into a byte array at a running offset. It then broadcasts with OnNearcast or
 * EntityNearcast, or unicasts with OnUserUnicast to one user's characterId. Each matching
 * RpcReceive must read the same fields, sizes and order. It then compares decoded uuids with the
 * local login uuid and hands the data to singleton managers. Several loudspeaker handlers also
 * update AnimationEventManager raised-hand log buttons, but only for admin clients.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.Collections.Generic;
using System;
using IwSdk.Common.Constant;
using Delta.Avatar;
using Delta.Avatar.Animation;
using ImageDistribution;
using Delta.Network.Container;
using Delta.Core.Utility;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.VoiceChat;
using Delta.SpeechToText;
using static Delta.Avatar.Communicator;
using Delta.Ui.World;
using Delta.Ui.Common;
using Delta.Avatar.Default;
using UnityEngine.SceneManagement;
using Delta.Avatar.Emote;

namespace Delta.Network.RealTime
{
    public partial class MunObjSync : MonoBehaviour
    {
        /// <summary>
        /// Reads a 2-byte channel and a 64-byte padded uuid, the same 2 + 64 layout as the reject
        /// message. In the Life project the uuid goes straight to RecvAccept. Elsewhere the accept
        /// is dropped when a participation entry already exists for that uuid, and only otherwise
        /// reaches CommonAccept.
        /// </summary>
        void RpcReceive_PrivateTextChat_Accept(byte[] _data, UInt32 _ofs)
        {
            var my_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid;

            string characterUuid = "";

            // Offsets 0-1 hold the channel and 2-65 the uuid; each read advances _ofs by the
            // field's fixed width, so the order here must match the sender.
            UInt16 channnel = MrsGen.get_u16(_data, _ofs); _ofs += 2;
            MrsGen.get_str(_data, _ofs, ref characterUuid, 64); _ofs += 64;

            // Life returns here, before the duplicate-participation check below, so repeated
            // accepts in Life all reach RecvAccept.
            if (AppConfig.projectId == AppConfig.ProjectId.Life)
            { 
                //ライフのみInitiatorとSendAreaUserで異なる挙動が有るための処理
                SingletonMonoBehaviour<PrivateTextChatManager>.Instance.RecvAccept(characterUuid);
                return;
            }

            //一度に来てもチャンネル被りされたくないのでParticipationInfoが有れば処理をしない
            if (SingletonMonoBehaviour<PrivateTextChatManager>.Instance.GetParticipationInfo(characterUuid) != null)
            {
                return;
            }

            SingletonMonoBehaviour<PrivateTextChatManager>.Instance.CommonAccept(characterUuid);
        }

        /// <summary>
        /// Builds a 66-byte message: a channel value of 0, then from_uuid padded to 64 bytes. It
        /// goes by unicast only to to_uuid's client, addressed by that user's characterId from
        /// RoomInfoManager.
        /// </summary>
        public void RpcSend_PrivateTextChat_Reject(string from_uuid, string to_uuid)
        {
            byte[] data = new byte[2 + 64];
            UInt32 ofs = 0;
            MrsGen.set_u16(data, ofs, 0); ofs += 2;
            MrsGen.set_str(data, ofs, from_uuid, 64); ofs += 64;
            RoomUserinfo rui = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(to_uuid);
            // If RoomInfoManager has no entry for to_uuid, nothing is sent and the caller is not
            // told.
            if (rui != null)
            {
                OnUserUnicast((ulong)rui.characterId, (UInt16)NearcastType.PRIVATETEXTCHAT_REJECT, data);
            }
        }


        /// <summary>
        /// The message arrives by unicast, so unlike the broadcast handlers there is no check
        /// against the local uuid; the sender's uuid is passed to RecvReject as is.
        /// </summary>
        void RpcReceive_PrivateTextChat_Reject(byte[] _data, UInt32 _ofs)
        {
            var my_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid;

            string characterUuid = "";

            UInt16 channnel = MrsGen.get_u16(_data, _ofs); _ofs += 2;
            MrsGen.get_str(_data, _ofs, ref characterUuid, 64); _ofs += 64;

            SingletonMonoBehaviour<PrivateTextChatManager>.Instance.RecvReject(characterUuid);
        }

        /// <summary>
        /// Layout of 2 + 64 + 64 + 4 + 4 + 2 = 140 bytes: channel 0, grantee uuid, grantor uuid,
        /// mic index, area id and raised-hand flag. Because this is a nearcast, every nearby client
        /// receives it and the receiver must filter by uuid.
        /// </summary>
        public void RpcSend_LoudSpeakerVoiceChatGrant(string uuid, string from_uuid, int micIndex, int areaId, bool raisedHandEnable = false)
        {
            byte[] data = new byte[2 + 64 + 64 + 4 + 4 + 2];
            uint ofs = 0;
            MrsGen.set_u16(data, ofs, 0); ofs += 2;
            MrsGen.set_str(data, ofs, uuid, 64); ofs += 64;
            MrsGen.set_str(data, ofs, from_uuid, 64); ofs += 64;
            MrsGen.set_i32(data, ofs, micIndex); ofs += 4;
            MrsGen.set_i32(data, ofs, areaId); ofs += 4;
            // The bool takes 2 bytes in this protocol; RpcReceive_LoudSpeakerVoiceChatGrant also
            // advances by 2, which keeps the two layouts aligned.
            MrsGen.set_bool(data, ofs, raisedHandEnable); ofs += 2;
            OnNearcast(this, (UInt16)NearcastType.LOUDSPEAKERVOICECHAT_GRANT, 0, data, false, true);
        }

        /// <summary>
        /// Every receiving client records the grantee in AnimationEventManager before filtering.
        /// Only the client whose login uuid equals the decoded grantee uuid passes mic index, area
        /// id, grantor uuid and flag to ReceiveGrantMic.
        /// </summary>
        void RpcReceive_LoudSpeakerVoiceChatGrant(byte[] _data, UInt32 _ofs)
        {
            var my_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid;
            // A missing login chain yields null, which is replaced with an empty string so the
            // later comparison is a plain string comparison.
            if (my_uuid == null)
            {
                my_uuid = "";
            }

            string uuid = "";
            string from_uuid = "";
            // The -1 defaults are always overwritten by the reads below; they only mark the values
            // as not yet decoded.
            int micIndex = -1;
            int areaId = -1;

            bool raisedHandEnable = false;

            UInt16 channnel = MrsGen.get_u16(_data, _ofs); _ofs += 2;
            MrsGen.get_str(_data, _ofs, ref uuid, 64); _ofs += 64;
            MrsGen.get_str(_data, _ofs, ref from_uuid, 64); _ofs += 64;
            micIndex = MrsGen.get_i32(_data, _ofs); _ofs += 4;
            areaId = MrsGen.get_i32(_data, _ofs); _ofs += 4;
            raisedHandEnable = MrsGen.get_bool(_data, _ofs); _ofs += 2;

            AnimationEventManager aem = SingletonMonoBehaviour<AnimationEventManager>.Instance;
            // userName receives whatever NameToUUIDConvert returns for uuid, and userID receives
            // the raw uuid; both are set on every client, whether or not it is the grantee.
            aem.userName = NameToUUIDConvert(uuid);
            aem.userID = uuid;

            if (my_uuid != uuid)
            {
                return;
            }

            SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.ReceiveGrantMic(micIndex, areaId, from_uuid, raisedHandEnable);
        }

        /// <summary>
        /// Builds a 66-byte message holding only the releasing user's uuid after the channel field,
        /// and nearcasts it to nearby clients.
        /// </summary>
        public void RpcSend_LoudSpeakerVoiceChatRelease(string uuid)
        {
            byte[] data = new byte[2 + 64];
            uint ofs = 0;
            MrsGen.set_u16(data, ofs, 0); ofs += 2;
            MrsGen.set_str(data, ofs, uuid, 64); ofs += 64;
            OnNearcast(this, (UInt16)NearcastType.LOUDSPEAKERVOICECHAT_RELEASE, 0, data, false, true);
        }

        /// <summary>
        /// Each receiver resets admin log buttons, records the user in AnimationEventManager and
        /// refreshes webcam state. Only the client whose own uuid was released then calls
        /// ReceiveReleaseMic.
        /// </summary>
        void RpcReceive_LoudSpeakerVoiceChatRelease(byte[] _data, UInt32 _ofs)
        {
            var my_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";

            string uuid = "";

            UInt16 channnel = MrsGen.get_u16(_data, _ofs); _ofs += 2;
            MrsGen.get_str(_data, _ofs, ref uuid, 64); _ofs += 64;

            AnimationEventManager aem = SingletonMonoBehaviour<AnimationEventManager>.Instance;

            // 管理者が拡声器使用を一時的に終了した時に、擬態表現状態を終了したリストの状態表現に変更
            if(SingletonMonoBehaviour<UserInfoManager>.getInstance.userRoomAuthority == IW_AuthorityType.ADMIN) 
            {
                // Runs only on admin clients that hold raised-hand log nodes for this uuid. It
                // clears the current raised-hand user and returns every node to showing
                // loudSpeakerButton with loudSpeakerButton2 hidden.
                if (aem.raisedHandsLog.ContainsKey(uuid)) 
                {
                    aem.raiseHandUserUuid = "";

                    List<UiRTLogNode> uiRTLogNodes = aem.raisedHandsLog[uuid];

                    // Null nodes are removed in place, and i is stepped back so the element that
                    // shifts into slot i is not skipped. Example: [null, A] removes index 0, i
                    // goes to -1 and then 0, and A is processed.
                    for (int i = 0; i < uiRTLogNodes.Count; i++)
                    {
                        if (uiRTLogNodes[i] == null)
                        {
                            uiRTLogNodes.RemoveAt(i);
                            i--;
                            continue;
                        }
                        uiRTLogNodes[i].loudSpeakerButton.SetActive(true);
                        uiRTLogNodes[i].loudSpeakerButton2.SetActive(false);
                    }
                }
            }

            aem.userName = NameToUUIDConvert(uuid);
            aem.userID = uuid;

            ImageDistributionServiceManager imgMng = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance;
            // When RemoveWebCamRelatedForChat returns false, the uuid's current WebCamImage is
            // looked up and handed to VoiceChatInfoManager. When it returns true, no further
            // webcam step runs here.
            if(!imgMng.RemoveWebCamRelatedForChat(uuid, true))
            {
                WebCamImage wi = imgMng.GetWebCamImage(uuid);
                SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.SetWebCamImage(uuid, wi);
            }

            // Everything above runs on every receiving client; only the released user's own client
            // gets past this point.
            if (my_uuid != uuid)
            {
                return;
            }

            SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.ReceiveReleaseMic();
        }

        /// <summary>
        /// Builds a 68-byte message: channel 0, uuid padded to 64 bytes, and a 2-byte raised-hand
        /// flag, nearcast to nearby clients.
        /// </summary>
        public void RpcSend_RaisedHandText(string uuid, bool raisedHandEnable = false) 
        {
            byte[] data = new byte[2 + 64 + 2];
            uint ofs = 0;
            MrsGen.set_u16(data, ofs, 0); ofs += 2;
            MrsGen.set_str(data, ofs, uuid, 64); ofs += 64;
            MrsGen.set_bool(data, ofs, raisedHandEnable); ofs += 2;
            OnNearcast(this, (UInt16)NearcastType.RAISEDHANDTEXT, 0, data, false, true);

        }

        /// <summary>
        /// On admin clients with log nodes for uuid, this toggles the recorded raised-hand user and
        /// flips each node's pair of loudspeaker buttons. Then every client, admin or not, adds
        /// uuid to WipeVoiceChatUser.
        /// </summary>
        public void RpcReceive_RaisedHandText(byte[] _data, UInt32 _ofs)
        {

            string uuid = "";

            bool raisedHandEnable = false;

            UInt16 channnel = MrsGen.get_u16(_data, _ofs); _ofs += 2;
            MrsGen.get_str(_data, _ofs, ref uuid, 64); _ofs += 64;

            raisedHandEnable = MrsGen.get_bool(_data, _ofs); _ofs += 2;

            AnimationEventManager aem = SingletonMonoBehaviour<AnimationEventManager>.Instance;

            if (SingletonMonoBehaviour<UserInfoManager>.getInstance.userRoomAuthority == IW_AuthorityType.ADMIN)
            {
                if (aem.raisedHandsLog.ContainsKey(uuid))
                {
                    // If this uuid is already recorded, it is cleared whatever the flag says.
                    // Otherwise it is recorded only when the flag is true. Example: recorded "A"
                    // with message uuid B and flag false leaves "A" in place.
                    if(aem.raiseHandUserUuid == uuid)
                    {
                        aem.raiseHandUserUuid = "";
                    }
                    else if(raisedHandEnable) {
                        aem.raiseHandUserUuid = uuid;
                    }

                    List<UiRTLogNode> uiRTLogNodes = aem.raisedHandsLog[uuid];

                    for (int i = 0; i < uiRTLogNodes.Count; i++)
                    {
                        if (uiRTLogNodes[i] == null)
                        {
                            uiRTLogNodes.RemoveAt(i);
                            i--;
                            continue;
                        }
                        // Whichever button is active is hidden and the other is shown. A node with
                        // neither button active is left unchanged.
                        if (uiRTLogNodes[i].loudSpeakerButton.activeSelf)
                        {
                            uiRTLogNodes[i].loudSpeakerButton.SetActive(false);
                            uiRTLogNodes[i].loudSpeakerButton2.SetActive(true);
                        }
                        else if(uiRTLogNodes[i].loudSpeakerButton2.activeSelf)
                        {
                            uiRTLogNodes[i].loudSpeakerButton.SetActive(true);
                            uiRTLogNodes[i].loudSpeakerButton2.SetActive(false);
                        }
                    }
                }
            }

            SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.AddUser(uuid);
        }

        /// <summary>
        /// Builds a 130-byte message: channel 0, the mic user's uuid, then the grantor's uuid, each
        /// padded to 64 bytes.
        /// </summary>
        public void RpcSend_LoudSpeakerVoiceChatMessage(string uuid, string grantoruuid)
        {
            byte[] data = new byte[2 + 64 + 64];
            uint ofs = 0;
            MrsGen.set_u16(data, ofs, 0); ofs += 2;
            MrsGen.set_str(data, ofs, uuid, 64); ofs += 64;
            MrsGen.set_str(data, ofs, grantoruuid, 64); ofs += 64;
            OnNearcast(this, (UInt16)NearcastType.LOUDSPEAKERVOICECHAT_CHATMESSAGE, 0, data, false, true);
        }

        /// <summary>
        /// The same message does different work per client. Other clients set the mic user's avatar
        /// EmoteSpeed to 1. The mic user's own client posts a system chat message. The grantor's
        /// client shows a toast.
        /// </summary>
        public void RpcReceive_LoudSpeakerVoiceChatMessage(byte[] _data, UInt32 _ofs)
        {
            var my_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";

            string uuid = "";
            string grantoruuid = "";

            UInt16 channnel = MrsGen.get_u16(_data, _ofs); _ofs += 2;
            MrsGen.get_str(_data, _ofs, ref uuid, 64); _ofs += 64;
            MrsGen.get_str(_data, _ofs, ref grantoruuid, 64); _ofs += 64;

            // Looks up raisedHandOtherObj through this object's avatarParam.AnimationManager; the
            // ContainsKey check keeps the indexer from throwing for users without an entry.
            if(my_uuid != uuid && avatarParam.AnimationManager.raisedHandOtherObj.ContainsKey(uuid))
            {
                avatarParam.AnimationManager.raisedHandOtherObj[uuid].GetComponent<AnimationManager>().AvatarAnimator.SetFloat("EmoteSpeed", 1);
            }

            if(my_uuid == uuid)
            {
                // Only the mic user's own client posts this system message to nodeTextChatInput;
                // the second argument is passed as false.
                SingletonMonoBehaviour<AnimationEventManager>.Instance.nodeTextChatInput.SystemMessage("さんが拡声マイクを使用中です", false);
            }

            // This return skips only the toast; the EmoteSpeed and system-message steps above have
            // already run.
            if (grantoruuid != my_uuid)
            {
                return;
            }

            // The toast shows the result of NameToUUIDConvert(uuid) inside a fixed message and
            // stays visible for 5 seconds.
            var str = string.Format("{0}さんが拡声マイクの付与\nを承諾しました。", NameToUUIDConvert(uuid));
            var color = AppConfig.OtherNameTextColor;
            SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(str, 5f);

        }

        /// <summary>
        /// Uses the same 130-byte layout as RpcSend_LoudSpeakerVoiceChatMessage and differs only in
        /// the nearcast type, so the receivers can share the same parsing code.
        /// </summary>
        public void RpcSend_LoudSpeakerVoiceChatCancelMessage(string uuid, string grantoruuid)
        {

            byte[] data = new byte[2 + 64 + 64];
            uint ofs = 0;
            MrsGen.set_u16(data, ofs, 0); ofs += 2;
            MrsGen.set_str(data, ofs, uuid, 64); ofs += 64;
            MrsGen.set_str(data, ofs, grantoruuid, 64); ofs += 64;
            OnNearcast(this, (UInt16)NearcastType.LOUDSPEAKERVOICECHAT_CHATCANCELMESSAGE, 0, data, false, true);

        }

        /// <summary>
        /// Combines the steps of the message and release handlers. It resets EmoteSpeed on other
        /// clients and resets admin log buttons. It shows a cancel toast to the grantor, and unlike
        /// the chat-message handler it finally releases the mic on the mic user's own client.
        /// </summary>
        public void RpcReceive_LoudSpeakerVoiceCancelMessage(byte[] _data, UInt32 _ofs)
        {

            var my_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";

            string uuid = "";
            string grantoruuid = "";

            UInt16 channnel = MrsGen.get_u16(_data, _ofs); _ofs += 2;
            MrsGen.get_str(_data, _ofs, ref uuid, 64); _ofs += 64;
            MrsGen.get_str(_data, _ofs, ref grantoruuid, 64); _ofs += 64;
            // ロビーの場合コメント出力アイコンを表示しているため、”＊”表記解除
            if (my_uuid != uuid && avatarParam.AnimationManager.raisedHandOtherObj.ContainsKey(uuid))
            {
                avatarParam.AnimationManager.raisedHandOtherObj[uuid].GetComponent<AnimationManager>().AvatarAnimator.SetFloat("EmoteSpeed", 1);
            }
            // 管理者が参加者の拡声器使用を終了した時に、擬態表現状態を終了したリストの状態表現に変更
            AnimationEventManager aem = SingletonMonoBehaviour<AnimationEventManager>.Instance;
            if (SingletonMonoBehaviour<UserInfoManager>.getInstance.userRoomAuthority == IW_AuthorityType.ADMIN)
            {
                if (aem.raisedHandsLog.ContainsKey(uuid))
                {
                    // Clears the recorded raised-hand user whatever uuid it held, as the release
                    // handler does.
                    aem.raiseHandUserUuid = "";

                    List<UiRTLogNode> uiRTLogNodes = aem.raisedHandsLog[uuid];

                    for (int i = 0; i < uiRTLogNodes.Count; i++)
                    {
                        if (uiRTLogNodes[i] == null)
                        {
                            uiRTLogNodes.RemoveAt(i);
                            i--;
                            continue;
                        }
                        uiRTLogNodes[i].loudSpeakerButton.SetActive(true);
                        uiRTLogNodes[i].loudSpeakerButton2.SetActive(false);
                    }
                }
            }

            // The toast and the release below are independent checks, so a client that is both
            // grantor and mic user gets both.
            if (grantoruuid == my_uuid)
            {
                var str = string.Format("{0}さんが拡声マイクの付与\nをキャンセルしました。", NameToUUIDConvert(uuid));
                var color = AppConfig.OtherNameTextColor;
                SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(str, 5f);

            }
            if (uuid != my_uuid)
            {
                return;
            }
            SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.ReceiveReleaseMic();

        }

        /// <summary>
        /// This layout has no 2-byte channel prefix. It holds a 200-byte channel id, a u32 mode, a
        /// 2-byte bool, two u32 connection types and an 8-byte integer, which is 222 bytes, so
        /// VOICECHATSTATE_LEN must be at least that. It is sent through EntityNearcast rather than
        /// OnNearcast.
        /// </summary>
        public void RpcSend_VoiceChatState(UserInfoManager.VoiceChatMode voiceChatMode, string channelId, MMVVServiceManager.ConnectionType primary_connectionType, MMVVServiceManager.ConnectionType secondary_connectionType)
        {
            byte[] data = new byte[VOICECHATSTATE_LEN];
            uint ofs = 0;
            MrsGen.set_str(data, ofs, channelId, 200); ofs += 200;
            MrsGen.set_u32(data, ofs, (uint)voiceChatMode); ofs += 4;
            // The receiver reads and discards this bool, but it must still be written so the later
            // fields stay at the offsets the receiver expects.
            MrsGen.set_bool(data, ofs, false); ofs += 2;// no need
            MrsGen.set_u32(data, ofs, (uint)primary_connectionType); ofs += 4;
            MrsGen.set_u32(data, ofs, (uint)secondary_connectionType); ofs += 4;
            MrsGen.set_i64(data, ofs, 0); ofs += 8;// MMVV
            
            EntityNearcast(NearcastType.VOICECHATSTATE, data, 0);
        }

        /// <summary>
        /// Reads the fields in the sender's order and skips the bool and the 8-byte value. It
        /// applies mode, channel id and both connection types to this object's namePlate, and in
        /// the Life project also refreshes MainScene's display for CharacterID.
        /// </summary>
        void RpcReceive_VoiceChatState(byte[] _data, uint _ofs)
        {
            _ = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid;

            string channelId = "";
            UserInfoManager.VoiceChatMode voiceChatMode = UserInfoManager.VoiceChatMode.Normal;

            MrsGen.get_str(_data, _ofs, ref channelId, 200); _ofs += 200;
            // The u32 is cast through int to the enum; C# does not reject values that have no
            // named member, so an unknown mode passes through unchanged.
            voiceChatMode = (UserInfoManager.VoiceChatMode)(int)MrsGen.get_u32(_data, _ofs); _ofs += 4;
            _ = MrsGen.get_bool(_data, _ofs); _ofs += 2;
            MMVVServiceManager.ConnectionType primary_connectionType = (MMVVServiceManager.ConnectionType)(int)MrsGen.get_u32(_data, _ofs); _ofs += 4;
            MMVVServiceManager.ConnectionType secondary_connectionType = (MMVVServiceManager.ConnectionType)(int)MrsGen.get_u32(_data, _ofs); _ofs += 4;
            _ = MrsGen.get_i64(_data, _ofs); _ofs += 8;

            namePlate.SetVoiceChatInfo(voiceChatMode, channelId, primary_connectionType, secondary_connectionType);

            if (AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                SingletonMonoBehaviour<MainScene>.Instance.UpdateUserBaseInfoDisplay(CharacterID);
            }
        }

        //コミュニケーター　開始=====================================================
        /// <summary>コミュニケーターのハートマークのエモートのIDを送信する</summary>
        public void RpcSend_CommunicationHeart(HeartId heartId)
        {
            // The payload is only the heart id as a 4-byte unsigned integer, with no channel field
            // and no uuid; the receiving object is chosen by EntityNearcast.
            byte[] data = new byte[1 * 4];
            uint ofs = 0;
            MrsGen.set_u32(data, ofs, (uint)heartId); ofs += 4;
            
            EntityNearcast(NearcastType.COMMUNICATION_HEART, data, 0);
        }

        void RpcReceive_CommunicationHeart(byte[] _data, uint _ofs)
        {
            HeartId heartId = HeartId.None;
            // Reads the 4-byte id and casts it through int to HeartId; a value with no named
            // member is passed on as is.
            heartId = (HeartId)(int)MrsGen.get_u32(_data, _ofs); _ofs += 4;

            SetCommunicatorHeartId(heartId);
        }

        //コミュニケーター　終了=====================================================

        public void SetAvatarObj(GameObject obj)
        {
            // isInitializedAvatar stays false while the avatar is rebuilt and is set true only at
            // the end. The early returns for a missing AnimationManager or AnimationParamMgr leave
            // it false.
            isInitializedAvatar = false;

            // The previous avatar object is destroyed before the reference is replaced, so only
            // one avatar object exists for this object.
            if (avatarObj)
            {
                Destroy(avatarObj);
            }
            avatarObj = obj;
            CastManager.Instance.ActiveCast(CharacterID);

            // Avatars with a DefaultAvatarWrapper are raised by 0.06 on y, and others get no
            // offset. The offset is added when an attached avatar is placed below.
            if (avatarObj.GetComponent<DefaultAvatarWrapper>())
            {
                avatarObjHeightOffset = new Vector3(0f, 0.06f, 0f);
            } 
            else
            {
                avatarObjHeightOffset = new Vector3(0f, 0f, 0f);
            }
            // AvatarParameter is added fresh to the new object, and Initialize runs before
            // SetCameraMunObj and before any use of its AnimationManager or EmoteManager.
            avatarParam = avatarObj.AddComponent<AvatarParameter>();
            avatarParam.Initialize();
            avatarParam.SetCameraMunObj();

            // Resets the received position to the current transform, so interpolation does not
            // start from a position left by the old avatar.
            recvAvatarPos = transform.position;

            // Reapplies the last synced transform and camera state to the new avatar. The camera
            // rotation combines cameraEuler with the avatar's rotation.
            RpcRecv_TransformSync(avatarT.Pos, Quaternion.Euler(avatarT.Rot), avatarT.moveType, avatarHeight);

            RpcRecv_CameraSync(avatarObj, cameraPos, Quaternion.Euler(cameraEuler + avatarT.Rot));

            // An attached avatar is placed at the aiming point, lowered by avatarHeight plus
            // avatarSkinWidth, with the height offset added. Example: aiming y 1.0, height 0.9,
            // skin 0.08 and a default wrapper gives 1.0 - 0.98 + 0.06 = 0.08.
            if (isAttachedObject)
            {
                Vector3 aimingPos = GetAimingPos();
                avatarObj.transform.position = new Vector3(aimingPos.x, aimingPos.y - (avatarHeight + avatarSkinWidth), aimingPos.z) + avatarObjHeightOffset;
                isRecvedAvatarPos = true;
                isAvatarRotInterpolating = true;
                avatarNavigator_.Clear();
            }

            // Stops any jump and zeroes the received direction and interpolated speed, so movement
            // from before the swap does not carry over to the new avatar.
            CheckReceiveAvatarPos();
            avatarJumpProcess.StopJump();
            recvAvatarPosDirection = Vector3.zero;
            interpolateMoveSpeed = 0f;

            // アバターのアニメーション以下
            if (avatarParam.AnimationManager == null)
            {
                return;
            }

            AnimationManager animManager = avatarParam.AnimationManager;

            // Init must run before AnimationParamMgr is read, because the null check below depends
            // on the manager's state after Init.
            animManager.Init();

            AnimationParameterManager animParamManager = animManager.AnimationParamMgr;

            if (animParamManager == null)
            {
                return;
            }

            // 状態を同期する
            animManager.raisedHandsEnable = lastRaisedHandEmote;
            // With a raised-hand emote active, the player is marked invisible and the animation is
            // stopped, so the raised-hand motion stays visible to others.
            if(lastRaisedHandEmote)
            {
                // 挙手パフォーマンスの場合は、他プレイヤーのモーションが実行されていることを分かるようにする
                IsPlayerInvisible = true;
                avatarParam.AnimationManager.animStop = true;
            }

            // When not seated, IK sync and gravity are restored. The last emote is replayed when
            // an EmoteManager exists and the id is above 0. Otherwise parameters are reset and
            // isRun and moveDir are applied.
            if (!requestOnChair_)
            {
                avatarParam.IKSync = isIKSync;
                isGracityEnable = true;
                EmoteManager e_obj = avatarParam.EmoteManager;
                if (e_obj != null && last_emote_id > 0)
                {
                    e_obj.PlayEmoteMotion(last_emote_id);
                } else
                {
                    animParamManager.ResetParameterValues();
                    animParamManager.SetAnimationParameter(AnimationManager.AnimationParameterType.Run, isRun);
                    animParamManager.SetAnimationParameter(AnimationManager.AnimationParameterType.MoveDir, moveDir);
                }
            }
            else
            {
                // When seated, the last emote is still replayed. IK sync and gravity are turned
                // off and IsOnChair is set, so the seated pose is not pulled by gravity.
                EmoteManager e_obj = avatarParam.EmoteManager;
                if (e_obj != null && last_emote_id > 0)
                {
                    e_obj.PlayEmoteMotion(last_emote_id);
                }

                IsPlayerInvisible = true;

                avatarParam.IKSync = false;
                isGracityEnable = false;

                animParamManager.SetAnimationParameter(AnimationManager.AnimationParameterType.IsOnChair, true);
            }

            // Only other players' objects get a CharacterController, and only if they have none.
            // It is 1 unit tall, centred at y -0.5 so it spans from 0 down to -1, with its radius
            // taken from avatarPosInterpolationThreshold.
            if (EntityType == ENTITY_TYPE.OtherPlayerCharacter)
            {
                // Character Controller
                avatarControl = gameObject.GetComponent<CharacterController>();

                if (avatarControl == null)
                {
                    avatarControl = gameObject.AddComponent<CharacterController>();

                    // 他のユーザーがオブジェクトを生成した時の連続で交差しないようにするために指定
                    avatarControl.height = 1f;
                    avatarControl.center = new Vector3(0f, -avatarControl.height / 2f, 0f);
                    avatarControl.radius = avatarPosInterpolationThreshold;

                }

            }

            isInitializedAvatar = true;
        }

        /// <summary>
        /// The name field's length is the UTF-8 byte count plus VRM_FACERIG_MOUTH_LEN, written as
        /// an i32 before the name. Example: a 4-byte name gives a field of 4 +
        /// VRM_FACERIG_MOUTH_LEN bytes. The message goes only to touuid by unicast and is dropped
        /// when touuid has no room entry.
        /// </summary>
        public void RpcSend_ProfileTradeApp(string touuid, string myuuid, string myname)
        {
            var myname_length = Encoding.UTF8.GetByteCount(myname) + VRM_FACERIG_MOUTH_LEN;

            byte[] data = new byte[2 + 64 + 64 + 4 + myname_length];
            uint ofs = 0;
            MrsGen.set_u16(data, ofs, 0); ofs += 2;
            MrsGen.set_str(data, ofs, touuid, 64); ofs += 64;
            MrsGen.set_str(data, ofs, myuuid, 64); ofs += 64;
            MrsGen.set_i32(data, ofs, myname_length); ofs += 4;
            MrsGen.set_str(data, ofs, myname, (UInt32)myname_length); ofs += (UInt32)myname_length;
            RoomUserinfo ru = SingletonMonoBehaviour<RoomInfoManager>.Instance?.GetRoomUserinfo(touuid) ?? null;
            if (ru == null)
            {
                return;
            }
            OnUserUnicast((ulong)ru.characterId, (UInt16)NearcastType.PROFILE_TRADE_APP_SEND, data);
        }

        /// <summary>
        /// Reads the two 64-byte uuids and the declared name length, then checks the length against
        /// the buffer before reading the name. Only the client whose login uuid equals touuid
        /// forwards the request to NameCardTradeManager.
        /// </summary>
        void RpcReceive_ProfileTradeApp(byte[] _data, UInt32 _ofs)
        {
            //自分の
            var my_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid;
            if(my_uuid == null)
            {
                my_uuid = "";
            }
            string touuid = "";

            string fromuuid = "";
            string fromname = "";
            UInt16 channel = MrsGen.get_u16(_data, _ofs); _ofs += 2;
            MrsGen.get_str(_data, _ofs, ref touuid, 64); _ofs += 64;
            MrsGen.get_str(_data, _ofs, ref fromuuid, 64); _ofs += 64;
            // A negative i32 becomes a huge UInt32 here. The sum is computed in ulong so it cannot
            // wrap, and such a length is rejected. Example: -1 becomes 4294967295, and 134 +
            // 4294967295 exceeds any buffer length.
            UInt32 fromnamelength = (UInt32)MrsGen.get_i32(_data, _ofs); _ofs += 4;
            // Example: a 150-byte buffer with _ofs 134 and length 20 gives 154 > 150, so the
            // message is dropped before get_str.
            if ((ulong)_ofs + fromnamelength > (ulong)_data.Length)
            {
                return;
            }
            MrsGen.get_str(_data, _ofs, ref fromname, fromnamelength);

            //もし自分が送信先だったら

            if (my_uuid == touuid)
            {
                SingletonMonoBehaviour<NameCardTradeManager>.Instance.ReceiveProfileTradeApp(touuid, fromuuid, fromname);
            }
        }

        /// <summary>
        /// Uses the same layout and lookup as RpcSend_ProfileTradeApp; only the nearcast type
        /// PROFILE_TRADE_APP_SEND_COMP differs.
        /// </summary>
        public void RpcSend_ProfileTradeAppComp(string touuid, string myuuid, string myname)
        {
            var myname_length = Encoding.UTF8.GetByteCount(myname) + VRM_FACERIG_MOUTH_LEN;


            byte[] data = new byte[2 + 64 + 64 + 4 + myname_length];
            uint ofs = 0;
            MrsGen.set_u16(data, ofs, 0); ofs += 2;
            MrsGen.set_str(data, ofs, touuid, 64); ofs += 64;
            MrsGen.set_str(data, ofs, myuuid, 64); ofs += 64;
            MrsGen.set_i32(data, ofs, myname_length); ofs += 4;
            MrsGen.set_str(data, ofs, myname, (UInt32)myname_length); ofs += (UInt32)myname_length;
            RoomUserinfo ru = SingletonMonoBehaviour<RoomInfoManager>.Instance?.GetRoomUserinfo(touuid) ?? null;
            if (ru == null)
            {
                return;
            }
            OnUserUnicast((ulong)ru.characterId, (UInt16)NearcastType.PROFILE_TRADE_APP_SEND_COMP, data);
        }
        /// <summary>
        /// Parsed and bounds-checked like RpcReceive_ProfileTradeApp. On the addressed client, only
        /// the sender's uuid and name are passed to ReceiveProfileTradeAppComp, not touuid.
        /// </summary>
        void RpcReceive_ProfileTradeAppComp(byte[] _data, UInt32 _ofs)
        {
            //自分の
            var my_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid;
            if (my_uuid == null)
            {
                my_uuid = "";
            }
            string touuid = "";

            string fromuuid = "";
            string fromname = "";
            UInt16 channel = MrsGen.get_u16(_data, _ofs); _ofs += 2;
            MrsGen.get_str(_data, _ofs, ref touuid, 64); _ofs += 64;
            MrsGen.get_str(_data, _ofs, ref fromuuid, 64); _ofs += 64;
            UInt32 fromnamelength = (UInt32)MrsGen.get_i32(_data, _ofs); _ofs += 4;
            if ((ulong)_ofs + fromnamelength > (ulong)_data.Length)
            {
                return;
            }
            MrsGen.get_str(_data, _ofs, ref fromname, fromnamelength);

            //もし自分が送信先だったら

            if (my_uuid == touuid)
            {
                SingletonMonoBehaviour<NameCardTradeManager>.Instance.ReceiveProfileTradeAppComp(fromuuid, fromname);
            }
        }

        /// <summary>
        /// Builds a 68-byte message: channel 0, uuid and a 2-byte flag. The local privateSpeakFlag
        /// is set before the nearcast rather than waiting for a round trip.
        /// </summary>
        public void RpcSend_PrivateSpeakAreaState(string myuuid,bool setflag)
        {
            byte[] data = new byte[2 + 64 + 2];
            uint ofs = 0;
            MrsGen.set_u16(data, ofs, 0); ofs += 2;
            MrsGen.set_str(data, ofs, myuuid, 64); ofs += 64;
            MrsGen.set_bool(data, ofs, setflag); ofs += 2;
            privateSpeakFlag = setflag;
            OnNearcast(this, (UInt16)NearcastType.PRIVATE_SPEAK_AREA_STATE, 0, data, false, true);

        }

        /// <summary>
        /// Each object updates its privateSpeakFlag only when the decoded uuid equals its own
        /// CharacterID; messages about other characters are ignored.
        /// </summary>
        void RpcReceive_PrivateSpeakAreaState(byte[] _data, UInt32 _ofs)
        {

            string myuuid = "";
            bool setflag = false;
            UInt16 channel = MrsGen.get_u16(_data, _ofs); _ofs += 2;
            MrsGen.get_str(_data, _ofs, ref myuuid, 64); _ofs += 64;
            setflag = MrsGen.get_bool(_data, _ofs); _ofs += 2;

            if (myuuid == CharacterID)
            {
                privateSpeakFlag = setflag;
            }
        }

        /// <summary>
        /// An empty or null room id sends nothing. The layout is channel 0, then the room id length
        /// and room id, then the uuid length and uuid, then the i32 translation type. Each string
        /// gets VRM_FACERIG_MOUTH_LEN extra bytes.
        /// </summary>
        public void RpcSend_SpeechToTextTranslation(string toapproomid, string myuuid, TranslationType mytype)
        {
            if (string.IsNullOrEmpty(toapproomid))
            {
                return;
            }
            var approomid_length = Encoding.UTF8.GetByteCount(toapproomid) + VRM_FACERIG_MOUTH_LEN;
            // myuuid must not be null, because Encoding.GetByteCount throws ArgumentNullException
            // for a null string.
            var myuuid_length = Encoding.UTF8.GetByteCount(myuuid) + VRM_FACERIG_MOUTH_LEN;


            byte[] data = new byte[2 + 4 + approomid_length + 4 + myuuid_length + 4];
            uint ofs = 0;
            MrsGen.set_u16(data, ofs, 0);
            ofs += 2;

            MrsGen.set_i32(data, ofs, approomid_length); ofs += 4;
            MrsGen.set_str(data, ofs, toapproomid, (UInt32)approomid_length);
            ofs += (UInt32)approomid_length;
            MrsGen.set_i32(data, ofs, myuuid_length); ofs += 4;
            MrsGen.set_str(data, ofs, myuuid, (UInt32)myuuid_length);
            ofs += (UInt32)myuuid_length;

            MrsGen.set_i32(data, ofs, (int)mytype); ofs += 4;

            OnNearcast(this, (UInt16)NearcastType.SPEECH_TO_TEXT_TRANS_TYPE_SEND, 0, data, false, true);
        }

        /// <summary>
        /// Reads two length-prefixed strings and an i32 type. Each bounds check adds 4 for the i32
        /// that follows, so the next length or type read stays inside the buffer. If either check
        /// fails, the message is dropped.
        /// </summary>
        void RpcReceive_SpeechToTextTranslation(byte[] _data, UInt32 _ofs)
        {

            string approomid = "";
            string uuid = "";
            TranslationType type = TranslationType.OFF;

            UInt16 channel = MrsGen.get_u16(_data, _ofs);
            _ofs += 2;

            UInt32 aprroom_len = (UInt32)MrsGen.get_i32(_data, _ofs);
            _ofs += 4;
            // Example: a 60-byte buffer, _ofs 6 and a room length of 52 give 6 + 52 + 4 = 62 > 60,
            // so the method returns.
            if ((ulong)_ofs + aprroom_len + 4 > (ulong)_data.Length)
            {
                return;
            }
            MrsGen.get_str(_data, _ofs, ref approomid, aprroom_len);
            _ofs += aprroom_len;

            UInt32 uuid_len = (UInt32)MrsGen.get_i32(_data, _ofs);
            _ofs += 4;
            if ((ulong)_ofs + uuid_len + 4 > (ulong)_data.Length)
            {
                return;
            }
            MrsGen.get_str(_data, _ofs, ref uuid, uuid_len);
            _ofs += uuid_len;

            int mytype = MrsGen.get_i32(_data, _ofs); _ofs += 4;
            // Enum.ToObject accepts any int, so a type number with no named TranslationType member
            // is passed on unchanged.
            type = (TranslationType)Enum.ToObject(typeof(TranslationType), mytype);

            SingletonMonoBehaviour<SpeechToTextManager>.Instance.ReceiveTranslationType(approomid, uuid, type);
        }

        /// <summary>
        /// Nearcasts five length-prefixed UTF-8 strings: room id, uuid, name, Japanese text and
        /// English text. Each string takes 4 + byte count + VRM_FACERIG_MOUTH_LEN bytes after the
        /// 2-byte channel. An empty or null room id sends nothing.
        /// </summary>
        public void RpcSend_SpeechToText(string toapproomid, string myuuid, string myname, string jptext, string entext)
        {
            if (string.IsNullOrEmpty(toapproomid))
            {
                return;
            }
            var approomid_length = Encoding.UTF8.GetByteCount(toapproomid) + VRM_FACERIG_MOUTH_LEN;
            // myuuid, myname, jptext and entext must not be null, because Encoding.GetByteCount
            // throws on a null string.
            var myuuid_length = Encoding.UTF8.GetByteCount(myuuid) + VRM_FACERIG_MOUTH_LEN;
            var myname_length = Encoding.UTF8.GetByteCount(myname) + VRM_FACERIG_MOUTH_LEN;
            var jptext_length = Encoding.UTF8.GetByteCount(jptext) + VRM_FACERIG_MOUTH_LEN;
            var entext_length = Encoding.UTF8.GetByteCount(entext) + VRM_FACERIG_MOUTH_LEN;




            // The buffer size is the sum of every field written below. Changing any field's length
            // computation without changing this sum would make a set call run past the end.
            byte[] data = new byte[2 + 4 + approomid_length + 4 + myuuid_length + 4 + myname_length + 4 + jptext_length + 4 + entext_length];
            uint ofs = 0;
            MrsGen.set_u16(data, ofs, 0);
            ofs += 2;

            MrsGen.set_i32(data, ofs, approomid_length); ofs += 4;
            MrsGen.set_str(data, ofs, toapproomid, (UInt32)approomid_length);
            ofs += (UInt32)approomid_length;
            MrsGen.set_i32(data, ofs, myuuid_length); ofs += 4;
            MrsGen.set_str(data, ofs, myuuid, (UInt32)myuuid_length);
            ofs += (UInt32)myuuid_length;

            MrsGen.set_i32(data, ofs, myname_length); ofs += 4;
            MrsGen.set_str(data, ofs, myname, (UInt32)myname_length);
            ofs += (UInt32)myname_length;

            MrsGen.set_i32(data, ofs, jptext_length); ofs += 4;
            MrsGen.set_str(data, ofs, jptext, (UInt32)jptext_length);
            ofs += (UInt32)jptext_length;

            MrsGen.set_i32(data, ofs, entext_length); ofs += 4;
            MrsGen.set_str(data, ofs, entext, (UInt32)entext_length);
            ofs += (UInt32)entext_length;

            OnNearcast(this, (UInt16)NearcastType.SPEECH_TO_TEXT_SEND, 0, data, false, true);
        }

    }

}
