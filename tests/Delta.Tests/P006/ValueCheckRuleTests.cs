/*
 * Checks IW_ValueCheckBase's comparison rules through IntWatcher. It covers each Compare operator
 * on ints, which CompareData field is used for each value type, how And and Or combine conditions,
 * and how CheckValue walks execute entries, skipping some and adding each target once.
 */
using System.Collections.Generic;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using UnityEngine;
using Xunit;
using static IwSdk.Component.Gimmick.Trigger.ValueCheck.IW_ValueCheckBase;

namespace Delta.Tests.P006
{
    [Collection("Engine")]
    public class ValueCheckRuleTests : GimmickScene
    {
        readonly IntWatcher check;

        public ValueCheckRuleTests()
        {
            // xUnit builds the class anew for each test, so each test gets its own watcher.
            check = new GameObject("watch").AddComponent<IntWatcher>();
        }

        /// <summary>
        /// Flag tests value &amp; with: 6 &amp; 2 = 2 is nonzero, so true, while 4 &amp; 2 = 0 is
        /// false. NotFlag is the reverse. Always passes for any values, and None fails even when
        /// the values are equal.
        /// </summary>
        [Theory]
        [InlineData(Compare.Always, 0, 5, true)]
        [InlineData(Compare.None, 5, 5, false)]
        [InlineData(Compare.Equal, 5, 5, true)]
        [InlineData(Compare.Equal, 4, 5, false)]
        [InlineData(Compare.NotEqual, 4, 5, true)]
        [InlineData(Compare.Greater, 5, 5, false)]
        [InlineData(Compare.Greater, 6, 5, true)]
        [InlineData(Compare.GreaterEqual, 5, 5, true)]
        [InlineData(Compare.Lesser, 5, 5, false)]
        [InlineData(Compare.LesserEqual, 5, 5, true)]
        [InlineData(Compare.LesserEqual, 6, 5, false)]
        [InlineData(Compare.Flag, 6, 2, true)]
        [InlineData(Compare.Flag, 4, 2, false)]
        [InlineData(Compare.NotFlag, 4, 2, true)]
        [InlineData(Compare.NotFlag, 6, 2, false)]
        public void Compare_OfAnInt(Compare op, int value, int with, bool expected)
        {
            Assert.Equal(expected, check.CheckCompare(value, new CompareData { operate_ = op, compareInt_ = with }));
        }

        [Fact]
        public void Compare_UsesTheFieldOfTheValuesType_AndFlagsOnlyInts()
        {
            // The float is compared against compareFloat_, 2, not against compareInt_, 9.
            Assert.True(check.CheckCompare(2.5f, new CompareData { operate_ = Compare.Greater, compareFloat_ = 2f, compareInt_ = 9 }));
            Assert.True(check.CheckCompare(2.5, new CompareData { operate_ = Compare.Equal, compareDouble_ = 2.5 }));
            Assert.True(check.CheckCompare("b", new CompareData { operate_ = Compare.Lesser, compareString_ = "c" }));
            Assert.True(check.CheckCompare(7UL, new CompareData { operate_ = Compare.Equal, compareUlong_ = 7 }));
            // Flag on a float is false.
            Assert.False(check.CheckCompare(3f, new CompareData { operate_ = Compare.Flag, compareInt_ = 1 }));
            // FlagCheck returns the masked value: 6 & 3 = 2.
            Assert.Equal(2, new CompareData { compareInt_ = 3 }.FlagCheck(6));
        }

        [Fact]
        public void Condition_AndNeedsAll_OrNeedsOne_AndEmptyListsDiffer()
        {
            var and = IntWatcher.Check(1, AndOr.And, (Compare.Greater, 1), (Compare.Lesser, 3));
            var or = IntWatcher.Check(1, AndOr.Or, (Compare.Equal, 9), (Compare.Equal, 5));
            // With And, 2 is above 1 and below 3, but 5 fails "below 3". With Or, 5 meets "equals
            // 5", while 2 meets neither condition.
            Assert.True(check.CheckCondition(2, and));
            Assert.False(check.CheckCondition(5, and));
            Assert.True(check.CheckCondition(5, or));
            Assert.False(check.CheckCondition(2, or));
            // An empty condition list is true under And and false under Or.
            Assert.True(check.CheckCondition(2, IntWatcher.Check(1, AndOr.And)));
            Assert.False(check.CheckCondition(2, IntWatcher.Check(1, AndOr.Or)));
        }

        [Fact]
        public void Value_SkipsInvalidAndEmptyEntries_AndAddsEachTargetOnce()
        {
            // This entry is skipped as invalid, even though Always would pass it.
            var off = IntWatcher.Check(1, AndOr.And, (Compare.Always, 0));
            off.isValid_ = false;
            // Going down the list: the invalid entry is skipped, and the empty Or entry fails.
            // Both target-3 entries pass, but 3 is added only once. The plain Execute for target 5
            // adds nothing.
            var list = new Execute[]
            {
                off,
                IntWatcher.Check(2, AndOr.Or),
                IntWatcher.Check(3, AndOr.And, (Compare.Equal, 4)),
                IntWatcher.Check(3, AndOr.And, (Compare.Always, 0)),
                new Execute { targetId_ = 5 },
            };
            var ids = new List<int>();
            Assert.True(check.CheckValue(4, list, ref ids));
            Assert.Equal(new[] { 3 }, ids);
            // Called again with the same list, which already holds 3, it reports false.
            Assert.False(check.CheckValue(4, list, ref ids));
        }

        [Fact]
        public void BaseWatcher_PollsOnlyWhenAlways_AndFindsNothing()
        {
            // The base class on its own neither polls nor finds an execute.
            var plain = new GameObject("plain").AddComponent<IW_ValueCheckBase>();
            var ids = new List<int>();
            Assert.False(plain.PollingCheck());
            Assert.False(plain.SearchExecute(ref ids));
        }
    }
}
