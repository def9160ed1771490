/*
 * Exercises gimmick triggers in built scenes. Interaction triggers find their gimmick and their
 * actions, and collider triggers keep their layer and late-judge settings and warn on Reset. The
 * timer ticks only on the holder unless the gimmick is local. The schedule sorts its sections and
 * fires callbacks, the value trigger turns watcher results into action lists, and housing markers
 * share one base type. Tests set the static server-time, timer and holder hooks through closures
 * over locals, and GimmickScene clears them afterwards.
 */
using System;
using System.Collections.Generic;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Trigger;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using IwSdk.Component.Gimmick.World.Housing;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P006
{
    [Collection("Engine")]
    public class TriggerJobTests : GimmickScene
    {
        [Fact]
        public void InteractionTriggers_BelongToTheirGimmick_AndHoldTheirActions()
        {
            var gimmick = NewGimmick();
            var kinds = new[]
            {
                typeof(IW_GimmickTrigger_OnAuto), typeof(IW_GimmickTrigger_OnInteract), typeof(IW_GimmickTrigger_OnPickUp),
                typeof(IW_GimmickTrigger_OnDropOff), typeof(IW_GimmickTrigger_OnGimmickEnable),
                typeof(IW_GimmickTrigger_OnKeyDown), typeof(IW_GimmickTrigger_OnKeyUp),
            };
            // The triggers sit under an intermediate object, so GetBelongGimmick has to find the
            // gimmick beyond the direct parent.
            var holder = Child(gimmick, "triggers");
            foreach (var kind in kinds)
            {
                var trigger = (IW_GimmickTriggerCluster)Child(holder.transform, kind.Name).AddComponent(kind);
                var action = AddAction(trigger, IW_GimmickActionType.SetActive);
                AddAction(trigger, IW_GimmickActionType.SET_TEXT);
                // A child without an action component is not counted, which is why the list holds
                // 2.
                Child(trigger, "not an action");

                Assert.Same(gimmick, trigger.GetBelongGimmick());
                Assert.Same(action, trigger.FindActionFirst(IW_GimmickActionType.SetActive));
                Assert.Equal(2, trigger.GetActionList().Count);
                // None of these kinds is late-judged by default.
                Assert.False(trigger.IsLateJudge());
            }
            var key = gimmick.GetComponentInChildren<IW_GimmickTrigger_OnKeyDown>();
            key.key_ = KeyCode.Space;
            // The key set on the trigger reads as pressed through Input once it is held.
            StandInInput.SetKey(KeyCode.Space, true);
            Assert.True(Input.GetKeyDown(key.key_));
        }

        [Fact]
        public void ColliderTriggers_KeepLayerAndLateJudge_AndEnterWarnsWithoutRigidbody()
        {
            // Naming layer 8 lets GetMask and NameToLayer resolve it. UI and Water are built-in
            // layer names.
            StandInLayers.SetLayerName(8, "Delta_Player");
            var gimmick = NewGimmick();
            var enter = Serialized(Child(gimmick, "enter").AddComponent<IW_GimmickTrigger_OnEnterCollider>(), "{\"lateJudge_\":true}");
            enter.targetLayer_ = LayerMask.GetMask("Delta_Player", "UI");
            var exit = Child(gimmick, "exit").AddComponent<IW_GimmickTrigger_OnExitCollider>();
            var avatarIn = Serialized(Child(gimmick, "avatar in").AddComponent<IW_GimmickTrigger_OnColliderEnterAvatar>(), "{\"lateJudge_\":true}");
            var avatarOut = Child(gimmick, "avatar out").AddComponent<IW_GimmickTrigger_OnExitColliderAvatar>();

            Assert.True(enter.IsLateJudge());
            Assert.False(exit.IsLateJudge());
            Assert.True(avatarIn.IsLateJudge());
            Assert.False(avatarOut.IsLateJudge());
            // The test masks the layer's bit: it is set for Delta_Player and clear for Water.
            Assert.NotEqual(0, enter.targetLayer_ & (1 << LayerMask.NameToLayer("Delta_Player")));
            Assert.Equal(0, enter.targetLayer_ & (1 << LayerMask.NameToLayer("Water")));

            // The enter trigger's Reset warns once, since the gimmick has no Rigidbody, and the
            // exit trigger's Reset adds no warning.
            enter.SendMessage("Reset");
            exit.SendMessage("Reset");
            Assert.Single(warnings);
            gimmick.gameObject.AddComponent<Rigidbody>();
            // Once the gimmick has a Rigidbody, the enter trigger's Reset no longer warns.
            enter.SendMessage("Reset");
            Assert.Single(warnings);
        }

        [Fact]
        public void Timer_TickedByTheHolder_CallsItsGimmickOnce_AndLateJoinerFastForwards()
        {
            // The closure reads `now`, so changing it later moves the server time.
            double now = 1000;
            IW_GimmickBase.SetServerTimeDelegate(() => now);
            var fired = new List<IW_GimmickTrigger_OnTimer>();
            IW_GimmickBase.SetOnTimerDelegate((g, t) => fired.Add(t));
            bool isHolder = false;
            IW_GimmickSynchronize.IsHolder = s => isHolder;

            var gimmick = NewGimmick(IW_CastType.Broadcast);
            var sync = gimmick.gameObject.AddComponent<IW_HolderSynchronize>();
            var timer = Child(gimmick, "timer").AddComponent<IW_GimmickTrigger_OnTimer>();
            timer.Interval = 1f;
            // With quarter-second frames, four ticks make 1.0, which is not past the interval of
            // 1, and the fifth makes 1.25, which is.
            EngineLoop.FrameTime = 0.25f;

            EngineLoop.Tick(8);
            Assert.Empty(fired);                       // not the holder: nothing ticks

            isHolder = true;
            EngineLoop.Tick(4);
            Assert.Empty(fired);                       // 1.0 is not past the interval
            EngineLoop.Tick(1);
            Assert.Equal(new[] { timer }, fired);
            EngineLoop.Tick(8);
            Assert.Single(fired);                      // no repeat

            // a late joiner got the start time 100 and becomes holder at 107.5
            var joiner = Child(NewGimmick(), "timer").AddComponent<IW_GimmickTrigger_OnTimer>();
            joiner.transform.parent.gameObject.AddComponent<IW_HolderSynchronize>();
            joiner.SetHoldrUpdate();
            joiner.Interval = 2f;
            joiner.SyncTimer = 100;
            now = 107.5;
            // When the holder info arrives, the counter becomes 107.5 - 100 = 7.5, and 7.5 mod the
            // interval of 2 is 1.5, which matches the assertion.
            joiner.transform.parent.GetComponent<IW_HolderSynchronize>().RecieveHolderInfo();
            Assert.Equal(1.5, joiner.Counter, 6);

            // resetting the timer keeps one OnTimer action
            timer.SendMessage("Reset");
            timer.SendMessage("Reset");
            // Two resets still leave exactly one OnTimer action.
            Assert.Single(timer.FindAction(IW_GimmickActionType.OnTimer));
        }

        [Fact]
        public void LocalTimer_TicksItselfWithoutHolding_AndRepeats()
        {
            // The server time stays at 50, so the local timer advances by frame time. The server
            // time only has to be present, as the second half shows.
            IW_GimmickBase.SetServerTimeDelegate(() => 50);
            int fired = 0;
            IW_GimmickBase.SetOnTimerDelegate((g, t) => fired++);
            IW_GimmickSynchronize.IsHolder = s => true;

            var gimmick = NewGimmick(IW_CastType.Local);
            var sync = gimmick.gameObject.AddComponent<IW_HolderSynchronize>();
            var timer = Child(gimmick, "timer").AddComponent<IW_GimmickTrigger_OnTimer>();
            timer.Interval = 0.5f;
            timer.Repeat = true;
            EngineLoop.FrameTime = 0.25f;

            // A Local cast gimmick does not need to try to hold.
            Assert.True(sync.NoNeedTryHold);
            EngineLoop.Tick(9);
            // The frames add up to 0.25, 0.5 and 0.75; only the third is past 0.5, so 9 frames
            // give 3 fires.
            Assert.Equal(3, fired);                    // every third frame: 0.75 > 0.5, then from 0 again

            IW_GimmickBase.SetServerTimeDelegate(null);
            EngineLoop.Tick(9);
            Assert.Equal(3, fired);                    // no server time: the timer waits
        }

        [Fact]
        public void Schedule_SortsItsSections_AndFiresCallbacksCrossed()
        {
            var schedule = Child(NewGimmick(), "schedule").AddComponent<IW_GimmickTrigger_OnSchedule>();
            schedule.SetMaxTime(100);
            // Added out of order, so the sort must put morning, noon and evening by timing.
            foreach (var (timing, mark) in new[] { (60L, "evening"), (0L, "morning"), (30L, "noon") })
            {
                var element = schedule.MakeNewElement();
                element.GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_ = timing;
                element.GetComponent<IW_GimmickTrigger_ScheduleElement>().mark_ = mark;
                // Each element's trigger gets one action, which is why GetAllActionObject counts
                // 3.
                AddAction(element.GetComponent<IW_GimmickTrigger_ScheduleElement>().gimmickTrigger_.transform, IW_GimmickActionType.SetActive);
                schedule.AddNewScheduleElement(element);
            }
            schedule.SortElement();
            Assert.Equal(new[] { "morning", "noon", "evening" }, schedule.GetElementTitles());
            Assert.Equal(3, schedule.GetAllActionObject().Count);

            var calls = new List<string>();
            schedule.AddCallBack(5, () => calls.Add("5"));
            schedule.AddCallBack(12, () => calls.Add("12"));
            // The first call only takes the position, noon at 2, and the second moves to 15.
            schedule.SetRegistTime(32);                // noon + 2
            schedule.SetRegistTime(45);                // noon + 15: crosses 5 and 12
            // 45 falls in section 1, which runs from 30 to 59, at 45 - 30 = 15.
            Assert.Equal(1, schedule.CurrentSection);
            Assert.Equal(15f, schedule.CurrentSectionTime);
            Assert.Equal(new[] { "5", "12" }, calls);
        }

        [Fact]
        public void ValueTrigger_PollsItsWatchers_AndFindsTheTargetedActions()
        {
            var gimmick = NewGimmick();
            var trigger = Child(gimmick, "value").AddComponent<IW_GimmickTrigger_OnValue>();
            var watcher = Child(trigger, "watch").AddComponent<IntWatcher>();
            watcher.Always = true;
            watcher.current = 7;
            // With 7, target 1 passes (7 >= 5 and 7 < 10) and target 2 fails (7 is not 3).
            watcher.checks = new[]
            {
                IntWatcher.Check(1, IW_ValueCheckBase.AndOr.And, (IW_ValueCheckBase.Compare.GreaterEqual, 5), (IW_ValueCheckBase.Compare.Lesser, 10)),
                IntWatcher.Check(2, IW_ValueCheckBase.AndOr.And, (IW_ValueCheckBase.Compare.Equal, 3)),
            };
            trigger.watchingValue_.Add(watcher);
            // A null watcher in the list must not break polling.
            trigger.watchingValue_.Add(null);
            IW_GimmickActionCluster target = null;
            foreach (var id in new[] { 1, 2 })
            {
                var element = Child(trigger, "element" + id).AddComponent<IW_GimmickTrigger_ValueElement>();
                element.id_ = id;
                element.mark_ = "mark" + id;
                // The action goes under the cluster that sits under the element, and SearchActions
                // is expected to reach it through the element's id.
                element.gimmickTrigger_ = Child(element, "cluster").AddComponent<IW_GimmickTriggerCluster>().gameObject;
                var action = AddAction(element.gimmickTrigger_.transform, IW_GimmickActionType.SET_TEXT);
                if (id == 1) target = action;
                trigger.targetAction_.Add(element.gameObject);
            }

            var ids = trigger.Polling();
            Assert.Equal(new[] { 1 }, ids);
            Assert.Equal(new[] { target }, trigger.SearchActions(ids[0]));
            Assert.Equal(new[] { "mark1" }, trigger.GetExecuteNames(1));
            Assert.Equal(2, trigger.GetAllActionObject().Count);

            watcher.Always = false;
            // With Always off, polling returns nothing even though 7 still matches target 1.
            Assert.Empty(trigger.Polling());
        }

        [Fact]
        public void HousingMarkers_NameTheKindOfEachPiece()
        {
            var room = new GameObject("room");
            var kinds = new[]
            {
                typeof(IW_HousingInterior_Carpet), typeof(IW_HousingInterior_Floor), typeof(IW_HousingInterior_Hang),
                typeof(IW_HousingInterior_Standard), typeof(IW_HousingInterior_Table), typeof(IW_HousingInterior_TableTop),
                typeof(IW_HousingInterior_Wall),
            };
            // The lamp gets no marker, so it must not appear in the result.
            foreach (var kind in kinds) Child(room.transform, kind.Name).AddComponent(kind);
            Child(room.transform, "lamp");

            // GetComponentsInChildren returns components in hierarchy order, so they come back in
            // the order they were added.
            var found = Array.ConvertAll(room.GetComponentsInChildren<IW_HousingInteriorBase>(), m => m.GetType());
            Assert.Equal(kinds, found);
        }
    }
}
