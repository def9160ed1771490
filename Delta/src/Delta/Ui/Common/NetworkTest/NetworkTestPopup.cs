/*
 * A popup that runs a network benchmark through a SimpleTestController child and tears down
 * connections when destroyed. Initialize sets the title and the single button, and creates the
 * controller on first use. FixedUpdate calls ExecuteTest every physics step for non-video tests
 * and repositions the result content when a test finishes. OnDestroy disconnects, saves unfinished
 * results and stops the controller's coroutines, unless the application is quitting. CloseTest
 * asks for confirmation and clears the PopupManager on OK.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;
using Delta.Core.Utility;
using Delta.Sound;
using System;

namespace Delta.Ui.Common.NetworkTest
{
    public class NetworkTestPopup : PopupBase
    {
        /// <summary>
        /// Same button description as InquiryTestPopup.Param: label, sound, action and whether to
        /// close first.
        /// </summary>
        public class Param
        {
            public string title;
            public string se;
            public Action action;
            public bool isClose;
            public Param(string _title, Action _action = null, bool close = true, string _se = "")
            {
                title = _title;
                action = _action;
                isClose = close;
                se = _se;
            }
        }
        [SerializeField]
        protected UiColliderCallbacker eventButton_;
        private Text title_;

        private Param buttonParam_;

        [SerializeField]
        private GameObject selectContentObj_;
        [SerializeField]
        private GameObject testContentObj_;
        [SerializeField]
        private GameObject progressListObj_;

        private BenchmarkBase benchmark_;

        /// <summary>
        /// Static, so once quitting starts it stays set for every instance, and FixedUpdate and
        /// OnDestroy skip their work.
        /// </summary>
        private static bool isQuit_ = false;

        public void Initialize(string title, Param btnParam = null, BenchmarkBase.PopupType type = BenchmarkBase.PopupType.SELECT)
        {
            if (title_)
            {
                title_.text = title;
            }

            if (btnParam != null && eventButton_)
            {
                eventButton_.SetText = btnParam.title;
            }

            buttonParam_ = btnParam;

            // The grandparent of testContentObj_ is handed to the controller as the content list,
            // with testContentObj_ itself passed alongside.
            GameObject contentListObj = testContentObj_.transform.parent.parent.gameObject;

            // Created once and parented under this popup, so repeated Initialize calls reuse one
            // controller, which is destroyed along with the popup.
            if (benchmark_ == null)
            {
                benchmark_ = new GameObject("SimpleTestController").AddComponent<SimpleTestController>();
                benchmark_.transform.parent = this.transform;
            }

            benchmark_.Initialize(progressListObj_, contentListObj, testContentObj_);
        }

        /// <summary>
        /// Same close-then-act flow as InquiryTestPopup.Event1, for the single button.
        /// </summary>
        public void Event1()
        {
            if (buttonParam_ != null)
            {
                if (!string.IsNullOrEmpty(buttonParam_.se)) IWAudioManager.Instance.PlaySound(buttonParam_.se, null, null);

                if (buttonParam_.isClose)
                {
                    Close(() =>
                    {
                        buttonParam_.action?.Invoke();
                    });
                }
                else
                {
                    buttonParam_.action?.Invoke();
                }
            }
            else
            {
                Close(null);
            }
        }

        protected override IEnumerator EnterAction()
        {
            eventButton_.ClearCallback();
            eventButton_.Callback = Event1;

            yield return base.EnterAction();
        }

        private void FixedUpdate()
        {
            if (isQuit_) return;
            // Video tests are not driven from here. For the others, ExecuteTest runs every fixed
            // step while startTestFlag holds.
            if (benchmark_.contentObj != null)
            {
                if (benchmark_.startTestFlag)
                {
                    if (benchmark_.currentTestType != BenchmarkBase.TestType.VIDEO)
                    {
                        if (benchmark_.isFinished)
                        {
                            // A cleared test pins the content by its bottom edge at y 0; any other
                            // result pins its top edge at resultContentHeight. Clearing isFinished
                            // makes this happen once per finish.
                            if (benchmark_.resultTestState == BenchmarkBase.TestState.CLEAR)
                            {
                                RectTransform contentTransform = benchmark_.contentObj.GetComponent<RectTransform>();
                                contentTransform.pivot = new Vector2(0.0f, 0.0f);
                                contentTransform.anchoredPosition = new Vector2(contentTransform.anchoredPosition.x, 0.0f);

                                benchmark_.isFinished = false;
                            }
                            else
                            {
                                RectTransform contentTransform = benchmark_.contentObj.GetComponent<RectTransform>();
                                contentTransform.pivot = new Vector2(0.0f, 1.0f);
                                contentTransform.anchoredPosition = new Vector2(contentTransform.anchoredPosition.x, benchmark_.resultContentHeight);

                                benchmark_.isFinished = false;
                            }

                        }
                        benchmark_.ExecuteTest();
                    }
                }
            }
        }
        private void OnApplicationQuit()
        {
            isQuit_ = true;
        }
        private void OnDestroy()
        {
           
                if (!isQuit_)
                {
                    // Only a connection still CONNECTING is dropped. It is found by parsing the
                    // current server's id as an index into connectionList.
                    if (IWClient.Instance.connectionList.Count != 0)
                    {
                        if (IWClient.Instance.connectionList[int.Parse(benchmark_.serverData_[benchmark_.currentServerNo].id)].state == Delta.Network.RealTime.RealtimeConst.CONNECTION_STATE.CONNECTING)
                        {
                            IWClient.Instance.Disconnect();
                        }
                    }

                    // The MMVV engine for ConnectionType.None is disconnected first, then logged
                    // out.
                    if (SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(MMVVServiceManager.ConnectionType.None) != null)
                    {
                        SingletonMonoBehaviour<MMVVServiceManager>.Instance.Disconnect(MMVVServiceManager.ConnectionType.None);
                        SingletonMonoBehaviour<MMVVServiceManager>.Instance.Logout();
                    }
                    // Unless the run completed and reached TEST_RESULT, the partial data is saved
                    // and the interruption is logged.
                    if (!benchmark_.completedTestFlag || benchmark_.currentStep != BenchmarkBase.TestStep.TEST_RESULT)
                    {
                        benchmark_.SaveTestData();
                        Debug.Log("ネットワークテストを中断しました。");


                    }

                    benchmark_.StopAllCoroutines();
                }
            
        }

        /// <summary>
        /// Opens a two-button confirmation; OK clears the PopupManager, and Cancel carries no
        /// action.
        /// </summary>
        public static void CloseTest()
        {
            Common2ButtonPopup popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false).GetComponentInChildren<Common2ButtonPopup>();
            popup.Initialize("確認", "接続テストを終了してタイトル画面に戻りますか？", new Common2ButtonPopup.Param("OK", () =>
            {          
                PopupManager.Instance.Clear();
               
            }), new Common2ButtonPopup.Param("キャンセル"), 1000);
        }
    }
}
