using Delta.Avatar;
using Delta.Avatar.Emote;
using Delta.Core.Utility;
using Delta.Device;
using UnityEngine;
using Caldatra.VroidSdk;
#if RAYFIRE
#endif
using Delta.VtClient.Gimmick.Chair;
using IwSdk.Component.Gimmick.Avatar;
#if INGAME_EDITOR_EDITION
using Delta.Avatar.Animation;
using Delta.Core.Utility.Local;
using Delta.Medal;
#endif

namespace Delta.Network.RealTime
{
    public partial class MunObjSync : MonoBehaviour
    {

        #region Update Method

        #region UpdateJump
        private void UpdateJump()
        {
            if (avatarObj == null) return;

            if (recvedJump && isGrounded && !avatarJumpProcess.IsJumping)
            {
                var avatarObjFoot = transform.position - Vector3.up * avatarHeight + avatarObjHeightOffset;
                var distanceOfAvatars = jumpStartPos - avatarObjFoot;
                if (Vector3.Dot(distanceOfAvatars.normalized, recvAvatarPosDirection) < -0.99f)
                {
                    recvedJump = false;
                    return;
                }

                if (distanceOfAvatars.magnitude < 0.3f)
                {
                    avatarJumpProcess.Jump(jumpStartPos.y);
                    var animParamMgr = avatarParam?.AnimationManager?.AnimationParamMgr;
                    if (animParamMgr != null)
                    {
                        animParamMgr.SetAnimationParameter(jumpParamIndex, true);
                    }
                    isGrounded = false;
                    recvedJump = false;
                }
                return;
            }
            else if(!avatarJumpProcess.IsJumping)
            {
                isControllerHit = false;
            }

            AvatarControlSet(avatarJumpProcess.IsJumping);

            if (!avatarJumpProcess.IsJumping)
            {
                return;
            }

            var ikController = avatarParam?.IKController;

            var adjust = Vector3.zero;

            avatarJumpProcess.Processing(ref adjust, transform.position.y - avatarHeight + avatarObjHeightOffset.y, ikController, isControllerHit);

            if (avatarControl)
            {
                var collisionFlags = avatarControl.Move(adjust);
                isControllerHit = collisionFlags == CollisionFlags.Above;
            }
        }

        private void AvatarControlSet(bool isJump)
        {
            if (avatarControl == null)
            {
                return;
            }

            if (isJump == isAvatarControlSet)
            {
                return;
            }

            isAvatarControlSet = isJump;

            if (isAvatarControlSet)
            {
                idleCenter = avatarControl.center;
                idleHeight = avatarControl.height;
                avatarControl.center = new Vector3(0F, -(boxcollider.size.y / 2), 0);
                avatarControl.height = boxcollider.size.y * 1.2f;
            }
            else
            {
                avatarControl.center = idleCenter;
                avatarControl.height = idleHeight;
            }
        }
        #endregion //UpdateJump

        #region UpdateGravity
        private void UpdateGravity()
        {
            if (!isGracityEnable || avatarObj == null) return;

            var avatarPos = transform.position;
            avatarGravityProcess.Processing(ref avatarPos, IsFall);

            if (avatarPos.y - (avatarHeight + avatarSkinWidth + avatarObjHeightOffset.y) < groundHeight)
            {
                avatarPos.y = groundHeight + (avatarHeight + avatarSkinWidth + avatarObjHeightOffset.y);
                isGrounded = true;
            }
            else
            {
                isGrounded = false;
            }
            transform.position = avatarPos;
        }
        #endregion //UpdateGravity

        #region CheckReceiveAvatarPos
        private void CheckReceiveAvatarPos()
        {
            if (!isRecvedAvatarPos) return;

            isAvatarPosInterpolating = true;
            recvAvatarPosDirection = GetAimingPos() - transform.position;

            if (!isGrounded)
            {
                recvAvatarPosDirection.y = 0F;
            }

            recvAvatarPosDistance = recvAvatarPosDirection.magnitude;

            isMoveAvatar = recvAvatarPosDistance > avatarPosInterpolationThreshold;
            if (isMoveAvatar)
            {
                moveDir = MoveManager.GetMoveDir(ref recvAvatarPosDirection, transform);
                recvAvatarPosDirection.Normalize();

                if (isRun)
                {
                    interpolateMoveSpeed = runSpeed * 0.6f;
                }
                else
                {
                    interpolateMoveSpeed = moveSpeed;
                }
            }
            else
            {
                isAvatarPosInterpolating = false;
                interpolateMoveSpeed = 0F;
                moveDir = 0;
            }

            if (!isOnChair)
            {
                var boolAnimationParameterManager = avatarParam?.AnimationManager?.AnimationParamMgr;
                if (boolAnimationParameterManager)
                {
                    boolAnimationParameterManager.SetAnimationParameter(moveDirParamIndex, moveDir);
                }
            }

            isRecvedAvatarPos = false;
        }
        #endregion //CheckReceiveAvatarPos

