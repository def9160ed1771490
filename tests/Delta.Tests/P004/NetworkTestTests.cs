using System;
using System.Linq;
using Delta.Ui.Common;
using Delta.Ui.Common.NetworkTest;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>The title's network test (TitleTests' title, with its helpers), its test data on the stand-in.</summary>
    public partial class TitleTests
    {
        /// <summary>The user starts the test from the title and says OK: the test popup runs its steps.</summary>
        NetworkTestPopup StartNetworkTest(string testServer)
        {
            Environment.SetEnvironmentVariable("DELTA_NETWORK_TEST_SERVER", testServer);
            var title = OpenTitle();
            title.NetworkTest();
            Wait<TestStartPopup>().Event1();
            return Wait<NetworkTestPopup>();
        }

        static string[] Rows(NetworkTestPopup test) =>
            test.transform.Find("ScrollView/Viewport/Content").GetComponentsInChildren<Text>().Select(t => t.text).ToArray();

        /// <summary>
        /// The faults: the test's views were absent and its data's host a placeholder; the engine stand-in took the
        /// inquiry popup the test makes with new for a live one and its every step threw. From the title the test gets its
        /// server list from the stand-in, measures the speed on its file, reaches each server, shows its verdict and sends
        /// its result.
        /// </summary>
        [Fact]
        public void NetworkTest_FromTheTitle_RunsItsSteps_ShowsTheVerdict_AndSendsTheResult()
        {
            var exceptions = new System.Collections.Generic.List<string>();
            Application.LogCallback onLog = (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message); };
            Application.logMessageReceived += onLog;
            try
            {
                var test = StartNetworkTest("http://127.0.0.1:" + Server.HttpPort);
                var progress = test.transform.Find("Progress/Text").GetComponent<Text>();
                Assert.True(EngineLoop.TickUntil(() => ServerSaw("benchmark/send/result"), 3000), string.Join("\n", Rows(test)) + "\n" + Seen);
                Assert.Equal("接続テストを完了しました。", progress.text);
                Assert.Contains(Rows(test), r => r.Contains("サーバーとの接続に問題がありませんでした。"));
                Assert.Contains(ServerLog, l => l.StartsWith("network test result: server list OK, speed ") && !l.Contains("Error"));
                Assert.Empty(exceptions);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                Environment.SetEnvironmentVariable("DELTA_NETWORK_TEST_SERVER", null);
            }
        }

        /// <summary>
        /// A test whose server list cannot be got shows the failure with the inquiry button: the user writes its address
        /// and sends the result's lines to the support (the stand-in logs the mail), and is told it was sent.
        /// </summary>
        [Fact]
        public void NetworkTest_WithoutItsServerList_OffersTheInquiry_WhichIsSent()
        {
            try
            {
                var test = StartNetworkTest("http://127.0.0.1:1");
                Button inquiry = null;
                Assert.True(EngineLoop.TickUntil(() => (inquiry = test.GetComponentsInChildren<Button>().FirstOrDefault(b => b.GetComponentInChildren<Text>().text == "メールでのお問い合わせ")) != null, 1200), string.Join("\n", Rows(test)));
                inquiry.onClick.Invoke();
                var popup = Wait<InquiryTestPopup>();
                popup.mailAddress.text = "ann@mail.example";
                EngineLoop.Tick();
                popup.eventbtn.ButtonAction_play();
                Assert.True(EngineLoop.TickUntil(() => Popup<PopupCommonOk>() != null, 600), Seen);
                Assert.Contains(ServerLog, l => l.StartsWith("mail to support: network test inquiry from ann@mail.example: サーバー一覧取得"));
            }
            finally { Environment.SetEnvironmentVariable("DELTA_NETWORK_TEST_SERVER", null); }
        }
    }
}
