/*
 * Decodes incoming nearcast messages for one synced avatar entity and applies them to its avatar,
 * name plate and room state. RecieveData casts the numeric offset to a NearcastType and switches
 * on it. A few cases unpack the bytes in place: avatar creation, height, velocity, parent
 * attachment and staff changes. The other cases pass the buffer to the matching RpcRecv or
 * RpcReceive handler. Limb and camera poses arrive as separate position and rotation messages, and
 * each message recombines its cached half with the other half and the avatar's root transform.
 * Outgoing messages go through EntityNearcastwithPF, EntityNearcast or EntityBroadcast into the
 * OnNearcast event, and the remaining members forward name plate and voice chat display calls to
 * namePlate, doing nothing when it is null.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

using Delta.Core.Utility;
using Delta.Avatar;
using Delta.Device;
using Delta.Ui.GameMenu;
using Delta.Ui.World;
using Delta.Network.Container;
using System;
using Object = UnityEngine.Object;
using Delta.Network.WebRequest;
using static Delta.Avatar.Communicator;

namespace Delta.Network.RealTime
{
    public partial class MunObjSync : MonoBehaviour
    {
        /// <summary>
        /// Send-side gate used by EntityNearcastwithPF: SendRequest reports whether a type is due
        /// and outputs its priority factor, and GetSendBuffer supplies the bytes to send.
        /// </summary>
        private IWPriorityFactor priorityFactor = new IWPriorityFactor();

        /// <summary>
        /// Editable in the Inspector and held to 0 to 1 by the Range attribute; defaults to 0.7.
        /// </summary>
        [SerializeField][Range(0.0f, 1.0f)] private float voice3drange = 0.7f;

        /// <summary>
        /// Only its y component is used here: PARENT_INFO adds it to the height of a received
        /// attached position.
        /// </summary>
        private Vector3 avatarObjHeightOffset = Vector3.zero;
        private float avatarRad = 0.1f;
        private float avatarSlopeLimit = 45.0f;
        /// <summary>
        /// Retuned by every AVATAR_HEIGHT message through OptimizeJumpHeight, which receives the
        /// default height and the received height.
        /// </summary>
        [SerializeField] private AvatarJumpProcess avatarJumpProcess = new AvatarJumpProcess();
        private float billboardScale = 1.0f;
        /// <summary>
        /// Cleared by PARENT_INFO whenever an attached local pose arrives.
        /// </summary>
        private AvatarNavigator avatarNavigator_ = new AvatarNavigator();
        /// <summary>
        /// Written only by the attached branch of PARENT_INFO, together with recvAvatarLocalRot and
        /// the isRecvedAvatarPos flag.
        /// </summary>
        private Vector3 recvAvatarLocalPos = Vector3.zero;
        private Quaternion recvAvatarLocalRot = Quaternion.identity;
        private string vroidDownloadLicenseID = "";
        private KeyStacker disabledOtherPlayerUpdateStacker_ = new KeyStacker();
        /// <summary>
        /// Integer codes of eight nearcast types: the broadcast variants of PDF share start and
        /// stop, the PDF upload notice, and five intercom types.
        /// </summary>
        private int[] broadcastTypes_ = new[] {
            (int)NearcastType.SHAREPDFCONTENTS_START_BROADCAST,
            (int)NearcastType.SHAREPDFCONTENTS_STOP_BROADCAST,
            (int)NearcastType.PDFDOCUMENT_UPLOADED,
            (int)NearcastType.CALLINTERCOM_START,
            (int)NearcastType.CALLINTERCOM_RESET,
            (int)NearcastType.CALLINTERCOM_RESTART,
            (int)NearcastType.CALLINTERCOM_REJOIN,
            (int)NearcastType.CALLINTERCOM_EXITSTAFF,
        };

        private float moveSpeedRate = 1.0f;

        //重力制御クラス
        private AvatarGravityProcess avatarGravityProcess = new AvatarGravityProcess();
        private bool isGracityEnable = true;
        private bool isGrounded = true;

        //ARシェアリング処理
        private Vector3 arRootPos = Vector3.zero;
        private Vector4 arHeadRot = Vector4.zero;
        private Vector4 arRootRot = Vector4.zero;

        private float NamePlatePos = 0.2f;
        private float ProfileColliderXsize = 0.1f;
        private float ProfileColliderZsize = 0.1f;

        public bool isIKSync = true;
        /// <summary>
        /// Entry point for one received message: offset carries the NearcastType code and data
        /// carries that type's payload. Codes with no matching case fall through the switch and are
        /// ignored.
        /// </summary>
        public void RecieveData(ushort offset, byte[] data)
        {
            switch ((NearcastType)offset)
            {
                // Fixed 124-byte layout: 4-byte account id at 0, 50-byte license id at 4, 50-byte
                // license code at 54, 4-byte int at 104 and 16-byte uuid at 108. The running
                // offset u must advance in exactly this order.
                case NearcastType.AVATAR_BINCODE:
                    {
                        string license_id = "";
                        string license_code = "";
                        string synced_uuid = "";
                        // u is a uint because the MrsGen readers take unsigned offsets.
                        var u = 0u;
                        var accountID = MrsGen.get_i32(data, u);
                        u += 4;
                        MrsGen.get_str(data, u, ref license_id, 50);
                        u += 50;
                        MrsGen.get_str(data, u, ref license_code, 50);
                        u += 50;
                        var brTypeInt = MrsGen.get_i32(data, u);
                        u += 4;
                        MrsGen.get_str(data, u, ref synced_uuid, 16);
                        u += 16;
                        RpcRecv_CharacterCreate(accountID, license_id, license_code, brTypeInt, synced_uuid);
                    }
                    break;
                case NearcastType.AVATAR_TRANSFORM:
                    // The unpacked pose is kept in avatarT because the camera and limb cases add
                    // its Pos and Rot to their own local values.
                    IWPriorityFactor.Unpack(ref avatarT, data);
                    RpcRecv_TransformSync(avatarT.Pos, Quaternion.Euler(avatarT.Rot), avatarT.moveType, avatarHeight);
                    break;
                case NearcastType.AVATAR_HEIGHT:
                    // The height is a float at offset 0. The last transform is re-synced at once
                    // so the new height is applied without waiting for the next AVATAR_TRANSFORM.
                    avatarHeight = MrsGen.get_f32(data, 0);
                    avatarJumpProcess.OptimizeJumpHeight(MoveManager.DEFAULT_HEIGHT, avatarHeight);
                    RpcRecv_TransformSync(avatarT.Pos, Quaternion.Euler(avatarT.Rot), avatarT.moveType, avatarHeight);
                    break;
                case NearcastType.MOTION_PARAMS:
                    RpcRecv_MotionParam(avatarObj, data);
                    break;
                // This message type is routed to the emote motion handler. When emotes are
                // disabled, return has the same effect as break, because no code follows the
                // switch.
                case NearcastType.FULL_SYNC_SIZE:
                    if (!AppConfig.Instance.EmoteEnabled)
                        return;
                    RpcRecv_EmoteMotion(avatarObj, data, 0);
                    break;
                // CAMERA_POS and CAMERA_ROT each refresh one cached half and rebuild the camera
                // pose from both. The rotation adds the avatar's root euler angles, so a camera
                // yaw of 30 on a root yaw of 90 gives 120.
                case NearcastType.CAMERA_POS:
                    IWPriorityFactor.Unpack(ref cameraPos, data);
                    RpcRecv_CameraSync(avatarObj, cameraPos, Quaternion.Euler(cameraEuler + avatarT.Rot));
                    break;
                case NearcastType.CAMERA_ROT:
                    IWPriorityFactor.Unpack(ref cameraEuler, data);
                    RpcRecv_CameraSync(avatarObj, cameraPos, Quaternion.Euler(cameraEuler + avatarT.Rot));
                    break;
                // Limb positions are stored relative to the avatar root and made world-space by
                // adding avatarT.Pos, without rotating them by the root rotation. For example, a
                // hand at (0.2, 1.0, 0.3) on a root at (5, 0, 5) becomes (5.2, 1.0, 5.3).
                case NearcastType.LEFT_HAND_POS:
                    IWPriorityFactor.Unpack(ref leftHandPos, data);
                    // A zero position counts as not yet received, so no pose is applied until the
                    // position half arrives. The Unity bool test on avatarParam also fails when
                    // the component is destroyed.
                    if (avatarParam && leftHandPos != Vector3.zero)
                        avatarParam.SetLeftHand(leftHandPos + avatarT.Pos, Quaternion.Euler(leftHandEuler + avatarT.Rot));
                    break;
                // A rotation that arrives before its position is only cached here. It is applied
                // with the next position message of the same limb.
                case NearcastType.LEFT_HAND_ROT:
                    IWPriorityFactor.Unpack(ref leftHandEuler, data);
                    if (avatarParam && leftHandPos != Vector3.zero)
                        avatarParam.SetLeftHand(leftHandPos + avatarT.Pos, Quaternion.Euler(leftHandEuler + avatarT.Rot));
                    break;
                case NearcastType.LEFT_FOOT_POS:
                    IWPriorityFactor.Unpack(ref leftFootPos, data);
                    if (avatarParam && leftFootPos != Vector3.zero)
                        avatarParam.SetLeftFoot(leftFootPos + avatarT.Pos, Quaternion.Euler(leftFootEuler + avatarT.Rot));
                    break;
                case NearcastType.LEFT_FOOT_ROT:
                    IWPriorityFactor.Unpack(ref leftFootEuler, data);
                    if (avatarParam && leftFootPos != Vector3.zero)
                        avatarParam.SetLeftFoot(leftFootPos + avatarT.Pos, Quaternion.Euler(leftFootEuler + avatarT.Rot));
                    break;
                case NearcastType.RIGHT_HAND_POS:
                    IWPriorityFactor.Unpack(ref rightHandPos, data);
                    if (avatarParam && rightHandPos != Vector3.zero)
                        avatarParam.SetRightHand(rightHandPos + avatarT.Pos, Quaternion.Euler(rightHandEuler + avatarT.Rot));
                    break;
                case NearcastType.RIGHT_HAND_ROT:
                    IWPriorityFactor.Unpack(ref rightHandEuler, data);
                    if (avatarParam && rightHandPos != Vector3.zero)
                        avatarParam.SetRightHand(rightHandPos + avatarT.Pos, Quaternion.Euler(rightHandEuler + avatarT.Rot));
                    break;
                case NearcastType.RIGHT_FOOT_POS:
                    IWPriorityFactor.Unpack(ref rightFootPos, data);
                    if (avatarParam && rightFootPos != Vector3.zero)
                        avatarParam.SetRightFoot(rightFootPos + avatarT.Pos, Quaternion.Euler(rightFootEuler + avatarT.Rot));
                    break;
                case NearcastType.RIGHT_FOOT_ROT:
                    IWPriorityFactor.Unpack(ref rightFootEuler, data);
                    if (avatarParam && rightFootPos != Vector3.zero)
                        avatarParam.SetRightFoot(rightFootPos + avatarT.Pos, Quaternion.Euler(rightFootEuler + avatarT.Rot));
                    break;
                // The payload is a single bool at offset 0.
                case NearcastType.IK_SYNC:
                    RpcRecv_IKSync(avatarObj, MrsGen.get_bool(data, 0));
                    break;
                case NearcastType.MIC:
                    RpcRecv_MicIcon(data);
                    break;
                case NearcastType.CHARACTER_INFO:
                    // The cast check runs after this handler, so it reads UserID and CharacterID
                    // as they stand after parsing. When the user info manager or its data is
                    // missing, the null chain yields false and the check is skipped.
                    RpcRecv_CharacterInfo(data, 0);

                    if ((UserInfoManager.getInstance?.UserInfo?.IsCast(UserID)) ?? false)
                    {
                        AvatarDisplayLimit.Instance.AddIgnoreCharacterUuid(CharacterID);

                    }
                    break;
                // Layout: three floats at 0, 4 and 8, a u64 entity id at 12 and a bool at 20. When
                // the bool is false, both the direction and the entity id are reset to zero, so
                // the received velocity is discarded.
                case NearcastType.VELOCITY_INFO:
                    {
                        var velocity = new Vector3(
                            MrsGen.get_f32(data, 0),
                            MrsGen.get_f32(data, 4),
                            MrsGen.get_f32(data, 8));
                        syncObjectEntityId = MrsGen.get_u64(data, 12);
                        isMoveObjectOn = MrsGen.get_bool(data, 20);

                        if (isMoveObjectOn)
                        {
                            syncObjectDir = velocity;
                        }
                        else
                        {
                            syncObjectDir = Vector3.zero;
                            syncObjectEntityId = 0;
                        }
                    }
                    break;
                case NearcastType.VOICECHATSTATE:
                    RpcReceive_VoiceChatState(data, 0);
                    break;
                case NearcastType.COMMUNICATION_HEART:
                    RpcReceive_CommunicationHeart(data, 0);
                    break;
                case NearcastType.PARENT_INFO:
                    // The received id is stored in syncObjectEntityId before the early exit below,
                    // so a skipped message still leaves that id in the field.
                    IWPriorityFactor.Unpack(ref parentFactor, data);
                    Vector3 local_pos = parentFactor.Pos;
                    Vector3 local_rot = parentFactor.Rot;
                    syncObjectEntityId = parentFactor.SyncObjId;
                    bool isAttachObject = parentFactor.isAttach;

                    // Attachment handling is skipped for the local player's own entity and when no
                    // sync object id was sent.
                    if (EntityID == IWClient.Instance.PlayerEntityID || syncObjectEntityId == 0)
                        break;

                    // In the attached case, syncObjectDir holds the local position rather than a
                    // velocity. ChangeMoveObjectOn(true) runs only on the transition from detached
                    // to attached.
                    if (isAttachObject)
                    {
                        syncObjectDir = local_pos;
                        if (!isAttachedObject)
                            ChangeMoveObjectOn(true, (uint)(syncObjectEntityId));

                        recvAvatarLocalPos = local_pos;
                        // The local position is raised to body height. For example, a local y of
                        // 0.5 with height 1.6, skin width 0.01 and an offset of 0 gives 2.11.
                        recvAvatarLocalPos.y += avatarHeight + avatarSkinWidth + avatarObjHeightOffset.y;
                        recvAvatarLocalRot = Quaternion.Euler(local_rot);
                        isRecvedAvatarPos = true;
                        isAvatarRotInterpolating = true;
                        avatarNavigator_.Clear();
                    }
                    else
                    {
                        // ChangeMoveObjectOn(false) runs before the id is cleared, so it still
                        // receives the nonzero id. It runs only when the entity was attached
                        // before.
                        if (isAttachedObject)
                            ChangeMoveObjectOn(false, (uint)(syncObjectEntityId));

                        syncObjectDir = Vector3.zero;
                        syncObjectEntityId = 0;
                    }
                    // The flag is updated last because both branches above compare against the
                    // previous attachment state.
                    isAttachedObject = isAttachObject;

                    if (avatarParam?.AnimationManager != null)
                    {
                        // While attached, the animator is set to AnimatePhysics so it updates in
                        // the physics step. Otherwise it returns to Normal mode.
                        var mode = isAttachedObject ? AnimatorUpdateMode.AnimatePhysics : AnimatorUpdateMode.Normal;
                        avatarParam.AnimationManager.SetAnimatorUpdateMode(mode, true);
                    }
                    break;
                case NearcastType.JUMP_INFO:
                    RpcRecv_JumpInfo(data);
                    break;
                case NearcastType.CHANGE_AUTHORITY:
                    RpcRecv_ChangeAuthorityInfo(data);
                    break;
                case NearcastType.MOVE_SPEED_RATE:
                    RpcRecv_MoveSpeedRate(data);
                    break;
                case NearcastType.CAM:
                    RpcRecv_CamIcon(data);
                    break;
                case NearcastType.CAM_FLIP:
                    RpcRecv_CamFlip(data);
                    break;
                case NearcastType.CAM_RESOLUTION:
                    RpcRecv_CamResolution(data);
                    break;
                case NearcastType.FACE_ICON_VERSION:
                    RpcRecv_FaceIconVersion(data);
                    break;
                case NearcastType.EMOTE_ACTION:
                    // Gated on the same EmoteEnabled setting as the emote motion case.
                    if (!AppConfig.Instance.EmoteEnabled)
                        return;
                    RpcRecv_EmoteAction(data, 0);
                    break;
                case NearcastType.CHAIR_SYNC:
                    RpcRecv_ChairSync(data);
                    break;
                case NearcastType.TIP_EFFECT:
                    RpcRecv_TipEffect(data, 0);
                    break;
                case NearcastType.VRM_SYNC:
                    RpcRecv_VRMIsSync(data, 0);
                    break;
                case NearcastType.WAITING_LINE_HOST_SYNC:
                    RpcReceive_SyncHost(data, 0);
                    break;
                case NearcastType.WAITING_LINE_JOIN_GUEST:
                    RpcReceive_JoinWaitingLine(data, 0);
                    break;
                case NearcastType.WAITING_LINE_EXIT:
                    RpcReceive_WaitingLineExit(data, 0);
                    break;
                case NearcastType.WAITING_LINE_GUEST_REMOVE:
                    RpcReceive_WaitingLineGuestRemove(data, 0);
                    break;
                case NearcastType.CAST_LEVEL_UP:
                    RpcRecv_CastLevelUp(data, 0);
                    break;
                case NearcastType.DEFAULT_AVATAR_CHANGED:
                    var catalogItemGuid = "";
                    // The whole buffer is read as the string, with data.Length as its maximum
                    // length.
                    MrsGen.get_str(data, 0, ref catalogItemGuid, (uint)data.Length);
                    RpcRecv_DefaultAvatarChanged(catalogItemGuid);
                    break;
                // Layout: u64 at 0, then a 64-byte block at 8 holding a u32 byte length and the
                // UTF-8 uuid starting at 12, then the on/off bool at 72. For example, with a
                // length of 36 the uuid uses bytes 12 to 47.
                case NearcastType.CHANGE_STAFF:
                    {
                        var character_uuid = ""; uint ps = 0;
                        var sentInterval = MrsGen.get_u64(data, ps); ps += 8;
                        var syncSize = MrsGen.get_u32(data, ps); character_uuid = MrsGen.UTF8.GetString(data, (int)ps + 4, (int)syncSize); ps += 64;
                        var isOn = MrsGen.get_bool(data, ps); ps += 1;
                        // When the flag is on and the user is already in room info, a Cast/Guest
                        // staff entry is added using the known name. An unknown user instead
                        // triggers a profile detail request.
                        if (isOn)
                        {
                            var user = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(character_uuid);
                            if (user != null)
                            {
                                SingletonMonoBehaviour<RoomInfoManager>.Instance.AddStaffInfos(
                                        new StaffInfo(StaffInfo.RoleId.Cast, StaffInfo.GradeId.Guest, character_uuid, user.name));

                            }
                            else
                            {
                                BaseRequestData body = ProfileDetailContainer.GetRequestData(character_uuid);
                                // The completion callback is empty, so in this branch the shown
                                // code adds no staff entry.
                                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                                    "profile/detail", WebRequestManager.ReceiveType.Json, body, () =>
                                    {
                                    });
                            }
                        }
                        else
                        {
                            SingletonMonoBehaviour<RoomInfoManager>.Instance.DeleteStaffInfos(character_uuid);
                        }

                        // Runs for both on and off, so the user's base info display is refreshed
                        // after every staff change.
                        SingletonMonoBehaviour<MainScene>.Instance.UpdateUserBaseInfoDisplay(character_uuid);
                    }
                    break;
                case NearcastType.PRIVATEVOICECHAT_APPLY:
                    RpcReceive_PrivateVoiceChat_Apply(data, 0);
                    break;
                case NearcastType.PRIVATEVOICECHAT_LEAVE:
                    RpcReceive_PrivateVoiceChat_Leave(data, 0);
                    break;
                case NearcastType.PROFILE_TRADE_APP_SEND:
                    RpcReceive_ProfileTradeApp(data, 0);
                    break;
                case NearcastType.PROFILE_TRADE_APP_SEND_COMP:
                    RpcReceive_ProfileTradeAppComp(data, 0);
                    break;
                case NearcastType.LOUDSPEAKERVOICECHAT_GRANT:
                    RpcReceive_LoudSpeakerVoiceChatGrant(data, 0);
                    break;
                case NearcastType.LOUDSPEAKERVOICECHAT_RELEASE:
                    RpcReceive_LoudSpeakerVoiceChatRelease(data, 0);
                    break;
                case NearcastType.PRIVATE_SPEAK_AREA_STATE:
                    RpcReceive_PrivateSpeakAreaState(data, 0);
                    break;
                case NearcastType.SHAREPDFCONTENTS_START:
                    RpcReceive_StartSharePDFContents(data, 0);
                    break;
                case NearcastType.SHAREPDFCONTENTS_START_BROADCAST:
                    RpcReceive_StartSharePDFContentsByBroadCast(data, 0);
                    break;
                case NearcastType.SHAREPDFCONTENTS_STOP:
                    RpcReceive_StopSharePDFContents(data, 0);
                    break;
                case NearcastType.SHAREPDFCONTENTS_STOP_BROADCAST:
                    RpcReceive_StopSharePDFContentsByBroadcast(data, 0);
                    break;
                case NearcastType.PDFDOCUMENT_UPLOADED:
                    RpcReceive_PDFDocumentUploadedByBroadcast(data, 0);
                    break;
                case NearcastType.CALLINTERCOM_APPLY:
                    RpcReceive_CallIntercom_Apply(data, 0);
                    break;
                case NearcastType.CALLINTERCOM_START:
                    RpcReceive_CallIntercom_Start(data, 0);
                    break;
                case NearcastType.CALLINTERCOM_REPLY:
                    RpcReceive_CallIntercom_Reply(data, 0);
                    break;
                case NearcastType.CALLINTERCOM_DONE:
                    RpcReceive_CallIntercom_Done(data, 0);
                    break;
                case NearcastType.CALLINTERCOM_RESET:
                    RpcReceive_CallIntercom_Reset(data, 0);
                    break;
                case NearcastType.CALLINTERCOM_EXITSTAFF:
                    RpcReceive_CallIntercom_ExitStaff(data, 0);
                    break;
                case NearcastType.CALLINTERCOM_REJOIN:
                    RpcReceive_CallIntercom_ReJoin(data, 0);
                    break;
                case NearcastType.CALLINTERCOM_RESTART:
                    RpcReceive_CallIntercom_ReStart(data, 0);
                    break;
                case NearcastType.PRIVATETEXTCHAT_REQUEST:
                    RpcReceive_PrivateTextChat_Request(data, 0);
                    break;
                case NearcastType.PRIVATETEXTCHAT_ACCEPT:
                    RpcReceive_PrivateTextChat_Accept(data, 0);
                    break;
                case NearcastType.PRIVATETEXTCHAT_REJECT:
                    RpcReceive_PrivateTextChat_Reject(data, 0);
                    break;
                case NearcastType.SPEECH_TO_TEXT_TRANS_TYPE_SEND:
                    RpcReceive_SpeechToTextTranslation(data, 0);
                    break;
                case NearcastType.SPEECH_TO_TEXT_SEND:
                    RpcReceive_SpeechToText(data, 0);
                    break;
                case NearcastType.LOUDSPEAKERVOICECHAT_CHATMESSAGE:
                    RpcReceive_LoudSpeakerVoiceChatMessage(data, 0);
                    break;
                case NearcastType.LOUDSPEAKERVOICECHAT_CHATCANCELMESSAGE:
                    RpcReceive_LoudSpeakerVoiceCancelMessage(data, 0);
                    break;
                case NearcastType.RAISEDHANDTEXT:
                    RpcReceive_RaisedHandText(data, 0);
                    break;
                case NearcastType.SHARECAMERA_PLAY:
                    RpcReceive_ShareCameraPlay(data, 0);
                    break;
                case NearcastType.SHARECAMERA_STOP:
                    RpcReceive_ShareCameraStop(data, 0);
                    break;
            }
        }

        /// <summary>
        /// Sends a priority-managed message only when priorityFactor says the type is due and can
        /// supply a non-null buffer. The priority factor pf that SendRequest outputs travels with
        /// the message.
        /// </summary>
        private void EntityNearcastwithPF(NearcastType type)
        {
            var itype = (ushort)type;
            var pf = 0.0f;
            if (priorityFactor.SendRequest(itype, ref pf))
            {
                var buf = priorityFactor.GetSendBuffer(itype);
                if (buf != null)
                    EntityNearcast(type, buf, pf);
            }
        }
        /// <summary>
        /// Nothing is sent when OnNearcast has no subscribers. The fifth argument is true only for
        /// AVATAR_TRANSFORM, and the caster flag falls back to false when user info is unavailable.
        /// </summary>
        private void EntityNearcast(NearcastType type, byte[] data, float pf = 0.0f)
        {
            if (OnNearcast != null)
            {
                var isCaster = UserInfoManager.getInstance != null &&
                    UserInfoManager.getInstance.UserInfo != null &&
                    UserInfoManager.getInstance.UserInfo.IsCast(UserID);
                OnNearcast(this, (ushort)type, pf, data, type == NearcastType.AVATAR_TRANSFORM, isCaster);
            }
        }
        /// <summary>
        /// Same as EntityNearcast, except the last argument is always true instead of depending on
        /// whether the user is a cast member.
        /// </summary>
        private void EntityBroadcast(NearcastType type, byte[] data, float pf = 0.0f)
        {
            if (OnNearcast != null)
            {
                OnNearcast(this, (ushort)type, pf, data, type == NearcastType.AVATAR_TRANSFORM, true);
            }
        }

        public void CreateVoiceChatInfo(string character_uuid)
        {
            namePlate?.CreateVoiceChatInfo(character_uuid, IsParallelStaff());
        }

        public Image GetFacePicture()
        {
            return namePlate?.GetFacePicture();
        }

        public Image GetWebCamera()
        {
            return namePlate?.GetWebCamera();
        }

        public void SetPlayerNamePlateDataInfo()
        {
            namePlate?.SetPlayerNamePlateDataInfo();
        }

        /// <summary>
        /// Re-applies the voice chat icon with force, using the stored isNamePlateActive, so the
        /// icon follows the plate state after the frame changes.
        /// </summary>
        public void SetNamePlateFrameActive(bool active)
        {
            namePlate?.SetNameFrameActive(active);

            SetVoiceChatIconActive(this.isNamePlateActive, true);
        }
        /// <summary>
        /// The connection types default to None when the caller omits them. The icon is re-applied
        /// afterwards, as in SetNamePlateFrameActive.
        /// </summary>
        public void SetVoiceChatInfo(
            UserInfoManager.VoiceChatMode voiceChatMode,
            string channelId,
            MMVVServiceManager.ConnectionType primary_connectionType = MMVVServiceManager.ConnectionType.None,
            MMVVServiceManager.ConnectionType secondary_connectionType = MMVVServiceManager.ConnectionType.None)
        {
            namePlate?.SetVoiceChatInfo(voiceChatMode, channelId, primary_connectionType, secondary_connectionType);

            SetVoiceChatIconActive(this.isNamePlateActive, true);
        }

        public void SetVoiceChatInfoMicMuted(bool active)
        {
            namePlate?.SetVoiceChatInfoMicMuted(active);
        }

        public void SetVoiceChatInfoCamMuted(bool active)
        {
            namePlate?.SetVoiceChatInfoCamMuted(active);
        }

        public void SetVoiceChatInfoCamFlip(bool flipH, bool flipV)
        {
            namePlate?.SetVoiceChatInfoCamFlip(flipH, flipV);
        }

        public void SetVoiceChatInfoCamResolution(int w, int h)
        {
            namePlate?.SetVoiceChatInfoCamResolution(w, h);
        }

        public void SetCommunicatorHeartId(HeartId heartId)
        {
            namePlate?.SetCommunicatorHeartId(heartId);

            SetVoiceChatIconActive(this.isNamePlateActive, true);
        }

        public bool IsVoiceChatIconActive()
        {
            return namePlate?.IsVoiceChatIconActive() ?? false;
        }

        /// <summary>
        /// Stores the requested state and then shows or hides the icon. In a parallel event area
        /// with a positive parallel room count, parallel staff are left untouched; for example, a
        /// parallelRoomNum of 3 for a staff member returns before namePlate is called.
        /// </summary>
        public void SetVoiceChatIconActive(bool active, bool force = true)
        {
            // Without force, a request that matches the stored state does nothing.
            if (!force && active == this.isNamePlateActive)
            {
                return;
            }

            // The state is stored before the parallel-staff check, so even a suppressed call
            // changes what SetNamePlateActive later compares against.
            this.isNamePlateActive = active;

            var parallelMaxNumber = 0;
            if (SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo != null &&
                SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo.isParallel &&
                SingletonMonoBehaviour<MoveManager>.Instance.roomAllowData != null)
            {
                // Stays 0 unless the current event area is parallel and the room allow data
                // exists, and a 0 count disables the staff suppression below.
                parallelMaxNumber = SingletonMonoBehaviour<MoveManager>.Instance?.roomAllowData?.parallelRoomNum ?? 0;
            }

            if (parallelMaxNumber > 0)
            {
                if (IsParallelStaff())
                {
                    return;
                }
            }

            namePlate?.SetVoiceChatIconActive(active);
        }

        public bool IsNamePlateActive()
        {
            return namePlate?.IsNamePlateActive() ?? false;
        }

        /// <summary>
        /// Shares isNamePlateActive with SetVoiceChatIconActive. Without force, a call that matches
        /// the stored state is skipped.
        /// </summary>
        public void SetNamePlateActive(bool active, bool force = true)
        {
            if (force || active != this.isNamePlateActive)
            {
                this.SetNamePlateActiveOnly(active);
                this.isNamePlateActive = active;
            }
        }

        private void SetNamePlateActiveOnly(bool active)
        {
            // Because && binds tighter than ||, this reads as other-player plates with
            // showOtherNamePlate off, or the own plate with showPlayerNamePlate off. In either
            // case the plate and icon are hidden whatever was requested.
            if (!AppConfig.Instance.showOtherNamePlate && EntityType == ENTITY_TYPE.OtherPlayerCharacter ||
            !AppConfig.Instance.showPlayerNamePlate && EntityType == ENTITY_TYPE.MyPlayerCharacter)
            {
                namePlate?.SetVoiceChatIconActive(false);
                namePlate?.SetNamePlateActive(false, false);
                return;
            }

            namePlate?.SetNamePlateActive(active, false);
            // This calls namePlate directly, so the parallel-staff suppression in
            // SetVoiceChatIconActive does not apply on this path.
            namePlate?.SetVoiceChatIconActive(active);
        }

        public string GetPlayerName()
        {
            return namePlate?.GetName();
        }

        public void SetPlayerName(string name, string uuid)
        {
            namePlate?.SetName(name, uuid);
        }

        public void SetPlayerComment(string comment)
        {
            namePlate?.SetCommentText(comment);
        }

        public void SetScalingOfBillboard()
        {
            billboard?.SizeScaling();
        }

        public void UpdateUserBaseInfoDisplay()
        {
            namePlate?.userBaseInfoDisplayController.Update();
        }

        /// <summary>
        /// Returns Normal when there is no name plate.
        /// </summary>
        public UserInfoManager.VoiceChatMode GetVoiceChatMode()
        {
            if (namePlate != null)
            {
                return namePlate.voiceChatInfo.voiceChatMode;
            }

            return UserInfoManager.VoiceChatMode.Normal;
        }

        private void SetARFaceRigging()
        {
        }

        /// <summary>
        /// The Unity bool checks skip objects that are unassigned or already destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (avatarObj)
            {
                Destroy(avatarObj);
            }
            if (otherPlayer)
            {
                otherPlayer.DestroyDistantSymbol();
            }
        }
    }
}
