/*
 * Captures the engine's log events while UnityLogWriter writes a message and an exception, then
 * checks the log type of each. The listener is removed in finally, so it cannot collect lines from
 * later tests even if writing throws.
 */
using System;
using System.Collections.Generic;
using Caldatra.VroidSdk.Logger;
using Caldatra.VroidSdk.Unity.Logger;
using UnityEngine;
using Xunit;

namespace Delta.Tests.P002
{
    [Collection("Engine")]
    public class UnityLogWriterTests
    {
        [Fact]
        public void LogAndLogException_WriteToTheEngineLog()
        {
            var lines = new List<(string message, string stackTrace, LogType type)>();
            Application.LogCallback listener = (message, stackTrace, type) => lines.Add((message, stackTrace, type));
            Application.logMessageReceived += listener;
            try
            {
                ISdkLogWriter writer = new UnityLogWriter();
                writer.Log("sdk says hello");
                writer.LogException(new InvalidOperationException("sdk failed"));
            }
            finally
            {
                Application.logMessageReceived -= listener;
            }

            Assert.Contains(lines, l => l.type == LogType.Log && l.message == "sdk says hello");
            Assert.Contains(lines, l => l.type == LogType.Exception && l.message.Contains("sdk failed"));
        }
    }
}
