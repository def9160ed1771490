/*
 * Runs a network check that moves one step per ExecuteTest call. It first fetches a server list,
 * then probes each listed entry by its type: download speed, HTTP request, realtime socket ports
 * or voice-chat login. Last, it prints a verdict. Each probe runs as a coroutine.
 * serverNonConnectFlag_ is cleared when a probe starts and set again when it ends, so one probe is
 * in flight and a later call picks the entry at currentServerNo_. Probes add colour-marked rows to
 * the scroll content, add ErrorData to errorCodeList on failure and record per-port outcomes in
 * sendResult. The result step turns these into plain-text inquiry lines.
 */
using static Mrs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Delta.Network.RealTime;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using mmvv;
using UnityEngine.Events;

namespace Delta.Ui.Common.NetworkTest
{
    /// <summary>
    /// List entries are grouped by type. typeMaxCount_ counts the entries that share the current
    /// type, typeCount_ counts the successes, and the group's row gets its pass mark only when the
    /// two match. A failure closes the group at once.
    /// </summary>
    public class SimpleTestController : BenchmarkBase
    {
        /// <summary>現在のポートのカウント </summary>
		private int currentPortNo_ = 0;

        /// <summary>
        /// テスト情報を初期化する
        /// </summary>
        public override void ClearInfo()
        {
            // All existing rows are removed first, so the childCount == 0 check in GET_SERVER sees
            // an empty view and starts a fresh run.
            DestroyImmediateChildObject(contentObj_.transform);
            completedTestFlag_ = false;
            serverTestState_ = TestState.PLAY;
            resultTestState_ = TestState.PLAY;
            paketCount = 0;
            missCount = 0;
            csvDatas.Clear();
            textDataList.Clear();
            errorCodeList.Clear();
            inquiryTextList_.Clear();
            currentServerNo_ = 0;
            progressBaseCount_ = 0;
            progressText_.fontStyle = FontStyle.Normal;
            appRTConnectFlag_ = false;
            vcRTConnectFlag_ = false;
            // A pivot of (0,1) anchors the content at its top-left corner, so added rows extend
            // downward.
            contentObj_.GetComponent<RectTransform>().pivot = new Vector2(0f, 1f);
            resultContentHeight_ = 0;
        }

