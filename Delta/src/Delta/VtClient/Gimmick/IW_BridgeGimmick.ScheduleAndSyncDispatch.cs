/*
 * Connects scene areas, input, schedules and networked synchronization to the gimmick system: area
 * delegates keep per-area entering lists and drive the private speak manager, selectable-gimmick
 * registration and the scene camera bank, while the per-frame checks poll keys, value triggers,
 * pending dynamic objects and looping schedules and hand the matched triggers or actions to
 * ExecuteTrigger. Incoming sync bytes are mapped from an offset or a whole init buffer to an
 * action type, and SynchronizeAction dispatches each type to its receive handler. Outgoing data
 * goes through NearcastSynchronize to IWClient. CheckSchedule does nothing while
 * registedCurrentTime_ is zero, which RegistScheduleBaseTime replaces with a snapshot of
 * IWTime.CurrentTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IwSdk.Component.Area;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Trigger;
using IwSdk.Component;
using IwSdk.Common;
using IwSdk.Common.Constant;
using Delta.Core;
using Delta.Core.GameTime;
using Delta.PrivateSpeakArea;
using UnityEngine.Timeline;



// ----------------------------------------------------------------------
namespace Delta.VtClient.Gimmick
{
    using Debug = UnityEngine.Debug;

    ///------------------------------------------------------------------
    /// @brief IW_Gimmickモジュールと他管理クラスのブリッジ
    /// シーン内にオブジェクトとして配置する
    ///------------------------------------------------------------------
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        ///--------------------------------------------------------------
        /// @brief プライベートスピーカーエリア関連
        ///--------------------------------------------------------------
        private void OnAvatarStayDelegatePrivateSpeakerArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // Only areas registered in privateSpeakerAreaList_ are handled; the cast on the next
            // line relies on every member of that list being an IW_PrivateSpeakerArea and would
            // throw for any other component.
            if (privateSpeakerAreaList_.Contains(thisComponent))
            {
                IW_PrivateSpeakerArea thisArea = (IW_PrivateSpeakerArea)thisComponent;

                // Stay is raised repeatedly while the avatar remains inside, so the Contains guard
                // keeps one entry per area and a single Remove on exit clears it.
                if(privateSpeakerAreaListEntering_.Contains(thisArea) == false)
                    privateSpeakerAreaListEntering_.Add(thisArea);

                // AreaEnter and CheckPlayShareCamera run on every stay event, not only on the
                // first one that adds the area to the entering list.
                PrivateSpeakAreaManager.Instance.AreaEnter(thisArea.gameObject);

                // 長回し撮影用エリアの場合はカメラを撮影モードに切り替える
                CheckPlayShareCamera(thisComponent, AreaDelegateType.STAY);
            }
        }


        ///--------------------------------------------------------------
        /// @brief プライベートスピーカーエリア関連
        ///--------------------------------------------------------------
        private void OnAvatarExitDelegatePrivateSpeakerArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // Exit is checked against the entering list rather than the registered list, so an
            // exit for an area that never received a stay event does nothing.
            if (privateSpeakerAreaListEntering_.Contains(thisComponent))
            {
                IW_PrivateSpeakerArea thisArea = (IW_PrivateSpeakerArea)thisComponent;
                
                privateSpeakerAreaListEntering_.Remove(thisArea);

                PrivateSpeakAreaManager.Instance.AreaExit(thisArea.gameObject);

                // 長回し撮影用エリアの場合はカメラを撮影モードに切り替える
                CheckPlayShareCamera(thisComponent, AreaDelegateType.EXIT);
            }
        }


        /// <summary>
        /// Hit and Stay both register the area with each of its target gimmicks, so registration is
        /// repeated on every stay event; null entries in TargetGimmicks are skipped.
        /// </summary>
        private void OnAvatarHitDelegateGimmickSelectableArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            IW_GimmickSelectableArea thisArea = (IW_GimmickSelectableArea)thisComponent;

            foreach (IW_GimmickBase gimmick in thisArea.TargetGimmicks)
            {
                if (gimmick != null)
                {
                    gimmick.RegistInSelectableArea(thisArea);
                }                
            }
        }
        private void OnAvatarStayDelegateGimmickSelectableArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            IW_GimmickSelectableArea thisArea = (IW_GimmickSelectableArea)thisComponent;

            foreach (IW_GimmickBase gimmick in thisArea.TargetGimmicks)
            {
                if (gimmick != null)
                {
                    gimmick.RegistInSelectableArea(thisArea);
                }
            }
        }

        /// <summary>
        /// Unregisters the area from each non-null target gimmick, undoing the registration made on
        /// hit and stay.
        /// </summary>
        private void OnAvatarExitDelegateGimmickSelectableArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            IW_GimmickSelectableArea thisArea = (IW_GimmickSelectableArea)thisComponent;

            foreach (IW_GimmickBase gimmick in thisArea.TargetGimmicks)
            {
                if (gimmick != null)
                {
                    gimmick.UnregistInSelectableArea(thisArea);
                }
            }
        }

        ///--------------------------------------------------------------
        /// @brief フィックスカメラエリア関連
        ///--------------------------------------------------------------
        private void OnAvatarHitDelegateFixedCameraArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // Hit adds to the entering list without a Contains check, unlike Stay; a hit followed
            // by stays therefore switches the camera bank once, because Stay finds the area
            // already present.
            if (fixedCameraAreaList_.Contains(thisComponent))
            {
                IW_FixedCameraArea thisArea = (IW_FixedCameraArea)thisComponent;

                fixedCameraAreaListEntering_.Add(thisArea);

                // カメラワークIndexを切り替える
                ISceneCameraBank cameraBank = GetSceneCameraBank();

                // With no scene camera bank the area is still recorded as entered, but no camera
                // switch happens.
                cameraBank?.EnteringFixedCameraArea(thisArea.CameraBankId);
            }
        }
        /// <summary>
        /// Covers an avatar that is already inside when tracking starts: the first stay adds the
        /// area and switches the bank, and later stays are ignored by the guard.
        /// </summary>
        private void OnAvatarStayDelegateFixedCameraArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            if (fixedCameraAreaList_.Contains(thisComponent))
            {
                IW_FixedCameraArea thisArea = (IW_FixedCameraArea)thisComponent;

                if (fixedCameraAreaListEntering_.Contains(thisArea) == false)
                {
                    fixedCameraAreaListEntering_.Add(thisArea);

                    // カメラワークIndexを切り替える
                    ISceneCameraBank cameraBank = GetSceneCameraBank();

                    cameraBank?.EnteringFixedCameraArea(thisArea.CameraBankId);
                }
            }
        }


        /// <summary>
        /// Exit only acts on areas in the entering list, so an exit without a prior hit or stay
        /// leaves the camera bank unchanged.
        /// </summary>
        private void OnAvatarExitDelegateFixedCameraArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            if (fixedCameraAreaListEntering_.Contains(thisComponent))
            {
                IW_FixedCameraArea thisArea = (IW_FixedCameraArea)thisComponent;

                fixedCameraAreaListEntering_.Remove(thisArea);

                // カメラワークIndexを切り替える
                ISceneCameraBank cameraBank = GetSceneCameraBank();

                // Passes bank id 0 rather than the id of another entered area, even if other fixed
                // camera areas remain in the entering list.
                cameraBank?.EnteringFixedCameraArea(0);
            }
        }

        /// <summary>
        /// Runs the destroy action of every tracked dynamic object, then empties the list; objects
        /// lacking IW_GimmickBase or IW_DynamicCreateObjectBase are skipped but are still dropped
        /// by the Clear.
        /// </summary>
        public void DynamicCreateDestroy()
        {
            foreach (GameObject obj in dynamicCreate_)
            {
                IW_GimmickBase gimmickBase = obj.GetComponent<IW_GimmickBase>();
                IW_DynamicCreateObjectBase dyna = obj.GetComponent<IW_DynamicCreateObjectBase>();
                if (gimmickBase == null || dyna == null) continue;
                IW_GimmickActionCluster act = dyna.GetDestroyAction();
                if (act != null)
                {
                    ExecuteTrigger(gimmickBase, act);
                }
            }
            dynamicCreate_.Clear();
        }

        /// <summary>
        /// Single-object form: when either component is missing it returns before the Remove, so
        /// such an object stays in dynamicCreate_.
        /// </summary>
        public void DynamicCreateDestroy(GameObject del)
        {
            IW_GimmickBase gimmickBase = del.GetComponent<IW_GimmickBase>();
            IW_DynamicCreateObjectBase dyna = del.GetComponent<IW_DynamicCreateObjectBase>();
            if (gimmickBase == null || dyna == null) return;
            IW_GimmickActionCluster act = dyna.GetDestroyAction();
            if (act != null)
            {
                ExecuteTrigger(gimmickBase, act);
            }
            dynamicCreate_.Remove(del);
        }

        /// <summary>
        /// Hands the first object whose synchronization is complete to its entity delegate. The
        /// return right after Remove ends the foreach before it advances over the changed
        /// collection, so at most one object is processed per call and the others wait for later
        /// calls.
        /// </summary>
        private void CheckDynamicObject()
        {
            foreach (GameObject objKey in waitChatComplete_)
            {
                if (CheckAllSynchronizeReady(objKey))
                {
                    IW_DynamicCreateObjectBase dyna = objKey.GetComponent<IW_DynamicCreateObjectBase>();
                    dyna.CallEntityDelegate();
                    waitChatComplete_.Remove(objKey);
                    return;
                }
            }
        }

        /// <summary>
        /// Input.GetKeyDown and GetKeyUp are true only during the frame in which the key changes,
        /// so this has to run every frame to catch each press and release; every non-null gimmick
        /// mapped to a key gets the matching KEY_DOWN or KEY_UP trigger.
        /// </summary>
        private void CheckKey()
        {
            foreach (var key in keyDownDic_.Keys)
            {
                if (Input.GetKeyDown(key))
                {
                    foreach (IW_GimmickBase gimmick in keyDownDic_[key])
                    {
                        if (gimmick != null)
                        {
                            ExecuteTrigger(gimmick, IW_GimmickTriggerType.GIMMICK_TRIGGER_TYPE_KEY_DOWN);
                        }
                    }
                }
            }
            foreach (var key in keyupDic_.Keys)
            {
                if (Input.GetKeyUp(key))
                {
                    foreach (IW_GimmickBase gimmick in keyupDic_[key])
                    {
                        if (gimmick != null)
                        {
                            ExecuteTrigger(gimmick, IW_GimmickTriggerType.GIMMICK_TRIGGER_TYPE_KEY_UP);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Snapshots the game unix time, Unity's Time.time and IWTime.CurrentTime as the schedule
        /// base. Each trigger's BasisTime becomes 0 and its RegistTime -1, so the next
        /// CheckSchedule takes the first-pass branch for every trigger.
        /// </summary>
        public void RegistScheduleBaseTime()
        {
            registedUnixTime_ = GameTimeManager.Instance.GetGameUnixTime();
            registedTimeTime_ = Time.time;
            registedCurrentTime_ = IWTime.CurrentTime;
            foreach (var trigger in scheduleTriggers_)
            {
                if (trigger == null) continue;
                trigger.BasisTime = 0;
                trigger.SetRegistTime(-1);
            }
        }
        /// <summary>
        /// Returns how far aimTime lies ahead of the current position within a loop of maxTime.
        /// Example: current time 250 and maxTime 100 give roopCount 2 and a loop position of 50, so
        /// aimTime 80 yields 30 and aimTime 20 yields -30.
        /// </summary>
        private static float CalcAimTime(float aimTime, float maxTime)
        {
            double currentTime = IWTime.CurrentTime;
            int roopCount = (int)(currentTime / maxTime);
            double currentAimTime = currentTime - (double)roopCount * maxTime;

            return (float)(aimTime - currentAimTime);
        }
        /// <summary>
        /// Fires schedule elements as the looping schedule position moves. The shared clock is
        /// reconstructed as the registered IWTime plus the Time.time elapsed since registration,
        /// instead of being read again each frame: registered at 1000.0 with Time.time advanced by
        /// 2.5 gives cur 1002.5.
        /// </summary>
        private void CheckSchedule()
        {
            if (registedCurrentTime_ == 0) return;
            float diff = Time.time - registedTimeTime_;

            double cur = registedCurrentTime_ + diff;

            foreach (var trigger in scheduleTriggers_)
            {
                if (trigger == null) continue;

                if (!trigger.isActiveAndEnabled) continue;

                // A loop length of zero or an empty element list gives no position to compare
                // against, so the trigger is skipped.
                if (trigger.GetMaxTime() == 0) continue;

                if (trigger.elements_.Count == 0) continue;

                if (!trigger.IsReady) continue;


                // サーバー同期用にカレント時間で実行確認
                float current = (float)trigger.GetCurrentFreq(cur, trigger.BasisTime, trigger.GetMaxTime());
                // Before the schedule's start date there is no position in the loop: nothing fires.
                if (current < 0) continue;
                // RegistTime holds the loop position saved at the end of the previous call; -1
                // marks a first pass that has no previous position.
                float registTime = trigger.RegistTime;
                bool firstFrame = trigger.IsUseFirstFrame();
                // SkipTime is NaN when no skip is pending; IsNaN is needed because NaN never
                // compares equal to itself. A pending skip becomes the new BasisTime, the position
                // is recomputed from it, and the first-pass catch-up is forced. The skip is
                // consumed by resetting it to NaN, and UseSkip is set.
                if (!float.IsNaN(trigger.SkipTime))
                {
                    registTime = -1;
                    firstFrame = true;
                    trigger.BasisTime = trigger.SkipTime;
                    current = (float)trigger.GetCurrentFreq(cur, trigger.BasisTime, trigger.GetMaxTime());
                    trigger.SkipTime = float.NaN;
                    trigger.UseSkip = true;
                }

                // First pass: with firstFrame set, the element whose window contains the current
                // position fires once; without it nothing fires, and only the position is
                // recorded.
                if (registTime < 0)
                {
                    if (firstFrame)
                    {
                        float fireTiming = -1;
                        // Finds the timing of the element whose window contains current, relying
                        // on elements_ being sorted by ascending timing_. Before the first
                        // element, the window belongs to the last element of the previous loop.
                        // With timings 0, 10 and 30, current 15 picks 10 and current 35 picks 30;
                        // with timings 5 and 10, current 2 picks 10.
                        if (current < trigger.elements_[0].GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_)
                        {
                            fireTiming = trigger.elements_[trigger.elements_.Count-1].GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_;
                        } else
                        if (trigger.elements_[trigger.elements_.Count-1].GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_ <= current)
                        {
                            fireTiming = trigger.elements_[trigger.elements_.Count-1].GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_;
                        }
                        else
                        {
                            for (int i = 0; i < trigger.elements_.Count - 1; ++i)
                            {
                                if (trigger.elements_[i].GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_ <= current && current < trigger.elements_[i + 1].GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_)
                                {
                                    fireTiming = trigger.elements_[i].GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_;
                                    break;
                                }
                            }
                        }

                        // fireTiming stays -1 when no window matched, for example when elements
                        // are not in ascending order, and then nothing fires.
                        if (fireTiming >= 0)
                        {
                            // Every element whose timing equals fireTiming fires, so elements
                            // sharing a timing all run, and ExecSection ends at the last of them.
                            for (int i = 0; i < trigger.elements_.Count; ++i)
                            {
                                GameObject ele = trigger.elements_[i];
                                if (fireTiming == ele.GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_)
                                {
                                    IW_GimmickTriggerCluster ig;
                                    // The element's gimmickTrigger_ must exist and carry an
                                    // IW_GimmickTriggerCluster, and a gimmick base must be found
                                    // above it; otherwise the element is skipped.
                                    if (trigger.elements_[i].GetComponent<IW_GimmickTrigger_ScheduleElement>().gimmickTrigger_ != null)
                                        if (trigger.elements_[i].GetComponent<IW_GimmickTrigger_ScheduleElement>().gimmickTrigger_.TryGetComponent<IW_GimmickTriggerCluster>(out ig))
                                        {
                                            GameObject gimmickObj = IW_GimmickTriggerCluster.FindGimmickBaseAttached(trigger.elements_[i].GetComponent<IW_GimmickTrigger_ScheduleElement>().gimmickTrigger_.transform);
                                            if (gimmickObj != null)
                                            {
                                                IW_GimmickBase gimmickObjBase = gimmickObj.GetComponent<IW_GimmickBase>();
                                                // Passes the time elapsed since fireTiming as the
                                                // video start offset, so a player joining
                                                // mid-section is in step with the schedule. With
                                                // current 15 and fireTiming 10 it is 5. On wrap,
                                                // with current 2, fireTiming 10 and a loop of 40, it
                                                // is 2 + 40 - 10 = 32.
                                                InitiaiActionManipulate(ig, current >= fireTiming ? current - fireTiming : (float)(current + trigger.GetMaxTime() - fireTiming));
                                                // The cast type is forced to GIMMICK_CAST_TYPE_SELF
                                                // only for this ExecuteTrigger call and then
                                                // restored, so the gimmick's own setting is
                                                // unchanged afterwards.
                                                IW_CastType bak = gimmickObjBase.CastType;
                                                gimmickObjBase.SetCastType(IW_CastType.GIMMICK_CAST_TYPE_SELF);
                                                ExecuteTrigger(gimmickObj.GetComponent<IW_GimmickBase>(), ig);
                                                gimmickObjBase.SetCastType(bak);
                                                // Records the element fired by the catch-up so that
                                                // the normal pass does not fire it a second time
                                                // when its timing is next crossed.
                                                trigger.ExecSection = i;
                                            }
                                        }
                                }
                            }
                        }
                    }
                } else
                {
                    // Normal pass: fires elements whose timing was crossed between the previous
                    // frame and this frame. The second condition handles wrap-around, where
                    // current dropped below registTime because a new cycle started: the elements
                    // from registTime to the loop's end and those before current are crossed.
                    for (int skip = 0; skip < trigger.elements_.Count; ++skip)
                    {
                        GameObject element = trigger.elements_[skip];
                        // Wrap example: with registTime 38, current 3 and elements at 0, 20 and
                        // 39, the elements at 39 and 0 fire and the one at 20 does not.
                        if ((registTime <= element.GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_ && element.GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_ < current) ||
                            (registTime > current && (registTime <= element.GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_ || element.GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_ < current)))
                        {
                            // ExecSection is read and cleared at the first crossed element, so it
                            // can suppress only one firing: if that first crossed element is the
                            // one the catch-up already ran, it is skipped; otherwise the
                            // suppression is simply dropped.
                            int skipFire = trigger.ExecSection;
                            trigger.ExecSection = -1;
                            if (skipFire != skip)
                            if (trigger.elements_[skip].GetComponent<IW_GimmickTrigger_ScheduleElement>().gimmickTrigger_ != null)
                            {
                                GameObject gimmickObj = IW_GimmickTriggerCluster.FindGimmickBaseAttached(trigger.elements_[skip].GetComponent<IW_GimmickTrigger_ScheduleElement>().gimmickTrigger_.transform);
                                if (gimmickObj != null)
                                {
                                    IW_GimmickBase gimmickObjBase = gimmickObj.GetComponent<IW_GimmickBase>();
                                    // Resets the video start offset to 0, because the catch-up
                                    // path may have left a mid-section offset on the same actions
                                    // and a timing crossed in normal play starts from the
                                    // beginning.
                                    SecondActionManipulate(trigger.elements_[skip].GetComponent<IW_GimmickTrigger_ScheduleElement>().gimmickTrigger_.GetComponent<IW_GimmickTriggerCluster>());
                                    IW_CastType bak = gimmickObjBase.CastType;
                                    gimmickObjBase.SetCastType(IW_CastType.GIMMICK_CAST_TYPE_SELF);
                                    ExecuteTrigger(gimmickObj.GetComponent<IW_GimmickBase>(), trigger.elements_[skip].GetComponent<IW_GimmickTrigger_ScheduleElement>().gimmickTrigger_.GetComponent<IW_GimmickTriggerCluster>());
                                    gimmickObjBase.SetCastType(bak);
                                    // Clears the flag set when a skip was applied, once an element
                                    // has fired in the normal pass.
                                    trigger.UseSkip = false;
                                }
                            }
                        }
                    }

                }
                // Saving current on both branches moves a trigger from the first pass to the
                // normal pass on the next call. A trigger skipped earlier because current was
                // negative keeps RegistTime -1 until the schedule starts.
                trigger.SetRegistTime(current);
            }
        }

        /// <summary>
        /// Only actions of type VIDEO_PLAYER_CONTROL are touched, receiving diffSec as StartTime;
        /// the cast relies on GetActionType matching the concrete class. Other action types are
        /// left as they are.
        /// </summary>
        private void InitiaiActionManipulate(IW_GimmickTriggerCluster trg, float diffSec)
        {
            foreach (GameObject actGmkObj in trg.GetActionList())
            {
                IW_GimmickActionCluster act;
                if (actGmkObj.TryGetComponent<IW_GimmickActionCluster>(out act))
                {
                    IW_GimmickActionType type = act.GetActionType();
                    if (type == IW_GimmickActionType.GIMMICK_ACTION_TYPE_VIDEO_PLAYER_CONTROL)
                    {
                        IW_GimmickAction_VideoPlayerControl vid = (IW_GimmickAction_VideoPlayerControl)act;
                        vid.StartTime = diffSec;
                    }
                }
            }
        }
        private void SecondActionManipulate(IW_GimmickTriggerCluster trg)
        {
            foreach (GameObject actGmkObj in trg.GetActionList())
            {
                IW_GimmickActionCluster act;
                if (actGmkObj.TryGetComponent<IW_GimmickActionCluster>(out act))
                {
                    IW_GimmickActionType type = act.GetActionType();
                    if (type == IW_GimmickActionType.GIMMICK_ACTION_TYPE_VIDEO_PLAYER_CONTROL)
                    {
                        IW_GimmickAction_VideoPlayerControl vid = (IW_GimmickAction_VideoPlayerControl)act;
                        vid.StartTime = 0f;
                    }
                }
            }
        }

        /// <summary>
        /// Polling returns the indices of values that changed since the last poll; for each index,
        /// the actions found by SearchActions run on the gimmick above the trigger, with the cast
        /// type forced to SELF for the whole batch and then restored.
        /// </summary>
        private void CheckValue()
        {
            foreach (var trigger in valueTriggers_)
            {
                if (trigger == null) continue;
                if (!trigger.isActiveAndEnabled) continue;
                List<int> changed = trigger.Polling();
                if (changed.Count > 0)
                {
                    GameObject gimmickObj = IW_GimmickTriggerCluster.FindGimmickBaseAttached(trigger.gameObject.transform);
                    IW_GimmickBase gimmickObjBase;
                    if (gimmickObj != null)
                    if (gimmickObj.TryGetComponent<IW_GimmickBase>(out gimmickObjBase))
                    {
                        IW_CastType bak = gimmickObjBase.CastType;
                        gimmickObjBase.SetCastType(IW_CastType.GIMMICK_CAST_TYPE_SELF);
                        foreach (int i in changed)
                        {
                            List<IW_GimmickActionCluster> acts = trigger.SearchActions(i);
                            ExecuteTrigger(gimmickObj.GetComponent<IW_GimmickBase>(), acts.ToArray());
                        }
                        gimmickObjBase.SetCastType(bak);
                    }
                }
            }
        }

        /// <summary>
        /// The bool test on a UnityEngine.Object is false for both null and destroyed objects. The
        /// offset selects the action type, unknown offsets map to NOT_SPECIFIED and are ignored,
        /// and the data is passed on whole.
        /// </summary>
        public void RecieveSynchronize(IW_GimmickSynchronize sync, ushort offset, byte[] data)
        {
            if (sync)
            {
                IW_GimmickActionType actType = sync.GetTypeByOffset(offset);
                if (actType != IW_GimmickActionType.GIMMICK_ACTION_TYPE_NOT_SPECIFIED)
                {
                    SynchronizeAction(sync, actType, data);
                }
            }
        }

        /// <summary>
        /// The init buffer holds every action type's data at its own offset. Example: with offset 8
        /// and each size 12, a 16-byte buffer is too short (16 &lt; 20) and logs a warning, while a
        /// 24-byte buffer passes bytes 8 to 23; the slice runs to the end of the buffer, not only
        /// eachSize bytes.
        /// </summary>
        public void RecieveSynchronizeInitData(IW_GimmickSynchronize sync, byte[] data)
        {
            if (sync)
            {
                foreach (var acttype in sync.ActionTypes)
                {
                    ushort offset = sync.GetOffset(acttype);
                    if (data.Length < offset + sync.GetEachSize(acttype))
                    {
                        IWLog.Warning("RecieveSynchronize error: " + sync.gameObject + " dataLength: " + data.Length);
                    }
                    else
                    {
                        SynchronizeAction(sync, acttype, data.Skip(offset).ToArray());
                    }
                }
            }
        }


        /// <summary>
        /// IsSet is raised before the switch, so it is set even for types whose case is empty or
        /// that reach the default branch.
        /// </summary>
        private void SynchronizeAction(IW_GimmickSynchronize sync, IW_GimmickActionType type, byte[] data)
        {
            sync.IsSet = true;
            switch (type)
            {
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_MOVE_AVATAR_VELOCITY_LERP:
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_COLOR_LERP:
                    RecieveColorData(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_DESTROY:
                    ReceiveDestroyObject(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_POS_LERP:
                    RecievePosData(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ADD_POS:
                    ReceiveAddPosData(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ADD_ROTATION:
                    ReceiveAddRotationData(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ROTATE:
                    RecieveRotate(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SLIDE:
                    RecieveSlideData(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SOUND:
                    ReceiveSyncSoundData(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ON_TIMER:
                    RecieveOnTimerAction(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_FEATURE_AVATAR:
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_EXTERNAL_LINK:
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_MOVE_AVATAR_LINK:
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_MODEL_TRANSFORM:
                    ReceiveTransform(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_OBJECT_ACTIVE:
                    ReceiveSetActive(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_VIDEO_PLAYER_CONTROL:
                    RecievVideoData(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ANIMATOR_SPEED:
                    RecieveAnimatorSpeed(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ANIMATOR_INT:
                    ReceiveAnimatorParamInt(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ANIMATOR_FLOAT:
                    ReceiveAnimatorParamFloat(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ANIMATOR_BOOL:
                    ReceiveAnimatorParamBool(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ANIMATOR_TRIGGER:
                    ReceiveAnimatorParamTrigger(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SYNC_HOLDER:
                    RecieveSyncHolderInfo(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_POS_FOLLOW:
                    break;
                // These two cases compare against SERVER_ADD_BYTE and the value after it cast to
                // the action type, so transform and transform-velocity data sent under those
                // values reach their handlers.
                case (IW_GimmickActionType)SERVER_ADD_BYTE:
                    RecieveTransform(sync, data);
                    break;
                case (IW_GimmickActionType)(SERVER_ADD_BYTE+1):
                    RecieveTransformVelocity(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_PARTICLE_PLAY:
                    ReceiveSetParticlePlay(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_COMPONENT_ACTIVE:
                    ReceiveComponentActive(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_RIGIDBODY_VELOCITY:
                    ReceiveVelocityData(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_RIGIDBODY_FORCE:
                    ReceiveForceData(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SET_TEXT:
                    ReceiveSetText(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SET_MAT:
                    ReceiveSetMatData(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ROTATE_AVATAR_VELOCITY_LERP:
                    ReceiveAngularVelocityData(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SET_LIGHT:
                    ReceiveSetLight(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_PLAY_TIMELINE:
                    RecieveTimeline(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SYNC_SOUND_TO_DATA_ONLY_RECV:
                    SyncSoundToDataOnlyRecv(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_POST_PROCESS:
                    RecievePostProcess(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SWITCH_CAMERA:
                    // ツインカメラの状態切り替え
                    RecieveSwitchCamera(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_TARGET_TEX_CAMERA:
                    // target texture をセットしてるカメラのアクティブ切り替え
                    RecieveTargetTextureCameraActive(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_PICKUP_CHAT_INFO:
                    // プレゼントに入ってるメッセージ情報でチャット発動
                    RecievePickupChatInfo(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SET_URL:
                    // 外部URLをセットする
                    ReceiveSetURL(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SELFIE_CAMERA:
                    // スマホカメラをON/OFFする
                    SelfieCameraReceive(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_TOUCH_PLAYER:
                    // 回転テーブル
                    RecieveTouchPlayer(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_AMBIENT_LIGHT:
                    // 環境光用アンビエントライト
                    RecieveAmbientLight(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_DIRECTIONAL_LIGHT:
                    // 環境光用ディレクショナルライト
                    RecieveDirectionalLight(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_PRESENT_OPEN:
                    // プレゼント産出 プレゼントオープンのみ
                    RecievePresentOpen(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ON_SCHEDULE_OFFSET:
                    RecieveScheduleOffset(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_RENDERER_VISIBILITY:
                    RecieveRendererVisibility(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_PDF_DISPLAY:
                    RecievePDFDisplay(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_VALUE_STORE:
                    RecieveValueStore(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_FADE_COLOR:
                    RecieveFadeColor(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SET_TEXTURE_INDEX:
                    RecieveTextureIndex(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_FLAG_STORE:
                    RecieveFlagStore(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_WEB_VIEW_DISPLAY:
                    RecieveWebViewDisplay(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SET_COMMENT_MODE:
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_WEB_VIDEO_PLAYER:
                    RecieveWebVideoPlayer(sync, data);
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_LIVE_VIDEO_PLAYER:
                    RecieveLiveVideoPlayer(sync, data);                    
                    break;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_OBJECT_BUNDLE_ACTIVATE:
                    ReceiveActivateObjectBundle(sync, data);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Sends with a priority factor of 0; bBroadcast is forwarded unchanged to
        /// NearcastSynchronize.
        /// </summary>
        private void SendSynchronize(IW_GimmickSynchronize sync, IW_GimmickActionType type, byte[] data, bool bBroadcast = false)
        {
            NearcastSynchronize(sync, type, 0f, data, bBroadcast);
        }
        /// <summary>
        /// The priority factor decides whether anything is sent: SendRequest can refuse and also
        /// supplies pf by ref, and a null send buffer cancels the send as well.
        /// </summary>
        private void SendSynchronizewithPF(IW_GimmickSynchronize sync, IW_GimmickActionType type, IWPriorityFactor priorityFactor, bool bBroadcast = false)
        {
            ushort offset = sync.GetOffset(type);
            float pf = 0f;
            if (!priorityFactor.SendRequest(offset, ref pf)) return;
            byte[] data = priorityFactor.GetSendBuffer(offset);
            if (data == null) return;
            NearcastSynchronize(sync, type, pf, data, bBroadcast);
        }
        /// <summary>
        /// Returns true for every type, so NearcastSynchronize takes the position-carrying
        /// EntityNearcastPosition path.
        /// </summary>
        private bool NeedNearcastPosition(IW_GimmickActionType type)
        {
            switch (type)
            {
                default:
                    return true;
            }
        }

        void NearcastSynchronize(IW_GimmickSynchronize sync, IW_GimmickActionType type, float pf, byte[] data, bool broadcast = false)
        {
            // Sending requires a live sync component with EntityID above 0; otherwise only a
            // warning is logged and the data is not sent.
            if ((sync) && ((sync.EntityID) >0))
            {
                if (NeedNearcastPosition(type))
                {
                    IWClient.Instance.EntityNearcastPosition(sync.EntityID, sync.transform, sync.GetOffset(type), pf, data, broadcast);
                }
                else
                {
                    IWClient.Instance.EntityNearcast(sync.EntityID, sync.GetOffset(type), pf, data, broadcast);
                }
            }
            else
            {
                IWLog.Warning("IW_GimmickSynchronize EntityID not set: " + sync.gameObject);
            }
        }
        /// <summary>
        /// Sends creation data for an entity at offset 0 with priority 0 and broadcast enabled; an
        /// entityId of 0 only logs a warning.
        /// </summary>
        void SendCreateObjectData(ulong entityId, byte[] data)
        {
            if ((entityId) > 0)
            {
                IWClient.Instance.EntityNearcast(entityId, 0, 0f, data, true);
            }
            else
            {
                IWLog.Warning("IW_GimmickSynchronize EntityID not set: " + entityId);
            }
        }

    }
}
