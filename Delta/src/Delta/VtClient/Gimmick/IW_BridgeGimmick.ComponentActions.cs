/*
 * Carries out configured gimmick actions on scene objects. The actions cover animator parameters,
 * particles, physics impulses, text, lights, materials, timelines, post-processing, cameras, chat
 * pickup, streaming URLs, selfie cameras and room door and present checks. Every handler takes the
 * triggering gimmick and the generic action cluster and narrows the cluster to one concrete action
 * type. Most handlers walk the action's receiver list and hand each object either to a Send
 * helper, with a flag derived from the gimmick's CastType, or to a local Set helper.
 * NeedCast(gimmick) decides between the two. Timeline and post-process actions use only the first
 * receiver holding the needed component, and the timeline handler checks the shared playables_
 * map, keyed by director, before replaying.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.World;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Common.Constant;

using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using Delta.Core.Utility;
using Delta.Avatar;


namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// Each handler casts the action cluster to its own concrete type. Then it either
        /// broadcasts through a Send call when NeedCast(gimmick) is true or applies the effect
        /// directly on this client.
        /// </summary>
        private void SetAnimatorParamInt(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // A cluster of another concrete type makes this explicit cast throw. A null cluster
            // passes through as null and is stopped by the check below.
            IW_GimmickAction_AnimatorParamInt actionAnimatorInt = (IW_GimmickAction_AnimatorParamInt)action;
            if (!actionAnimatorInt)
            {
                return;
            }
            // The cast path resolves a parameter index for each receiver and sends it with
            // setParam_. The local path writes setParam_ by name into each receiver's Animator on
            // this client.
            if (NeedCast(gimmick))
            {
                // 送信
                foreach (GameObject receiver in actionAnimatorInt.GetReceiver())
                {
                    if (receiver == null)
                    {
                        continue;
                    }
                    int receiverIndex = -1;
                    // The cast path only looks at the Animator on the receiver itself. The Trigger
                    // handler's cast path also searches children.
                    Animator receiverAnime = receiver.GetComponent<Animator>();
                    // The parameter's position in the Animator's parameter list is sent, not its
                    // name. Both name and type must match, so a same-named Float, Bool or Trigger
                    // is never picked.
                    for (int index = 0; receiverAnime != null && index < receiverAnime.parameters.Length; ++index)
                    {
                        AnimatorControllerParameter parameter = receiverAnime.parameters[index];
                        // Example: parameters [Speed:Float, Speed:Int, Jump:Trigger] with
                        // setParamName_ "Speed" give receiverIndex 1, because index 0 fails the
                        // type test.
                        if (parameter.name == actionAnimatorInt.setParamName_ && parameter.type == AnimatorControllerParameterType.Int)
                        {
                            receiverIndex = index;
                            // Breaking on the first hit means duplicate names of the same type
                            // resolve to the lowest index.
                            break;
                        }
                    }
                    // A receiver whose Animator has no matching Int parameter gets nothing sent.
                    if (0 <= receiverIndex)
                    {
                        // The final flag is true only when the gimmick's CastType is
                        // IW_CastType.ONLY_AL. Every Send call in this file derives it the same
                        // way.
                        SendAnimatorParamInt(receiver, receiverIndex, actionAnimatorInt.setParam_, gimmick.CastType == IW_CastType.ONLY_AL);
                    }
                }
            }
            else
            {
                foreach (GameObject receiver in actionAnimatorInt.GetReceiver())
                {
                    if (receiver == null)
                    {
                        continue;
                    }
                    // GetComponent does not search children, so the Animator must sit on the
                    // receiver object itself for the local write.
                    Animator receiverAnime = receiver.GetComponent<Animator>();
                    if (null == receiverAnime)
                    {
                        return;
                    }
                    // The local path sets the value by name, so no index lookup is needed here.
                    receiverAnime.SetInteger(actionAnimatorInt.setParamName_, actionAnimatorInt.setParam_);
                }
            }
        }

        /// <summary>
        /// Float counterpart of SetAnimatorParamInt. The index lookup and the two paths work the
        /// same way, with the type test on Float instead of Int.
        /// </summary>
        private void SetAnimatorParamFloat(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_AnimatorParamFloat actionAnimatorFloat = (IW_GimmickAction_AnimatorParamFloat)action;
            if (!actionAnimatorFloat)
            {
                return;
            }

            // NeedCast is evaluated once for the whole call here, so every receiver in this call
            // takes the same path.
            if (NeedCast(gimmick))
            {
                // 送信
                foreach (GameObject receiver in actionAnimatorFloat.GetReceiver())
                {
                    if (receiver == null)
                    {
                        continue;
                    }
                    int receiverIndex = -1;
                    Animator receiverAnime = receiver.GetComponent<Animator>();
                    // Only a parameter of type Float with the configured name counts. Its index is
                    // what gets sent.
                    for (int index = 0; receiverAnime != null && index < receiverAnime.parameters.Length; ++index)
                    {
                        AnimatorControllerParameter parameter = receiverAnime.parameters[index];
                        // Example: with parameters [Speed:Int, Speed:Float], setParamName_ "Speed"
                        // yields index 1. With only [Speed:Int] the index stays -1 and nothing is
                        // sent for that receiver.
                        if (parameter.name == actionAnimatorFloat.setParamName_ && parameter.type == AnimatorControllerParameterType.Float)
                        {
                            receiverIndex = index;
                            break;
                        }
                    }
                    // No message is sent for a receiver lacking a matching Float parameter.
                    if (0 <= receiverIndex)
                    {
                        SendAnimatorParamFloat(receiver, receiverIndex, actionAnimatorFloat.setParam_, gimmick.CastType == IW_CastType.ONLY_AL);
                    }
                }
            }
            else
            {
                foreach (GameObject receiver in actionAnimatorFloat.GetReceiver())
                {
                    if (receiver == null)
                    {
                        continue;
                    }
                    Animator receiverAnime = receiver.GetComponent<Animator>();
                    if (null == receiverAnime)
                    {
                        return;
                    }
                    // SetFloat applies setParam_ by name on this client only. No message is
                    // produced on this path.
                    receiverAnime.SetFloat(actionAnimatorFloat.setParamName_, actionAnimatorFloat.setParam_);
                }
            }
        }

        /// <summary>
        /// Bool handler. Unlike the Int, Float and Trigger handlers, it works out the value before
        /// it chooses a path, because switching mode derives that value from the receiver's current
        /// local state.
        /// </summary>
        private void SetAnimatorParamBool(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_AnimatorParamBool actionAnimatorBool = (IW_GimmickAction_AnimatorParamBool)action;
            if (!actionAnimatorBool)
            {
                return;
            }

            // The parameter lookup runs before the NeedCast branch, so the cast and local paths
            // share the same index and value for each receiver.
            foreach (GameObject receiver in actionAnimatorBool.GetReceiver())
            {
                if (receiver == null)
                {
                    continue;
                }
                // receiverIndex stays -1 when no Bool parameter matches both name and type. The
                // cast branch then sends nothing, while the local branch still passes -1 on to
                // AnimatorParamBoolSet.
                int receiverIndex = -1;
                // receiver_param keeps its default of false when no Bool parameter matches.
                bool receiver_param = false;
                Animator receiverAnime = receiver.GetComponent<Animator>();
                for (int index = 0; receiverAnime != null && index < receiverAnime.parameters.Length; ++index)
                {
                    AnimatorControllerParameter parameter = receiverAnime.parameters[index];
                    if (parameter.name == actionAnimatorBool.setParamName_ && parameter.type == AnimatorControllerParameterType.Bool)
                    {
                        receiverIndex = index;
                        // switching_ takes precedence, and setParam_ is only read when switching_
                        // is false.
                        if (actionAnimatorBool.switching_)
                        {
                            // Switching reads this client's current Bool value before anything is
                            // sent, so the broadcast value is the inverse of the local state. If
                            // true locally, false is sent.
                            receiver_param = receiverAnime.GetBool(parameter.name) == false ? true : false;
                        }
                        else
                        {
                            receiver_param = actionAnimatorBool.setParam_;
                        }
                        break;
                    }
                }

                // NeedCast is evaluated per receiver inside the loop here, not once before the
                // loop as in the Int and Float handlers.
                if (NeedCast(gimmick))
                {
                    // 送信
                    if (0 <= receiverIndex)
                    {
                        SendAnimatorParamBool(receiver, receiverIndex, receiver_param, gimmick.CastType == IW_CastType.ONLY_AL);
                    }
                }
                else
                {
                    // Applied directly on this client with the value worked out above, whether
                    // toggled or fixed.
                    AnimatorParamBoolSet(receiver, receiverIndex, receiver_param);
                }
            }
        }

        /// <summary>
        /// Trigger handler. Its cast path finds the Animator through GetComponentInChildren, while
        /// its local path uses GetComponent on the receiver only.
        /// </summary>
        private void SetAnimatorParamTrigger(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_AnimatorParamTrigger actionAnimatorTrigger = (IW_GimmickAction_AnimatorParamTrigger)action;
            if (!actionAnimatorTrigger)
            {
                return;
            }
            if (NeedCast(gimmick))
            {
                // 送信
                foreach (GameObject receiver in actionAnimatorTrigger.GetReceiver())
                {
                    if (receiver == null)
                    {
                        continue;
                    }
                    int receiverIndex = -1;
                    // GetComponentInChildren checks the receiver first and then its active
                    // descendants, so a Trigger on a child model's Animator is still found for the
                    // cast path.
                    Animator receiverAnime = receiver.GetComponentInChildren<Animator>();
                    if (receiverAnime != null)
                    {
                        // This path looks for the Animator on the receiver or its children and
                        // sends only when a Trigger parameter of the configured name exists.
                        for (int index = 0; index < receiverAnime.parameters.Length; ++index)
                        {
                            AnimatorControllerParameter parameter = receiverAnime.parameters[index];
                            if (parameter.name == actionAnimatorTrigger.setParamName_ && parameter.type == AnimatorControllerParameterType.Trigger)
                            {
                                receiverIndex = index;
                                break;
                            }
                        }
                    }
                    if (0 <= receiverIndex)
                    {
                        // Triggers carry no value of their own, so true is always sent as the
                        // parameter.
                        SendAnimatorParamTrigger(receiver, receiverIndex, true, gimmick.CastType == IW_CastType.ONLY_AL);
                    }
                }
            }
            else
            {
                foreach (GameObject receiver in actionAnimatorTrigger.GetReceiver())
                {
                    if (receiver == null)
                    {
                        continue;
                    }
                    // The local path fires SetTrigger by name without checking in this code that a
                    // Trigger parameter of that name exists.
                    Animator receiverAnime = receiver.GetComponent<Animator>();
                    if (null == receiverAnime)
                    {
                        return;
                    }
                    receiverAnime.SetTrigger(actionAnimatorTrigger.setParamName_);
                }
            }

        }

        private void SetParticlePlayAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // The play_ flag from this action is passed unchanged to the Send path and to the
            // local SetParticlePlay call.
            IW_GimmickAction_SetParticlePlay action_SetParticlePlay = (IW_GimmickAction_SetParticlePlay)action;
            if (!action_SetParticlePlay)
            {
                return;
            }
            // Null entries in the receiver list are skipped on both the broadcast and local paths.
            foreach (GameObject receiver in action_SetParticlePlay.GetReceiver())
            {
                if (receiver == null)
                {
                    continue;
                }
                // パーティクル再生
                if (NeedCast(gimmick))
                {
                    // 送信
                    SendSetParticlePlay(receiver, action_SetParticlePlay.play_, gimmick, gimmick.CastType == IW_CastType.ONLY_AL);
                }
                else
                {
                    // The local call takes play_ first and the receiver second, then two trailing
                    // ulong arguments given as 0ul. The Send path instead passes the gimmick and
                    // the ONLY_AL flag.
                    SetParticlePlay(action_SetParticlePlay.play_, receiver, 0ul, 0ul);
                }
            }
        }

        private void SetComponentActiveAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // SendComponentActive receives the whole action object instead of separate fields. No
            // component state is read in this method.
            IW_GimmickAction_SetComponentActive action_SetComponentActive = (IW_GimmickAction_SetComponentActive)action;
            if (!action_SetComponentActive)
            {
                return;
            }
            foreach (GameObject receiver in action_SetComponentActive.GetReceiver())
            {
                if (receiver == null)
                {
                    continue;
                }
                // There is no local branch here: every non-null receiver goes through
                // SendComponentActive with the ONLY_AL flag, whatever NeedCast returns.
                SendComponentActive(receiver, action_SetComponentActive, gimmick, gimmick.CastType == IW_CastType.ONLY_AL);
            }
        }

        private void SetVelocity(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_SetVelocity action_SetVelocity = (IW_GimmickAction_SetVelocity)action;
            if (!action_SetVelocity)
            {
                return;
            }
            // When isAnyTargetDir_ is set and setDirTargetObject is present, that one object sets
            // the direction for every receiver. Otherwise each receiver supplies its own. The
            // position passed is always the receiver's own, whichever object gives the direction.
            GameObject TargetDir = (action_SetVelocity.isAnyTargetDir_) ? action_SetVelocity.setDirTargetObject : null;
            // Example: with isAnyTargetDir_ true and setDirTargetObject A, receivers R1 and R2
            // both get GetVelocity(action, A) but positions R1 and R2. With A null, or
            // isAnyTargetDir_ false, each receiver gets GetVelocity(action, itself).
            foreach (GameObject receiver in action_SetVelocity.GetReceiver())
            {
                if (receiver==null)
                {
                    continue;
                }
                if (NeedCast(gimmick))
                {
                    // 送信
                    SendAddVelocity(receiver, GetVelocity(action_SetVelocity, (TargetDir == null) ? receiver : TargetDir), receiver.transform.position, IWClient.Instance.PlayerEntityID, gimmick.CastType == IW_CastType.ONLY_AL);
                }
                else
                {
                    // Both paths pass this client's PlayerEntityID together with the computed
                    // vector and the receiver's current position.
                    SetVelocityData(receiver, GetVelocity(action_SetVelocity, (TargetDir == null) ? receiver : TargetDir), receiver.transform.position, IWClient.Instance.PlayerEntityID);
                }
            }

        }
        /// <summary>
        /// Works like SetVelocity but routes through SendSetForce or SetForceData. The vector still
        /// comes from GetVelocity, which is given the force action.
        /// </summary>
        private void SetForce(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_SetForce action_SetForce = (IW_GimmickAction_SetForce)action;
            if (!action_SetForce)
            {
                return;
            }
            // The direction source is chosen as in SetVelocity: a set target object shared by all
            // receivers, otherwise each receiver itself.
            GameObject TargetDir = (action_SetForce.isAnyTargetDir_) ? action_SetForce.setDirTargetObject : null;
            foreach (GameObject receiver in action_SetForce.GetReceiver())
            {
                if (receiver == null)
                {
                    continue;
                }
                if (NeedCast(gimmick))
                {
                    // 送信
                    SendSetForce(receiver, GetVelocity(action_SetForce, (TargetDir == null) ? receiver : TargetDir), receiver.transform.position, IWClient.Instance.PlayerEntityID, gimmick.CastType == IW_CastType.ONLY_AL);
                }
                else
                {
                    SetForceData(receiver, GetVelocity(action_SetForce, (TargetDir == null) ? receiver : TargetDir), receiver.transform.position, IWClient.Instance.PlayerEntityID);
                }
            }
        }

        private void SetTextAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_SetText actionSetText = (IW_GimmickAction_SetText)action;
            if (actionSetText == null)
            {
                return;
            }
            foreach (GameObject receiver in actionSetText.GetReceiver())
            {
                if (receiver == null)
                {
                    continue;
                }
                // Only objects carrying a TextMesh, a TextMeshPro TMP_Text or a uGUI Text are sent
                // to. Other receivers are skipped without notice, and the text is always sent
                // rather than applied directly.
                bool validReceiver = false;
                // The component checks run in the order TextMesh, TMP_Text, uGUI Text, and the
                // first hit makes the receiver valid. A receiver with none of the three is not
                // sent anything.
                if (receiver.GetComponent<TextMesh>() != null)
                {
                    validReceiver = true;
                }
                else if (receiver.GetComponent<TMPro.TMP_Text>() != null)
                {
                    validReceiver = true;
                }
                else if (receiver.GetComponent<UnityEngine.UI.Text>() != null)
                {
                    validReceiver = true;
                }
                if (validReceiver)
                {
                    // The whole action object is handed to SendTextSet. No text value is extracted
                    // in this method.
                    SendTextSet(receiver, actionSetText, gimmick, gimmick.CastType == IW_CastType.ONLY_AL);
                }
            }
        }

        private void SetAngularVelocity(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_SetAngularVelocity action_SetAngularVelocity = (IW_GimmickAction_SetAngularVelocity)action;
            if (!action_SetAngularVelocity)
            {
                return;
            }

            // 回転速度
            Vector3 velocity = (action_SetAngularVelocity.setAnglerData * action_SetAngularVelocity.setPower);

            // The scaled vector is computed once before any receiver is visited and reused for all
            // of them. For example, setAnglerData (0, 1, 0) with setPower 3 gives (0, 3, 0), which
            // GetAngularVelocity then combines with each receiver according to isAngularAdd.
            if (NeedCast(gimmick))
            {
                // 送信
                foreach (GameObject receiver in action_SetAngularVelocity.GetReceiver())
                {
                    if (receiver == null)
                    {
                        continue;
                    }
                    SetAngularVelocityData(receiver, GetAngularVelocity(velocity, receiver, action_SetAngularVelocity.isAngularAdd), action_SetAngularVelocity.setAngularMax, null);
                }
            }
            else
            {
                foreach (GameObject receiver in action_SetAngularVelocity.GetReceiver())
                {
                    if (receiver == null)
                    {
                        continue;
                    }
                    SetAngularVelocityData(receiver, GetAngularVelocity(velocity, receiver, action_SetAngularVelocity.isAngularAdd), action_SetAngularVelocity.setAngularMax, null);
                }
            }
        }

        private void SetProcedureCallAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_ProcedureCall actionTimeline = (IW_GimmickAction_ProcedureCall)action;
            // Each receiver is treated as a gimmick in its own right, so one procedure call can
            // drive several other gimmicks in the order of the receiver list.
            foreach (GameObject receiver in actionTimeline.GetReceiver())
            {
                if (receiver == null)
                {
                    continue;
                }
                // Receivers without an IW_GimmickBase are skipped. No NeedCast decision is made
                // here, and each found gimmick runs the procedure call directly.
                IW_GimmickBase gimmickBase = receiver.GetComponent<IW_GimmickBase>();
                if (gimmickBase == null)
                {
                    continue;
                }
                // ギミック再生
                ExecuteProcedureCallAction(gimmickBase, actionTimeline);
            }
        }

        private void SetLightAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // Each of the four change flags travels paired with its value: range, spot angle,
            // intensity and color. The order is the same on both paths.
            IW_GimmickAction_SetLight action_Light = (IW_GimmickAction_SetLight)action;
            if (!action_Light)
            {
                return;
            }
            foreach (GameObject receiver in action_Light.GetReceiver())
            {
                if (receiver == null)
                {
                    continue;
                }
                if (NeedCast(gimmick))
                {
                    // 送信
                    SendSetLight(receiver,
                        action_Light.changeRange_, action_Light.range_,
                        action_Light.changeSpotAngle_, action_Light.spotAngle_,
                        action_Light.changeIntensity_, action_Light.intensity_,
                        action_Light.changeColor_, action_Light.color_,
                        gimmick.CastType == IW_CastType.ONLY_AL);
                }
                else
                {
                    SetLight(receiver,
                        action_Light.changeRange_, action_Light.range_,
                        action_Light.changeSpotAngle_, action_Light.spotAngle_,
                        action_Light.changeIntensity_, action_Light.intensity_,
                        action_Light.changeColor_, action_Light.color_);
                }
            }
        }
        
        // 映像付アクション

        private void TimelineAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // Only the first receiver holding a PlayableDirector is used, and its
            // IW_GimmickSynchronize is read from that same object. The loop stops there even when
            // that object has no synchronizer, so later receivers are never tried.
            IW_GimmickAction_Timeline actionTimeline = (IW_GimmickAction_Timeline)action;
            PlayableDirector director = null;
            IW_GimmickSynchronize sync = null;
            foreach (GameObject targetObj in actionTimeline.GetReceiver())
            {
                PlayableDirector timeline = targetObj == null ? null : targetObj.GetComponent<PlayableDirector>();
                if (timeline != null)
                {
                    director = timeline;
                    sync = targetObj.GetComponent<IW_GimmickSynchronize>();
                    break;
                }
            }

            // A director found without an IW_GimmickSynchronize beside it also ends here with the
            // same warning.
            if (director == null || sync == null)
            {
                Debug.LogWarning("PlayableDirecter is null");
                return;
            }

            // 再生済みチェック
            if ((actionTimeline.emergencyCall || playables_.ContainsKey(director) == false) || actionTimeline.preventMultiplePlay == false)
            {
                // 実行
                Debug.Log("タイムライン実行*********************");
                // Reached when emergencyCall is set, when playables_ has no entry for this
                // director, or when preventMultiplePlay is false. Example: preventMultiplePlay
                // true, an entry present and emergencyCall false give (false || false) || false,
                // so the error log is written instead and nothing plays.
                OperateTimeline(gimmick, director, sync, actionTimeline.GetTimelineOperation(), actionTimeline.GetSecond());
            }
            else
            {
                Debug.LogError("既に再生済みです");
            }
        }

        private void SetMaterialAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // Bankにマテリアルがセットされていない場合は処理しない
            IW_GimmickAction_SetMaterial actionSetMaterial = (IW_GimmickAction_SetMaterial)action;
            // Nothing is applied when the cluster is not a material action.
            if (actionSetMaterial == null)
            {
                return;
            }
            //マテリアルはstaticInworldの配下にあるので探しにいく
            GameObject staticIn = GetStaticInWorld();
            // The static in-world object and its IW_MaterialBank must both exist before any
            // receiver is handled. This holds even on the cast path, which does not read the bank
            // in this method.
            if (staticIn == null)
            {
                return;
            }
            IW_MaterialBank bank = staticIn.GetComponent<IW_MaterialBank>();
            if (bank == null)
            {
                return;
            }
            foreach (GameObject receiver in actionSetMaterial.GetReceiver())
            {
                if (receiver == null)
                {
                    continue;
                }
                if (NeedCast(gimmick))
                {
                    // 送信
                    SendSetMaterial(actionSetMaterial, receiver, gimmick.CastType == IW_CastType.ONLY_AL);
                }
                else
                {
                    // The material is taken from the bank by the action's bankIndex_ at the moment
                    // it is applied.
                    SetRenderMaterial(receiver, bank.GetMaterial(actionSetMaterial.bankIndex_));
                }
            }
        }

        private void PostProcessAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // 実行(ポストプロセス)
            IW_GimmickAction_PostProcess actionPostProcess = (IW_GimmickAction_PostProcess)action;
            // As with timelines, only the first receiver carrying a PostProcessVolume counts, and
            // that same object must also carry IW_GimmickSynchronize.
            PostProcessVolume postProcess = null;
            IW_GimmickSynchronize sync = null;
            // ポストプロセスを保持しているオブジェクトから取得
            foreach (GameObject targetObj in actionPostProcess.GetReceiver())
            {
                var ppv = targetObj == null ? null : targetObj.GetComponent<PostProcessVolume>();
                if (ppv != null)
                {
                    postProcess = ppv;
                    sync = targetObj.GetComponent<IW_GimmickSynchronize>();
                    break;
                }
            }

            if (postProcess == null || sync == null)
            {
                Debug.LogWarning("PostProcessVolume is null");
                return;
            }

            // No NeedCast decision is made here. The gimmick, volume, synchronizer and whole
            // action go to OperatePostProcess together.
            OperatePostProcess(gimmick, postProcess, sync, actionPostProcess);
        }

        private void SwitchCameraAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_SwitchCamera act = (IW_GimmickAction_SwitchCamera)action;

            if (NeedCast(gimmick))
            {
                // 送信
                ActiveGimmickCamera(act, act.current);
            }
            else
            {
                ActiveGimmickCamera(act, act.current);
            }
        }

        private void TargetTextureCameraActiveAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_TargetTextureCameraActive actionTargetTextureCameraActive = (IW_GimmickAction_TargetTextureCameraActive)action;
            // Both paths take the cameras list and the active flag from the action and also pass
            // the action itself as the third argument. Only the Send path adds the ONLY_AL flag.
            if (NeedCast(gimmick))
            {
                // 送信
                SendTargetTextureCamera(actionTargetTextureCameraActive.cameras, actionTargetTextureCameraActive.active, actionTargetTextureCameraActive, gimmick.CastType == IW_CastType.ONLY_AL);
            }
            else
            {
                ActiveTargetTextureCamera(actionTargetTextureCameraActive.cameras, actionTargetTextureCameraActive.active, actionTargetTextureCameraActive);
            }
        }

        private void SetChatPickupInfo(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_ChatPickupInfo actionPickupInfo = (IW_GimmickAction_ChatPickupInfo)action;

            // Always sent, with no NeedCast check, and it targets the gimmick's own object rather
            // than any receiver list.
            SendPickupChatInfo(gimmick.gameObject, actionPickupInfo.chatAssign_, actionPickupInfo.scaleRate_, gimmick.CastType == IW_CastType.ONLY_AL);
        }

        private void SetURLAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // as yields null for a cluster of another type instead of throwing, unlike the
            // explicit casts used by most handlers in this file.
            IW_GimmickAction_SetURL actionSetURL = action as IW_GimmickAction_SetURL;
            // gmkOBS is null when the cluster is not a URL action, and the local path passes it on
            // as it is.
            IW_StreamingOBS gmkOBS = actionSetURL == null ? null : actionSetURL.gmkOBS_;

            if (NeedCast(gimmick))
            {
                // 送信
                SendSetURL(actionSetURL, actionSetURL.sendURL_);
            }
            else
            {
                SetURL(gmkOBS, actionSetURL.sendURL_);
            }
        }

        private void SelfieCamera(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // The cast path gives SelfieCameraSend only the action. The local path also passes the
            // signed-in characterId as a string to identify the avatar, along with the bone and
            // offset settings.
            IW_GimmickAction_SetSelfieCamera actionSelfieCam = (IW_GimmickAction_SetSelfieCamera)action;

            if (NeedCast(gimmick))
            {
                // 送信
                SelfieCameraSend(actionSelfieCam);
            }
            else
            {
                SetAvatarSelfieCamera(
                    actionSelfieCam.actSelfieCamera_,
                    UserInfoManager.Instance.UserInfo.LoginInfo.characterId.ToString(),
                    actionSelfieCam.actAttachAvatarBone_,
                    actionSelfieCam.actLockAtAvatarBone_,
                    actionSelfieCam.actCameraOffset_,
                    actionSelfieCam);
            }
        }

        private void SetTouchPlayer(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // Both paths work on the gimmick's own object. The Send call here takes no ONLY_AL
            // flag.
            IW_GimmickAction_TouchPlayer actionAct = (IW_GimmickAction_TouchPlayer)action;
            if (NeedCast(gimmick))
            {
                // 送信
                SendTouchPlayerData(gimmick.gameObject);
            }
            else
            {
                // The local path attributes the touch to this client's own player entity.
                SetTouchPlayerData(gimmick.gameObject, IWClient.Instance.PlayerEntityID);
            }
        }

        private void SetAmbientLightAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_AmbientLight actionLightSetting = (IW_GimmickAction_AmbientLight)action;
            // The ambient light is tied to the gimmick's own object, not to a receiver list.
            if (NeedCast(gimmick))
            {
                // 送信
                SendAmbientLightData(gimmick.gameObject, actionLightSetting.useColor_, actionLightSetting.color_, gimmick.CastType == IW_CastType.ONLY_AL);
            }
            else
            {
                SetAmbientLightData(gimmick.gameObject, actionLightSetting.useColor_, actionLightSetting.color_);
            }
        }

        private void SetDirectionalLightAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // The gimmick's own object gets the directional light settings locally first, whatever
            // NeedCast returns. Each receiver then gets the same settings, either sent or applied
            // on this client.
            IW_GimmickAction_DirectionalLight actionLightSetting = (IW_GimmickAction_DirectionalLight)action;
            // ローカルと送信
            SetDirectionalLightData(gimmick.gameObject,
                actionLightSetting.useLight_,
                actionLightSetting.useColor_, actionLightSetting.color_,
                actionLightSetting.useIntensity_, actionLightSetting.intensity_);
            // 送信
            foreach (GameObject receiver in actionLightSetting.GetReceiver())
            {
                if (NeedCast(gimmick))
                {
                    // 送信
                    SendDirectionalLightData(receiver,
                        actionLightSetting.useLight_,
                        actionLightSetting.useColor_, actionLightSetting.color_,
                        actionLightSetting.useIntensity_, actionLightSetting.intensity_, gimmick.CastType == IW_CastType.ONLY_AL);
                }
                else
                {
                    SetDirectionalLightData(receiver,
                        actionLightSetting.useLight_,
                        actionLightSetting.useColor_, actionLightSetting.color_,
                        actionLightSetting.useIntensity_, actionLightSetting.intensity_);
                }
            }
        }

        private void SetRoomDoor(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // as casts give null on a type mismatch, so this handler only acts when the gimmick is
            // an IW_Door and the action is a room-door action. Anything else returns without
            // effect.
            IW_Door door = gimmick as IW_Door;
            IW_GimmickAction_RoomDoor actionDoor = action as IW_GimmickAction_RoomDoor;
            if (door == null || actionDoor == null)
            {
                return;
            }
            // 自分のユーザIDを取得
            string selfUserId = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
            // The user list comes from the door gimmick, not from the action, and is compared
            // against the signed-in character's uuid.
            List<string> userIdList = door.CheckUserList;
            switch (door.DoorCheckType)
            {
                // Both check types run the same membership test and call ChangeRoomCheck. Any
                // other DoorCheckType does nothing.
                case IW_Door.eCheckType.eGoodUser:
                    // List.Find returns null when nothing matches, so this is a membership test
                    // for the signed-in character's uuid. A null list or no match leaves the door
                    // unchanged.
                    if( userIdList != null && string.IsNullOrEmpty(userIdList.Find(e => e.Equals(selfUserId))) == false)
                    {
                        // チェック
                        ChangeRoomCheck(door);
                    }
                    break;
                case IW_Door.eCheckType.eBadUser:
                    if (userIdList != null && string.IsNullOrEmpty(userIdList.Find(e => e.Equals(selfUserId))) == false)
                    {
                        // チェック
                        ChangeRoomCheck(door);
                    }
                    break;
            }
        }

        private void SetRoomPresent(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // As with the door, a gimmick that is not an IW_Present or an action of another type
            // returns before anything happens.
            IW_Present present = gimmick as IW_Present;
            IW_GimmickAction_RoomPresent actionPresent = action as IW_GimmickAction_RoomPresent;
            if (present == null || actionPresent == null)
            {
                return;
            }

            // 対象者はこのユーザのみ
            if (actionPresent.TargetUserId != UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid)
            {
                // Any string mismatch returns here, so a present aimed at another character is
                // neither opened nor sent from this client.
                return;
            }

            //使う振る舞いの詳細はactionで、inspecterから抜き出して使う。
            //エラー回避のため裏でギミックの処理の型をキャストして使うが、上記説明のケースだけなので型事故は起きない想定。
            if (NeedCast(gimmick))
            {
                // 開封
                long boxId = actionPresent.PresentBoxId;
                // The broadcast path takes the gimmick id from the action, while the local path
                // takes it from the present gimmick itself.
                long gimmickId = actionPresent.PresentGimmickId;
                string targetUserId = actionPresent.TargetUserId;
                IW_GimmickAction_RoomPresent.eSyncType syncType = actionPresent.SyncType;
                // The open is applied on this client before it is sent, so the opener sees it
                // without waiting for the broadcast.
                PresentOpen(boxId, gimmickId, targetUserId, syncType, gimmick.gameObject);
                // The message carries the same boxId, gimmickId, targetUserId and syncType that
                // were just applied locally.
                SendPresentOpen(present, boxId, gimmickId, targetUserId, syncType);
                //アクションの設定に応じて送るイベントが変わる
                if (syncType == IW_GimmickAction_RoomPresent.eSyncType.eHide_Disable && present.ActObjectDestroy != null)
                {
                    // Destruction happens only on this cast path, only for eHide_Disable, and only
                    // when the present has an ActObjectDestroy set. The local path below never
                    // destroys anything.
                    DestoryObjectAction(gimmick, present.ActObjectDestroy);
                }
            }
            else
            {
                // 開封
                PresentOpen(actionPresent.PresentBoxId, present.PresentGimmickId, actionPresent.TargetUserId, actionPresent.SyncType, gimmick.gameObject);
            }
        }
    }
}
