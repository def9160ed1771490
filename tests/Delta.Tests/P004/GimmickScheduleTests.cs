using System;
using Delta.VtClient.Gimmick;
using IwSdk.Common.Constant;
using IwSdk.Component;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Trigger;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>
    /// A world's schedule run by the bridge on the shared clock: before its start date nothing fires, once
    /// started the section it is in fires once.
    /// </summary>
    [Collection("Engine")]
    public class GimmickScheduleTests : IDisposable
    {
        readonly IW_WorldBuffer.FileSystemSchemeDelegate scheme = IW_WorldBuffer.localFileSystemScheme;

        public GimmickScheduleTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            ClientTest.PutBackWorldStatics(scheme);
        }

        /// <summary>A late or repeated server time (a pong) leaves the shared clock running on, not turned back.</summary>
        [Fact]
        public void RepeatedServerTime_DoesNotTurnTheClockBack()
        {
            IWTime.UpdateServerTime(IWTime.ServerTime + 1000);
            System.Threading.Thread.Sleep(300);
            double before = IWTime.CurrentTime;
            IWTime.UpdateServerTime(IWTime.ServerTime);
            Assert.True(IWTime.CurrentTime >= before);
        }

        [Fact]
        public void ScheduleBeforeItsStart_FiresNothing_ThenItsFirstSectionOnce()
        {
            var bridge = new GameObject("IW_Bridge").AddComponent<IW_BridgeGimmick>();
            EngineLoop.Tick();

            var gimmick = new GameObject("lamp gimmick").AddComponent<IW_GimmickBase>();
            gimmick.SetCastType(IW_CastType.Broadcast);
            var lamp = gimmick.gameObject.AddComponent<MeshRenderer>();
            lamp.sharedMaterial = new Material(Shader.Find("Standard")) { color = Color.white };
            var schedule = new GameObject("schedule").AddComponent<IW_GimmickTrigger_OnSchedule>();
            schedule.transform.SetParent(gimmick.transform, false);
            foreach (var (timing, colour) in new[] { (0L, Color.red), (50L, Color.blue) })
            {
                var element = schedule.MakeNewElement();
                element.transform.SetParent(schedule.transform, false);
                element.GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_ = timing;
                var action = new GameObject("colour").AddComponent<IW_GimmickAction_SetColor>();
                action.transform.SetParent(element.GetComponent<IW_GimmickTrigger_ScheduleElement>().gimmickTrigger_.transform, false);
                action.color = colour;
                schedule.AddNewScheduleElement(element);
            }
            schedule.SetMaxTime(100);

            // the shared clock is at T; the schedule starts two seconds later
            IWTime.UpdateServerTime(IWTime.ServerTime + 1000);
            long start = (long)Math.Ceiling(IWTime.CurrentTime) + 2;
            JsonUtility.FromJsonOverwrite("{\"epochTime_\":" + start + ",\"execFirstFrame_\":true}", schedule);
            schedule.IsReady = true;
            bridge.scheduleTriggers_.Add(schedule);
            bridge.RegistScheduleBaseTime();

            EngineLoop.Tick(60);
            Assert.Equal(Color.white, lamp.sharedMaterial.color);

            EngineLoop.Tick(120);
            Assert.Equal(Color.red, lamp.sharedMaterial.color);
            lamp.sharedMaterial.color = Color.white;
            EngineLoop.Tick(60);
            Assert.Equal(Color.white, lamp.sharedMaterial.color);
        }

        /// <summary>
        /// A late joiner whose position in the loop is before the first element is in the last element's span, carried
        /// over from the previous loop: its video starts at the time elapsed since that element.
        /// </summary>
        [Fact]
        public void LateJoinerBeforeTheFirstElement_StartsTheLastElementsVideoAtTheTimeSinceIt()
        {
            var bridge = new GameObject("IW_Bridge").AddComponent<IW_BridgeGimmick>();
            EngineLoop.Tick();

            var gimmick = new GameObject("screen gimmick").AddComponent<IW_GimmickBase>();
            var schedule = new GameObject("schedule").AddComponent<IW_GimmickTrigger_OnSchedule>();
            schedule.transform.SetParent(gimmick.transform, false);
            IW_GimmickAction_VideoPlayerControl video = null;
            foreach (long timing in new[] { 10L, 50L })
            {
                var element = schedule.MakeNewElement();
                element.transform.SetParent(schedule.transform, false);
                element.GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_ = timing;
                video = new GameObject("video").AddComponent<IW_GimmickAction_VideoPlayerControl>();
                video.transform.SetParent(element.GetComponent<IW_GimmickTrigger_ScheduleElement>().gimmickTrigger_.transform, false);
                schedule.AddNewScheduleElement(element);
            }
            schedule.SetMaxTime(100);

            // the schedule started 103 s ago: the loop is at about 3 s, 53 s after the last element (50) of the previous loop
            IWTime.UpdateServerTime(IWTime.ServerTime + 1000);
            long start = (long)Math.Floor(IWTime.CurrentTime) - 103;
            JsonUtility.FromJsonOverwrite("{\"epochTime_\":" + start + ",\"execFirstFrame_\":true}", schedule);
            schedule.IsReady = true;
            bridge.scheduleTriggers_.Add(schedule);
            bridge.RegistScheduleBaseTime();

            EngineLoop.Tick(2);
            Assert.InRange(video.StartTime, 53.0, 56.0);
        }
    }
}
