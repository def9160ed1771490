/*
 * Converts gimmick actions (camera switching, carried-holder motion, target texture camera
 * toggles, timeline operations, touch-player notices, value stores and video control) into
 * fixed-layout byte arrays for SendSynchronize, and turns received arrays back into local state.
 * Each sender finds the object's IW_GimmickSynchronize through GetGimmickSynchronize, sizes the
 * buffer with GetSynchroDataSize, writes a true flag at offset 0 and then fields at fixed offsets.
 * The matching receiver checks that flag and reads the same offsets. The timeline and video paths
 * use NeedCast to choose between sending over the network and running locally. The shared fields
 * holderTransform and holderVelocity act as scratch buffers, holderPFs keeps one priority factor
 * per holder, and playables_ records when each director was first seen.
 */
using Delta.VtClient.Gimmick.VideoPlayerAction;
using Delta.Network.Container;
using Delta.Core.Utility;
using Delta.Avatar;
using IwSdk.Common;
using IwSdk.Common.Constant;
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Video;
using Delta.Device;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Action;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Linq;
using Delta.Ui.World;
using static Delta.VtClient.Gimmick.VideoPlayerAction.IW_VideoController;

namespace Delta.VtClient.Gimmick
{

    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// Builds a world detail panel for the given room. It loads the WorldDetail prefab from
        /// Resources, instantiates it as a child of the gimmick, stores its WorldDetail component
        /// in worldDetail_ and initializes that component with roomInfo and a null second argument.
        /// </summary>
        void WorldChangeAsync(IW_GimmickBase gimmick, RoomInfo roomInfo)
        {
            // Resources.Load returns null for a missing path, and the as-cast yields null for an
            // asset that is not a GameObject, so in both cases the method returns without creating
            // anything.
            var prefab = Resources.Load("Prefab/Menu/MenuObj/WorldDetail") as GameObject;
            if (prefab == null) return;

            // Because the panel is parented to the gimmick's transform, it moves with the gimmick.
            // The if relies on Unity's object truthiness.
            var obj = Instantiate(prefab, gimmick.transform);
            if (obj)
            {
                worldDetail_ = obj.GetComponent<Delta.Ui.GameMenu.WorldDetail>();
                worldDetail_.InitializeRoom(roomInfo, null);
            }
        }

        void InLobby()
        {
            // Joins the room stored as the user's default, taken from UserInfoManager.
            RoomManager.Join(UserInfoManager.Instance.UserInfo.DefaultInfo.DefaultRoomInfo);
        }

        #region カメラギミック

