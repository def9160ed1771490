/*
 * On PC only, keeps this canvas's CanvasScaler in one of two modes: ConstantPixelSize with a fixed
 * scale factor when the first camera's pixel size meets both thresholds, and ScaleWithScreenSize
 * otherwise. Awake scales the factor and the thresholds by the monitor width against 1920, then
 * starts InitializeScaleMode. InitializeScaleMode picks the first mode and subscribes to the
 * static gameMenuActiveFlag. LateUpdate then re-checks the size each frame while the main menu
 * exists and the game menu is closed, and prevSize_ limits that to frames where the size has
 * changed. UpdateScale is the shared step that applies ConstantPixelSize with scale_.
 */
using Delta.Device;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.GameMenu;
using UniRx;
using UniRx.Async;
using Delta.Ui.Common;

namespace Delta.Core.Utility
{
    /// <summary>
    /// Canvasのスケールを制御するクラス
    /// </summary>
    public class CanvasScaleController : MonoBehaviour
    {
        #region field
        /// <summary>
        /// PCモードで解像度を変えた際の、UI切り替えの基準解像度(幅)
        /// </summary>
        public const int DefaultResolutionWidth = 1920;
        /// <summary>
        /// PCモードで解像度を変えた際の、UI切り替えの基準解像度(高さ)
        /// </summary>
        public const int DefaultResolutionHeight = 1080;
        /// <summary>
        /// 1inch(25.4mm)の大きさ
        /// </summary>
        public const float OneInch = 25.4f;
        /// <summary>
        /// DPI(Dots per inch)規格のinch単位の基準画素数
        /// <para>Windows:96(ブラウザでは1cm単位の基準ピクセル数(37.7952756px))</para>
        /// <para>Mac:72</para>
        /// </summary>
        public const float DefaultDPI = 96f;
        /// <summary>
        /// 1mmあたりのピクセル数(3.77...px)
        /// </summary>
        public const float DefaultPixel = DefaultDPI / OneInch;

        /// <summary>
        /// Minimum camera width for ConstantPixelSize on a 1920-wide monitor; Awake rescales it
        /// with CalcScale.
        /// </summary>
        public const float DefaultConvertValueWidth = 1150f;
        /// <summary>
        /// Minimum camera height on a 1920-wide monitor: 1080 * 0.6 = 648 pixels.
        /// </summary>
        public const float DefaultConvertValueHeight = DefaultResolutionHeight * 0.6f;

        private const float UIScaleValue = 0.6f;
        /// <summary>
        /// Scale factor applied in ConstantPixelSize mode; Awake replaces it with the
        /// monitor-adjusted value.
        /// </summary>
        private float scale_ = UIScaleValue;
        /// <summary>
        /// CanvasScaler
        /// </summary>
        private CanvasScaler canvasScaler_ = null;
        private System.IDisposable gameMenuActiveSubscription_ = null;
        /// <summary>
        /// Camera size at the last mode decision; it starts at zero, so the first comparison in
        /// ControllWindowSize counts as a change unless the camera reports 0 x 0.
        /// </summary>
        private Vector2 prevSize_ = Vector2.zero;
        //モードを切り替える解像度
        private float convertValueWidth_ = 0f;
        private float convertValueHeight_ = 0f;
        /// <summary>
        /// Set by the first value the subscription receives, so that first notification changes
        /// nothing.
        /// </summary>
        private bool initializeFlag_ = false;
        #endregion
        /// <summary>
        /// Multiplies a value by the monitor width over 1920, using Screen.currentResolution rather
        /// than the window size. On a 2560-wide monitor the factor is 1.333, so 0.6 becomes 0.8 and
        /// the thresholds 1150 x 648 become about 1533 x 864.
        /// </summary>
        private float CalcScale(float scale)
        {
            var width = Screen.currentResolution.width;

            float wScale = width / (float)DefaultResolutionWidth;
            scale *= wScale;
            return scale;
        }