        /// <summary>
        /// テスト本体処理
        /// </summary>
		public override void ExecuteTest()
        {
            // Each call handles only the current step. Coroutines started here change the state
            // fields later, and a following call reacts to the new values.
            switch (currentStep_)
            {
                case TestStep.GET_SERVER:
                    {
                        if (serverTestState_ == TestState.PLAY)
                        {
                            // With no rows yet, this is the first call of the run. Later calls
                            // made while the download is pending see the header row and do
                            // nothing.
                            if (contentObj_.transform.childCount == 0)
                            {
                                this.CreateText(new LogTextParam(string.Format("サーバー一覧取得"), ""), 40, TextAnchor.UpperLeft,
                                    1350f);
                                // If TitleUi.serverGetFlag is false, the step is marked failed
                                // without any download being attempted.
                                if (!Ui.Title.TitleUi.serverGetFlag)
                                {
                                    serverTestState_ = TestState.FAILED;
                                    return;
                                }
                                else
                                {
                                    // The list URL is GetServerUrl followed by URLtype and a .csv
                                    // extension. This step then waits for serverTestState_ to
                                    // leave PLAY.
                                    StartCoroutine(DownloadServerList(string.Format("{0}{1}.csv", GetServerUrl, WebRequestManager.URLtype)));
                                }
                            }
                        }
                        else if (serverTestState_ == TestState.CLEAR)
                        {
                            var dot = ConnectTest(true);
                            // ConnectTest(true) returns the pass text. It is appended to the last
                            // row, which is the list header created above.
                            GetServerResultText(contentObj_.transform.childCount - 1).text += dot;
                            sendResult.getServerList = "OK";
                            currentStep_ = TestStep.SERVER_CHECK;
                        }
                        else if (serverTestState_ == TestState.FAILED)
                        {
                            if (!completedTestFlag_)
                            {
                                resultContentHeight_ = 0;
                                progressText_.text = string.Format("接続テストを完了しました。");
                                progressText_.fontStyle = FontStyle.Bold;
                                var dot = ConnectTest(false);
                                GetServerResultText(contentObj_.transform.childCount - 1).text += dot;
                                //リザルト用に色なしのリザルトテキストを保持しておく
                                inquiryTextList_.Clear();
                                // Red markup is stripped from every stored row, so the inquiry
                                // copy holds plain text while the screen keeps its colours.
                                for (int i = 0; i < textDataList.Count; i++)
                                {
                                    textDataList[i] = RemoveColorText(textDataList[i], "ff0000");
                                    inquiryTextList_.Add(textDataList[i]);
                                }
                                // The list-fetch failure is recorded under Error00 and becomes
                                // errorCodeList[0], which the next lines read by index.
                                errorCodeList.Add(new ErrorData("", "", GetErrorCode(Error_Code.Error00, "text_system_error_bm_0"), ""));
                                CreateText(new LogTextParam(errorCodeList[0].message), 40, TextAnchor.UpperLeft, 1350f);
                                sendResult.getServerList = Error_Code.Error00.ToString();
                                // The row is created from the coloured message first and only then
                                // is the stored message stripped, so colour appears on screen
                                // alone.
                                errorCodeList[0].message = RemoveColorText(errorCodeList[0].message, "ff0000");
                                inquiryTextList_.Add(errorCodeList[0].message);
                                ResultContentView("サーバー情報の取得に失敗しました。\n" +
                                                   "インターネットに接続していない可能性があります。\n" +
                                                   "使用デバイスのネットワーク設定を確認のうえ、再度お試しください。");
                            }
                        }
                    }
                    break;
                case TestStep.SERVER_CHECK:
                    {
                        // Only the probe coroutines advance currentServerNo_. While a probe runs,
                        // ServerConnectType starts nothing because serverNonConnectFlag_ is false.
                        if (currentServerNo_ < serverData_.Count)
                        {
                            ServerConnectType();
                        }
                        else
                        {
                            // An empty row separates the server results from the verdict block
                            // that follows.
                            currentStep_ = TestStep.TEST_RESULT;
                            CreateText(new LogTextParam(""), 40, TextAnchor.UpperLeft,
                                1350f);
                        }

                        // Once the rows overflow the view (handle size below 1), the scrollbar
                        // value is set to 0 on every call.
                        if (scrollbar_.size != 1)
                        {
                            scrollbar_.value = 0f;
                        }
                    }
                    break;
                case TestStep.TEST_RESULT:
                    {
                        if (!completedTestFlag_)
                        {
                            // PLAY marks the first pass of this step. It builds the speed line and
                            // decides CLEAR or FAILED, and the next call prints the matching
                            // ending.
                            if ((resultTestState_ == TestState.PLAY))
                            {
                                //リザルト用に色なしのリザルトテキストを保持しておく
                                inquiryTextList_.Clear();
                                for (int i = 0; i < textDataList.Count; i++)
                                {
                                    textDataList[i] = RemoveColorText(textDataList[i], "0000ff");
                                    textDataList[i] = RemoveColorText(textDataList[i], "ff0000");
                                    inquiryTextList_.Add(textDataList[i]);
                                }
                                // The content height before the verdict block is kept in
                                // resultContentHeight_.
                                resultContentHeight_ = contentObj_.GetComponent<RectTransform>().rect.height;
                                progressText_.text = string.Format("接続テストを完了しました。");
                                progressText_.fontStyle = FontStyle.Bold;
                                CreateText(new LogTextParam($"■接続テスト結果"), 40, TextAnchor.UpperLeft, 1350f);
                                string dot = "";
                                string networkColor;
                                // Two thresholds split the speed into three bands. At or below
                                // NetworkSpeedCheck[0] it is red 低速, at or below [1] it is blue
                                // 普通, and above that it is green 快速. For example, with thresholds
                                // of 5 and 20, a measured 12 reads 普通.
                                if (networkSpeed_ <= NetworkSpeedCheck[0])
                                {
                                    networkColor = "ff0000";
                                    dot += AddColorText("低速", networkColor);
                                }
                                else if (networkSpeed_ <= NetworkSpeedCheck[1])
                                {
                                    networkColor = "0000ff";
                                    dot += AddColorText("普通", networkColor);
                                }
                                else
                                {
                                    networkColor = "00ff00";
                                    dot += AddColorText("快速", networkColor);
                                }
                                CreateText(new LogTextParam($"回線速度は", dot, $"です"), 40, TextAnchor.UpperLeft, 1350f);
                                // The screen keeps the coloured word, while the inquiry line gets
                                // the stripped word plus a trailing 。.
                                dot = RemoveColorText(dot, networkColor);
                                inquiryTextList_.Add($"回線速度は{dot}です。");

                                // Passing needs both an empty error list and a speed above the
                                // slow band, so a slow line alone fails the run.
                                if (errorCodeList.Count == 0 && networkSpeed_ > NetworkSpeedCheck[0])
                                {
                                    resultTestState_ = TestState.CLEAR;
                                }
                                else
                                {
                                    resultTestState_ = TestState.FAILED;
                                }
                            }
                            else if (resultTestState_ == TestState.CLEAR)
                            {
                                for (int i = 0; i < errorCodeList.Count; i++)
                                {
                                    CreateText(new LogTextParam(errorCodeList[i].message), 40, TextAnchor.UpperLeft, 1350f);
                                    errorCodeList[i].message = RemoveColorText(errorCodeList[i].message, "ff0000");
                                    inquiryTextList_.Add(errorCodeList[i].message);
                                }
                                CreateText(new LogTextParam(""), 40, TextAnchor.UpperLeft, 1350f);
                                CreateText(new LogTextParam(string.Format($"サーバーとの接続に問題がありませんでした。\n" +
                                                                            "お使いのネットワークはXR CLOUDをプレイするにあたり、必要最低限の条件を満たしております。")), 40, TextAnchor.UpperLeft, 1350f);
                                // completedTestFlag_ keeps this step from running again on later
                                // calls. SaveTestData and isFinished_ then close the run.
                                completedTestFlag_ = true;
                                SaveTestData();
                                isFinished_ = true;
                            }
                            else
                            {
                                // On failure, each error message is shown coloured, then stored
                                // plain for the inquiry text, before ResultContentView shows the
                                // advice message.
                                for (int i = 0; i < errorCodeList.Count; i++)
                                {
                                    CreateText(new LogTextParam(errorCodeList[i].message), 40, TextAnchor.UpperLeft, 1350f);
                                    errorCodeList[i].message = RemoveColorText(errorCodeList[i].message, "ff0000");
                                    inquiryTextList_.Add(errorCodeList[i].message);
                                }
                                ResultContentView("サーバーとの接続に問題があったため、" +
                                                    "ご使用になっているデバイスのネットワーク設定をご確認ください。");
                            }
                        }

                        break;
                    }
            }

            // Progress text is updated only while the list fetch has not failed and the run has
            // not reached the result step.
            if (serverTestState_ != TestState.FAILED && currentStep_ != TestStep.TEST_RESULT)
            {
                // For steps below 2, the numeric step value itself becomes the base offset added
                // to the count of processed entries.
                if ((int)currentStep_ < 2)
                {
                    progressBaseCount_ = (int)currentStep_;
                }

                float progressCount = 0;
                if ((int)currentStep_ != 0)
                {
                    // Progress is (processed entries + base) / (entry count + 1). For example,
                    // with a base of 1, four entries and two done: (2+1)/(4+1) = 0.6, shown as
                    // 60%. At step 0 it stays at 0.
                    progressCount = (float)(currentServerNo_ + progressBaseCount_) / (float)(serverData_.Count + 2 - 1);
                }
                progressText_.text = $"接続テストを実行中です。     {Mathf.Round(progressCount * 100)}%";
            }

            // リストにすでに値がある場合操作可能に変更
            if (inquiryTest_ != null)
            {
                // The inquiry button's interactable state follows PushInquiry's answer on every
                // call.
                inquiryButton_.interactable = PushInquiry(inquiryTest_);
            }
        }