        /// <summary>
        /// カメラギミックアクションの強制実行
        /// </summary>
        /// <param name="gimmick">ギミックベース</param>
        public void OverrideSwitchCameraAction(IW_GimmickBase gimmick, int id)
        {
            // Only the first trigger and the first SWITCH_CAMERA action it holds are used. A null
            // or empty trigger list, or a trigger with no such action, makes the call do nothing.
            var triggerList = gimmick.GetTriggerList();
            if (triggerList != null && triggerList.Count > 0)
            {
                var actionList = triggerList[0].GetComponent<IW_GimmickTriggerCluster>().FindAction(IW_GimmickActionType.SWITCH_CAMERA);
                if (actionList != null && actionList.Count > 0)
                {
                    // The direct cast is safe here because FindAction was filtered by
                    // SWITCH_CAMERA. Writing current before ExecuteTrigger makes the forced run
                    // use camera index id.
                    IW_GimmickAction_SwitchCamera action = (IW_GimmickAction_SwitchCamera)actionList[0];
                    action.current = id;
                    // 開始
                    ExecuteTrigger(gimmick, action);
                }
            }
        }
        /// <summary>
        /// ギミックアクティブカメラの設定
        /// </summary>
        /// <param name="obj">カメラギミックのアクション</param>
        void ActiveGimmickCamera(IW_GimmickAction_SwitchCamera obj, int opr)
        {
            // Both the action and cameraBank_ are required, and the bank must carry an
            // IW_SceneCameraBank. If any of these is missing, the call returns without any effect
            // or warning.
            if (obj != null && cameraBank_ != null)
            {
                var sceneCameraBank = cameraBank_.GetComponent<IW_SceneCameraBank>();
                if (sceneCameraBank != null)
                {
                    // A negative opr, for example -1, means "no gimmick camera", so the bank falls
                    // back to its reset state instead of indexing the list.
                    if (opr < 0)
                    {
                        sceneCameraBank.ResetGimmickActiveCamera();
                    }
                    else
                    {
                        bool isSucsess = false;
                        // The index must be below cameras.Count and the entry must be non-null.
                        // With 3 cameras, opr 3 fails, and opr 1 fails if cameras[1] is null; both
                        // cases reach the warning below.
                        if (obj.cameras.Count > opr)
                        {
                            var camera = obj.cameras[opr];
                            if (camera != null)
                            {
                                sceneCameraBank.SetGimmickActiveCamera(camera);
                                isSucsess = true;
                            }
                        }

                        if (isSucsess == false)
                        {
                            IWLog.Warning("IW_GimmickAction_SwitchCamera:Camera not found " + opr);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// カメラギミックアクション同期
        /// </summary>
        /// <param name="obj">ギミックオブジェ</param>
        /// <param name="id">アクションオブジェクトのリストID</param>
        void SendCameraOperate(GameObject obj, int id, UInt32 seqId)
        {
            if (obj != null)
            {
                // Objects without a synchronize component cannot be sent and only produce a
                // warning.
                var sync = GetGimmickSynchronize(obj);
                if (sync)
                {
                    // Layout: byte 0 holds the valid flag, bytes 1–4 hold id as an i32 and bytes
                    // 5–8 hold seqId as a u32. The size returned for SWITCH_CAMERA must therefore
                    // cover at least 9 bytes.
                    var data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SWITCH_CAMERA)];
                    MrsGen.set_bool(data, 0, true);
                    MrsGen.set_i32(data, 1, id);
                    MrsGen.set_u32(data, 5, seqId);
                    SendSynchronize(sync, IW_GimmickActionType.SWITCH_CAMERA, data);
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_SwitchCamera : " + obj);
                }
            }
        }
        /// <summary>
        /// カメラギミックアクション受信
        /// </summary>
        /// <param name="obj">同期ベース</param>
        /// <param name="data">受信データ</param>
        void RecieveSwitchCamera(IW_GimmickSynchronize obj, byte[] data)
        {

            // Reads the layout written by SendCameraOperate: the flag at 0, the camera index at 1
            // and the sequence id at 5. A false flag ignores the message.
            if (MrsGen.get_bool(data, 0))
            {
                int id = MrsGen.get_i32(data, 1);
                UInt32 seqId = MrsGen.get_u32(data, 5);
                var triggerList = obj.gameObject.GetComponent<IW_GimmickBase>().GetTriggerList();
                if (triggerList != null)
                {
                    foreach (var trigger in triggerList)
                    {
                        var actionList = trigger.GetComponent<IW_GimmickTriggerCluster>();
                        if (actionList != null)
                        {
                        }
                    }
                }
            }
        }
        #endregion 

        #region 乗り物/手持ち
        /// <summary>
        /// ホルダの同期要求
        /// </summary>
        /// <param name="sync">対象のホルダ</param>
        void SendTransform(IW_HolderSynchronize sync)
        {
            // Sends the holder's one-time info message, then its pose, then its rigidbody velocity
            // when one exists.
            if (sync == null)
            {
                return;
            }

            // HolderInfoChanged works as a sent-once latch. The HOLDER_INFO message goes out only
            // while the flag is false, and setting it to true afterwards stops later calls from
            // repeating it.
            if (sync.HolderInfoChanged == false)
            {
                // ホルダ情報同期
                var isetdata = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.HOLDER_INFO)];

                MrsGen.set_bool(isetdata, 0, true);

                SendSynchronize(sync, IW_GimmickActionType.HOLDER_INFO, isetdata);

                sync.HolderInfoChanged = true;

            }
            // TryGetValue leaves pf null when the holder has no entry yet; the block below then
            // creates and registers one before pf is used.
            holderPFs.TryGetValue(sync, out IWPriorityFactor pf);

            // The offsets for HOLDER_TRANSFORM and HOLDER_TRANSFORM2 serve as the factor ids for
            // the pose and velocity payloads within this holder's priority factor.
            var holderTransformID = sync.GetOffset(IW_GimmickActionType.HOLDER_TRANSFORM);
            var holderVelocityId = sync.GetOffset(IW_GimmickActionType.HOLDER_TRANSFORM2);

            // On the first call for each holder, a priority factor is built with a Transform
            // factor and a TransformVelocity factor, each registered with 0.1f. The factor is then
            // cached by sync so later calls reuse it; nothing in this file removes entries.
            if (!holderPFs.ContainsKey(sync))
            {
                pf = new IWPriorityFactor();

                pf.AddFactor<IWPriorityFactor.Transform>(holderTransformID, 0.1f);
                pf.AddFactor<IWPriorityFactor.TransformVelocity>(holderVelocityId, 0.1f);

                holderPFs.Add(sync, pf);
            }


            // ホルダースクリプトの位置と角度取得
            holderTransform.Pos = sync.transform.position;
            // The pose goes into the shared holderTransform field, which RecieveTransform also
            // uses as its unpack target.
            holderTransform.Rot = sync.transform.eulerAngles;


            // The value is stored in the factor first, and the factor is then passed to
            // SendSynchronizewithPF instead of a raw byte array.
            pf.UpdateValue(holderTransformID, holderTransform);
            // ホルダ情報同期
            SendSynchronizewithPF(sync, IW_GimmickActionType.HOLDER_TRANSFORM, pf);


            // Velocity is sent only for holders with a rigidbody. Holders without one sync their
            // pose only.
            if (sync.HolderRigidBody != null)
            {
                holderVelocity.Velocity = sync.HolderRigidBody.velocity;
                holderVelocity.AngularVelocity = sync.HolderRigidBody.angularVelocity;
                holderVelocity.MaxAngularVelocity = sync.HolderRigidBody.maxAngularVelocity;

                pf.UpdateValue(holderVelocityId, holderVelocity);

                // ホルダ情報同期
                SendSynchronizewithPF(sync, IW_GimmickActionType.HOLDER_TRANSFORM2, pf);
            }
        }
        /// <summary>
        /// ホルダ情報の要求受信
        /// </summary>
        /// <param name="obj">そのうち使うかも</param>
        /// <param name="data">受信データ</param>
        void RecieveSyncHolderInfo(IW_GimmickSynchronize obj, byte[] data)
        {
            // The as-cast yields null for a synchronize component that is not a holder. Together
            // with the flag check, this drops both cases.
            var holder = obj as IW_HolderSynchronize;
            if (holder && MrsGen.get_bool(data, 0))
            {
                holder.RecieveHolderInfo();
            }
        }

        void RecieveTransform(IW_GimmickSynchronize obj, byte[] data)
        {
            // Unpacks into the shared holderTransform buffer and forwards the position and euler
            // rotation to the holder.
            var holder = obj as IW_HolderSynchronize;
            if (holder)
            {
                IWPriorityFactor.Unpack(ref holderTransform, data);

                holder.RecieveTransform(holderTransform.Pos, holderTransform.Rot);
            }
        }

        void RecieveTransformVelocity(IW_GimmickSynchronize obj, byte[] data)
        {
            // Mirrors RecieveTransform for the velocity payload, forwarding linear velocity,
            // angular velocity and max angular velocity.
            var holder = obj as IW_HolderSynchronize;
            if (holder)
            {
                IWPriorityFactor.Unpack(ref holderVelocity, data);

                holder.RecieveTransformVelocity(holderVelocity.Velocity, holderVelocity.AngularVelocity, holderVelocity.MaxAngularVelocity);
            }
        }

        #endregion

        #region ターゲットテクスチャカメラ-OBS連携ギミック
        /// <summary>
        /// ターゲットテクスチャカメラのアクティブ有効化強制実行
        /// </summary>
        /// <param name="act">ギミックオブジェ</param>
        /// <param name="isActive">カメラの有効状態</param>
        public void SetTargetTextureCameraActiveAction(IW_GimmickAction_TargetTextureCameraActive act, bool[] isActive)
        {
            // Null arguments, or an action with no IW_GimmickBase found from its transform, end
            // the call silently.
            if (act == null || isActive == null) return;
            var gmk = IW_GimmickTriggerCluster.FindGimmickBaseAttached(act.transform);
            var gmkBase = (gmk == null) ? null : gmk.GetComponent<IW_GimmickBase>();
            if (gmkBase == null) return;

            var sceneCamera = act.active;
            // The new per-camera states replace act.active before TargetTextureCameraActiveAction
            // runs, so the run reads the forced values from the action.
            act.active = isActive;
            TargetTextureCameraActiveAction(gmkBase, act);
        }

        /// <summary>
        /// ターゲットテクスチャカメラコントローラのカメラ有効化/無効化, OBS送信用のレンダーテクスチャ取得
        /// </summary>
        /// <param name="cameraList">active状態に設定する"ターゲットテクスチャカメラ"</param>
        /// <param name="isActive">active状態にするかしないか bool</param>
        /// <param name="act">ターゲットテクスチャカメラコントローラ</param>
        void ActiveTargetTextureCamera(List<Camera> cameraList, bool[] isActive, IW_GimmickAction_TargetTextureCameraActive act)
        {
            // At most 16 cameras are touched, matching the 16 slots in the sync layout. For
            // example, with 20 cameras only the first 16 change. isActive needs at least
            // min(Count, 16) entries, or indexing throws IndexOutOfRangeException.
            for (int i = 0; i < cameraList.Count && i < 16; ++i)
            {
                // Null camera slots are skipped, but i still advances, so isActive[i] stays
                // aligned with cameraList[i].
                if (cameraList[i] != null)
                {
                    cameraList[i].enabled = isActive[i];
                }
            }

            // OBSパネルを操作しているか
            if (act != null && act.TargetStreamingOBS != null)
            {
                // MEMO:;カメラターゲットテクスチャの更新、モニターに表示する。
                act.TargetStreamingOBS.SetMonitorRenderTexture(act);
            }
        }

        /// <summary>
        /// コントローラカメラ個別の有効化/無効化を同期送信
        /// </summary>
        /// <param name="cameraList">active状態に設定する"ターゲットテクスチャカメラ"</param>
        /// <param name="isActive">active状態にするかしないか bool</param>
        /// <param name="action">ターゲットテクスチャカメラコントローラ</param>
        /// <param name="isBroadCast">broadcastで送信するかしないか</param>
        void SendTargetTextureCamera(List<Camera> cameraList, bool[] isActive, IW_GimmickAction_TargetTextureCameraActive action, bool isBroadCast)
        {
            if (action != null)
            {
                int gmkId = 0;
                int actionIdx = 0;
                // The gimmick id and action index are resolved by ref. If either lookup fails, the
                // method returns before a buffer is allocated.
                var cameraObj = IW_GimmickTriggerCluster.FindGimmickBaseAttached(action.transform);
                var gmk = cameraObj == null ? null : cameraObj.GetComponent<IW_GimmickBase>();
                if (gmk == null || !gmk.GetGimmickActionListIdx(action, ref gmkId, ref actionIdx))
                {
                    return; // 負荷のかからないようここで否定する
                }

                var sync = GetGimmickSynchronize(cameraObj);
                if (sync)
                {
                    // Layout: the flag at 0, gmkId at 1, actionIdx at 5, the camera count (clamped
                    // to 16) at 9, then one bool per camera from byte 13. For example, 3 cameras
                    // use bytes 13–15, and 16 cameras reach byte 28.
                    var data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SET_TARGET_TEXTURE_OBS)];
                    MrsGen.set_bool(data, 0, true);
                    MrsGen.set_i32(data, 1, gmkId);
                    MrsGen.set_i32(data, 5, actionIdx);
                    MrsGen.set_i32(data, 9, (cameraList.Count > 16) ? 16 : cameraList.Count);

                    for (int i = 0; i < cameraList.Count && i < 16; i++)
                    {
                        MrsGen.set_bool(data, (uint)(13 + i), isActive[i]);
                    }
                    SendSynchronize(sync, IW_GimmickActionType.SET_TARGET_TEXTURE_OBS, data, isBroadCast);
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_TargetTextureCameraActive : " + cameraObj);
                }
            }
        }

        /// <summary>
        /// コントローラカメラ個別の有効化/無効化を同期受信
        /// </summary>
        /// <param name="obj">ギミックベース</param>
        /// <param name="data">受信データ</param>
        void RecieveTargetTextureCameraActive(IW_GimmickSynchronize obj, byte[] data)
        {
            // Reads the layout written by SendTargetTextureCamera. The gimmick id and action index
            // must resolve to the same action on the receiving side.
            if (MrsGen.get_bool(data, 0))
            {
                int gmkId = MrsGen.get_i32(data, 1);
                int actionIdx = MrsGen.get_i32(data, 5);
                int camNum = MrsGen.get_i32(data, 9);

                // The array always has 16 slots, so ActiveTargetTextureCamera can index it for any
                // list of up to 16 cameras. Slots past camNum stay false, so cameras beyond the
                // sent count are disabled. For example, camNum 2 with 4 local cameras turns
                // cameras 2 and 3 off.
                bool[] class_Array = new bool[16];
                for (int i = 0; i < camNum && i < 16; i++)
                {
                    class_Array[i] = MrsGen.get_bool(data, (uint)(13 + i));
                }

                IW_GimmickBase gmk = obj.gameObject.GetComponent<IW_GimmickBase>();
                var gmkAction = gmk.GetGimmickAction(gmkId, actionIdx);
                // A missing action, or one of a different type, drops the message, which keeps the
                // cast below from failing.
                if (gmkAction == null || gmkAction.GetActionType() != IW_GimmickActionType.SET_TARGET_TEXTURE_OBS)
                {
                    return;
                }

                var clsRadioColoring = (IW_GimmickAction_TargetTextureCameraActive)gmkAction;
                ActiveTargetTextureCamera(clsRadioColoring.cameras, class_Array, clsRadioColoring);
            }
        }
        #endregion

        #region 位置  (一対多)

        void SetTransform(Vector3 position, Vector3 rotation)
        {
            // Warps the local player to the given position and euler rotation through MoveManager.
            MoveManager.Instance.SetWarpMove(position, rotation);
        }

        void SendTransform(Vector3 position, Vector3 rotation)
        {

        }

        public void ReceiveTransform(IW_GimmickSynchronize obj, byte[] data)
        {
        }
        #endregion

        #region  タイムライン
        void UpdateTimeline()
        {
        }

        /// <summary>
        /// ギミックのタイムラインをすべて停止する。
        /// </summary>
        public void Emergency()
        {
            // FindObjectsOfType scans the loaded scene objects, and each one is searched through
            // its children for gimmicks.
            var allObj = FindObjectsOfType(typeof(GameObject));
            foreach (GameObject obj in allObj)
            {
                var allGimmick = obj.GetComponentsInChildren<IW_GimmickBase>();
                foreach (var gimmick in allGimmick)
                {

                    // 全てのアクションを見る
                    var allTrigger = gimmick.gameObject.GetComponentsInChildren<IW_GimmickTriggerCluster>();
                    // Gimmicks with no TIMELINE action are skipped.
                    var actions = gimmick.GetGimmickAction(IW_GimmickActionType.TIMELINE);
                    if (actions.Length == 0) continue;


                    // 対象アクションを発見したら処理する
                    foreach (var action in actions)
                    {
                        if (action.GetActionType() != IW_GimmickActionType.TIMELINE) continue;
                        // Each TIMELINE action found is forced to STOP through
                        // TimelineActionEmergency.
                        TimelineActionEmergency(gimmick, action);
                    }

                }
            }
        }

        /// <summary>
        /// トリガーの非常処理,タイムラインの停止
        /// </summary>
        /// <param name="gimmick">タイムラインのギミック</param>
        /// <param name="action">タイムラインのアクション</param>
        void TimelineActionEmergency(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // The direct cast depends on callers passing only TIMELINE actions, as Emergency does.
            var actObj = (IW_GimmickAction_Timeline)action;
            // 対象のタイムラインを発見する
            PlayableDirector timeline = null;
            IW_GimmickSynchronize sync = null;

            // The first receiver that has a PlayableDirector is used, and its synchronize
            // component is taken from that same receiver. Later receivers are ignored.
            foreach (var rec in actObj.GetReceiver())
            {
                var tl = rec.GetComponent<PlayableDirector>();
                if (tl != null)
                {
                    timeline = tl;
                    sync = rec.GetComponent<IW_GimmickSynchronize>();
                    break;
                }
            }
            if (timeline == null || sync == null)
            {
                Debug.LogWarning("PlayableDirecter is null");
                return;
            }

            // 対象アクションの発見したときの挙動
            Debug.LogError("タイムライン実行*********************");
            // The stop goes through OperateTimeline, so a networked gimmick sends it and a local
            // one stops at once. The action's configured second is passed as the time.
            OperateTimeline(gimmick, timeline, sync, IW_GimmickAction_Timeline.TimelineAction.STOP, actObj.GetSecond());
        }

        /// <summary>
        /// ターゲットギミックのタイムラインの実行を上書き実行
        /// </summary>
        /// <param name="gimmick">操作対象ギミック</param>
        /// <param name="operation">タイムラインオペレーション</param>
        /// <param name="tm">再生時間指定(double)</param>
        public void OverrideTimelineAction(IW_GimmickBase gimmick, IW_GimmickAction_Timeline.TimelineAction operation, double tm)
        {
            // Like OverrideSwitchCameraAction, only the first trigger's first TIMELINE action is
            // used. Its second and operation are overwritten before ExecuteTrigger runs it.
            var triggerList = gimmick.GetTriggerList();
            if (triggerList != null && triggerList.Count > 0)
            {
                var actionList = triggerList[0].GetComponent<IW_GimmickTriggerCluster>().FindAction(IW_GimmickActionType.TIMELINE);
                if (actionList != null && actionList.Count > 0)
                {
                    IW_GimmickAction_Timeline action = (IW_GimmickAction_Timeline)actionList[0];
                    action.second = tm;
                    action.timelineOperation = operation;
                    // 開始
                    ExecuteTrigger(gimmick, action);
                }
            }
        }

        /// <summary>
        /// タイムライン操作
        /// </summary>
        /// <param name="gimmic">ギミックオブジェクト</param>
        /// <param name="timeLine">操作対象のタイムライン</param>
        /// <param name="operate">操作方法</param>
        /// <param name="time">操作秒</param>
        public void OperateTimeline(IW_GimmickBase gimmic, PlayableDirector timeLine, IW_GimmickSynchronize sync, IW_GimmickAction_Timeline.TimelineAction operate, double time)
        {
            if (timeLine == null)
            {
                Debug.LogWarning("OperateTimeline : Timeline is null");
                return;
            }

            // When NeedCast is true, the operation is only sent and the timeline is not changed
            // here. It is broadcast only when the cast type is LEAD_PLAYER.
            if (NeedCast(gimmic))
            {

                SendTimeline(gimmic, sync, (byte)operate, time, timeLine.state, gimmic.CastType == IW_CastType.LEAD_PLAYER);
            }
            else
            {
                // On the local path, the current time serves as the send time, so the delay term
                // in ExecTimelineInside is zero. For example, PLAY at 5.0 starts at 5.0 + now -
                // now = 5.0.
                ExecTimelineInside(timeLine, operate, time, IWTime.CurrentTime, false);
            }
        }

        /// <summary>
        /// タイムライン情報を同期
        /// </summary>
        /// <param name="gimmic">ギミックオブジェ</param>
        /// <param name="sync">操作対象のタイムラインの同期</param>
        /// <param name="operation">操作方法</param>
        /// <param name="time">操作秒</param>
        void SendTimeline(IW_GimmickBase gimmic, IW_GimmickSynchronize sync, byte operation, double time, PlayState playState, bool isBroadcast)
        {
            if (gimmic != null && sync != null)
            {
                // Layout: the flag at 0, the operation byte at 1, the target time as an f64 at
                // 2–9, the sender's clock as an f64 at 10–17 and a bool at 18 that is true only
                // when the director was Playing.
                var data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.TIMELINE)];
                MrsGen.set_bool(data, 0, true);
                MrsGen.set_u8(data, 1, operation);
                MrsGen.set_f64(data, 2, time);
                MrsGen.set_f64(data, 10, IWTime.CurrentTime);           // 送信時の実時刻を送る
                MrsGen.set_bool(data, 18, playState == PlayState.Playing);
                SendSynchronize(sync, IW_GimmickActionType.TIMELINE, data, isBroadcast);
            }
            else
            {
                Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_Timeline : " + gimmic);
            }

        }


        /// <summary>
        /// タイムライン情報受信(再生中だどうなる?)
        /// </summary>
        /// <param name="obj">ギミックベース</param>
        /// <param name="data">受信データ</param>
        void RecieveTimeline(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0) == true)
            {
                var operation = MrsGen.get_u8(data, 1);
                var time = MrsGen.get_f64(data, 2);
                double serverTime = MrsGen.get_f64(data, 10);
                bool playState = MrsGen.get_bool(data, 18);
                Debug.Log("timeline状態 = " + playState);
                // The timeline is the PlayableDirector on the synchronize component's own object.
                // Passing the sender's clock lets ExecTimelineInside add the time spent in
                // transit. For example, a message sent at 100.0 with time 2.0 and applied at 100.3
                // plays from 2.3.
                ExecTimelineInside(obj.gameObject.GetComponent<PlayableDirector>(), (IW_GimmickAction_Timeline.TimelineAction)operation, time, serverTime, playState);

            }
            else
            {
                Debug.Log("recieve NG: 対象ギミックのisSet : false");
            }
        }


        /// <summary>
        /// タイムライン再生中実時間/再生位置時間を取得する
        /// </summary>
        /// <param name="isLoop">タイムラインのループ設定</param>
        /// <param name="timeline">タイムライン</param>
        /// <param name="time">送られてきた再生位置時刻</param>
        /// <returns>再生位置時間</returns>
        float TimeLinePosition(bool isLoop, PlayableDirector timeline, double time)
        {
            // Returns 0 for a null director or a zero-length timeline, which also avoids dividing
            // by zero in the loop case.
            if (timeline == null) return 0;

            float setTime = 0;
            double maxTime = IW_TimelineOperate.GetMaxTime(timeline);
            if (maxTime == 0) return 0;
            // When looping, a time past the end is wrapped back into range; for example, maxTime
            // 10 and time 23 give 23 - 2*10 = 3. Without looping, a time past the end returns -1.
            // A time below maxTime, negative values included, is returned unchanged.
            if (isLoop)
            {
                // ループ再生
                setTime = (float)((time < maxTime) ? time : time - (int)(time / maxTime) * maxTime);
            }
            else
            {
                setTime = (float)((time < maxTime) ? time : -1);
            }

            return setTime;
        }

        void ExecTimelineInside(PlayableDirector timeline, IW_GimmickAction_Timeline.TimelineAction operate, double time, double serverTime, bool currentPlay)
        {
            // タイムラインが登録されていなければ、再生開始時刻を登録(遅れてスポーンした場合うまく再生できないため)
            if (!playables_.ContainsKey(timeline))
            {
                // Only the first sighting is stored. Later calls for the same director keep the
                // original value.
                playables_.Add(timeline, IWTime.CurrentTime);
            }

            switch (operate)
            {
                case IW_GimmickAction_Timeline.TimelineAction.PLAY:    // 再生
                    // A negative time, for example -1, is passed to Play unchanged and means "play
                    // from the stop position". A non-negative time is pushed forward by the delay
                    // between send and receipt.
                    if (time < 0)
                    {
                        // 停止位置で再生する
                        IW_TimelineOperate.Play(timeline, time);
                    }
                    else
                    {
                        // クリップ位置から再生する
                        IW_TimelineOperate.Play(timeline, time + IWTime.CurrentTime - serverTime);
                    }

                    break;
                // If the sender's director was playing, this plays from the delay-corrected time.
                // Otherwise it only seeks to time and leaves the timeline stopped.
                case IW_GimmickAction_Timeline.TimelineAction.SETTIME:    //　時間指定再生
                    if (currentPlay)
                    {
                        //最初から再生していた場合はクリップをから再生する
                        IW_TimelineOperate.Play(timeline, time + IWTime.CurrentTime - serverTime);
                    }
                    else
                    {
                        IW_TimelineOperate.SetCurrentTime(timeline, time);
                    }
                    break;

                // If the sender was playing, this plays from the delay-corrected time so a late
                // receiver catches up. Otherwise it resumes from wherever the local director
                // stands.
                case IW_GimmickAction_Timeline.TimelineAction.RESUME:    // 再開
                    if (currentPlay)
                    {
                        //最初から再生していた場合はクリップをから再生する
                        IW_TimelineOperate.Play(timeline, time + IWTime.CurrentTime - serverTime);
                    }
                    else
                    {
                        IW_TimelineOperate.Resume(timeline);
                    }
                    break;
                case IW_GimmickAction_Timeline.TimelineAction.PAUSE:    // ポーズ
                    IW_TimelineOperate.Pause(timeline);
                    break;
                case IW_GimmickAction_Timeline.TimelineAction.STOP:    // ストップ
                    IW_TimelineOperate.Stop(timeline);

                    break;
                // NONE and any unknown operation byte leave the timeline untouched.
                case IW_GimmickAction_Timeline.TimelineAction.NONE:
                default:
                    //何もしない
                    break;
            }
        }
        #endregion タイムライン

        #region タッチプレイヤー


        /// <summary>
        /// プレイヤーをギミック登録
        /// </summary>
        void SetTouchPlayerData(GameObject obj, UInt64 uuid)
        {
            // Only logs the joining object and uuid; no player state is stored here.
            if (obj != null)
            {
                Debug.Log("参加しますのですか" + obj.gameObject.name + " uuid = " + uuid);
            }
        }

        /// <summary>
        /// ギミックを触ったらプレイヤー情報を送る
        /// </summary>
        void SendTouchPlayerData(GameObject obj)
        {
            if (obj != null)
            {

                var sync = GetGimmickSynchronize(obj);
                if (sync)
                {
                    // Layout: the flag at 0 and this client's PlayerEntityID as a u64 at bytes
                    // 1–8.
                    var data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.INCLUDE_PLAYER)];
                    // Any exception from reading the client instance, writing the buffer or
                    // sending is caught and ignored, so a failure drops the message without any
                    // log.
                    try
                    {
                        MrsGen.set_bool(data, 0, true);
                        MrsGen.set_u64(data, 1, IWClient.Instance.PlayerEntityID);
                        SendSynchronize(sync, IW_GimmickActionType.INCLUDE_PLAYER, data);
                    }
                    catch (System.Exception) { }
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_TouchPlayer : " + obj);
                }
            }
        }

        /// <summary>
        /// プレイヤー情報を受け取る
        /// </summary>
        void RecieveTouchPlayer(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0) == true)
            {
                // The u64 at offset 1 is the sender's entity id, as written by
                // SendTouchPlayerData.
                UInt64 uuid = MrsGen.get_u64(data, 1);

                SetTouchPlayerData(obj.gameObject, uuid);
            }
        }

        #endregion


        /// <summary>
        /// Copies each binaryInfo field into a new AvatarInfo. A null argument or a null nested
        /// binaryInfo throws NullReferenceException.
        /// </summary>
        private Delta.Network.Container.AvatarInfo BinaryInfoToAvatarInfo(BinaryInfoAvatarData binaryInfo)
        {

            Delta.Network.Container.AvatarInfo info = new Delta.Network.Container.AvatarInfo()
            {
                binaryId = binaryInfo.binaryInfo.binaryId,
                characterId = binaryInfo.binaryInfo.characterId,
                binaryCode = binaryInfo.binaryInfo.binaryCode,
                binaryVersion = binaryInfo.binaryInfo.binaryVersion,
                binaryName = binaryInfo.binaryInfo.binaryName,
                binaryProfile = binaryInfo.binaryInfo.binaryProfile,
                binaryPath = binaryInfo.binaryInfo.binaryPath,
                publicStarted = binaryInfo.binaryInfo.publicStarted,
                publicEnded = binaryInfo.binaryInfo.publicEnded,
                created = binaryInfo.binaryInfo.created,
                modified = binaryInfo.binaryInfo.modified
            };

            return info;
        }



        #region 変数同期
        /// <summary>
        /// ギミックの変数操作
        /// </summary>
        /// <param name="obj">念のためのギミックオブジェ指定</param>
        /// <param name="data">保存するデータ</param>
        void SetValue(GameObject obj, byte[] data)
        {
            // The ValueStore component must sit on obj itself; children are not searched. Without
            // it, the data is dropped.
            if (obj != null && obj.TryGetComponent<IW_GimmickAction_ValueStore>(out var action))
                action.StoreValue(data);
            return;
        }

        /// <summary>
        /// ギミック変数の同期
        /// </summary>
        /// <param name="obj">ギミックオブジェ</param>
        /// <param name="send">別途領域確保したバイナリアクションデータ  [512]</param>
        void SendValue(GameObject obj, byte[] send , bool isBroadCast)
        {
            if (obj != null)
            {
                var sync = GetGimmickSynchronize(obj);
                if (sync)
                {
                    // The flag takes byte 0 and the payload is copied from byte 1. send.Length
                    // must not exceed the buffer size minus one, or Array.Copy throws
                    // ArgumentException.
                    var data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.VALUE_STORE)];
                    MrsGen.set_bool(data, 0, true);
                    Array.Copy(send, 0, data, 1, send.Length);

                    string buffer = "";
                    foreach(var d in data)
                    {
                        buffer += d.ToString();
                    }

                    // isBroadCast is passed straight through to SendSynchronize.
                    SendSynchronize(sync, IW_GimmickActionType.VALUE_STORE, data, isBroadCast);
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_SetScheduleOffset : " + obj);
                }
            }
        }

        /// <summary>
        /// ギミック変数の同期受信
        /// </summary>
        void RecieveValueStore(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                // The payload after the flag is capped at 512 bytes. A shorter array yields Length
                // - 1; for example, a 513-byte array gives 512 and a 100-byte array gives 99.
                var byteMax = 512;
                if (data.Length < 513)
                {
                    byteMax = data.Length - 1;
                }
                var buf = new byte[byteMax];
                Array.Copy(data, 1, buf,0, byteMax);
                SetValue(obj.gameObject, buf);
            }
        }
        #endregion
        #region 動画プレイヤー

        bool IsPlayEnable(IW_VideoController control, string url)
        {
            // Returns false only when url equals the controller's current PlayAnyVideoPath; any
            // other URL, empty included, returns true.
            if (control.PlayAnyVideoPath == url) return false;
            return true;
        }
        void SendVideoData(IW_VideoPlayer video_, IW_VideoPlayer.ControlType setType, IW_GimmickAction_VideoPlayerControl gmkAction, bool isBroadCast)
        {
            if (video_ != null)
            {
                //ギミックに設定されていないオブジェクトで送信しようとしたら怒る
                var sync = GetGimmickSynchronize(video_.gameObject);
                // Without a synchronize component, nothing is sent or applied and no warning is
                // logged.
                if (sync)
                {
                    // A negative CurrentPlayIndex falls back to clip 0, and a non-negative
                    // PlayClipIdx on the action overrides both. For example, CurrentPlayIndex -1
                    // with PlayClipIdx 2 gives 2.
                    int clipIdx = (video_.CurrentPlayIndex < 0) ? 0 : video_.CurrentPlayIndex;
                    if (gmkAction != null && gmkAction.PlayClipIdx >= 0)
                    {
                        clipIdx = gmkAction.PlayClipIdx;
                    }

                    if (NeedCast(video_))
                    {
                        // These defaults stay in place when the parent gimmick has no synchronize
                        // component, so receivers then get instance 0 and ids -1.
                        ulong gmkInstanceID = 0;
                        int gmkID = -1;
                        int actionIdx = -1;
                        var gmk = gmkAction.GetComponentInParent<IW_GimmickBase>();
                        var gmkSync = gmk == null ? null : gmk.GetComponent<IW_GimmickSynchronize>();
                        if (gmkSync != null)
                        {
                            gmkInstanceID = gmkSync.UUID;
                            gmk.GetGimmickActionListIdx(gmkAction, ref gmkID, ref actionIdx);
                        }

                        // Layout, 33 bytes in use: the flag at 0, the control type at 1, the
                        // elapsed time at 5–12, the clip at 13, the gimmick id at 17, the action
                        // index at 21 and the instance UUID at 25–32.
                        var data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.VIDEO_CONTROL)];
                        MrsGen.set_bool(data, 0, true);                                                 // 動作可能かどうか
                        MrsGen.set_i32(data, 1, (int)setType);                                          // タイプ
                        MrsGen.set_f64(data, 5, IWTime.CurrentTime - gmkAction.StartTime);              // 操作時刻
                        MrsGen.set_i32(data, 13, clipIdx);                                              // クリップ番号
                        MrsGen.set_i32(data, 17, gmkID);                                                // ギミック番号
                        MrsGen.set_i32(data, 21, actionIdx);                                            // ギミック内アクション番号
                        MrsGen.set_u64(data, 25, gmkInstanceID);                                        // インスタンスユニークな数値
                        SendSynchronize(sync, IW_GimmickActionType.VIDEO_CONTROL, data, isBroadCast);
                    }
                    else
                    {
                        // The local path applies the same control type, elapsed time and clip
                        // directly, without building a message.
                        SetVideoGimmick(video_, setType, IWTime.CurrentTime - gmkAction.StartTime, clipIdx, gmkAction.PlayVideoClip);
                    }
                }
            }
        }

        #endregion
        public static bool CheckNotOperate(IW_GimmickSynchronize obj)
        {
            // Returns true only when the synchronize component is set, an IW_VideoPlayer sits on
            // its own object, and that player is not marked IsOperated.
            if (!obj.IsSet) return false;
            if (!obj.gameObject.TryGetComponent<IW_VideoPlayer>(out var vp)) return false;
            if (vp.IsOperated) return false;
            return true;
        }
    }
}