        private void UpdateAnimatorParameter()
        {
            if (IsPlayerInvisible)
            {
                var animationManager = avatarParam?.AnimationManager;
                if (animationManager == null) return;

                if (requestOnChair_ && animationManager.IsCurrentState(Avatar.AnimationManager.AnimationType._on_chair_Loop))
                {
                    IsPlayerInvisible = false;
                }

                if (animationManager.raisedHandsEnable)
                {
                    IsPlayerInvisible = true;

                    var animInfo = animationManager.AvatarAnimator.GetCurrentAnimatorStateInfo(0);
                    if (animInfo.IsName("Emote") && animInfo.normalizedTime >= 0.7f)
                    {
                        IsPlayerInvisible = false;
                    }
                }
            }

            var animParamMgr = avatarParam?.AnimationManager?.AnimationParamMgr;
            if (animParamMgr == null) return;

            animParamMgr.SetAnimationParameter(fallParamIndex, IsFall);
            animParamMgr.SetAnimationParameter(jumpParamIndex, avatarJumpProcess.IsJumping);
        }

        public void UpdateOnChair()
        {
            if (EntityType != ENTITY_TYPE.OtherPlayerCharacter)
            {
                return;
            }

            if (isOnChair)
            {
                var ikController = avatarParam?.IKController;
                if (ikController)
                {
                    ikController.onceDisableFootIK = true;
                }
            }

            if (!isOnChair)
            {
                if (!avatarObj) return;
                var animator = avatarObj.GetComponent<Animator>();
                if (!animator) return;

                var leftFootTrans = animator.GetBoneTransform(HumanBodyBones.LeftFoot);
                var rightFootTrans = animator.GetBoneTransform(HumanBodyBones.RightFoot);

                ChairDis = 0F;

                if (leftFootTrans != null && rightFootTrans != null)
                {
                    if (leftFootTrans.position.y - rightFootTrans.position.y > rightFootTrans.position.y - leftFootTrans.position.y)
                    {
                        ChairDis = leftFootTrans.position.y - rightFootTrans.position.y;
                    }
                    else
                    {
                        ChairDis = rightFootTrans.position.y - leftFootTrans.position.y;
                    }
                }
            }
        }

        private void UpdateGroundHeight()
        {
            if (!isAttachedObject && !NetworkPlayerManager.Instance.IsGroundUpdateObject(this))
            {
                return;
            }

            RaycastHit hit;
            if (AvatarCupsuleCast(Vector3.down, out hit, Vector3.up * avatarStepOffset, -1))
            {
                if (Vector3.Angle(Vector3.up, hit.normal) > avatarSlopeLimit)
                {
                    return;
                }

                groundPos = hit.point;

                groundHeight = hit.point.y;
            }
            else
            {
                groundHeight = float.NegativeInfinity;
            }
        }