        /// <summary>
        /// サーバーとの接続テスト(サーバーのタイプ別に分けて実行する)
        /// </summary>
        private void ServerConnectType()
        {
            // Unless testLogDotKeepFlag_ is set, DotLeder advances the dot animation; otherwise
            // the leader is emptied.
            if (!testLogDotKeepFlag_)
            {
                DotLeder();
            }
            else
            {
                dotLeader = "";
            }
            // The entry's type string is parsed as an integer to pick the probe. Each case runs
            // only while serverNonConnectFlag_ is true and clears it, so a probe starts once per
            // entry and port.
            switch (int.Parse(serverData_[currentServerNo_].type))
            {
                case 0://回線速度測定
                    if (serverNonConnectFlag_)
                    {
                        serverNonConnectFlag_ = false;
                        // The speed test clears the flag before starting; its callback sets it
                        // again.
                        NetworkSpeedTest();
                    }
                    break;
                case 1://WebServer
                    if (serverNonConnectFlag_)
                    {
                        if (!Ui.Title.TitleUi.webServerFlag)
                        {
                            // When the matching TitleUi flag is false, a suffix is appended to the
                            // stored address itself. The probe and every later record of this
                            // entry therefore use the altered address.
                            serverData_[currentServerNo_].adrress += "aaa";
                        }
                        // The same HTTP probe serves types 1, 2 and 7. Only the TitleUi flag
                        // checked before it differs.
                        StartCoroutine(ConnectServerWebRequest(serverData_[currentServerNo_].adrress));
                        serverNonConnectFlag_ = false;
                    }
                    break;
                case 2://ApiServer
                    if (serverNonConnectFlag_)
                    {
                        if (!Ui.Title.TitleUi.apiServerFlag)
                        {
                            serverData_[currentServerNo_].adrress += "aaa";
                        }
                        StartCoroutine(ConnectServerWebRequest(serverData_[currentServerNo_].adrress));
                        serverNonConnectFlag_ = false;
                    }
                    break;
                case 3://AppRTProxyServer
                    if(serverNonConnectFlag_)
                    {
                        if(!Ui.Title.TitleUi.appRTProxyFlag)
                        {
                                serverData_[currentServerNo_].adrress += "aaa";
                        }
                        // Proxy and direct AppRT entries (types 3 and 5) share ConnectAppRTServer.
                        // The protocol name from the list is turned into a connection type.
                        StartCoroutine(ConnectAppRTServer(ConvertMrsType(serverData_[currentServerNo_].protocols)));
                        serverNonConnectFlag_ = false;
                    }
                    break;
                case 4://VcProxyServer
                    if (serverNonConnectFlag_)
                    {
                        if (!Ui.Title.TitleUi.voiceChatRTProxyFlag)
                        {
                            serverData_[currentServerNo_].adrress += "aaa";
                        }
                        // Types 4 and 6 likewise share the voice-chat probe, with the protocol
                        // name converted to the Mrs3 connection type.
                        StartCoroutine(ConnectVoiceChatRTServer(ConvertMrs3Type(serverData_[currentServerNo_].protocols)));
                        serverNonConnectFlag_ = false;
                    }
                    break;
                case 5://AppRT
                    if (serverNonConnectFlag_)
                    {
                        if (!Ui.Title.TitleUi.appRTFlag)
                        {
                            serverData_[currentServerNo_].adrress += "aaa";
                        }
                        StartCoroutine(ConnectAppRTServer(ConvertMrsType(serverData_[currentServerNo_].protocols)));
                        serverNonConnectFlag_ = false;
                    }
                    break;
                case 6://VoiceChat
                    if (serverNonConnectFlag_)
                    {
                        if (!Ui.Title.TitleUi.voiceChatRTFlag)
                        {
                            serverData_[currentServerNo_].adrress += "aaa";
                        }
                        StartCoroutine(ConnectVoiceChatRTServer(ConvertMrs3Type(serverData_[currentServerNo_].protocols)));
                        serverNonConnectFlag_ = false;
                    }
                    break;
                case 7:
                    if (serverNonConnectFlag_)
                    {
                        if (!Ui.Title.TitleUi.videoServerFlag)
                        {
                            serverData_[currentServerNo_].adrress += "aaa";
                        }
                        StartCoroutine(ConnectServerWebRequest(serverData_[currentServerNo_].adrress));
                        serverNonConnectFlag_ = false;
                    }
                    break;


            }
        }