        #region unity
        void Awake()
        {
            // On any other device this returns before canvasScaler_ is fetched, and
            // InitializeScaleMode never starts.
            if (SingletonMonoBehaviour<Delta.Device.DeviceTypeManager>.Instance.device != Device.DeviceTypeManager.Device.Pc)
            {
                return;
            }
            canvasScaler_ = GetComponent<CanvasScaler>();
            scale_ = CalcScale(UIScaleValue);
            convertValueWidth_ = CalcScale(DefaultConvertValueWidth);
            convertValueHeight_ = CalcScale(DefaultConvertValueHeight);
            // Forget runs the async initialisation without awaiting it, so Awake returns before
            // the first mode is set.
            InitializeScaleMode().Forget();
        }
        /// <summary>
        /// 初期化
        /// </summary>
        async UniTaskVoid InitializeScaleMode()
        {
            // Camera.allCameras[0] is read below, so when no camera is active yet this waits one
            // Update frame for one to appear; it does not loop.
            if (Camera.allCamerasCount == 0)
            {
                await UniTask.Yield(PlayerLoopTiming.Update);
            }
            #region ゲームメニューのスケールモード変更処理
            // The property is static, so the subscription is tied to this controller and disposed
            // when it is destroyed.
            gameMenuActiveSubscription_ = gameMenuActiveFlag.Subscribe((flag) =>
            {
                // 最初の一回は無視する
                if (initializeFlag_)
                {
                    // While the game menu is open the canvas is forced to ScaleWithScreenSize,
                    // whatever the size.
                    if (flag)
                    {
                        // 通常でのゲームメニューはOverlayに設定する。
                        if (canvasScaler_.uiScaleMode != CanvasScaler.ScaleMode.ScaleWithScreenSize)
                        {
                            canvasScaler_.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                        }
                    }
                    else
                    {
                        // Overlayのままでよい大きさの時はちゃんとOverlayにする
                        Vector2 nowScreenSize = new Vector2(Camera.allCameras[0].scaledPixelWidth, Camera.allCameras[0].scaledPixelHeight);
                        // On close, ConstantPixelSize comes back only if the camera is large
                        // enough, and a smaller camera keeps ScaleWithScreenSize. prevSize_ is not
                        // touched here, so LateUpdate acts again only after the size changes.
                        if (nowScreenSize.x >= convertValueWidth_ && nowScreenSize.y >= convertValueHeight_)
                        {
                            if (canvasScaler_.uiScaleMode != CanvasScaler.ScaleMode.ConstantPixelSize)
                            {
                                UpdateScale();
                            }
                        }
                    }
                }
                else
                {
                    // A UniRx ReactiveProperty pushes its current value as soon as Subscribe is
                    // called, and this branch absorbs that first push.
                    initializeFlag_ = true;
                }
            });
            #endregion
            // Without a main menu the canvas stays on ScaleWithScreenSize, and LateUpdate also
            // skips its work in that case.
            if (MainMenu.HasInstance)
            {
                // This is the same test as ControllWindowSize: if either dimension is below its
                // threshold, the canvas scales with the screen.
                Vector2 nowScreenSize = new Vector2(Camera.allCameras[0].scaledPixelWidth , Camera.allCameras[0].scaledPixelHeight);
                // Overlayのままでよいサイズかどうかチェックして設定
                if (nowScreenSize.x < convertValueWidth_ || nowScreenSize.y < convertValueHeight_)
                {
                    canvasScaler_.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                }
                else
                {
                    UpdateScale();
                }
                // Recording the size here stops the first LateUpdate from repeating this decision
                // for an unchanged window.
                prevSize_ = nowScreenSize;
            }
            else
            {
                canvasScaler_.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            }
        }
        /// <summary>
        /// The guards run in this order: PC only, a CanvasScaler found in Awake, a main menu
        /// present, and the game menu closed. Only then is the size re-checked.
        /// </summary>
        void LateUpdate()
        {
            // UIのスケールはPCモードの時のみ制御する。
            if (SingletonMonoBehaviour<Delta.Device.DeviceTypeManager>.Instance.device != Device.DeviceTypeManager.Device.Pc)
            {
                return;
            }
            // コンポーネントがないと動かさない
            if (canvasScaler_ == null)
            {
                return;
            }
            if (!MainMenu.HasInstance)
            {
                return;
            }
            // While the game menu is open, its subscription decides the mode, so size polling
            // pauses.
            if (gameMenuActiveFlag.Value == true)
            {
                return;
            }
            ChangeScreenMode();
        }
        void OnDestroy()
        {
            gameMenuActiveSubscription_?.Dispose();
        }
        #endregion
        /// <summary>
        /// キー入力
        /// PCのみの機能
        /// </summary>
        void KeyChangeScale()
        {
            // Keys 1 to 4 set scale_ to 0.7, 0.6, 0.5 or 0.4 and switch to ConstantPixelSize. Key
            // 2 restores the raw 0.6, not the monitor-adjusted value from Awake. Each key shows
            // the mode and the factor as a toast for ten seconds.
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                scale_ = 0.7f;
                UpdateScale();
                SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(string.Format("{0}:{1}",canvasScaler_.uiScaleMode.ToString(),scale_), 10f);
            }
            else if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                scale_ = UIScaleValue;
                UpdateScale();
                SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(string.Format("{0}:{1}",canvasScaler_.uiScaleMode.ToString(),scale_), 10f);
            }
            else if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                scale_ = 0.5f;
                UpdateScale();
                SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(string.Format("{0}:{1}",canvasScaler_.uiScaleMode.ToString(),scale_), 10f);
            }
            else if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                scale_ = 0.4f;
                UpdateScale();
                SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(string.Format("{0}:{1}",canvasScaler_.uiScaleMode.ToString(),scale_), 10f);
            }

            // Key 0 toggles between the two modes; switching back to ConstantPixelSize sets only
            // the mode and leaves scaleFactor as it was.
            if (Input.GetKeyDown(KeyCode.Alpha0))
            {
                if (canvasScaler_ != null)
                {
                    if (canvasScaler_.uiScaleMode == CanvasScaler.ScaleMode.ConstantPixelSize)
                    {
                        canvasScaler_.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                        SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(canvasScaler_.uiScaleMode.ToString(), 10f);
                    }
                    else
                    {
                        canvasScaler_.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
                        SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(string.Format("{0}:{1}", canvasScaler_.uiScaleMode.ToString(), scale_), 10f);
                    }
                }
            }
        }
        /// <summary>
        ///  Canvasのスケールを更新
        /// </summary>
        void UpdateScale()
        {
            if (canvasScaler_ != null)
            {

                // Sets the mode and the factor together, so every change through this method uses
                // the current scale_.
                canvasScaler_.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
                canvasScaler_.scaleFactor = scale_;

            }
        }
        /// <summary>
        /// 画面解像度の動的変更の対応
        /// PCのみの機能
        /// </summary>
        void ChangeScreenMode()
        {
            if (Camera.allCamerasCount == 0)
            {
                return;
            }
            ControllWindowSize();
        }
        /// <summary>
        /// 解像度の動的変更の対応
        /// PCのみの機能
        /// </summary>
        void ControllWindowSize()
        {
            Vector2 nowScreenSize = new Vector2(Camera.allCameras[0].scaledPixelWidth, Camera.allCameras[0].scaledPixelHeight);

            // Comparing against prevSize_ makes this do nothing on frames where the camera size
            // has not changed.
            if (nowScreenSize != prevSize_)
            {
                // Overlayのままでよいサイズかどうかチェックして設定
                if (nowScreenSize.x < convertValueWidth_ || nowScreenSize.y < convertValueHeight_)
                {
                    // Example on a 1920-wide monitor, with thresholds of 1150 x 648: a 1024 x 768
                    // camera fails on width and gets ScaleWithScreenSize, while 1280 x 720 passes
                    // both and gets ConstantPixelSize at 0.6.
                    if (canvasScaler_.uiScaleMode != CanvasScaler.ScaleMode.ScaleWithScreenSize)
                    {
                        canvasScaler_.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                    }
                }
                else
                {
                    if (canvasScaler_.uiScaleMode != CanvasScaler.ScaleMode.ConstantPixelSize)
                    {
                        UpdateScale();
                    }
                }
                // The size is stored even when the mode did not change, so the same size is not
                // evaluated again.
                prevSize_ = nowScreenSize;
            }
        }

        /// <summary>
        /// The flag is static, so one flag is shared by every instance. Setting Value notifies each
        /// subscribed controller, and LateUpdate reads it to pause polling.
        /// </summary>
        public static ReactiveProperty<bool> gameMenuActiveFlag = new ReactiveProperty<bool>();
    }
}