        public void UpdateEmote()
        {
            if (avatarParam == null)
            {
                return;
            }

            moveDir = MoveManager.GetMoveDir(ref recvAvatarPosDirection, transform);

            if (avatarJumpProcess.IsJumping || moveDir > 0)
            {
                avatarParam.AnimationManager.CheckSetApplauseEmoteLoopCancelRequest();
                DestroyOtherEffect();
            }

            if (EntityType == ENTITY_TYPE.MyPlayerCharacter)
            {
                return;
            }

            var animationManager = avatarParam?.AnimationManager;
            if (animationManager == null) return;

            if (requestOnChair_)
            {
                var emoteManager = avatarParam.EmoteManager;
                if (emoteManager != null)
                {
                    emoteManager.animationManager.AvatarAnimator.ResetTrigger("StandChair");
                }

                if (animationManager.IsCurrentState(AnimationManager.AnimationType.Emote) ||
                    animationManager.IsCurrentState(AnimationManager.AnimationType.LoopEmote) ||
                    animationManager.IsCurrentState(AnimationManager.AnimationType.VoiceEmote) ||
                    animationManager.IsCurrentState(AnimationManager.AnimationType.EmoteWait))
                {
                    isChairEmote = true;
                }

                avatarParam.AnimationManager.CheckSetApplauseEmoteLoopCancelRequest();

                return;
            }

            if (isChairEmote)
            {
                var emoteManager = avatarParam.EmoteManager;
                if (emoteManager == null)
                {
                    return;
                }

                emoteManager.particleManager.ResetOtherEffect();
                emoteManager.animationManager.AvatarAnimator.SetTrigger("StandChair");
                emoteManager.animationManager.AvatarAnimator.ResetTrigger("Emote");
                emoteManager.animationManager.AvatarAnimator.ResetTrigger("LoopEmote");
                emoteManager.animationManager.AvatarAnimator.ResetTrigger("VoiceEmote");
                isChairEmote = false;
            }
        }
        #region UpdateBillboard