        /// <summary>
        /// Finds the Mrs connection type whose name equals the given text by trying underlying
        /// values 0 to 6. An unmatched name yields the default value 0.
        /// </summary>
        private Mrs.MrsConnectionType ConvertMrsType(string type)
        {
            for (int i = 0; i <= 6; i++)
            {
                var tmp = (Mrs.MrsConnectionType)i;
                if (tmp.ToString() == type)
                {
                    return tmp;
                }
            }
            return default(Mrs.MrsConnectionType);
        }
        /// <summary>
        /// Does the same name lookup for Mrs3 over values 0 to 6, but an unmatched name falls back
        /// to TCP.
        /// </summary>
        private Mrs3.MrsConnectionType ConvertMrs3Type(string type)
        {
            for (int i = 0; i <= 6; i++)
            {
                var tmp = (Mrs3.MrsConnectionType)i;
                if (tmp.ToString() == type)
                {
                    return tmp;
                }
            }
            return Mrs3.MrsConnectionType.TCP;
        }

        /// <summary>
        /// ユーザーの回線スピードを測定する
        /// </summary>
        private void NetworkSpeedTest()
        {
            // The speed header row is added only when the content holds exactly one row (the list
            // header), so it is created once per run.
            if (contentObj_.transform.childCount == 1)
            {
                CreateText(new LogTextParam(string.Format("回線スピードテスト"), ""), 40, TextAnchor.UpperLeft,
                    1350f);
            }
            stopwatch.Restart();
            // The callback receives the rounded speed and finishes this entry. It fills the row,
            // records sendResult.connectSpeed, then frees the probe slot and advances
            // currentServerNo_.
            StartCoroutine(DownloadSpeedTest(serverData_[currentServerNo_].adrress, (bytes) =>
            {
                networkSpeed_ = (float)bytes;
                // Pads the leader to three dots. For example, a leader of "." gets two more, while
                // one already three or longer gets none.
                int dotCount = 3 - dotLeader.Length;
                for (int i = 0; i < dotCount; i++)
                {
                    dotLeader += ".";
                }
                GetDotText(contentObj_.transform.childCount - 1).text = dotLeader;
                var target = GetServerResultText(contentObj_.transform.childCount - 1);
                target.text = string.Empty;
                target.text += $"{networkSpeed_}{Mbps}";
                // Reads the label text of the last row (first child of its first child).
                // textDataList, indexed by row, then holds the label joined with the result.
                var tmp = contentObj_.transform.GetChild(contentObj_.transform.childCount - 1).GetChild(0).GetChild(0).GetComponent<Text>().text; //content直下 Scroll直下のtext
                textDataList[contentObj_.transform.childCount - 1] = tmp + target.text;
                sendResult.connectSpeed = $"{networkSpeed_.ToString()} {Mbps}";
                serverNonConnectFlag_ = true;
                currentServerNo_++;
            }));
        }

