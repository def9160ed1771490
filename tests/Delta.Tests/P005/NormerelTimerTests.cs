/*
 * Checks NormerelTimer by building it with a start time offset from now, calling Update twice and
 * counting onTimer calls, each of which must receive the timer's argument.
 */
using System;
using PelnoTia.VoiceChat;
using Xunit;

namespace Delta.Tests.P005
{
    public class NormerelTimerTests
    {
        [Theory]
        [InlineData(-200, 100, true, 2)]     // interval passed: fires on every Update until reset
        [InlineData(0, 60000, true, 0)]      // not yet
        [InlineData(-200, 100, false, 0)]    // disabled
        public void FiresOnceTheIntervalHasPassed(int startOffsetMs, int interval, bool enable, int expected)
        {
            var timer = new NormerelTimer(DateTime.Now.AddMilliseconds(startOffsetMs), interval, enable, "arg");
            int calls = 0;
            timer.onTimer = arg => { Assert.Equal("arg", arg); calls++; };
            timer.Update();
            timer.Update();
            Assert.Equal(expected, calls);
        }

        [Fact]
        public void ResettingTheStartTimeRearmsIt()
        {
            var timer = new NormerelTimer(DateTime.Now.AddSeconds(-1), 500, true);
            int calls = 0;
            // Starting one second back with a 500 ms interval, the first Update fires; the handler
            // restarts the clock at now, so the second Update, well within 500 ms, does not.
            timer.onTimer = arg => { calls++; timer.SetStartTime(DateTime.Now); };
            timer.Update();
            timer.Update();
            Assert.Equal(1, calls);
        }
    }
}
