/*
 * Packs gimmick actions (component enable, impulse force, light settings, material index, particle
 * play, position, rotation and slide page) into byte buffers sized by
 * IW_GimmickActionCluster.GetSynchroDataSize and sends them with SendSynchronize through the
 * object's IW_GimmickSynchronize. On receipt, the matching Receive method reads the same offsets
 * back and calls a Set method that changes the scene. Each Send/Receive pair must agree on the
 * byte layout: bools take one byte and floats four. Some senders reuse a buffer field allocated on
 * first use, while others allocate a new buffer per call. The file also works out slide paging and
 * scaling, and derives the next sound playback state from an audio action without applying it.
 */
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.World;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Delta.VtClient.Gimmick
{
    /// <summary>
    /// 変更頻度は多いが、ギミックの構造を保つための記入欄
    /// </summary>
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        #region IW_GimmickAction_Active
        /// <summary>
        /// When NeedCast(gmk) is true, sends one message for each component on obj whose runtime
        /// type equals the target component's type and which has an "enabled" property. Otherwise
        /// it applies the change locally by type name. Layout: byte 0 is the valid flag, byte 1 the
        /// active state, and the component's short type name starts at offset 2 with a limit of
        /// 256.
        /// </summary>
        private void SendComponentActive(GameObject obj, IW_GimmickAction_SetComponentActive act, IW_GimmickBase gmk, bool isBroadCast)
        {
            if (NeedCast(gmk))
            {
                // The buffer is created once and reused by later calls, so every send overwrites
                // the previous contents.
                if (setComponentActive_ == null)
                {
                    setComponentActive_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetComponentActive)];
                }
                var coms = obj.GetComponents<Component>();
                foreach (var com in coms)
                {
                    var t = com.GetType();
                    // The reflection check skips components that have no "enabled" property, such
                    // as Transform, so no message is sent for them.
                    if (t == act.targetComponent_.GetType() && t.GetProperty("enabled") != null)
                    {
                        // The synchronizer is taken straight from obj with GetComponent; if there
                        // is none, nothing is sent.
                        var s = obj.GetComponent<IW_GimmickSynchronize>();
                        if (s != null)
                        {
                            MrsGen.set_bool(setComponentActive_, 0, true);
                            MrsGen.set_bool(setComponentActive_, 1, act.setActive_);
                            // Only the short type Name is sent, without a namespace, and the
                            // receiver matches by that Name alone.
                            MrsGen.set_str(setComponentActive_, 2, com.GetType().Name, 256);
                            SendSynchronize(s, IW_GimmickActionType.SetComponentActive, setComponentActive_, isBroadCast);
                        }
                    }
                }
            }
            else
            {
                // Local path: every component on obj whose type Name matches is switched, not only
                // the first.
                SetComponentActive(obj, act.setActive_, act.targetComponent_.GetType().Name);
            }
        }
        private void ReceiveComponentActive(IW_GimmickSynchronize sync, byte[] data)
        {
            // Byte 0 acts as a valid flag; a buffer with it cleared is ignored.
            if (MrsGen.get_bool(data, 0))
            {
                var active = MrsGen.get_bool(data, 1);
                string targetName = "";
                MrsGen.get_str(data, 2, ref targetName, 256);
                SetComponentActive(sync.gameObject, active, targetName);
            }
        }
        /// <summary>
        /// Walks every component on obj and sets "enabled" through reflection on each one whose
        /// type Name equals targetName. Matching components without that property are left alone,
        /// and an unknown name changes nothing.
        /// </summary>
        private void SetComponentActive(GameObject obj, bool active, string targetName)
        {
            var gmkObj = obj.gameObject;
            var coms = gmkObj.GetComponents<Component>();
            foreach (var c in coms)
            {
                if (c.GetType().Name == targetName)
                {
                    PropertyInfo pi = c.GetType().GetProperty("enabled");
                    if (pi != null)
                    {
                        pi.SetValue(c, active);
                    }
                }

            }
        }
        #endregion //IW_GimmickAction_Active
        #region IW_GimmickAction_SetForce
        /// <summary>
        /// Returns direction times setForce_. Example: Left with transform.right = (1,0,0) and
        /// setForce_ 5 gives (-5,0,0). In world mode setForceDir_ is not normalized, so its length
        /// also scales the result. A forceDirType_ outside the six cases leaves the vector at zero.
        /// </summary>
        private Vector3 GetVelocity(IW_GimmickAction_SetForce act, GameObject target)
        {
            if (act == null || target == null)
            {
                return Vector3.zero;
            }
            var vec = Vector3.zero;
            if (act.isTransformDir_)
            {
                switch (act.forceDirType_)
                {
                    case IW_GimmickAction_SetForce.eTransFormDir.Foward:
                        vec = target.transform.forward;
                        break;
                    case IW_GimmickAction_SetForce.eTransFormDir.Back:
                        vec = -target.transform.forward;
                        break;
                    case IW_GimmickAction_SetForce.eTransFormDir.Right:
                        vec = target.transform.right;
                        break;
                    case IW_GimmickAction_SetForce.eTransFormDir.Left:
                        vec = -target.transform.right;
                        break;
                    case IW_GimmickAction_SetForce.eTransFormDir.Up:
                        vec = target.transform.up;
                        break;
                    case IW_GimmickAction_SetForce.eTransFormDir.Down:
                        vec = -target.transform.up;
                        break;
                }
            }
            else
            {
                vec = act.setForceDir_;
            }
            vec *= act.setForce_;
            return vec;
        }
        /// <summary>
        /// Layout: playerId as u64 at offset 0, then force x, y, z as floats at 8, 12 and 16. pos
        /// is not written, so the receiver always applies a zero position.
        /// </summary>
        private void SendSetForce(GameObject obj, Vector3 force, Vector3 pos, ulong playerId, bool isBroadCast)
        {
            var sync = GetGimmickSynchronize(obj);
            if (sync == null)
                return;

            if (setForceBuff_ == null)
            {
                setForceBuff_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.ForceData)];
            }
            MrsGen.set_u64(setForceBuff_, 0, playerId);
            MrsGen.set_f32(setForceBuff_, 8, force.x);
            MrsGen.set_f32(setForceBuff_, 12, force.y);
            MrsGen.set_f32(setForceBuff_, 16, force.z);
            SendSynchronize(sync, IW_GimmickActionType.ForceData, setForceBuff_, isBroadCast);
        }
        private void ReceiveForceData(IW_GimmickSynchronize obj, byte[] data)
        {
            // The player id is read before obj is checked, but it is only used when obj is
            // non-null.
            var pId = MrsGen.get_u64(data, 0);
            if (obj != null)
            {
                var force = Vector3.zero;
                var pos = Vector3.zero;
                force.x = MrsGen.get_f32(data, 8);
                force.y = MrsGen.get_f32(data, 12);
                force.z = MrsGen.get_f32(data, 16);
                SetForceData(obj.gameObject, force, pos, pId);
            }
        }
        /// <summary>
        /// Unity does not move kinematic bodies with forces, so isKinematic is cleared first.
        /// Impulse mode changes velocity by force divided by mass; for example, (0,10,0) on a 2 kg
        /// body adds 5 upward. pos and playerId are not used here.
        /// </summary>
        private void SetForceData(GameObject obj, Vector3 force, Vector3 pos, ulong playerId)
        {
            var rb = obj == null ? null : obj.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.isKinematic = false;
                rb.AddForce(force, ForceMode.Impulse);
            }
        }
        #endregion //IW_GimmickAction_SetForce
        #region IW_GimmickAction_Color
        /// <summary>
        /// Layout: flag 0, useRange 1, range 2, useAngle 6, angle 7, useIntensity 11, intensity 12,
        /// useColor 16, then r, g, b at 17, 21 and 25. Alpha is not sent. A new buffer is allocated
        /// each call, and any exception while packing or sending is logged as a warning rather than
        /// thrown.
        /// </summary>
        private void SendSetLight(GameObject obj, bool useRange, float range, bool useAngle, float angle, bool useIntensity, float intensity, bool useColor, Color color, bool isBroadCast)
        {
            if (obj != null)
            {
                IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
                // This uses UnityEngine.Object's bool conversion, so a destroyed synchronizer
                // counts as missing.
                if (sync)
                {
                    byte[] lightData = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetLight)];
                    try
                    {
                        MrsGen.set_bool(lightData, 0, true);
                        MrsGen.set_bool(lightData, 1, useRange);
                        MrsGen.set_f32(lightData, 2, range);
                        MrsGen.set_bool(lightData, 6, useAngle);
                        MrsGen.set_f32(lightData, 7, angle);
                        MrsGen.set_bool(lightData, 11, useIntensity);
                        MrsGen.set_f32(lightData, 12, intensity);
                        MrsGen.set_bool(lightData, 16, useColor);
                        MrsGen.set_f32(lightData, 17, color.r);
                        MrsGen.set_f32(lightData, 21, color.g);
                        MrsGen.set_f32(lightData, 25, color.b);
                        SendSynchronize(sync, IW_GimmickActionType.SetLight, lightData, isBroadCast);
                    }
                    catch
                    {
                        Debug.LogWarning("NG : " + obj);
                    }
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_DirectionalLight : " + obj);
                }
            }
        }
        private void ReceiveSetLight(IW_GimmickSynchronize obj, byte[] data)
        {
            // A cleared valid flag at byte 0 discards the whole message.
            if (!MrsGen.get_bool(data, 0))
            {
                return;
            }

            var useRange = MrsGen.get_bool(data, 1);
            var range = MrsGen.get_f32(data, 2);
            var useAngle = MrsGen.get_bool(data, 6);
            var angle = MrsGen.get_f32(data, 7);
            var useIntensity = MrsGen.get_bool(data, 11);
            var intensity = MrsGen.get_f32(data, 12);
            var useColor = MrsGen.get_bool(data, 16);
            // Color starts as white, so the applied alpha is always 1 whatever the sender's alpha
            // was.
            var color = Color.white;
            color.r = MrsGen.get_f32(data, 17);
            color.g = MrsGen.get_f32(data, 21);
            color.b = MrsGen.get_f32(data, 25);
            SetLight(obj.gameObject, useRange, range, useAngle, angle, useIntensity, intensity, useColor, color);
        }
        /// <summary>
        /// Each property is written only when its use flag is set. One message can therefore
        /// change, say, only intensity and leave range, angle and color as they are. The call does
        /// nothing when obj has no Light.
        /// </summary>
        private void SetLight(GameObject obj, bool useRange, float range, bool useAngle, float angle, bool useIntensity, float intensity, bool useColor, Color color)
        {
            Light light;
            if (obj == null || !obj.TryGetComponent<Light>(out light))
            {
                return;
            }
            if (useRange)
            {
                light.range = range;
            }
            if (useAngle)
            {
                light.spotAngle = angle;
            }
            if (useIntensity)
            {
                light.intensity = intensity;
            }
            if (useColor)
            {
                light.color = color;
            }
        }
        #endregion  //IW_GimmickAction_Color
        #region IW_GimmickAction_SetMaterial
        /// <summary>
        /// Only an index into the material bank is sent, not the material itself. Every client must
        /// therefore hold an IW_MaterialBank with the same order on its GetStaticInWorld object.
        /// Layout: flag at 0, i32 index at 1, using a buffer field reused across calls.
        /// </summary>
        private void SendSetMaterial(IW_GimmickAction_SetMaterial act, GameObject obj, bool isBroadCast)
        {
            if (obj == null)
                return;

            var sync = GetGimmickSynchronize(obj);
            if (sync == null)
                return;

            if (setMatBuffer_ == null)
            {
                setMatBuffer_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetMaterial)];
            }
            MrsGen.set_bool(setMatBuffer_, 0, true);
            MrsGen.set_i32(setMatBuffer_, 1, act.bankIndex_);
            SendSynchronize(sync, IW_GimmickActionType.SetMaterial, setMatBuffer_, isBroadCast);
        }
        public void ReceiveSetMatData(IW_GimmickSynchronize obj, byte[] data)
        {
            if (!MrsGen.get_bool(data, 0))
            {
                return;
            }
            var index = MrsGen.get_i32(data, 1);

            // If there is no static world object or it has no material bank, the message is
            // dropped silently.
            var statObj = GetStaticInWorld();
            if (statObj == null)
            {
                return;
            }

            var matBank = statObj.GetComponent<IW_MaterialBank>();
            if (matBank == null)
            {
                return;
            }

            SetRenderMaterial(obj.gameObject, matBank.GetMaterial(index));
        }
        /// <summary>
        /// Only a Renderer on the object itself is changed, not those on its children; an object
        /// without one is skipped.
        /// </summary>
        private void SetRenderMaterial(GameObject obj, Material mat)
        {
            var gmkObj = obj.gameObject;
            var rend = gmkObj.GetComponent<Renderer>();
            if (rend == null)
            {
                return;
            }
            rend.material = mat;
        }
        #endregion  //SetMaterial
        #region IW_GimmickAction_SetParticlePlay
        /// <summary>
        /// Layout: flag at 0, play/stop at 1. The receiver reads timing values from offset 2
        /// through CheckAddServerByte; this sender does not write them. gmk is not used.
        /// </summary>
        private void SendSetParticlePlay(GameObject obj, bool isPlay, IW_GimmickBase gmk, bool isBroadCast)
        {
            if (setParticlePlayBuffer_ == null)
            {
                setParticlePlayBuffer_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetParticlePlay)];
            }
            MrsGen.set_bool(setParticlePlayBuffer_, 0, true);
            MrsGen.set_bool(setParticlePlayBuffer_, 1, isPlay);
            SendSynchronize(obj.GetComponent<IW_GimmickSynchronize>(), IW_GimmickActionType.SetParticlePlay, setParticlePlayBuffer_, isBroadCast);
        }
        private void ReceiveSetParticlePlay(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                var doPlay = MrsGen.get_bool(data, 1);
                ulong receiveTime, sendTime, launchTime;
                // The value returned as sendTime is passed as SetParticlePlay's launchTime, so the
                // elapsed time used is receiveTime minus sendTime.
                CheckAddServerByte(data, 2, out receiveTime, out sendTime, out launchTime);
                SetParticlePlay(doPlay, obj.gameObject, receiveTime, sendTime);
            }
        }
        /// <summary>
        /// Acts on every ParticleSystem returned by GetComponentsInChildren, which includes obj
        /// itself and by default only active objects. Called locally with the default zeros, the
        /// elapsed time is 0 and playback starts from the beginning.
        /// </summary>
        private void SetParticlePlay(bool isPlay, GameObject obj, ulong receiveTime = 0, ulong launchTime = 0)
        {            
            var children = obj.gameObject.GetComponentsInChildren<ParticleSystem>();
            foreach (var particle in children)
            {
                if (isPlay)
                {
                    // The ulong difference is converted implicitly to float for the elapsed time.
                    PlayParticleInside(particle, receiveTime - launchTime);
                }
                else
                {
                    // Stop(true) stops this system together with its child systems.
                    particle.Stop(true);
                }
            }
        }
        /// <summary>
        /// Starts a particle system partway through to account for time that has already passed.
        /// For a looping system past its duration, the position is wrapped into one cycle in
        /// hundredths. Example: duration 2.0 and passed 5.37 give offset 200 and restTime 537 % 200
        /// = 137, so playback starts at 1.37. A non-looping system already past its duration logs
        /// an error and is not played.
        /// </summary>
        private static void PlayParticleInside(ParticleSystem particle, float passed)
        {
            if (particle.main.duration <= passed)
            {
                if (particle.main.loop)
                {
                    // 徒過の分、処理を行う
                    var offset = (uint)(particle.main.duration * 100);
                    var restTime = (uint)(passed * 100) % offset;
                    particle.time = restTime / 100f;
                }
                else
                {
                    Debug.LogError("時間過ぎてます" + passed + " " + particle.main.duration);
                    return;
                }
            }
            else
            {
                // An elapsed time under 5 is treated as no delay and starts from 0. Example:
                // duration 10 with passed 3 starts at 0, while passed 7 starts at 7.
                particle.time = passed < 5 ? 0 : passed;
            }
            // Play(true) also starts child systems.
            particle.Play(true);
        }
        #endregion  //IW_GimmickAction_SetParticlePlay
        #region InitAction
        /// <summary>
        /// isLocal true writes localPosition, relative to the parent; false writes the world
        /// position. A null obj is ignored.
        /// </summary>
        private void SetPosition(GameObject obj, Vector3 position, bool isLocal)
        {
            if (obj != null)
            {
                if (!isLocal)
                {
                    obj.transform.position = position;
                }
                else
                {
                    obj.transform.localPosition = position;
                }
            }
        }
        #endregion  //InitAction
        #region IW_GimmickAction_Pos
        /// <summary>
        /// Layout: flag 0, x, y, z at 1, 5 and 9, isLocal bool at 13. A fresh buffer is allocated
        /// per call, and a missing synchronizer only logs a warning.
        /// </summary>
        private void SendPosition(GameObject obj, Vector3 position, bool isLocal, bool isBroadCast)
        {
            if (obj != null)
            {
                IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
                if (sync)
                {
                    byte[] posBuffer = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetPosition)];
                    MrsGen.set_bool(posBuffer, 0, true);
                    MrsGen.set_f32(posBuffer, 1, position.x);
                    MrsGen.set_f32(posBuffer, 5, position.y);
                    MrsGen.set_f32(posBuffer, 9, position.z);
                    MrsGen.set_bool(posBuffer, 13, isLocal);
                    SendSynchronize(sync, IW_GimmickActionType.SetPosition, posBuffer, isBroadCast);
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_Pos : " + obj);
                }
            }
        }
        public void RecievePosData(IW_GimmickSynchronize obj, byte[] data)
        {
            if (!MrsGen.get_bool(data, 0))
            {
                return;
            }
            // Despite the variable name, byte 13 holds the sender's isLocal flag. It goes straight
            // into SetPosition's isLocal, so true still sets localPosition.
            var isGlobal = false;
            var position = Vector3.zero;
            position.x = MrsGen.get_f32(data, 1);
            position.y = MrsGen.get_f32(data, 5);
            position.z = MrsGen.get_f32(data, 9);
            isGlobal = MrsGen.get_bool(data, 13);
            SetPosition(obj.gameObject, position, isGlobal);
        }
        #endregion  //レシーブ
        #region IW_GimmickAction_Rotate
        /// <summary>
        /// isLoacal_ true writes localRotation, false writes world rotation; a null object is
        /// ignored.
        /// </summary>
        private void SetRotate(GameObject obj_, Quaternion rot_, bool isLoacal_)
        {
            if (obj_ != null)
            {
                if (isLoacal_)
                {
                    obj_.transform.localRotation = rot_;
                }
                else
                {
                    obj_.transform.rotation = rot_;
                }
            }
        }
        /// <summary>
        /// Sends the raw quaternion as x, y, z, w floats at 1, 5, 9 and 13, with the local flag at
        /// 17.
        /// </summary>
        private void SendRotate(GameObject obj_, Quaternion rot_, bool isLocal_, bool isBroadCast)
        {
            if (obj_ != null)
            {
                var sync = GetGimmickSynchronize(obj_);
                if (sync != null)
                {
                    byte[] rotBuff = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.Rotate)];
                    MrsGen.set_bool(rotBuff, 0, true);
                    MrsGen.set_f32(rotBuff, 1, rot_.x);
                    MrsGen.set_f32(rotBuff, 5, rot_.y);
                    MrsGen.set_f32(rotBuff, 9, rot_.z);
                    MrsGen.set_f32(rotBuff, 13, rot_.w);
                    MrsGen.set_bool(rotBuff, 17, isLocal_);
                    SendSynchronize(sync, IW_GimmickActionType.Rotate, rotBuff, isBroadCast);
                }
            }
        }
        private void RecieveRotate(IW_GimmickSynchronize obj_, byte[] data_)
        {
            if (!MrsGen.get_bool(data_, 0))
            {
                return;
            }
            // The Quaternion constructor takes x, y, z, w in that order, matching the offsets the
            // sender wrote.
            var rot = new Quaternion(MrsGen.get_f32(data_, 1), MrsGen.get_f32(data_, 5), MrsGen.get_f32(data_, 9), MrsGen.get_f32(data_, 13));
            var local = MrsGen.get_bool(data_, 17);
            SetRotate(obj_.gameObject, rot, local);
        }
        #endregion
        #region IW_GimmickAction_Slide
        /// <summary>
        /// Sends the step type at offset 1 and the slide's current SlideIdx at 5. The receiver
        /// applies the step to that index, so the message carries the state from before the step.
        /// </summary>
        private void SendSlideSyncData(IW_Slide slide_, IW_Slide.eSLIDE_TYPE actType_, bool isBroadCast)
        {
            if (slide_ == null)
            {
                return;
            }

            var sync = GetGimmickSynchronize(slide_.gameObject);
            if (sync != null)
            {
                byte[] buf = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.Slide)];
                MrsGen.set_bool(buf, 0, true);
                MrsGen.set_i32(buf, 1, (int)actType_);
                MrsGen.set_i32(buf, 5, slide_.SlideIdx);
                SendSynchronize(sync, IW_GimmickActionType.Slide, buf, isBroadCast);
            }
        }
        private void RecieveSlideData(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                var type = MrsGen.get_i32(data, 1);
                // A buffer of length 5 or less yields index -1, which SetSlideData treats as no
                // slide showing.
                int index = 5 < data.Length ? MrsGen.get_i32(data, 5) : -1;
                IW_Slide gmk = obj.gameObject.GetComponent<IW_Slide>();
                SetSlideData((IW_Slide.eSLIDE_TYPE)type, gmk, index);
            }
        }
        /// <summary>
        /// Sets SlideIdx to the given index, then applies the step. Init toggles: -1 becomes 0, any
        /// shown page becomes -1. Next with 3 slides at index 2 wraps to 0 when looping and stays
        /// at 2 otherwise. Previous at 0 wraps to size-1 when looping. Next and Previous do nothing
        /// while the index is negative. End sets -1, and other types such as PageJump leave the
        /// index unchanged. Nothing happens with no slides or no sprite view.
        /// </summary>
        private void SetSlideData(IW_Slide.eSLIDE_TYPE type_, IW_Slide gmk_, int syncViewIdx_)
        {
            if (gmk_ == null)
            {
                return;
            }
            if (gmk_.slideList_.Count < 1 || gmk_.spriteView_ == null)
            {
                return;
            }
            // Adopting the incoming index first makes the step relative to the sender's page, not
            // this client's.
            gmk_.SlideIdx = syncViewIdx_;
            int viewIdx = gmk_.SlideIdx;
            var pre = viewIdx;
            var size = gmk_.slideList_.Count;
            var isLoop = gmk_.slideImageLoop_;
            switch (type_)
            {
                case IW_Slide.eSLIDE_TYPE.Init:
                    if (viewIdx < 0)
                    {
                        viewIdx = 0;
                    }
                    else
                    {
                        viewIdx = -1;
                    }
                    break;
                case IW_Slide.eSLIDE_TYPE.Next:
                    if (0 <= viewIdx)
                    {
                        if (size - 1 <= viewIdx)
                        {
                            viewIdx = isLoop ? 0 : viewIdx;
                        }
                        else
                        {
                            viewIdx += 1;
                        }
                    }
                    break;
                case IW_Slide.eSLIDE_TYPE.Previous:
                    if (0 <= viewIdx)
                    {
                        if (1 <= viewIdx)
                        {
                            viewIdx -= 1;
                        }
                        else
                        {
                            viewIdx = isLoop ? size - 1 : viewIdx;
                        }
                    }
                    break;
                case IW_Slide.eSLIDE_TYPE.End:
                    viewIdx = -1;
                    break;
            }

            // The sprite and scale are updated only when the page actually changed, so a step that
            // changes nothing, such as Next on the last page without looping, leaves the view
            // alone.
            if (viewIdx != pre && gmk_.spriteView_ != null)
            {
                var screenSize = Vector2.zero;
                gmk_.SlideIdx = viewIdx;
                var scale = 1f;
                if (viewIdx < 0)
                {
                    // An index of -1 hides the slide by clearing the sprite and resetting the
                    // scale.
                    gmk_.spriteView_.sprite = null;
                    gmk_.spriteView_.transform.localScale = Vector2.one;
                }
                else
                {
                    var view = gmk_.spriteView_;
                    var viewSetting = gmk_.slideList_[viewIdx];
                    view.sprite = viewSetting.viewImageSprite_;
                    var scaleByMesh = 1f;
                    // Fits the texture to the background's lossy scale. Example: background (4,2)
                    // and a 1000x500 texture give fitY true, scale 2 and rate 1/500. The
                    // height-based width check 4 < 1000/500*2 is false, so that fit is kept. The
                    // stored rate becomes 0.2 and localScale is 0.4 on x and y. A texture whose
                    // height-based width would exceed the background switches to fitting by x
                    // instead.
                    if (gmk_.slideBG_ != null && gmk_.slideImageRate_)
                    {
                        var lossy = gmk_.slideBG_.transform.lossyScale;
                        var fitY = lossy.y < lossy.x;
                        screenSize = new Vector2(view.sprite.texture.width, view.sprite.texture.height);
                        var xRate = 1f / screenSize.x;
                        var yRate = 1f / screenSize.y;
                        var testXSize = screenSize.x * xRate * lossy.x;
                        var testYSize = screenSize.y * yRate * lossy.y;
                        if (fitY)
                        {
                            scale = lossy.y;
                            viewSetting.viewImageRate_ = yRate;
                            if (testXSize < (screenSize.x * yRate * scale))
                            {
                                scale = lossy.x;
                                viewSetting.viewImageRate_ = xRate;
                            }
                        }
                        else
                        {
                            scale = lossy.x;
                            viewSetting.viewImageRate_ = xRate;
                            if (testYSize < (screenSize.y * xRate * scale))
                            {
                                scale = lossy.y;
                                viewSetting.viewImageRate_ = yRate;
                            }
                        }
                        scaleByMesh = viewSetting.viewImageRate_;
                        viewSetting.viewImageRate_ = viewSetting.viewImageRate_ * 100f;
                    }
                    else
                    {
                        // Without a background or with slideImageRate_ off, the rate is 1 and
                        // scale stays 1, so the view gets scale (1,1,1).
                        viewSetting.viewImageRate_ = 1f;
                    }
                    scaleByMesh *= scale;
                    // viewImageRate_ is written back into the shared slide entry each time that
                    // page is shown, replacing any earlier value.
                    view.transform.localScale = new Vector3(viewSetting.viewImageRate_ * scale, viewSetting.viewImageRate_ * scale, 1);
                }
            }
        }

        /// <summary>
        /// Applies the same fit as SetSlideData but only returns the factor. Example: texture
        /// (1000,500) against lossy scale (4,2) gives (1/500)*100*2 = 0.4. A null scaleRef returns
        /// 1.
        /// </summary>
        private float GetScaleByMesh(Vector2 texSize, GameObject scaleRef)
        {
            var scale = 1f;
            var viewImageRate = 1f;
            if (scaleRef != null)
            {
                var lossy = scaleRef.transform.lossyScale;
                var fitY = lossy.y < lossy.x;

                var xRate = 1f / texSize.x;
                var yRate = 1f / texSize.y;
                var testXSize = texSize.x * xRate * lossy.x;
                var testYSize = texSize.y * yRate * lossy.y;
                if (fitY)
                {
                    scale = lossy.y;
                    viewImageRate = yRate;
                    if (testXSize < (texSize.x * yRate * scale))
                    {
                        scale = lossy.x;
                        viewImageRate = xRate;
                    }
                }
                else
                {
                    scale = lossy.x;
                    viewImageRate = xRate;
                    if (testYSize < (texSize.y * xRate * scale))
                    {
                        scale = lossy.y;
                        viewImageRate = yRate;
                    }
                }
                viewImageRate *= 100f;
            }
            else
            {
                viewImageRate = 1f;
            }
            return viewImageRate * scale;
        }
        /// <summary>
        /// PageJump is ignored. In a room, the step is sent, broadcast when CastType is Broad, and
        /// this method does not apply it locally. Outside a room it is applied at once from the
        /// current SlideIdx. The sync argument is only checked for null, because SendSlideSyncData
        /// finds its own synchronizer.
        /// </summary>
        public void SyncSlideToDataOnlySend(IW_GimmickSynchronize sync, IW_Slide gmk, IW_Slide.eSLIDE_TYPE type)
        {
            if (sync == null || gmk == null || (type == IW_Slide.eSLIDE_TYPE.PageJump))
            {
                return;
            }
            if (IWClient.Instance.inRoom)
            {
                var needCast = gmk.CastType == IW_CastType.Broad;
                SendSlideSyncData(gmk, type, needCast);
            }
            else
            {
                SetSlideData(type, gmk, gmk.SlideIdx);
            }
        }
        #endregion
        #region IW_GimmickAction_AudioChangeSound
        /// <summary>
        /// This property is write-only; the list is read elsewhere through the
        /// audioChangeActionList_ field.
        /// </summary>
        public List<IW_GimmickAction_AudioChange> AudioChangeActionList
        {
            set { audioChangeActionList_ = value; }
        }
        /// <summary>
        /// サウンドの関するものを下まで進んでしまった場合、戻るために入り口の位置に戻す
        /// </summary>
        private void ExitChangeSound()
        {
            // After this, readers of audioChangeActionList_ see null rather than an empty list.
            audioChangeActionList_ = null;
        }

        /// <summary>
        /// 送るべきコマンドタイプと再生時間を絞り込む
        /// </summary>
        private void InterpretSoundAction(IW_Sound soundGimmck, IW_GimmickAction_AudioChange audioAction, out int currentPlayIdx, out double playStartTime, out float setVolume, out float pauseTime, out uint singleId, out bool isLoop, out IW_Sound.eSET_TYPE sendAction, out bool startPlay)
        {
            // Every output starts from the sound's current state, so a case that leaves a value
            // untouched passes it through unchanged. sendAction stays NONE when no case applies or
            // a case does nothing, and the caller uses it to decide what to send.
            currentPlayIdx = soundGimmck.CurrentIndex;
            playStartTime = soundGimmck.AcceptTime;
            setVolume = soundGimmck.Volume;
            pauseTime = soundGimmck.PauseTime;
            singleId = soundGimmck.SinglePlaySerialId;
            isLoop = soundGimmck.IsLoopPlayed;
            startPlay = soundGimmck.ClipPlayStartMode;
            sendAction = IW_Sound.eSET_TYPE.NONE;
            // サウンドの数（無いとは思うが反応が無い時は念の為有効にしておいて）
            var length = soundGimmck.GetAudioClips() == null ? 0 : soundGimmck.GetAudioClips().Count;
            switch (audioAction._setType)
            {
                // 無効だったサウンドを最初から再生
                case IW_Sound.eSET_TYPE.PLAY:
                    {
                        // A pauseTime of -1 means not paused. singleId is the action's SerialId
                        // only when the action has its own clip; 0 means play from the sound's
                        // list. Without a clip, looping comes from the sound itself and startPlay
                        // is false.
                        currentPlayIdx = 0;
                        pauseTime = -1;
                        playStartTime = IWTime.CurrentTime;
                        singleId = audioAction._setAudioClip != null ? audioAction.SerialId : (uint)0;
                        isLoop = (audioAction._setAudioClip == null ? soundGimmck.isLoopSound_ : audioAction._setClipLoop);
                        // 配置に何も無い場合は設定ファイルどおり再生
                        startPlay = !(audioAction._setAudioClip == null) && audioAction._clipPlayStart;
                        sendAction = IW_Sound.eSET_TYPE.PLAY;
                    }
                    break;
                // 再生中のサウンドを次のサウンドとして再生
                case IW_Sound.eSET_TYPE.NEXT:
                    // Only steps the list when no single clip is set; otherwise NONE is returned.
                    // Example with 3 clips at index 2: the index becomes 3, which is not below 3,
                    // so a looping sound plays index 0 and a non-looping one is stopped with index
                    // -1. From a stopped index of -1, Next plays index 0.
                    if (singleId == 0)
                    {
                        currentPlayIdx += 1;
                        if (length <= currentPlayIdx)
                        {
                            // ループした時の動作
                            if (soundGimmck.isLoopSound_)
                            {
                                currentPlayIdx = 0;
                                sendAction = IW_Sound.eSET_TYPE.PLAY;
                                playStartTime = IWTime.CurrentTime;
                                break;
                            }
                            else
                            {
                                sendAction = IW_Sound.eSET_TYPE.STOP;
                                currentPlayIdx = -1;
                                break;
                            }
                        }
                        sendAction = IW_Sound.eSET_TYPE.PLAY;
                        playStartTime = IWTime.CurrentTime;
                    }
                    break;
                // 再生中のサウンドを前のサウンドとして再生
                case IW_Sound.eSET_TYPE.PREV:
                    // Example with 3 clips: at index 0 the index becomes -1, so a looping sound
                    // plays index 2 and a non-looping one stops. From a stopped index of -1 it
                    // becomes -2, which also wraps to length-1 when looping.
                    if (singleId == 0)
                    {
                        currentPlayIdx -= 1;
                        if (currentPlayIdx < 0)
                        {
                            // ループした時の動作
                            if (soundGimmck.isLoopSound_)
                            {
                                currentPlayIdx = length - 1;
                                sendAction = IW_Sound.eSET_TYPE.PLAY;
                                playStartTime = IWTime.CurrentTime;
                                break;
                            }
                            else
                            {
                                sendAction = IW_Sound.eSET_TYPE.STOP;
                                currentPlayIdx = -1;
                                break;
                            }
                        }
                        sendAction = IW_Sound.eSET_TYPE.PLAY;
                        playStartTime = IWTime.CurrentTime;
                    }
                    break;
                // サウンドの再生・停止
                case IW_Sound.eSET_TYPE.PLAY_STOP:
                    // Does nothing when no clip is selected (index -1). A negative pauseTime means
                    // playing, so the current time is recorded and a pause is sent. Otherwise
                    // playback resumes with its start moved back by the time already played.
                    // Example: section start 10, paused at 13.5 and now 100 give a new start of
                    // 96.5, so playback resumes 3.5 into the section.
                    if (currentPlayIdx >= 0)
                    {
                        if (pauseTime < 0)
                        {
                            pauseTime = soundGimmck.CurrentTime;
                            sendAction = IW_Sound.eSET_TYPE.PLAY_STOP;
                        }
                        else
                        {
                            var time = pauseTime - soundGimmck.CurrentSectionStartTime;
                            pauseTime = -1;
                            playStartTime = IWTime.CurrentTime - time;
                            sendAction = IW_Sound.eSET_TYPE.PLAY;
                        }
                    }
                    break;
                // サウンドの解除
                case IW_Sound.eSET_TYPE.STOP:
                    // Clears both the index and the pause so that a later PLAY_STOP does nothing
                    // until PLAY or NEXT selects a clip.
                    currentPlayIdx = -1;
                    pauseTime = -1;
                    sendAction = IW_Sound.eSET_TYPE.STOP;
                    break;
                // 音量調整
                case IW_Sound.eSET_TYPE.VOLUME:
                    // Only the volume changes; the index, timing and pause state pass through.
                    setVolume = audioAction._setVolume;
                    sendAction = IW_Sound.eSET_TYPE.VOLUME;
                    break;
                // Any other type returns NONE with the current state unchanged.
                default:
                    break;
            }
        }
        #endregion
    }
}