        /// <summary>
        /// 通信速度を測定する(最大10秒間ダウンロードを行い通信速度を測定)
        /// </summary>
        private IEnumerator DownloadSpeedTest(string url, Action<double> bytes)
        {
            // Setting testLogDotKeepFlag_ to false lets ServerConnectType animate the dot leader
            // for later entries.
            testLogDotKeepFlag_ = false;
            stopwatch.Restart();
            // The using block disposes the request on every exit, including each yield break path.
            using (var www = UnityWebRequest.Get(url))
            {
                var operation = www.SendWebRequest();

                while (true)
                {
                    // This check runs first on every frame. An HTTP or network error, or a false
                    // TitleUi.networkSpeedFlag, reports 0 and ends the test.
                    if (www.isHttpError || www.isNetworkError || !Ui.Title.TitleUi.networkSpeedFlag)
                    {
                        Debug.Log(www.error + ":通信速度測定失敗");
                        bytes(0);
                        yield break;
                    }
                    // The measurement is capped at 10 s. Whatever has arrived by then is rated
                    // over the elapsed time.
                    if (stopwatch.Elapsed.TotalMilliseconds >= 10000)
                    {
                        stopwatch.Stop();
                        // Bytes times 8 over 1,000,000 gives megabits, then divided by seconds.
                        // For example, 25,000,000 bytes in 10 s is 200 / 10 = 20.00.
                        var t = (www.downloadedBytes * 8) / 1000000d;
                        var d = (t / stopwatch.Elapsed.TotalSeconds);
                        bytes(Math.Round(d, 2));
                        yield break;
                    }
                    // A finished download is rated the same way over its actual duration, which
                    // can be shorter than 10 s.
                    if (operation.isDone)
                    {
                        stopwatch.Stop();
                        var t = (www.downloadedBytes * 8) / 1000000d;
                        var d = (t / stopwatch.Elapsed.TotalSeconds);
                        bytes(Math.Round(d, 2));
                        yield break;
                    }
                    DotLeder();
                    // The on-screen interim value is refreshed on one loop pass in eleven.
                    // speedTestValue climbs from 0 to 10, and on the pass after it reaches 10 the
                    // text is updated and the counter resets.
                    if (speedTestValue < 10)
                    {
                        speedTestValue++;
                    }
                    else
                    {
                        var textData = GetServerResultText(contentObj_.transform.childCount - 1);
                        double t = (www.downloadedBytes * 8) / 1000000d;
                        TimeSpan ts = stopwatch.Elapsed;
                        double multipleData = t / ts.TotalSeconds;
                        textData.text = string.Empty;
                        var fixedTargetMbps = Math.Round(multipleData, 2);
                        textData.text = $"{fixedTargetMbps.ToString()}{Mbps}";
                        this.speedTestValue = 0;
                    }
                    // Waits one frame before polling the request again.
                    yield return null;
                }
            }
        }

