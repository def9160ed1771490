/*
 * Bridges gimmick actions to network sync and local effects for selfie cameras, object activation,
 * rigidbody angular velocity, Animator parameters and speed, chairs and renderer color. Each Send
 * method packs a fixed-offset byte buffer sized by IW_GimmickActionCluster.GetSynchroDataSize and
 * hands it to SendSynchronize with the object's IW_GimmickSynchronize. The matching Receive method
 * reads the same offsets and applies the effect through a shared setter. Selfie requests for
 * avatars not yet present are queued in selfieSearchData_ and retried by SelfieAvatarCheck and
 * AfterLoadAvatarNotice. The chair coroutine keeps the local avatar seated in MoveManager until an
 * end condition, then restores gravity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;

using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Common.Constant;

using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.VtClient;


//========================================
//  IW_GimmickのBridgeサンプル
//
namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        #region Selfie Camera
        //------------------------
        //自撮りカメラを使う

        private void SelfieCameraSend(IW_GimmickAction_SetSelfieCamera act)
        {
            // Resolves the action's position in its gimmick's action list so receivers can find
            // the same action by (modelId, modelActIdx). The send is dropped if the action has no
            // gimmick base, is not in that list, or the base has no synchronize component.
            if (act == null)
                return;

            int modelId = 0;
            int modelActIdx = 0;

            GameObject gimmickBase = IW_GimmickTriggerCluster.FindGimmickBaseAttached(act.transform);
            IW_GimmickBase gimmick = gimmickBase == null ? null : gimmickBase.GetComponent<IW_GimmickBase>();
            if (gimmick == null || !gimmick.GetGimmickActionListIdx(act, ref modelId, ref modelActIdx))
                return;

            var sync = GetGimmickSynchronize(gimmickBase);
            if (sync == null)
                return;

            // The buffer is allocated once and kept in selfieCameraBuff_, so every send reuses and
            // overwrites the same array.
            if (selfieCameraBuff_ == null)
            {
                selfieCameraBuff_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetSelfieCamera)];
            }

            // Layout: 0 model id, 4 action index, 8 attach bone, 12 look-at bone, 16 camera
            // offset, 20 the sender's character UUID in a 64-byte field, so the fields end at byte
            // 84. SelfieCameraReceive reads the same offsets, and the two must change together.
            MrsGen.set_i32(selfieCameraBuff_, 0, modelId);
            MrsGen.set_i32(selfieCameraBuff_, 4, modelActIdx);

            MrsGen.set_i32(selfieCameraBuff_, 8, (int)act.actAttachAvatarBone_);
            MrsGen.set_i32(selfieCameraBuff_, 12, (int)act.actLockAtAvatarBone_);
            MrsGen.set_f32(selfieCameraBuff_, 16, act.actCameraOffset_);
            // The local user's character UUID goes in the packet so receivers attach the camera to
            // the avatar of the player who triggered it.
            MrsGen.set_str(selfieCameraBuff_, 20, UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, 64);

            this.SendSynchronize(sync, IW_GimmickActionType.SetSelfieCamera, selfieCameraBuff_,false);
        }

        private void SelfieCameraReceive(IW_GimmickSynchronize obj, byte[] data)
        {
            if (data == null)
                return;
            // The action is looked up again from the ids in the packet and its type is checked, so
            // a packet whose ids point at another action type is ignored.
            int modelId = MrsGen.get_i32(data, 0);
            int modelActIdx = MrsGen.get_i32(data, 4);
            var gimmick = obj.GetComponent<IW_GimmickBase>();
            var act = gimmick.GetGimmickAction(modelId, modelActIdx);
            if (act == null || act.GetActionType() != IW_GimmickActionType.SetSelfieCamera)
                return;

            // Filled by get_str from the 64-byte field written at offset 20.
            string charuuid = "";

            int attach = MrsGen.get_i32(data, 8);
            int lockat = MrsGen.get_i32(data, 12);
            float offset = MrsGen.get_f32(data, 16);
            MrsGen.get_str(data, 20, ref charuuid, 64);

            // Bone values are cast back from ints to HumanBodyBones. The camera comes from the
            // locally resolved action, not from the packet.
            SetAvatarSelfieCamera(((IW_GimmickAction_SetSelfieCamera)act).actSelfieCamera_, charuuid, (HumanBodyBones)attach, (HumanBodyBones)lockat, offset, ((IW_GimmickAction_SetSelfieCamera)act));
        }

        private bool SetAvatarSelfieCamera(Camera target, string avatarId, HumanBodyBones attach, HumanBodyBones lookat, float offset, IW_GimmickAction_SetSelfieCamera act)
        {
            // Returns true only when the camera was attached. False means there is no camera, or
            // the avatar is not present yet; in the second case a search entry is recorded for a
            // later retry.
            if (target == null)
                return false;
            // Other players are found through OtherAvatarManager. When none matches and the id is
            // the local user's own character UUID, the local avatar from MoveManager is used
            // instead.
            OtherPlayer obj = OtherAvatarManager.Instance.GetAvatarObject(avatarId);
            GameObject avatar = obj == null ? null : obj.gameObject;
            if (obj == null && avatarId == UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid)
            {   //ユーザーだった時
                avatar = MoveManager.Instance.Avatar;
            }
            if (avatar == null)
            {   //まだイない場合は、検索開始
                // The request is parked in a search entry for this action. The entry holds every
                // argument needed to repeat this call later from SelfieAvatarCheck or
                // AfterLoadAvatarNotice.
                var data = CreateSelfieSearch(act);
                data.callSelfieAction_ = act;
                data.callSelfieOffset_ = offset;
                data.callSelfieAvatarId_ = avatarId;
                data.callSelfieAttach_ = attach;
                data.callSelfieLockat_ = lookat;

                return false;
            }

            // The sync component is added on first use and reused afterwards, so repeated calls
            // retarget one component instead of stacking new ones.
            IW_AvatarSelfieCameraSync sync = target.GetComponent<IW_AvatarSelfieCameraSync>();
            if (sync == null)
                sync = target.gameObject.AddComponent<IW_AvatarSelfieCameraSync>();
            sync.SetAvatarSelfieCamera(avatar, attach, lookat, offset);

            // When the action has a streaming output attached, it is also pointed at this camera.
            if (act != null && act.SelfieStreamingOBS != null)
                act.SelfieStreamingOBS.SetSelfieCamera(target);

            return true;
        }

        //アバターロードの通知
        private void AfterLoadAvatarNotice(OtherPlayer avatar)
        {
            // Matches a pending entry by the loaded avatar's CharacterID. The entry is removed
            // whether or not it was still enabled, so each load consumes at most one entry.
            if (selfieSearchData_ != null && avatar != null && avatar.SyncObj != null)
            {
                SelfieAvatarSearchData data = GetSelfieSearch(avatar.SyncObj.CharacterID);
                if (data != null)
                {
                    if (data.IsEnable)
                        SetAvatarSelfieCamera(data.callSelfieAction_.actSelfieCamera_, data.callSelfieAvatarId_, data.callSelfieAttach_, data.callSelfieLockat_, data.callSelfieOffset_, data.callSelfieAction_);
                    selfieSearchData_.Remove(data);
                }
            }
        }

        private IEnumerator SelfieAvatarCheck()
        {
            // Runs while selfieSearchData_ is non-null and retries each pending entry once per
            // fixed update. The coroutine handle is cleared on exit.
            while (selfieSearchData_ != null)
            {
                yield return new WaitForFixedUpdate();

                // Removing an entry shifts later entries down, so both the count and the index
                // step back. Example: with three entries where the first succeeds, it is removed
                // at i = 0, dataNum goes from 3 to 2, i returns to 0, and the former second entry
                // is checked next.
                int dataNum = selfieSearchData_.Count;
                for (int i = 0; i < dataNum; i++)
                {
                    SelfieAvatarSearchData data = selfieSearchData_[i];
                    bool isRemove = false;
                    // Null or disabled entries are dropped. Enabled ones are dropped only once
                    // SetAvatarSelfieCamera reports success.
                    if (data == null || !data.IsEnable)
                    {
                        isRemove = true;
                    }
                    else
                    {
                        isRemove = SetAvatarSelfieCamera(data.callSelfieAction_.actSelfieCamera_, data.callSelfieAvatarId_, data.callSelfieAttach_, data.callSelfieLockat_, data.callSelfieOffset_, data.callSelfieAction_);
                    }

                    if (isRemove)
                    {
                        selfieSearchData_.RemoveAt(i);
                        dataNum--;
                        i--;
                    }
                }
            }

            selfieCheckCoroutine_ = null;
        }

        //アバター検索を、Stopする
        public void StopSelfieAvatarCheck(IW_GimmickAction_SetSelfieCamera actSelfie)
        {
            // Resets the entry in place rather than removing it. SelfieAvatarCheck drops entries
            // whose IsEnable is false on its next pass.
            SelfieAvatarSearchData data = GetSelfieSearch(actSelfie);
            if (data != null)
            {
                data.Reset();
            }
        }

        //アバター検索を、すべてやめる
        public void StopSelfieAvatarSearch()
        {
            // The list is replaced with an empty one rather than set to null, so
            // AfterLoadAvatarNotice keeps working. The retry coroutine is stopped explicitly
            // because a non-null list would otherwise keep it looping.
            selfieSearchData_ = new List<SelfieAvatarSearchData>();

            if (selfieCheckCoroutine_ != null)
            {
                StopCoroutine(selfieCheckCoroutine_);
                selfieCheckCoroutine_ = null;
            }
        }
        #endregion

        #region SetActive
        private void SendSetActive(GameObject gimmick, IW_GimmickAction_SetActive action, bool active, IW_GimmickBase gmk, bool isBroad)
        {
            //ギミック側でキャストする場合
            if (NeedCast(gmk))
            {
                // When NeedCast holds for the gimmick, the change is sent through SendSynchronize
                // with the isBroad flag. Otherwise it is applied only on this client.
                IW_GimmickSynchronize sync = GetGimmickSynchronize(gimmick);
                if (sync == null)
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_SetActive : " + gimmick);
                    return;
                }
                // Payload: byte 0 is a validity flag that ReceiveSetActive checks, and byte 1 is
                // the active state.
                byte[] setActiveBuff = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetActive)];

                MrsGen.set_bool(setActiveBuff, 0, true);
                MrsGen.set_bool(setActiveBuff, 1, active);

                this.SendSynchronize(sync, IW_GimmickActionType.SetActive, setActiveBuff,isBroad);
            }
            else //プレイヤー側でギミック同期する場合
            {
                SetObjectActiveActive(gimmick, active);
            }
        }

        private void ReceiveSetActive(IW_GimmickSynchronize obj, byte[] data)
        {
            // Packets whose byte 0 flag is false are ignored.
            if (MrsGen.get_bool(data, 0))
            {
                bool active = MrsGen.get_bool(data, 1);
                SetObjectActiveActive(obj.gameObject, active);
            }
        }
        private void SetObjectActiveActive(GameObject obj, bool active)
        {
            if (obj != null)
            {
                // ObjectDeactive runs while the object is still active, before SetActive(false).
                // Activating skips it.
                if (!active)
                {   //非アクティブにするときはDEACTIVEメソッドを呼ぶ
                    ObjectDeactive(obj);
                }
                obj.SetActive(active);
            }
        }
        #endregion

        #region AngularVelocity
        private Vector3 GetAngularVelocity(Vector3 velo, GameObject obj, bool isAdd)
        {
            // Returns velo unchanged when there is no Rigidbody or isAdd is false. Otherwise it
            // adds the body's current angular velocity. Example: velo (0, 1, 0) with a body
            // spinning at (0, 0.5, 0) gives (0, 1.5, 0).
            var rb = obj == null ? null : obj.GetComponent<Rigidbody>();
            if (rb == null)
                return velo;
            if (!isAdd)
                return velo;
            return velo + rb.angularVelocity;
        }
        private void SendAngularVelocityData(GameObject obj, Vector3 velocity, float max)
        {
            IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
            // Shared buffer, allocated once and reused for every send, like selfieCameraBuff_.
            if(angularVelocityBuff_ == null)
                angularVelocityBuff_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.AngularVelocity)];

            // Layout: x, y and z as floats at 0, 4 and 8, then the maximum angular velocity at 12.
            // ReceiveAngularVelocityData reads the same offsets.
            MrsGen.set_f32(angularVelocityBuff_, 0, velocity.x);
            MrsGen.set_f32(angularVelocityBuff_, 4, velocity.y);
            MrsGen.set_f32(angularVelocityBuff_, 8, velocity.z);
            MrsGen.set_f32(angularVelocityBuff_, 12, max);
            this.SendSynchronize(sync, IW_GimmickActionType.AngularVelocity, angularVelocityBuff_,false);
        }

        private void ReceiveAngularVelocityData(IW_GimmickSynchronize obj, byte[] data)
        {
            Vector3 vec = Vector3.zero;
            vec.x = MrsGen.get_f32(data, 0);
            vec.y = MrsGen.get_f32(data, 4);
            vec.z = MrsGen.get_f32(data, 8);
            float max = MrsGen.get_f32(data, 12);
            SetAngularVelocityData(obj.gameObject, vec, max, obj.GetComponent<IW_HolderSynchronize>());
        }

        private void SetAngularVelocityData(GameObject obj, Vector3 velocity, float maxAnguler, IW_HolderSynchronize holder)
        {
            Rigidbody rb = obj.GetComponent<Rigidbody>();
            if (rb != null)
            {
                // The maximum is set first because Unity clamps an assigned angularVelocity to the
                // body's maxAngularVelocity. Example: with an old max of 7, a new max of 20 and a
                // velocity of magnitude 15, the full 15 is kept only in this order.
                rb.maxAngularVelocity = maxAnguler;
                rb.angularVelocity = velocity;
            }
        }
        #endregion


        #region Animator
        private void SendAnimatorParamBool(GameObject obj, int prmIdx, bool set, bool isBroadCast)
        {
            if (obj != null)
            {
                IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
                if (sync)
                {
                    // Payload used by the bool, float, int and trigger senders: byte 0 is a
                    // validity flag, bytes 1 to 4 hold the parameter index, and the value starts
                    // at byte 5. The index is a position in the receiver's Animator.parameters, so
                    // sender and receiver need the same parameter order.
                    byte[] tmp = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.AnimatorParamBoolSet)];
                    MrsGen.set_bool(tmp, 0, true);
                    MrsGen.set_i32(tmp, 1, prmIdx);
                    MrsGen.set_bool(tmp, 5, set);

                    this.SendSynchronize(sync, IW_GimmickActionType.AnimatorParamBoolSet, tmp, isBroadCast);
                }
                
            }
        }

        private void AnimatorParamBoolSet(GameObject obj, int prmIdx, bool set)
        {
            // Negative indices, objects without an Animator on themselves, and indices at or past
            // parameterCount are ignored. Example: with 3 parameters, index 2 sets the third one
            // and index 3 does nothing.
            if (obj == null || prmIdx < 0)
                return;

            Animator anim = obj.GetComponent<Animator>();
            if (anim == null)
                return;

            if (anim.parameterCount <= prmIdx)
                return;

            // The parameter is addressed by the name found at that index, so the parameter at that
            // position must be a bool.
            anim.SetBool(anim.parameters[prmIdx].name, set);
        }

        private void ReceiveAnimatorParamBool(IW_GimmickSynchronize obj, byte[] data)
        {
            // Only packets with the byte 0 flag set are applied.
            if (MrsGen.get_bool(data, 0))
            {
                int prmIdx = MrsGen.get_i32(data, 1);
                bool set = MrsGen.get_bool(data, 5);

                AnimatorParamBoolSet(obj.gameObject, prmIdx, set);
            }
        }

        private void SendAnimatorParamFloat(GameObject obj, int prmIdx, float set, bool isBroadCast)
        {
            if (obj != null)
            {
                IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
                if (sync)
                {
                    byte[] tmp = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.AnimatorParamFloatSet)];
                    MrsGen.set_bool(tmp, 0, true);
                    MrsGen.set_i32(tmp, 1, prmIdx);
                    // The float occupies bytes 5 to 8, after the flag and the index.
                    MrsGen.set_f32(tmp, 5, set);

                    this.SendSynchronize(sync, IW_GimmickActionType.AnimatorParamFloatSet, tmp,isBroadCast);
                }
            }
        }

        /// <summary>
        /// Same guards as AnimatorParamBoolSet, then SetFloat by the parameter's name.
        /// </summary>
        private void AnimatorParamFloatSet(GameObject obj, int prmIdx, float set)
        {
            if (obj == null || prmIdx < 0)
                return;

            Animator anim = obj.GetComponent<Animator>();
            if (anim == null)
                return;

            if (anim.parameterCount <= prmIdx)
                return;

            anim.SetFloat(anim.parameters[prmIdx].name, set);
        }
        private void ReceiveAnimatorParamFloat(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                int prmIdx = MrsGen.get_i32(data, 1);
                float set = MrsGen.get_f32(data, 5);

                AnimatorParamFloatSet(obj.gameObject, prmIdx, set);
            }
        }

        private void SendAnimatorParamInt(GameObject obj, int prmIdx, int set, bool isBroadCast)
        {
            if (obj != null)
            {
                IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
                if (sync)
                {
                    byte[] tmp = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.AnimatorParamIntSet)];
                    MrsGen.set_bool(tmp, 0, true);
                    MrsGen.set_i32(tmp, 1, prmIdx);
                    // The int value occupies bytes 5 to 8.
                    MrsGen.set_i32(tmp, 5, set);

                    this.SendSynchronize(sync, IW_GimmickActionType.AnimatorParamIntSet, tmp,isBroadCast);
                }
            }
        }

        private void AnimatorParamIntSet(GameObject obj, int prmIdx, int set)
        {
            if (obj == null || prmIdx < 0)
                return;

            Animator anim = obj.GetComponent<Animator>();
            if (anim == null)
                return;

            if (anim.parameterCount <= prmIdx)
                return;

            anim.SetInteger(anim.parameters[prmIdx].name, set);
        }

        private void ReceiveAnimatorParamInt(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                int prmIdx = MrsGen.get_i32(data, 1);
                int set = MrsGen.get_i32(data, 5);

                AnimatorParamIntSet(obj.gameObject, prmIdx, set);
            }
        }

        private void SendAnimatorParamTrigger(GameObject obj, int prmIdx, bool set, bool isBroadCast)
        {
            if (obj != null)
            {
                IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
                if (sync)
                {
                    byte[] tmp = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.AnimatorParamTrigger)];
                    MrsGen.set_bool(tmp, 0, true);
                    MrsGen.set_i32(tmp, 1, prmIdx);
                    MrsGen.set_bool(tmp, 5, set);

                    this.SendSynchronize(sync, IW_GimmickActionType.AnimatorParamTrigger, tmp, isBroadCast);
                }
            }
        }


        private void AnimatorParamTriggerSet(GameObject obj, int prmIdx, bool set)
        {
            if (obj == null || prmIdx < 0)
                return;

            // Unlike the other setters, this one also searches children for the Animator, and the
            // first one found receives the trigger.
            Animator anim = obj.GetComponentInChildren<Animator>();
            if (anim == null)
                return;

            if (anim.parameterCount <= prmIdx)
                return;

            anim.SetTrigger(anim.parameters[prmIdx].name);
        }

        private void ReceiveAnimatorParamTrigger(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                int prmIdx = MrsGen.get_i32(data, 1);
                bool set = MrsGen.get_bool(data, 5);

                AnimatorParamTriggerSet(obj.gameObject, prmIdx, set);
            }
        }

        private void SetAnimatorSpeed(GameObject obj, float playSpeed)
        {
            if (obj != null)
            {
                // Speed is applied to each Animator on the same GameObject as a Renderer under
                // obj, obj included. An Animator on an object without a Renderer keeps its speed.
                Renderer[] rends = obj.GetComponentsInChildren<Renderer>();
                foreach (Renderer rend in rends)
                {
                    if (rend != null)
                    {
                        Animator animator = rend.GetComponent<Animator>();
                        if (animator != null)
                        {
                            animator.speed = playSpeed;
                        }
                    }
                }

            }
        }

        private void SendAnimatorSpeed(GameObject obj, float playSpeed, bool isBroadCast)
        {
            if (obj != null)
            {
                IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
                if (sync)
                {
                    // Payload: byte 0 is a validity flag and bytes 1 to 4 hold the play speed.
                    // RecieveAnimatorSpeed reads the same offsets.
                    byte[] animatorSpeedBuff = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.AnimatorSpeed)];
                    MrsGen.set_bool(animatorSpeedBuff, 0, true);
                    MrsGen.set_f32(animatorSpeedBuff, 1, playSpeed);
                    this.SendSynchronize(sync, IW_GimmickActionType.AnimatorSpeed, animatorSpeedBuff, isBroadCast);
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_SetAnimatorSpeed : " + obj);
                }
            }
        }

        private void RecieveAnimatorSpeed(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                float speed = MrsGen.get_f32(data, 1);
                SetAnimatorSpeed(obj.gameObject, speed);
            }
        }


        #endregion


        #region Chair

        /// <summary>
        /// Reflects onChairGimmick_, which SitChairEndedCheck and StopChairCoroutine set to false
        /// when they finish.
        /// </summary>
        public bool IsChairOn => onChairGimmick_;

        private IEnumerator SitChairEndedCheck(IW_Chair chair_)
        {
            bool isEnd_ = false;
            // With no chair or no seated avatar, the coroutine only restores gravity and clears
            // the chair state, skipping the seating step.
            if (chair_ == null || chair_.SitAvatarObject == null)
            {
                isEnd_ = true;
                MoveManager.Instance.SetGravityUpdate(true);
                onChairGimmick_ = false;
                onChairObject_ = null;
                yield break;
            }

            //座っているtransform構成から椅子の高さを求める
            //求められなかった場合は、ほぼ基本モデルの座った時の値を固定値で入れる
            float chairHeightHead = 0;
            float chairHeightHip = 0;
            // The height estimates come from the seated avatar's humanoid bones. Without an
            // Animator, both stay 0.
            Animator anime = chair_.SitAvatarObject.GetComponentInChildren<Animator>();
            {
                if (anime != null)
                {
                    var hip =anime.GetBoneTransform(HumanBodyBones.Hips) ;
                    var head = anime.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
                    var left = anime.GetBoneTransform(HumanBodyBones.RightLowerLeg);
                    chairHeightHead = -1.0f; 
                    if (hip != null)
                    {
                        // chairHeightHead is half the larger hip distance to the bones held in
                        // head and left. Example: distances of 0.50 and 0.46 give 0.50 * 0.5 =
                        // 0.25. A missing bone counts as -1, so the other side wins.
                        float heightR = head == null ? -1 : (hip.position - head.position).magnitude;
                        float heightL = left == null ? -1 : (hip.position - left.position).magnitude;

                        chairHeightHead = heightR < heightL ? heightL : heightR;
                        chairHeightHead = chairHeightHead * 0.5f;
                    }
                    chairHeightHip = -1.0f;
                    // chairHeightHip is the larger of the LeftFoot-to-head and RightFoot-to-left
                    // distances, with -1 for a missing pair. Values still negative fall back to
                    // 0.30 for chairHeightHead and 0 for chairHeightHip.
                    if (head != null || left != null)
                    {
                        var headhip = anime.GetBoneTransform(HumanBodyBones.LeftFoot);
                        var dhip = (headhip == null || head == null) ? -1 : (headhip.position - head.position).magnitude;
                        var lefthip = anime.GetBoneTransform(HumanBodyBones.RightFoot);
                        var dlhip = (lefthip == null || left == null) ? -1 : (lefthip.position - left.position).magnitude;
                        chairHeightHip = dhip < dlhip ? dlhip : dhip;
                    }
                    if (chairHeightHead < 0)
                        chairHeightHead = 0.30f;
                    if (chairHeightHip < 0)
                        chairHeightHip = 0.0f;
                }
            }

            Vector3 trans = Vector3.zero;
            if (chair_.SitAvatarObject != null)
            {
                if (!isEnd_)
                    trans = MoveManager.Instance.AvatarPosTransform.position;
                else 
                    trans = Vector3.zero;
            }
            // The seat offset is posGetObject_'s y minus chairHeightHip, or 0 without
            // posGetObject_. Example: a seat object at y 0.45 with chairHeightHip 0.40 passes
            // 0.05. Gravity updates are turned off while seated.
            float chairHeight = chair_.posGetObject_ == null ? 0 : chair_.posGetObject_.transform.position.y;
            MoveManager.Instance.SetOnChair(true, chair_.posGetObject_ == null ? 0 : chairHeight - chairHeightHip, 0.3f, chairHeightHead);

            MoveManager.Instance.SetGravityUpdate(false);

            string chairAnimName = "Chair_Loop";
            //アニメーション名が指定したものになるまで待機
            //setup loopになるまで
            AnimatorClipInfo anmClipInfo;
            // Waits frame by frame until the first current clip on layer 0 is named Chair_Loop.
            // Without an Animator, the wait is skipped. The clip is read before each yield, so
            // each check uses the clip from the previous frame.
            do
            {
                if (anime == null) break;
                anmClipInfo = anime.GetCurrentAnimatorClipInfo(0)[0];
                yield return null;
            } while (anmClipInfo.clip.name != chairAnimName);

            // Polls once per fixed update. It ends when jumping is banned for the area (a null
            // AreaAvatarInfo counts as allowed), when no avatar can be found, when the chair or
            // seated transform is missing, or on move input.
            while (!isEnd_)
            {
                //ジャンプ禁止条件
                if ((SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AreaAvatarInfo?.isCanJump ?? true) == false) break;

                //アバターが無くなったら、別のtransformを取る
                if (chair_.SitAvatarObject == null)
                {
                    // If the seated transform vanished, for example because the avatar was
                    // replaced, the current avatar from MoveManager is taken after a short wait
                    // and marked as seated again.
                    GameObject avaObject_ = MoveManager.Instance.Avatar;
                    if (avaObject_ == null)
                    {
                        Debug.Log(">. avatar is null ...");
                        isEnd_ = true;
                        break;
                    }

                    yield return new WaitForSeconds(0.001f);    //アバターのリサイズ絶対待つ
                    Debug.Log(">. avatar is change ...");
                    chair_.SitAvatarObject = avaObject_.transform;
                    MoveManager.Instance.OnChair = true;
                }

                //モデルが無くなったら、抜ける
                if (chair_ == null || chair_.gameObject == null || chair_.SitAvatarObject == null)
                {
                    // OnChair is cleared here because the cleanup after the loop clears it only
                    // while a seated transform still exists.
                    MoveManager.Instance.OnChair = false;
                    isEnd_ = true;
                    continue;
                }
                //移動を知る
                if (MoveController.Instance.OnMoveInput)
                {
                    isEnd_ = true;
                    continue;
                }
                
                yield return new WaitForFixedUpdate();
            }
            // Cleanup runs for every exit from the loop, including the jump-ban break. It clears
            // OnChair if an avatar is still seated, releases the chair's seated transform, calls
            // SendGimmick_ChairHolderCancel, and resets MoveManager's chair state and gravity.
            if (chair_ != null && chair_.SitAvatarObject != null)
            {
                MoveManager.Instance.OnChair = false;
            }

            if (chair_ != null)
            {
                chair_.SitAvatarObject = null;
                SendGimmick_ChairHolderCancel(chair_);
            }

            
            MoveManager.Instance.SetOnChair(false,0,0,0);
            MoveManager.Instance.SetGravityUpdate(true);

            onChairGimmick_ = false;
            onChairObject_ = null;
        }
        void SendGimmick_ChairHolderCancel(IW_Chair chair_)
        {
            var sync = GetGimmickSynchronize(chair_.gameObject);
            if (sync)
            {
                ulong entity = sync.EntityID;
            }
        }

        //椅子のギミックを止める処理をする場合
        public void StopChairCoroutine()
        {
            if (onChairGimmick_)
            {
                StopCoroutine("SitChairEndedCheck");

                // Resets the move direction animation parameter to 0 and releases the chair's
                // seated transform, mirroring the end of SitChairEndedCheck.
                SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameter(MoveManager.Instance.MoveDirParam, 0);

                if (onChairObject_ != null)
                {
                    onChairObject_.SitAvatarObject = null;
                    SendGimmick_ChairHolderCancel(onChairObject_);
                }
            }
            // These resets run whether or not a chair was active.
            onChairGimmick_ = false;
            onChairObject_ = null;
            MoveManager.Instance.SetOnChair(false, 0, 0, 0);
        }
        #endregion

        #region SetColor
        private void SetColor(GameObject obj, Color color)
        {
            if (obj != null)
            {
                // Only renderers on obj itself are colored, not its children. Renderer.material
                // gives each renderer its own material instance, so other objects sharing the
                // material keep their color.
                Renderer[] rends = obj.GetComponents<Renderer>();
                foreach (Renderer rend in rends)
                {
                    if (rend != null)
                    {
                        rend.material.color = color;
                    }
                }

            }
        }

        /// <summary>
        /// 色のデータを送る [0]：アクティブかどうか byte、[1-4] float rgbで3つ
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="color"></param>
        private void SendColor(GameObject obj, Color color, bool isBroadCast)
        {
            if (obj != null)
            {
                IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
                if (sync)
                {
                    // Alpha is not sent. Offsets 1, 5 and 9 each hold a 4-byte float, and
                    // RecieveColorData reads the same offsets.
                    byte[] colorBuff = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.CommonColor)];
                    MrsGen.set_bool(colorBuff, 0, true);
                    MrsGen.set_f32(colorBuff, 1, color.r);
                    MrsGen.set_f32(colorBuff, 5, color.g);
                    MrsGen.set_f32(colorBuff, 9, color.b);
                    this.SendSynchronize(sync, IW_GimmickActionType.CommonColor, colorBuff, isBroadCast);
                }

                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_SetColor : " + obj);
                }
            }
        }

        private void RecieveColorData(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                // Starting from white leaves alpha at 1, since the packet holds only r, g and b.
                Color color = Color.white;
                color.r = MrsGen.get_f32(data, 1);
                color.g = MrsGen.get_f32(data, 5);
                color.b = MrsGen.get_f32(data, 9);
                SetColor(obj.gameObject, color);
            }
        }


        #endregion

    }
}
