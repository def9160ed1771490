/*
 * Builds the live-floor operation panel once it is bound to a gimmick: a free-text URL send
 * button, one generated button per default URL and per camera-active entry, timeline Play, Stop
 * and Send buttons, and a selfie-camera button. Each button only invokes one of four public
 * delegate fields, so a click does nothing until a handler is assigned. The lambdas read the field
 * when clicked, so handlers may be set after Setup runs. Setup itself assigns funcLiveTimeline_
 * when the base gimmick carries an IW_LiveFloor with both a monitor movie and a timeline, and
 * attaches a UMP video controller to that movie.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using IwSdk.Component;
using IwSdk.Component.Gimmick.Gadget;
using static IW_BridgeGimmickLiveFloorUI;
using IwSdk.Component.Area;

public class IW_BridgeGimmickLiveFloorUI : IW_BridgeGimmickUI
{
    public delegate void Func_URLSend(string url);
    public delegate void Func_CameraChange(IW_StreamingOBS.CameraActiveData data);
    /// <summary>
    /// time defaults to 0; the Send button invokes with Time and no argument, so SetCurrentTime
    /// receives 0 unless another caller passes a value.
    /// </summary>
    public delegate void Func_TimelineOperator(eTimelineOperation type, int time = 0);
    public delegate void Func_SetSelfieCamera();

    /// <summary>
    /// Play restarts the timeline from 0, Stop halts it and Time seeks to the passed time, as
    /// mapped by the handler that Setup assigns.
    /// </summary>
    public enum eTimelineOperation
    {
        Play,
        Stop,
        Time,
    }

    /// <summary>
    /// Parents for the generated URL and camera buttons; Setup reads the RectTransform of each, so
    /// both need one.
    /// </summary>
    [SerializeField] public Transform urlViewTrans_ = null;
    [SerializeField] public Transform camViewTrans_ = null;
    [SerializeField] public Button urlAnySend_ = null;
    [SerializeField] public InputField urlInputText_ = null;
    /// <summary>
    /// Template cloned for every list entry; its RectTransform height sets the row spacing, and
    /// while it is null Setup builds nothing.
    /// </summary>
    [SerializeField] public GameObject uiSelectButton_ = null;
    [SerializeField] public Button camBastupSet_ = null;

    public Func_URLSend funcSendURL_ = null;
    public Func_CameraChange funcCameraSet_ = null;
    public Func_TimelineOperator funcLiveTimeline_ = null;
    public Func_SetSelfieCamera funcSelfieCamera = null;

    /// <summary>
    /// Yields null when the base UI is unset or is not an IW_LiveFloorUI, since 'as' returns null
    /// instead of throwing.
    /// </summary>
    public IW_LiveFloorUI LiveFloorUI { get { return baseGimmickUI_ == null ? null : baseGimmickUI_ as IW_LiveFloorUI; } }
    

    /// <summary>
    /// Called once by Init after the base UI is stored; all wiring is skipped unless the floor UI
    /// has an OBS gimmick and the template is set.
    /// </summary>
    protected override void Setup()
    {
        var gimmmick_FloorUI = LiveFloorUI;

        if (gimmmick_FloorUI.obsGimmick_ != null && uiSelectButton_ != null)
        {
            if (urlAnySend_ != null)
            {
                urlAnySend_.onClick.AddListener(() => {
                    // An unset input field sends an empty string rather than skipping the
                    // callback.
                    var text = urlInputText_ == null ? "" : urlInputText_.text;
                    funcSendURL_?.Invoke(text);
                });
            }

            var cellSize = uiSelectButton_.GetComponent<RectTransform>().sizeDelta;
            var cellPos = Vector2.zero;
            var viewSize = urlViewTrans_.GetComponent<RectTransform>().sizeDelta;
            var content = urlViewTrans_.GetComponent<RectTransform>();
            // URL rows start 5 in from the left at y 0, and each row adds its height plus a 5 gap
            // to y; a 30-high template gives rows at y 0, 35 and 70.
            cellPos.x = 5.0f;

            // urlリスト作成
            foreach (var url in gimmmick_FloorUI.obsGimmick_.obsDefaultURLs_)
            {
                var getObj = Object.Instantiate(uiSelectButton_, urlViewTrans_);
                var getRect = getObj.GetComponent<RectTransform>();
                getRect.anchoredPosition = cellPos;
                cellPos.y += (cellSize.y + 5.0f);
                // URL rows are forced to 385 wide while keeping the template's height.
                getRect.sizeDelta = new Vector2(385, getRect.sizeDelta.y);
                var btn = getObj.GetComponentInChildren<Button>();

                if (btn != null)
                {
                    var text = btn.GetComponentInChildren<Text>();

                    if (text != null)
                    {
                        text.text = url;
                    }

                    // Since C# 5 each foreach iteration has its own url variable, so each button
                    // sends its own URL rather than the last one.
                    btn.onClick.AddListener(() => {
                        Debug.Log(">. select URL: " + url);
                        funcSendURL_?.Invoke(url);
                    });
                }
            }

            viewSize = new Vector2(viewSize.x, cellPos.y);

            // カメラリスト作成
            cellSize = uiSelectButton_.GetComponent<RectTransform>().sizeDelta;
            // The camera list restarts at the origin with no x offset and keeps the template
            // width, unlike the URL rows.
            cellPos = Vector2.zero;
            var camCnt = 0;

            foreach (var dat in gimmmick_FloorUI.obsGimmick_.obsCameraActiveData_)
            {
                var getObj = Object.Instantiate(uiSelectButton_, camViewTrans_);
                var getRect = getObj.GetComponent<RectTransform>();
                getRect.anchoredPosition = cellPos;
                cellPos.y += (cellSize.y + 5.0f);
                var btn = getObj.GetComponentInChildren<Button>();

                if (btn != null)
                {
                    var text = btn.GetComponentInChildren<Text>();

                    if (text != null)
                    {
                        // Camera buttons are labelled by their position in obsCameraActiveData_,
                        // counting from 0, not by any field of the entry.
                        text.text = "Active Camera Data _" + camCnt;
                    }

                    btn.onClick.AddListener(() => {
                        funcCameraSet_?.Invoke(dat);
                    });
                }

                camCnt++;
            }

            viewSize = camViewTrans_.GetComponent<RectTransform>().sizeDelta;
            viewSize = new Vector2(viewSize.x, cellPos.y);

            // ライブタイムライン制御
            var timeLine = transform.Find("Timeline");

            if (timeLine != null)
            {
                var tlPlay = timeLine.Find("Play");
                var tlStop = timeLine.Find("Stop");
                var tlSend = timeLine.Find("Send");

                // These handlers read funcLiveTimeline_ at click time, so the assignment near the
                // end of Setup still reaches them.
                if (tlPlay.GetComponentInChildren<Button>() != null)
                {
                    tlPlay.GetComponentInChildren<Button>().onClick.AddListener(() => {
                        funcLiveTimeline_?.Invoke(eTimelineOperation.Play);
                    });
                }
                
                if (tlStop.GetComponentInChildren<Button>() != null)
                {
                    tlStop.GetComponentInChildren<Button>().onClick.AddListener(() => {
                        funcLiveTimeline_?.Invoke(eTimelineOperation.Stop);
                    });
                }

                if (tlSend.GetComponentInChildren<Button>() != null)
                {
                    tlSend.GetComponentInChildren<Button>().onClick.AddListener(() => {
                        funcLiveTimeline_?.Invoke(eTimelineOperation.Time);
                    });
                }
            }

            if (camBastupSet_ != null)
            {
                camBastupSet_.onClick.AddListener(() => {
                    funcSelfieCamera?.Invoke();
                });
            }

            // コントローラー
            var live = baseGimmickUI_.GetComponent<IW_LiveFloor>();

            if (live != null)
            {
                if (live.liveMonitorMovie_ != null)
                {
                    var obsMov = live.liveMonitorMovie_;
                    // Adds a new IW_VideoControllerUMP to the monitor movie's object and stores
                    // what its setup returns as the movie's OBS controller, passing this panel
                    // along.
                    var umpCon = obsMov.gameObject.AddComponent<IW_VideoControllerUMP>();
                    obsMov.ControllerOBS = umpCon.SetupOBStoControllerUMP(obsMov, this);
                    
                    if (live.liveLiveTimeline_ != null)
                    {
                        // Replaces any handler assigned earlier; Play always restarts at 0.0, and
                        // Time passes the int time straight to SetCurrentTime.
                        funcLiveTimeline_ = (type, time) => {
                            switch (type)
                            {
                                case eTimelineOperation.Play:
                                    live.liveLiveTimeline_.Play(0.0f);
                                    break;
                                case eTimelineOperation.Stop:
                                    live.liveLiveTimeline_.Stop();
                                    break;
                                case eTimelineOperation.Time:
                                    live.liveLiveTimeline_.SetCurrentTime(time);
                                    break;
                            }
                        };
                    }
                }
            }
        }
    }
}