        /// <summary>
        /// ユーザーのデバイスからWeb系Serverへの接続テストを行う
        /// </summary>
        private IEnumerator ConnectServerWebRequest(string url)
        {
            // typeMaxCount_ == 0 marks the first entry of a type group. It adds the group's row
            // and counts every list entry of that type, wherever it sits.
            if (typeMaxCount_ == 0)
            {
                this.CreateText(new LogTextParam(serverData_[currentServerNo_].name + "接続テスト", ""), 40, TextAnchor.UpperLeft,
                    1350f);
                testLogDotKeepFlag_ = false;
                for (var i = 0; i < serverData_.Count; i++)
                {
                    if (serverData_[i].type == serverData_[currentServerNo_].type)
                    {
                        typeMaxCount_++;
                    }
                }
            }

            UnityWebRequest request = UnityWebRequest.Get(url);
            //タイムアウトの時間を5秒
            request.timeout = 5;
            yield return request.SendWebRequest();
            if (request.isHttpError || request.isNetworkError)
            {
                UnityEngine.Debug.Log($"UnityWebRequestError:{request.error}");
                // On failure, the dots are removed from the last row and the fail text is
                // appended. The error key uses the type number; for example, type 2 maps to
                // Error_Code value 2 and the key text_system_error_bm_2.
                var content = GetServerResultText(contentObj_.transform.childCount - 1);
                content.text = content.text.Replace(".", "");
                content.text = content.text + ConnectTest(false);
                errorCodeList.Add(new ErrorData(serverData_[currentServerNo_].name, serverData_[currentServerNo_].adrress,
                                GetErrorCode((BenchmarkBase.Error_Code)int.Parse(serverData_[currentServerNo_].type),
                                "text_system_error_bm_" + serverData_[currentServerNo_].type), serverData_[currentServerNo_].type));
                serverNonConnectFlag_ = true;
                // The result record uses the entry's port at currentPortNo_ and the Error_Code
                // name for the type as its status.
                sendResult.serverData.Add(new ResultServerData(serverData_[currentServerNo_].adrress, serverData_[currentServerNo_].ports[currentPortNo_], ((Error_Code)int.Parse(serverData_[currentServerNo_].type)).ToString()));
                var type = int.Parse(serverData_[currentServerNo_].type);
                // Skips the current entry and every entry of the same type directly after it,
                // stopping at the end of the list. For example, entries of types [1,1,2] at index
                // 0 move currentServerNo_ to 2.
                while (type == int.Parse(serverData_[currentServerNo_].type))
                {
                    if (currentServerNo_ <= serverData_.Count)
                    {
                        currentServerNo_++;

                        if (serverData_.Count == currentServerNo_)
                        {
                            break;
                        }
                    }
                }
                // Both group counters are reset, so the next type starts with a new row and a
                // fresh count.
                typeCount_ = 0;
                typeMaxCount_ = 0;
            }
            else
            {
                sendResult.serverData.Add(new ResultServerData(serverData_[currentServerNo_].adrress, serverData_[currentServerNo_].ports[currentPortNo_], "OK"));
                // Each success counts toward the group. The row gets its pass mark only after
                // typeMaxCount_ successes; earlier ones just move to the next entry.
                typeCount_++;
                if (typeCount_ == typeMaxCount_)
                {
                    var content = GetServerResultText(contentObj_.transform.childCount - 1);
                    content.text = content.text.Replace(".", "");
                    content.text = content.text + ConnectTest(true);
                    currentServerNo_++;
                    typeCount_ = 0;
                    typeMaxCount_ = 0;
                    serverNonConnectFlag_ = true;
                }
                else
                {
                    currentServerNo_++;
                    serverNonConnectFlag_ = true;
                }
            }
        }