        public void UpdateBillboard()
        {
            // SetActiveForBillboard
            if (EntityType == ENTITY_TYPE.MyPlayerCharacter)
            {
                if (SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.UserInfo.InvisibleAvatar == billboard.gameObject.activeSelf)
                {
                    billboard.gameObject.SetActive(!billboard.gameObject.activeSelf);
                }
            }
            else if (EntityType == ENTITY_TYPE.OtherPlayerCharacter)
            {
                if (avatarObj == null)
                {
                    SetNamePlateActive(false, true);
                }
                else
                {
                    //guestアバターには名前は表示しない
                    if (avatarCode == "avt_99999999-9999-9999-9999-999999999999" == billboard.gameObject.activeSelf)
                    {
                        billboard.gameObject.SetActive(!billboard.gameObject.activeSelf);
                    }
                }
            }

            if (EntityType == ENTITY_TYPE.OtherPlayerCharacter)
            {
                // textChat
                if (textChatText != null)
                {
                    if (textChatText.showFlag && textChatText.GetDisplay() != (avatarObj != null))
                    {
                        textChatText.SetDisplay(avatarObj != null);
                    }
                }
            }

            // Avatar Injection
            #region Avatar Injection
            switch (AppConfig.projectId)
            {
                case AppConfig.ProjectId.Delta:
                case AppConfig.ProjectId.Life:
                case AppConfig.ProjectId.Chemistry:
                    if (!avatarCustom && avatarObj && EntityType == ENTITY_TYPE.OtherPlayerCharacter)
                    {
                        avatarCustom = avatarObj.GetComponent<IW_AvatarCustom>();
                    }

                    if (!chairMgr && avatarObj && EntityType == ENTITY_TYPE.OtherPlayerCharacter)
                    {
                        chairMgr = SingletonMonoBehaviour<LocalChairManager>.Instance;
                    }
                    break;
                case AppConfig.ProjectId.Pike:
                    if (!vrmFirst && avatarObj && EntityType == ENTITY_TYPE.OtherPlayerCharacter)
                    {
                        vrmFirst = avatarObj.GetComponent<global::VRM.VRMFirstPerson>();
                    }
                    break;
            }
            #endregion

            #region setAvatarObjForProjectId

            if (EntityType == ENTITY_TYPE.MyPlayerCharacter && avatar != MoveManager.Instance.Avatar)
            {
                avatar = MoveManager.Instance.Avatar;
                avatarChangeFlag = true;
            }

            if (EntityType == ENTITY_TYPE.OtherPlayerCharacter && avatar != avatarObj)
            {
                avatar = avatarObj;
                avatarChangeFlag = true;
            }
            #endregion

            // avatarHeight
            if (avatarChangeFlag)
            {
                var bounds = default(Bounds);
                if (avatar)
                {
                    bounds = MoveManager.Instance.LocalObjBounds(avatar);
                }
                avatarBoundsHeight = bounds.size.y;
                avatarChangeFlag = false;
            }

            // avatarLocation
            float location;
            if (avatarBoundsHeight != 0F && avatar)
            {
                location = avatar.transform.position.y + avatarBoundsHeight;
            }
            else
            {
                location = transform.position.y + NamePlatePos;
            }

            // positionForBillboard
            if (isOnChair)
            {
                if (EntityType == ENTITY_TYPE.MyPlayerCharacter)
                {
                    var tmpPosY = location + (MoveManager.Instance.HeadObj.transform.position.y - location) / 2F;
                    if (DeviceTypeManager.Instance.device == DeviceTypeManager.Device.Pc)
                    {
                        var offset = DeviceTypeManager.Instance.TargetCamera.transform.rotation * Quaternion.Euler(0, 180, 0) * Vector3.up * 0.5F;
                        billboard.transform.position = new Vector3(MoveManager.Instance.MovePos.transform.position.x - offset.x,
                            tmpPosY,
                            MoveManager.Instance.MovePos.transform.position.z - offset.z);
                    }
                    else
                    {
                        billboard.transform.position = new Vector3(MoveManager.Instance.MovePos.transform.position.x,
                            tmpPosY,
                            MoveManager.Instance.MovePos.transform.position.z);
                    }
                }
                else
                {
                    if (vrmFirst)
                    {
                        var tmpPosY = location + (vrmFirst.FirstPersonBone.position.y - location) / 2F;
                        billboard.transform.position = new Vector3(vrmFirst.FirstPersonBone.position.x,
                            tmpPosY,
                            vrmFirst.FirstPersonBone.position.z);
                    }
                    else if (chairMgr)
                    {
                        foreach (var sitPlayer in chairMgr?.GetSitPlayerList())
                        {
                            if (sitPlayer.player == this)
                            {
                                if (avatarCustom && avatarCustom.CameraTransform)
                                {
                                    billboard.transform.position = new Vector3(sitPlayer.chair.transform.position.x,
                                        avatarCustom.CameraTransform.position.y,
                                        sitPlayer.chair.transform.position.z);
                                }
                                else
                                {
                                    billboard.transform.position = new Vector3(sitPlayer.chair.transform.position.x,
                                        transform.position.y,
                                        sitPlayer.chair.transform.position.z);
                                }
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                if (DeviceTypeManager.Instance.device == DeviceTypeManager.Device.Pc)
                {
                    var offset = DeviceTypeManager.Instance.TargetCamera.transform.rotation * Quaternion.Euler(0, 180, 0) * Vector3.up * 0.5F;
                    billboard.transform.position = new Vector3(transform.position.x - offset.x,
                        location,
                        transform.position.z - offset.z);
                }
                else
                {
                    billboard.transform.position = new Vector3(transform.position.x,
                        location,
                        transform.position.z);
                }
            }

            if (EntityType == ENTITY_TYPE.MyPlayerCharacter)
            {
                SetScalingOfBillboard();
            }
        }
        #endregion //UpdateBillboard

        #region UpdateOtherSmallProfile
        private void UpdateOtherSmallProfile()
        {
            if (EntityType != ENTITY_TYPE.OtherPlayerCharacter) return;
            if (avatarObj == null && AppConfig.projectId != AppConfig.ProjectId.Pike)
            {
                //Pikeは他プレイヤーアバターがいない状態を正常としたいので、
                //この処理を飛ばす
                isColliderSet = false;
            }

            if (TargetOtherSmallProfile == null)
            {
                if (isColliderSet)
                {
                    return;
                }

                if (!avatarObj) return;

                var animator = avatarObj.GetComponent<Animator>();
                if (!animator) return;

                var spineTrans = animator.GetBoneTransform(HumanBodyBones.Spine);

                if (spineTrans)
                {
                    TargetOtherSmallProfile = Instantiate(OtherSmallProfile, spineTrans.transform);
                }
                else
                {
                    TargetOtherSmallProfile = Instantiate(OtherSmallProfile, avatarObj.transform);
                }
                TargetOtherSmallProfile.SetActive(true);
                boxcollider = TargetOtherSmallProfile.GetComponent<BoxCollider>();
                if (boxcollider == null) return;

                boundbox = MoveManager.Instance.LocalObjBounds(avatarObj);
                float boundsRange;
                if (boundbox.size.y < boundbox.size.x)
                {
                    boundsRange = boundbox.size.x;
                }
                if (boundbox.size.y < boundbox.size.z)
                {
                    boundsRange = boundbox.size.z;
                }
                else
                {
                    boundsRange = boundbox.size.y;
                }
                boxcollider.size = new Vector3(ProfileColliderXsize, boundsRange * 0.9F, ProfileColliderZsize);

                if (spineTrans)
                {
                    float length = Vector3.Distance(
                        spineTrans.position,
                        avatarObj.transform.position);
                    boxcollider.center = new Vector3(0, -(length - (boundsRange / 2f)), 0);
                }
                else
                {
                    //キャラクター全体のサイズ÷2を足して、立っているキャラクターに当たり判定をつける
                    boxcollider.center = new Vector3(0, (boundsRange / 2f), 0);
                }
                isColliderSet = true;
            }
            else
            {
                if (AppConfig.projectId == AppConfig.ProjectId.Pike)
                {
                    //Pikeは、他のプレイヤーが退出した後に、着ているアバターのオブジェクトが再利用される
                    //なので、Pike固有で毎回、アバター情報をセットするようにしている
                    isColliderSet = false;
                }
            }
            TargetOtherSmallProfile.transform.rotation = transform.rotation;
        }
        #endregion //UpdateOtherSmallProfile
        public void UpdateFootPos()
        {
            var ikController = avatarParam?.IKController;
            if (ikController != null)
            {
                ikController.updateFootPos = true;
            }
        }

        #endregion //Update Method

        #region Public Method

        public void SetOtherPlayerPos(Vector3 pos)
        {
            SetOtherPlayer();
            if (otherPlayer)
            {
                otherPlayer.Position = pos;
            }
        }

        public void ResetSyncObject()
        {
            avatarParam = null;
        }
        #endregion //Public Method

        #region RPC

        #region Send

        #region ObjectVelocitySync
        public void RpcSend_ObjectVelocitySync(ulong syncEntityId, Vector3 moveValue, bool enable, Transform cameraTrans, Transform leftHand, Transform rightHand, Transform leftFoot, Transform rightFoot, bool ikSync)
        {
            byte[] mplData = new byte[VELOCITY_LEN];
            MrsGen.set_f32(mplData, 0, moveValue.x);
            MrsGen.set_f32(mplData, 4, moveValue.y);
            MrsGen.set_f32(mplData, 8, moveValue.z);
            MrsGen.set_u64(mplData, 12, syncEntityId);
            MrsGen.set_bool(mplData, 20, enable);

            EntityNearcast(NearcastType.VELOCITY_INFO, mplData);
        }
        #endregion //ObjectVelocitySync
        #region ParentInfoSync
        public void RpcSend_ParentInfoSync(ulong syncEntityId, Vector3 moveValue, Quaternion rotValue, bool enable, bool broadCast)
        {
            byte[] mplData = new byte[PARENTINFO_LEN];
            MrsGen.set_f32(mplData, 0, moveValue.x);
            MrsGen.set_f32(mplData, 4, moveValue.y);
            MrsGen.set_f32(mplData, 8, moveValue.z);
            var rot = rotValue.eulerAngles;
            MrsGen.set_f32(mplData, 12, rot.x);
            MrsGen.set_f32(mplData, 16, rot.y);
            MrsGen.set_f32(mplData, 20, rot.z);
            MrsGen.set_u64(mplData, 24, syncEntityId);
            MrsGen.set_bool(mplData, 32, enable);

            parentFactor.Pos = moveValue;
            parentFactor.Rot = rot;
            parentFactor.SyncObjId = syncEntityId;
            parentFactor.isAttach = enable;
            priorityFactor.UpdateValue(803, parentFactor);

            if (!broadCast)
            {
                EntityNearcastwithPF(NearcastType.PARENT_INFO);
            }
            else
            {
                EntityBroadcast(NearcastType.PARENT_INFO, mplData);
            }
        }
        #endregion //ParentInfoSync

        public void RpcSend_TransformSync(Transform t, float height, MoveType mt, Transform cam, bool broadcast = false)
        {
            var moveType = (mt == MoveType.Run) ? 1 : 0;

            Vector3 pos = t.position;

            avatarT.Pos = pos;
            avatarT.Rot = t.eulerAngles;
            avatarT.moveType = moveType;
            priorityFactor.UpdateValue(124, avatarT);

            if (!broadcast)
            {
                EntityNearcastwithPF(NearcastType.AVATAR_TRANSFORM);
            }
            else
            {
                byte[] mplData = new byte[28];
                MrsGen.set_f32(mplData, 0, avatarT.Pos.x);
                MrsGen.set_f32(mplData, 4, avatarT.Pos.y);
                MrsGen.set_f32(mplData, 8, avatarT.Pos.z);
                MrsGen.set_f32(mplData, 12, avatarT.Rot.x);
                MrsGen.set_f32(mplData, 16, avatarT.Rot.y);
                MrsGen.set_f32(mplData, 20, avatarT.Rot.z);
                MrsGen.set_i32(mplData, 24, avatarT.moveType);
                EntityBroadcast(NearcastType.AVATAR_TRANSFORM, mplData);
            }

            if (avatarHeight != height)
            {
                byte[] heightMplData = new byte[sizeof(float)];
                MrsGen.set_f32(heightMplData, 0, height);
                EntityNearcast(NearcastType.AVATAR_HEIGHT, heightMplData);
                avatarHeight = height;
            }
        }

        public void RpcSend_IKSync(Transform cameraTrans, Transform leftHand, Transform rightHand, Transform leftFoot, Transform rightFoot, bool ikSync)
        {
            if (!cameraTrans)
            {
                return;
            }
            priorityFactor.UpdateValue(176, cameraTrans.position - avatarT.Pos);
            EntityNearcastwithPF(NearcastType.CAMERA_POS);
            priorityFactor.UpdateValue(188, cameraTrans.eulerAngles - avatarT.Rot);
            EntityNearcastwithPF(NearcastType.CAMERA_ROT);
            if (leftHand)
            {
                priorityFactor.UpdateValue(200, leftHand.position - avatarT.Pos);
                EntityNearcastwithPF(NearcastType.LEFT_HAND_POS);
                priorityFactor.UpdateValue(212, leftHand.eulerAngles - avatarT.Rot);
                EntityNearcastwithPF(NearcastType.LEFT_HAND_ROT);
            }
            if (rightHand)
            {
                priorityFactor.UpdateValue(224, rightHand.position - avatarT.Pos);
                EntityNearcastwithPF(NearcastType.RIGHT_HAND_POS);
                priorityFactor.UpdateValue(236, rightHand.eulerAngles - avatarT.Rot);
                EntityNearcastwithPF(NearcastType.RIGHT_HAND_ROT);
            }

            if (leftFoot)
            {
                priorityFactor.UpdateValue(248, leftFoot.position - avatarT.Pos);
                EntityNearcastwithPF(NearcastType.LEFT_FOOT_POS);
                priorityFactor.UpdateValue(260, leftFoot.eulerAngles - avatarT.Rot);
                EntityNearcastwithPF(NearcastType.LEFT_FOOT_ROT);
            }

            if (rightFoot)
            {
                priorityFactor.UpdateValue(272, rightFoot.position - avatarT.Pos);
                EntityNearcastwithPF(NearcastType.RIGHT_FOOT_POS);
                priorityFactor.UpdateValue(284, rightFoot.eulerAngles - avatarT.Rot);
                EntityNearcastwithPF(NearcastType.RIGHT_FOOT_ROT);
            }

            if (ikSync != last_ik_sync)
            {
                byte[] ikSyncMplData = new byte[1];
                MrsGen.set_bool(ikSyncMplData, 0, ikSync);
                EntityNearcast(NearcastType.IK_SYNC, ikSyncMplData);
                last_ik_sync = ikSync;
            }
        }
        #endregion //Send

        #region Recv

        #region AvatarTrnasformSync
        public void RpcRecv_TransformSync(Vector3 pos, Quaternion angle, int moveType, float height)
        {
            //差分レンダリングのため、エリア化制限範囲には含まれないようにしている。
            //そのため、声が聞こえている範囲内である場合のみ更新
            pos = AdjustAreaDist(pos);
            if (otherPlayer && otherPlayer.inDisplayRange && IWClient.InsideNearcastRange(NetworkPlayerManager.Instance.SelfAvatar.transform.position, pos))
            {
                IWEntityQuery.InsideNearcast(EntityID);
            }

            var newpos = pos;
            newpos.y += height + avatarSkinWidth + avatarObjHeightOffset.y;


            if (isMoveObjectOn || isAttachedObject)
            {
                syncObjectRotate = angle;
                syncObjectHeight = height;
                recvAvatarPos = newpos;
                recvAvatarRot = angle;
                avatarNavigator_.Clear();
            }
            else
            {
                if (!isInitializedAvatar)
                {
                    transform.position = newpos;
                    transform.rotation = angle;
                    groundHeight = pos.y;
                    if (avatarObj == null) return;
                    avatarObj.transform.position = pos + avatarObjHeightOffset;
                    avatarObj.transform.rotation = angle;
                    avatarNavigator_.Clear();
                }
                else
                {
                    if (IWPriorityFactor.IsGlobal((IWPriorityFactor.MoveType)moveType))
                    {
                        avatarNavigator_.AddRouteData(newpos, angle, (IWPriorityFactor.MoveType)moveType);
                    }
                }
            }
        }
        #endregion //AvatarTrnasformSync

        #region  CameraSync
        public void RpcRecv_CameraSync(GameObject gObj, Vector3 pos, Quaternion angle)
        {
            //差分レンダリングのため、エリア化制限範囲には含まれないようにしている。
            //そのため、声が聞こえている範囲内である場合のみ更新
            Vector3 areaUnlimitedPos = AdjustAreaDist(avatarT.Pos);
            if (otherPlayer && otherPlayer.inDisplayRange && IWClient.InsideNearcastRange(NetworkPlayerManager.Instance.SelfAvatar.transform.position, areaUnlimitedPos))
            {
                IWEntityQuery.InsideNearcast(EntityID);
            }

            SetAvatarParam(gObj);
            if (avatarParam && avatarParam.CameraTransform && !isMoveObjectOn && !isAttachedObject)
            {
                avatarParam.CameraTransform.position = pos + avatarT.Pos;
                if (isInitializedAvatar)
                {
                    isCameraRotInterpolating = true;
                    recvCameraRot = angle;
                }
                else
                {
                    avatarParam.CameraTransform.rotation = angle;
                }
            }
        }

        #endregion  //CameraSync

        #region HandSync
        public void RpcRecv_HandSync(GameObject gObj, Vector3 leftHandPos, Quaternion leftHandAngle, Vector3 rightHandPos, Quaternion rightHandAngle, Vector3 leftFootPos, Quaternion leftFootAngle, Vector3 rightFootPos, Quaternion rightFootAngle)
        {
            SetAvatarParam(gObj);
            if (avatarParam)
            {
                if (leftHandPos != Vector3.zero)
                {
                    avatarParam.SetLeftHand(leftHandPos, leftHandAngle);
                }
                else
                {
                    avatarParam.NonActiveLeftHand();
                }

                if (rightHandPos != Vector3.zero)
                {
                    avatarParam.SetRightHand(rightHandPos, rightHandAngle);
                }
                else
                {
                    avatarParam.NonActiveRightHand();
                }

                if (leftFootPos != Vector3.zero)
                {
                    avatarParam.SetLeftFoot(leftFootPos, leftFootAngle);
                }
                else
                {
                    avatarParam.NonActiveLeftFoot();
                }

                if (rightFootPos != Vector3.zero)
                {
                    avatarParam.SetRightFoot(rightFootPos, rightFootAngle);
                }
                else
                {
                    avatarParam.NonActiveRightFoot();
                }
            }
        }
        #endregion  //HandSync

        #region IKSync
        public void RpcRecv_IKSync(GameObject gObj, bool ikSync)
        {
            SetAvatarParam(gObj);
            if (avatarParam)
            {
                isIKSync = ikSync;
                avatarParam.IKSync = ikSync;
            }
        }

        #endregion  //IKSync
        #endregion //Recv

        public void RpcSend_FaceIconVersion(string faceIconVersion)
        {
            if (faceIconVersion == null)
            {
                faceIconVersion = "";
            }

            var dataIndex = 0u;
            byte[] mplData = new byte[16];
            MrsGen.set_str(mplData, dataIndex, faceIconVersion, 16);
            EntityNearcast(NearcastType.FACE_ICON_VERSION, mplData);
        }
        #endregion //RPC
    }
}
