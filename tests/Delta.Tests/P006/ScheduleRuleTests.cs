/*
 * Checks the schedule trigger's rules on a schedule 100 long, built in the constructor. It covers
 * which section a time falls in, sorting by timing, the loop position from epoch and basis, the
 * callbacks fired as the registered time advances, and the cleanup done by Reset. Element makes an
 * element with MakeNewElement, sets its timing and registers it, so a test can add elements in any
 * order and then call SortElement when order matters.
 */
using System.Collections.Generic;
using IwSdk.Component.Gimmick.Trigger;
using UnityEngine;
using Xunit;

namespace Delta.Tests.P006
{
    [Collection("Engine")]
    public class ScheduleRuleTests : GimmickScene
    {
        readonly IW_GimmickTrigger_OnSchedule schedule;

        public ScheduleRuleTests()
        {
            schedule = Child(NewGimmick(), "schedule").AddComponent<IW_GimmickTrigger_OnSchedule>();
            // Every case below assumes this maximum, so times of 100 or more, or negative times,
            // fall outside the schedule.
            schedule.SetMaxTime(100);
        }

        GameObject Element(long timing)
        {
            var element = schedule.MakeNewElement();
            element.GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_ = timing;
            schedule.AddNewScheduleElement(element);
            return element;
        }

        [Theory]
        [InlineData(5f, 0, 5f)]       // the first section starts at 0, before its element's 20
        [InlineData(20f, 0, 20f)]
        [InlineData(50f, 1, 0f)]
        [InlineData(99f, 1, 49f)]     // the last section runs to the schedule's end
        [InlineData(100f, -1, -1f)]
        [InlineData(-1f, -1, -1f)]
        public void Section_OfATime(float time, int section, float inSection)
        {
            // These are added out of order. After SortElement, section 0 holds element 20 and
            // section 1 starts at 50, so 99 gives 99 - 50 = 49.
            Element(50);
            Element(20);
            schedule.SortElement();
            // Out of range, both the returned time and the section are -1.
            Assert.Equal(inSection, schedule.CheckTimeInSection(time, out var got));
            Assert.Equal(section, got);
        }

        [Fact]
        public void Sort_OrdersByTiming_AndAMissingEntryStartsAtMinusOne()
        {
            var late = Element(70);
            var early = Element(10);
            var mid = Element(40);
            schedule.SortElement();
            Assert.Equal(new[] { early, mid, late }, schedule.elements_);

            // An object without an element component and a null are appended after the three
            // sorted entries, at indices 3 and 4. CheckStartElementTime returns -1 for them, for
            // index 5 past the end, and for -1.
            schedule.AddNewScheduleElement(new GameObject("no element"));
            schedule.AddNewScheduleElement(null);
            Assert.Equal(10, schedule.CheckStartElementTime(0));
            Assert.Equal(-1, schedule.CheckStartElementTime(3));
            Assert.Equal(-1, schedule.CheckStartElementTime(4));
            Assert.Equal(-1, schedule.CheckStartElementTime(5));
            Assert.Equal(-1, schedule.CheckStartElementTime(-1));
        }

        [Theory]
        [InlineData(0L, 250.0, 0.0, 100.0, 50.0)]
        [InlineData(0L, 250.0, 30.0, 100.0, 80.0)]     // the basis moves the position
        [InlineData(0L, 250.0, 0.0, 0.0, -1.0)]        // no length: no position
        [InlineData(1000L, 999.0, 0.0, 100.0, -1.0)]   // before the epoch
        [InlineData(1000L, 1130.0, 0.0, 100.0, 30.0)]  // counted from the epoch
        public void Position_InTheLoop(long epoch, double now, double basis, double max, double expected)
        {
            // epochTime_ is set through the serializer. With epoch 1000 and now 1130 the position
            // is 130 mod 100 = 30, and with a basis of 30 the position 250 gives 80.
            JsonUtility.FromJsonOverwrite("{\"epochTime_\":" + epoch + "}", schedule);
            Assert.Equal(expected, schedule.GetCurrentFreq(now, basis, max), 4);
        }

        [Fact]
        public void Callbacks_FireOnWrapAround_AndANullOneDoesNotStopTheRest()
        {
            // These make two sections, 0–49 and 50–99, and callback times are positions within a
            // section, so 53 means section 1 at 3.
            Element(0);
            Element(50);
            var calls = new List<string>();
            // The null callback at 1 is expected to be skipped without stopping the one at 2.
            schedule.AddCallBack(1, null);
            schedule.AddCallBack(2, () => calls.Add("2"));
            schedule.AddCallBack(40, () => calls.Add("40"));

            schedule.SetRegistTime(1);                 // the first call only takes the position
            Assert.Empty(calls);
            schedule.SetRegistTime(30);                // crosses 1 (null) and 2
            Assert.Equal(new[] { "2" }, calls);
            schedule.SetRegistTime(53);                // next section at 3: wraps, fires 40 (after 30) and what lies below 3
            // The assertion also fixes the order: in the wrapped call, 2 fires before 40.
            Assert.Equal(new[] { "2", "2", "40" }, calls);
            schedule.SetRegistTime(-1);                // out of the schedule: -1, nothing fires
            // The test expects this move from -1 to 45 in section 1 to fire nothing, even though
            // 40 lies between the earlier 3 and 45.
            schedule.SetRegistTime(95);
            Assert.Equal(new[] { "2", "2", "40" }, calls);
        }

        [Fact]
        public void Reset_DestroysItsOwnElementChildren_AndClearsTheList()
        {
            var own = Element(10);
            // Only this element is moved under the schedule. The other element and the plain child
            // are not element children of it.
            own.transform.SetParent(schedule.transform, false);
            var other = Element(20);
            var plainChild = Child(schedule, "plain");

            // This calls the component's Reset method by name.
            schedule.SendMessage("Reset");

            // Unity's overloaded == reports a destroyed object as null.
            Assert.True(own == null);
            Assert.False(other == null);
            Assert.False(plainChild == null);
            Assert.Empty(schedule.elements_);
        }
    }
}