        /// <summary>
        /// ユーザーのデバイスからAppRT系Serverへの接続テストを行う
        /// </summary>
        private IEnumerator ConnectAppRTServer(MrsConnectionType type)
        {
            // This opens a type group the same way as the HTTP probe: a row is added and the
            // matching entries are counted once.
            if (typeMaxCount_ == 0)
            {
                this.CreateText(new LogTextParam(serverData_[currentServerNo_].name + "接続テスト", ""), 40, TextAnchor.UpperLeft,
                    1350f);
                testLogDotKeepFlag_ = false;
                for (var i = 0; i < serverData_.Count; i++)
                {
                    if (serverData_[i].type == serverData_[currentServerNo_].type)
                    {
                        typeMaxCount_++;
                    }
                }
            }

            // Each attempt connects one port: the entry's port at currentPortNo_, parsed as
            // ushort, with the requested connection type.
            Delta.Network.RealTime.PortData[] portDatas = new Delta.Network.RealTime.PortData[]
            {
                new Delta.Network.RealTime.PortData{ port = ushort.Parse(serverData_[currentServerNo_].ports[currentPortNo_]), type = type }
            };
            IWClient.Instance.ConnectServer(portDatas, serverData_[currentServerNo_].adrress, 5000);

            //接続状態を取得するstate
            var state = IWClient.Instance.connectionList[int.Parse(serverData_[currentServerNo_].id)];
            // The connection record is looked up by the entry's id parsed as an integer. The
            // coroutine waits until that record leaves CONNECTING.
            yield return new WaitUntil(() => state.state != RealtimeConst.CONNECTION_STATE.CONNECTING);

            //接続失敗
            if (state.state == RealtimeConst.CONNECTION_STATE.FAILED)
            {
                var content = GetServerResultText(contentObj_.transform.childCount - 1);
                content.text = content.text.Replace(".", "");
                content.text = content.text + ConnectTest(false);
                sendResult.serverData.Add(new ResultServerData(serverData_[currentServerNo_].adrress, serverData_[currentServerNo_].ports[currentPortNo_], ((Error_Code)int.Parse(serverData_[currentServerNo_].type)).ToString()));
                // Once an AppRT-type group has passed, appRTConnectFlag_ stops later failures of
                // that kind from adding error records, although their rows and results still show
                // the failure.
                if (!appRTConnectFlag_)
                {
                    errorCodeList.Add(new ErrorData(serverData_[currentServerNo_].name, serverData_[currentServerNo_].adrress,
                                    GetErrorCode((BenchmarkBase.Error_Code)int.Parse(serverData_[currentServerNo_].type),
                                    "text_system_error_bm_" + serverData_[currentServerNo_].type), serverData_[currentServerNo_].type));
                }
                serverNonConnectFlag_ = true;
                // As in the HTTP probe, a failure skips this entry and the adjacent entries of the
                // same type.
                var serverType = int.Parse(serverData_[currentServerNo_].type);
                while (serverType == int.Parse(serverData_[currentServerNo_].type))
                {
                    if (currentServerNo_ <= serverData_.Count)
                    {
                        currentServerNo_++;

                        if (serverData_.Count == currentServerNo_)
                        {
                            break;
                        }
                    }
                }
                typeCount_ = 0;
                typeMaxCount_ = 0;
                // currentPortNo_ returns to 0, so the next entry starts at its first port.
                currentPortNo_ = 0;
            }
            //接続成功
            else if (state.state == RealtimeConst.CONNECTION_STATE.SUCCEEDED)
            {
                sendResult.serverData.Add(new ResultServerData(serverData_[currentServerNo_].adrress, serverData_[currentServerNo_].ports[currentPortNo_], "OK"));
                // Ports of one entry are tried in order. While ports remain, only currentPortNo_
                // moves, and the same entry is probed again on a later call; an entry with three
                // ports takes three probes before it counts once.
                if (currentPortNo_ < serverData_[currentServerNo_].ports.Length - 1)
                {
                    currentPortNo_++;
                    serverNonConnectFlag_ = true;
                }
                else
                {
                    typeCount_++;
                    // A passed entry drops error records whose serverType equals the
                    // AppRTProxyServer value. An enum's GetHashCode returns its underlying value,
                    // so the comparison is against that number as text.
                    for (int i = 0; i < errorCodeList.Count; i++)
                    {
                        if (errorCodeList[i].serverType == ServerTestType.AppRTProxyServer.GetHashCode().ToString())
                        {
                            errorCodeList.RemoveAt(i);
                        }
                    }
                    if (typeCount_ == typeMaxCount_)
                    {
                        var content = GetServerResultText(contentObj_.transform.childCount - 1);
                        content.text = content.text.Replace(".", "");
                        content.text = content.text + ConnectTest(true);
                        currentServerNo_++;
                        typeCount_ = 0;
                        typeMaxCount_ = 0;
                        serverNonConnectFlag_ = true;
                        // Marks AppRT as passed for the rest of the run. ClearInfo resets the
                        // flag.
                        appRTConnectFlag_ = true;
                    }
                    else
                    {
                        currentServerNo_++;
                        serverNonConnectFlag_ = true;
                    }
                    currentPortNo_ = 0;
                }
            }
            // 接続終了
            IWClient.Instance.Disconnect();
        }

        /// <summary>
        /// ユーザーのデバイスからVoiceChatRT系Serverへの接続テストを行う
        /// </summary>
        private IEnumerator ConnectVoiceChatRTServer(Mrs3.MrsConnectionType type)
        {
            // This opens the voice-chat type group with a new row and a count of matching entries,
            // as in the other probes.
            if (typeMaxCount_ == 0)
            {
                this.CreateText(new LogTextParam(serverData_[currentServerNo_].name + "接続テスト", ""), 40, TextAnchor.UpperLeft,
                    1350f);
                testLogDotKeepFlag_ = false;
                for (var i = 0; i < serverData_.Count; i++)
                {
                    if (serverData_[i].type == serverData_[currentServerNo_].type)
                    {
                        typeMaxCount_++;
                    }
                }
            }

            ushort port = ushort.Parse(serverData_[currentServerNo_].ports[currentPortNo_]);
            MMVVServiceManager.ConnectionType connectType = MMVVServiceManager.ConnectionType.None;
            // A single server, at the current port and with the given protocol, is placed in a
            // one-by-one ServerInfo grid for ConnectionType.None.
            ServerInfo[,] serverInfos = new ServerInfo[,]{ { new ServerInfo(serverData_[currentServerNo_].adrress, port, type) } };

            // Fixed character and room ids are used for the test login.
            MMVVServiceManager.Instance.Login("ServerTestChara_UUID", "ServerTestRoom_UUID");
            MMVVServiceManager.Instance.SetServerInfos(connectType, serverInfos);
            MMVVServiceManager.Instance.Connect(connectType, MMVVServiceManager.Instance.MakeChannelName(MMVVServiceManager.ConnectionType.None.ToString()), true, null, null, null);
            //接続タイムアウトを下の処理でチェックする
            stopwatch.Restart();
            // IsConnectVCServer returns true once connected or after ServerTimeOut milliseconds
            // from the restart above, so the wait ends either way. The IsConnected check below
            // then tells which case happened.
            yield return new WaitUntil(() => IsConnectVCServer(ServerTimeOut, connectType));

            //接続失敗
            if (!MMVVServiceManager.Instance.IsConnected(connectType))
            {
                var content = GetServerResultText(contentObj_.transform.childCount - 1);
                content.text = content.text.Replace(".", "");
                content.text = content.text + ConnectTest(false);
                sendResult.serverData.Add(new ResultServerData(serverData_[currentServerNo_].adrress, serverData_[currentServerNo_].ports[currentPortNo_], ((Error_Code)int.Parse(serverData_[currentServerNo_].type)).ToString()));
                // vcRTConnectFlag_ suppresses new error records once a voice-chat group has
                // passed, mirroring appRTConnectFlag_.
                if (!vcRTConnectFlag_)
                {
                    errorCodeList.Add(new ErrorData(serverData_[currentServerNo_].name, serverData_[currentServerNo_].adrress,
                                    GetErrorCode((BenchmarkBase.Error_Code)int.Parse(serverData_[currentServerNo_].type),
                                    "text_system_error_bm_" + serverData_[currentServerNo_].type), serverData_[currentServerNo_].type));
                }
                serverNonConnectFlag_ = true;
                var serverType = int.Parse(serverData_[currentServerNo_].type);
                while (serverType == int.Parse(serverData_[currentServerNo_].type))
                {
                    if (currentServerNo_ <= serverData_.Count)
                    {
                        currentServerNo_++;

                        if (serverData_.Count == currentServerNo_)
                        {
                            break;
                        }
                    }
                }
                typeCount_ = 0;
                typeMaxCount_ = 0;
                currentPortNo_ = 0;
            }
            //接続成功
            else
            {
                sendResult.serverData.Add(new ResultServerData(serverData_[currentServerNo_].adrress, serverData_[currentServerNo_].ports[currentPortNo_], "OK"));
                // Ports are walked in order just as in the AppRT probe; only the last port's
                // success counts the entry.
                if (currentPortNo_ < serverData_[currentServerNo_].ports.Length - 1)
                {
                    currentPortNo_++;
                    serverNonConnectFlag_ = true;
                }
                else
                {
                    typeCount_++;
                    for (int i = 0; i < errorCodeList.Count; i++)
                    {
                        // A passed entry drops error records whose serverType matches the
                        // VoiceChatRTProxyServer underlying value.
                        if (errorCodeList[i].serverType == ServerTestType.VoiceChatRTProxyServer.GetHashCode().ToString())
                        {
                            errorCodeList.RemoveAt(i);
                        }
                    }
                    if (typeCount_ == typeMaxCount_)
                    {
                        var content = GetServerResultText(contentObj_.transform.childCount - 1);
                        content.text = content.text.Replace(".", "");
                        content.text = content.text + ConnectTest(true);
                        currentServerNo_++;
                        typeCount_ = 0;
                        typeMaxCount_ = 0;
                        serverNonConnectFlag_ = true;
                        vcRTConnectFlag_ = true;
                    }
                    else
                    {
                        currentServerNo_++;
                        serverNonConnectFlag_ = true;
                    }
                    currentPortNo_ = 0;
                }
            }
            // Logout and disconnect run after both outcomes, so each probe starts from a
            // logged-out state.
            MMVVServiceManager.Instance.Logout();
            MMVVServiceManager.Instance.Disconnect(MMVVServiceManager.ConnectionType.None, null);
        }

        /// <summary>
        /// VC型の接続待ち(接続済みかタイムアウトでtrue)
        /// </summary>
        private bool IsConnectVCServer(int timeOutMillSecond, MMVVServiceManager.ConnectionType connectType)
        {
            // Timeout is checked first, so an exceeded wait returns true even without a
            // connection.
            if (stopwatch.Elapsed.TotalMilliseconds > timeOutMillSecond)
            {
                return true;
            }
            if (SingletonMonoBehaviour<MMVVServiceManager>.Instance.IsConnected(connectType))
            {
                return true;
            }
            return false;
        }
    }
}
