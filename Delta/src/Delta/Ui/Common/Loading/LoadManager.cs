/*
 * Screen fades and the loading display shown while content loads. ScreenBase runs a fade coroutine
 * and then a callback; ScreenFade fades a UI Image from a prefab on flat screens, and ScreenFade3d
 * draws a viewport-covering quad after the camera renders on 3D/VR devices. LoadManager builds one
 * of these plus a NowLoading display in Awake and moves through LoadState from Ready to FadeOut,
 * optionally between Load and LoadEnd, then FadeIn, destroying itself once the fade-in completes.
 * Progress comes either from SetProgress calls with byte counts, from which a remaining-time
 * estimate is derived, or from step counts advanced by ProgressNext and crept forward in Update.
 */
using Delta;
using Delta.Device;
using Delta.Ui.Common.Loading;
using Delta.VtClient;
using System;
using System.Collections;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.Events;
using VRM;

namespace Delta.Ui.Common.Loading
{
    using System;
    using System.Collections;
    using UnityEngine;

    /// <summary>
    /// フェードイン・フェードアウトする機能を提供する抽象クラス。
    /// </summary>
    public abstract class ScreenBase : MonoBehaviour
    {
        /// <summary>
        /// Set by the concrete fade coroutines while the alpha is animating; read through
        /// GetIsFading.
        /// </summary>
        protected bool isFading;
        protected enum State { Non, FadeIn, FadeOut }
        /// <summary>
        /// Last fade requested; StartFadeIn and StartFadeOut assign it only after starting the
        /// coroutine.
        /// </summary>
        protected State state;

        protected abstract IEnumerator FadeIn();

        protected abstract IEnumerator FadeOut();

        public bool GetIsFading()
        {
            return isFading;
        }

        /// <summary>
        /// Waits for the given coroutine to finish, then runs the callback if one was given; a fade
        /// that ends immediately still fires its callback.
        /// </summary>
        public IEnumerator WrapCoroutine(IEnumerator coroutine, Action callback)
        {
            yield return StartCoroutine(coroutine);
            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// フェードインを開始する
        /// </summary>
        public void StartFadeIn(Action callback = null)
        {
            gameObject.SetActive(true);
            // StartCoroutine runs FadeIn up to its first yield right away, before state is updated
            // below, so ScreenFade's guard compares against the previous request: a second
            // StartFadeIn in a row returns at once while its callback still runs.
            StartCoroutine(WrapCoroutine(FadeIn(), callback));

            state = State.FadeIn;
        }

        /// <summary>
        /// フェードアウト開始する。
        /// </summary>
        public void StartFadeOut(Action callback = null)
        {
            gameObject.SetActive(true);
            StartCoroutine(WrapCoroutine(FadeOut(), callback));

            state = State.FadeOut;
        }

        /// <summary>
        /// Fade duration in seconds, shared by both implementations.
        /// </summary>
        protected float fadeTime = 0.5f;
        /// <summary>
        /// Working colour of the overlay; fades overwrite only its alpha. ScreenFade.Create
        /// replaces it with the serialized screenFadeColor.
        /// </summary>
        protected Color fadeColor = new Color(0.01f, 0.01f, 0.01f, 1f);
    }

    /// <summary>
    /// 画面フェードを行う
    /// </summary>
    public class ScreenFade : ScreenBase
    {
        [SerializeField]
        private Color screenFadeColor = Color.black;

        /// <summary>
        /// 加算している描画Image
        /// </summary>
        [SerializeField]
        private UnityEngine.UI.Image screenImage;

        public GameObject nowLoading;

        /// <summary>
        /// 生成関数
        /// </summary>
        public static ScreenFade Create()
        {
            // Returns null when no DeviceTypeManager exists, so callers must handle a null result.
            if (SingletonMonoBehaviour<DeviceTypeManager>.getInstance == null)
            {
                //現在はTitleとLoading以外でScreenFadeを使ってないので、ManagerがなくてもLoading単体でシーン遷移をした場合はnullを返す
                return null;
            }

            // The prefab instance survives scene loads; it is removed only when something destroys
            // it.
            GameObject obj = Instantiate(UnityEngine.Resources.Load("Prefab/Menu/_Main/LoadScreen") as GameObject);
            DontDestroyOnLoad(obj);

            var instance = obj.GetComponent<ScreenFade>();

            instance.fadeColor = instance.screenFadeColor;

            return instance;
        }

        protected override IEnumerator FadeIn()
        {
            // A repeated fade-in is skipped, leaving the image at whatever alpha it has.
            if (State.FadeIn == state)
            {
                yield break;
            }

            float elapsedTime = 0f;
            fadeColor.a = 1f;
            // Color is a value type, so color is a separate copy whose alpha is changed each frame
            // and written back to the image.
            var color = screenImage.color = fadeColor;

            isFading = true;

            while (elapsedTime < fadeTime)
            {
                yield return new WaitForEndOfFrame();
                elapsedTime += Time.deltaTime;
                // Alpha falls from 1 to 0 over fadeTime: with 0.5 s, after 0.25 s alpha is 1 - 0.5
                // = 0.5; Clamp01 holds it at 0 once elapsed passes fadeTime.
                color.a = 1f - Mathf.Clamp01(elapsedTime / fadeTime);
                screenImage.color = color;
            }

            // Raycast Targetをオフ
            screenImage.raycastTarget = false;
            isFading = false;
        }

        protected override IEnumerator FadeOut()
        {
            // A repeated fade-out is skipped, leaving the screen covered.
            if (State.FadeOut == state)
            {
                yield break;
            }

            float elapsedTime = 0f;
            fadeColor.a = 0f;
            var color = screenImage.color = fadeColor;

            isFading = true;

            while (elapsedTime < fadeTime)
            {
                yield return new WaitForEndOfFrame();
                elapsedTime += Time.deltaTime;
                // Alpha rises from 0 to 1, e.g. 0.5 halfway through a 0.5 s fade, so the screen
                // ends fully covered.
                color.a = 0f + Mathf.Clamp01(elapsedTime / fadeTime);
                screenImage.color = color;
            }

            isFading = false;
        }
    }

    /// <summary>
    /// 画面フェードを行う
    /// </summary>
    public class ScreenFade3d : ScreenBase
    {

        /// <summary>
        /// フェード用のシェーダー
        /// </summary>
        public Shader fadeShader;

        /// <summary>
        /// フェード用のマテリアル
        /// </summary>
        private Material fadeMaterial;

        /// <summary>
        /// 生成関数
        /// </summary>
        public static ScreenFade3d Create()
        {
            // Adds the fade to the device camera's object so OnPostRender is called for that
            // camera; returns null when that camera is missing. Initialize must be called on the
            // result before any fade.
            return SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_?.gameObject.AddComponent<ScreenFade3d>();
        }

        /// <summary>
        /// コンポーネントのAdd時に呼ばれる事を想定した初期化処理
        /// </summary>
        public void Initialize()
        {
            // Creates the material the overlay is drawn with; OnDestroy destroys it.
            fadeMaterial = new Material(Shader.Find("Transparent/Diffuse"));
        }

        private void OnDestroy()
        {
            if (fadeMaterial != null)
            {
                Destroy(fadeMaterial);
            }
            if (loadingCameraResouce != null)
            {
                Destroy(loadingCameraResouce);
            }
        }

        /// <summary>
        /// 描画フラグ(overrideから制御したいので、値入れてます)
        /// </summary>
        private bool postRendering = false;
        private GameObject loadingCameraResouce;

        /// <summary>
        /// Unlike ScreenFade there is no repeat guard. When the fade-in finishes the overlay stops
        /// drawing and the component destroys itself, so a later fade needs a new ScreenFade3d,
        /// which LoadManager.LoadOn creates when screenFade is null.
        /// </summary>
        protected override IEnumerator FadeIn()
        {
            float elapsedTime = 0f;
            fadeColor.a = 1f;
            var color = fadeMaterial.color = fadeColor;

            isFading = true;
            postRendering = true;

            while (elapsedTime < fadeTime)
            {
                yield return new WaitForEndOfFrame();
                elapsedTime += Time.deltaTime;
                color.a = 1f - Mathf.Clamp01(elapsedTime / fadeTime);
                fadeMaterial.color = color;
            }

            isFading = false;
            postRendering = false;
            Destroy(this);
        }

        /// <summary>
        /// postRendering stays true after the fade-out ends, so the opaque quad keeps covering the
        /// view until a fade-in.
        /// </summary>
        protected override IEnumerator FadeOut()
        {

            float elapsedTime = 0f;
            fadeColor.a = 0f;
            var color = fadeMaterial.color = fadeColor;

            isFading = true;
            postRendering = true;

            while (elapsedTime < fadeTime)
            {
                yield return new WaitForEndOfFrame();
                elapsedTime += Time.deltaTime;
                color.a = 0f + Mathf.Clamp01(elapsedTime / fadeTime);
                fadeMaterial.color = color;
            }

            isFading = false;
        }

        /// <summary>
        /// Runs after this camera renders and draws one quad over the whole viewport in
        /// orthographic 0..1 space with the material's current colour.
        /// </summary>
        private void OnPostRender()
        {
            if (postRendering)
            {
                // Binds the material's first pass for the immediate-mode GL drawing below.
                fadeMaterial.SetPass(0);

                GL.PushMatrix();
                GL.LoadOrtho();
                GL.Color(fadeMaterial.color);
                GL.Begin(GL.QUADS);
                GL.Vertex3(0, 0, -12);
                GL.Vertex3(0, 1, -12);
                GL.Vertex3(1, 1, -12);
                GL.Vertex3(1, 0, -12);
                GL.End();
                GL.PopMatrix();
            }
        }
    }
}

namespace Delta.Ui.Common.Loading
{
    /// <summary>
    /// ロードマネージャー
    /// </summary>
    public class LoadManager : SingletonMonoBehaviour<LoadManager>
    {
        /// <summary>
        /// フェードのコンポーネント
        /// </summary>
        [SerializeField]
        private ScreenBase screenFade;

        /// <summary>
        /// ローディング表示物
        /// </summary>
        private GameObject nowLoadingResource;

        /// <summary>
        /// ローディング制御のクラスへの参照
        /// </summary>
        private NowLoading nowLoading;

        /// <summary>
        /// Resources path of the 3D loading display, used only in the 3D branch of Awake.
        /// </summary>
        private readonly string NOWLOADING_PATH = "Prefab/Utility/Loading/NowLoading3d";
        /// <summary>
        /// Distance in front of the loading camera at which LateUpdate places the 3D display.
        /// </summary>
        private readonly float UI_DIST = 0.8f;

        /// <summary>
        /// TIPS制御
        /// </summary>
        private TipsController tips;
        /// <summary>
        /// 3Dのローディングカメラをインスタンスする
        /// </summary>
        private GameObject loadingCameraResource;

        /// <summary>
        /// True for devices below VR in the device enum or when 3D UI is on; chooses the fade and
        /// display kind in Awake and enables camera following in LateUpdate.
        /// </summary>
        private bool is3D;
        /// <summary>
        /// Ready is idle; FadeOut covers both the fade and a spinner load afterwards; Load is a
        /// running gauge phase; LoadEnd is a finished gauge phase awaiting another LoadOn or
        /// LoadEnd; FadeIn reveals the screen before the manager destroys itself.
        /// </summary>
        public enum LoadState
        {
            Ready,
            FadeOut,
            Load,
            LoadEnd,
            FadeIn,
        }

        /// <summary>
        /// ロードの状態
        /// </summary>
        public LoadState loadState;

        /// <summary>
        /// onApplicationQuitを通ったかどうかのフラグ
        /// </summary>
        private bool isQuitting;

        /// <summary>
        /// アバター選択シーンのロードを監視する
        /// </summary>
        private static AvatarNowloading avatarNowLoading;

        /// <summary>
        /// Static so scene code can register an avatar loading display without a LoadManager
        /// instance; the static helpers below ignore calls while none is set.
        /// </summary>
        public static AvatarNowloading AvatarLoading
        {
            set
            {
                avatarNowLoading = value;
            }
        }

        /// <summary>
        /// Invoked after the fade-in finishes, just before this object is destroyed.
        /// </summary>
        public UnityEvent fadeinFinishedEvent = new UnityEvent();
        /// <summary>
        /// Optional hook that LoadEnd calls before fading in; the handler must call the given
        /// callback with true to continue the fade-in or false to skip it and tear down.
        /// </summary>
        public Action<Action<bool>> fadeinStartingEvent;

        /// <summary>
        /// 経過時間計測用
        /// </summary>
        private float elapsedTime = 0;

        /// <summary>
        /// タイムアウト判定する時間(0.1秒)
        /// </summary>
        private float timeOut = 0.1f;

        /// <summary>
        /// 進捗を進める間隔判定
        /// </summary>
        private float movespeed = 0.002f;

        /// <summary>
        /// 動きの最大回数
        /// </summary>
        private int moveCountMax = 1;

        /// <summary>
        /// 動いた数
        /// </summary>
        private int moveCount = 0;

        /// <summary>
        /// 進捗状況を進める値(0.2フェーズあるときは0.2ずつ進める)
        /// </summary>
        private float progressOne = 0.2f;

        /// <summary>
        /// 進捗率
        /// </summary>
        private float progress = 1;

        /// <summary>
        /// ダウンロード済みのファイルサイズ(Byte)
        /// </summary>
        private int downloadedSize = -1;

        /// <summary>
        /// ダウンロード予定のファイルサイズ(Byte)
        /// </summary>
        private int downloadTotalSize = 0;

        /// <summary>
        /// ダウンロードを開始した時間
        /// </summary>
        private DateTime downloadStartTime = DateTime.Now;

        /// <summary>
        /// ダウンロードを開始した時のデータサイズ(Byte)
        /// </summary>
        private int downloadStartSize = 0;

        /// <summary>
        /// ダウンロード終了までの所要時間
        /// </summary>
        private TimeSpan remainingTime = TimeSpan.Zero;

        /// <summary>
        /// 算出カウンタ
        /// </summary>
        private int remainingTimeCounter = 0;

        /// <summary>
        /// 算出フェーズ
        /// </summary>
        private enum RemainingTimePhase
        {
            Running,
            Finished,
        }

        /// <summary>
        /// 算出フェーズ
        /// </summary>
        private RemainingTimePhase remainingTimePhase = RemainingTimePhase.Finished;

        /// <summary>
        /// プログレスバー表示
        /// </summary>
        /// <param name="progress">プログレス用の値 最大値1.0f</param>
        /// <param name="downloadedSize">ダウンロード済みのファイルサイズ(Byte) -1でサイズ表記を省略</param>
        public void SetProgress(float progress, int downloadedSize = -1)
        {
            if (loadState == LoadState.Ready)
            {
                //フェードアウト後の中断ならObject削除
                Destroy(this.gameObject);
                return;
            }

            this.progress = progress;
            this.downloadedSize = downloadedSize;
            if (nowLoading)
            {
                // Stays zero unless an estimate is running, so once the phase is Finished no
                // remaining time is passed on.
                TimeSpan remainingTime = TimeSpan.Zero;
                if (remainingTimePhase == RemainingTimePhase.Running)
                {
                    remainingTime = this.remainingTime;

                    // Time since the last estimate, or since LoadOn before the first one.
                    TimeSpan elapsed = DateTime.Now - downloadStartTime;
                    double updateInterval = 0;
                    // Re-estimates every 2 s while under 20 % progress and every 10 s after that.
                    if (progress < 0.2f)
                    {
                        // 開始直後は更新間隔を短くする
                        updateInterval = 2 * 1000;
                    }
                    else
                    {
                        updateInterval = 10 * 1000;
                    }
                    if (elapsed.TotalMilliseconds > updateInterval)
                    {
                        long downloadedDataSize = downloadedSize - downloadStartSize;

                        // elapsed exceeds 2 s here, so the truncated seconds divisor is at least
                        // 2. Example: 4,000,000 bytes in 2.5 s gives 4,000,000 / 2 = 2,000,000
                        // B/s; with 20,000,000 total and 4,000,000 done, the estimate is
                        // 16,000,000 / 2,000,000 = 8 s.
                        long averageSpeed = downloadedDataSize / (int)(elapsed.TotalMilliseconds / 1000); // 1秒辺りの平均転送量
                        if (averageSpeed > 0)
                        {
                            this.remainingTime = new TimeSpan(0, 0, (int)((downloadTotalSize - downloadedSize) / averageSpeed));
                        }
                        else
                        {
                            this.remainingTime = TimeSpan.Zero;
                        }

                        // The next interval is measured from this sample, so the speed averages
                        // only the latest interval.
                        downloadStartTime = DateTime.Now;
                        downloadStartSize = downloadedSize;
                        remainingTime = this.remainingTime;
                        remainingTimeCounter++;
                    }
                    else if (remainingTimeCounter > 0)
                    {
                        // Between estimates the shown time counts down as the stored estimate
                        // minus the time since it was made, floored at zero.
                        remainingTime -= elapsed;
                        if (remainingTime < TimeSpan.Zero)
                        {
                            remainingTime = TimeSpan.Zero;
                            // Reaching zero beyond 80 % stops estimating; later calls show no
                            // remaining time.
                            if (progress > 0.8f)
                            {
                                remainingTimePhase = RemainingTimePhase.Finished;
                            }
                        }
                    }
                }

                // True until the first estimate exists; NowLoading then shows sizes without a
                // remaining time.
                var computingRemainingTime = (remainingTimeCounter == 0);

                nowLoading.SetProgress(progress, computingRemainingTime, remainingTime, downloadedSize, downloadTotalSize);
            }
        }
        /// <summary>
        /// Switches to step progress with apiNum steps of 1/apiNum each. With 4, progressOne is
        /// 0.25 and progress starts at 0; moveCount 1 makes the first ProgressNext give 0.25.
        /// </summary>
        private void SetProgressNum(int apiNum)
        {
            moveCountMax = apiNum;
            moveCount = 1;
            progress = 0;
            progressOne = 1f / apiNum;
            SetProgress(progress, -1);
        }

        /// <summary>
        /// 進捗状況を進める
        /// </summary>
        public void ProgressNext()
        {
            // Jumps to the next step boundary, replacing any creep from Update; passing -1 hides
            // the size text.
            progress = progressOne * moveCount;
            moveCount++;
            SetProgress(progress, -1);
        }

        /// <summary>
        /// onApplicationQuitを通ったかどうかのフラグ
        /// </summary>
        private void OnApplicationQuit()
        {
            this.isQuitting = true;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        protected override void Awake()
        {
            //ApplicationQuit通った後にこの処理を通ると落ちるので、それを防止
            if (this.isQuitting)
            {
                return;
            }

            base.Awake();

            // iwからはVR3dで動作する
            is3D = DeviceTypeManager.Instance.device < DeviceTypeManager.Device.VR || DeviceTypeManager.Instance.ui3D;
            // The 3D branch adds a fade to the device camera, parents a separate loading camera
            // under it for LateUpdate to follow, and instantiates its own display; the flat branch
            // takes the display from the fade prefab.
            if (is3D)
            {
                ScreenFade3d screen3D = ScreenFade3d.Create();
                var cameraPrefab = Resources.Load("Prefab/Utility/Loading/LoadingCamera") as GameObject;
                loadingCameraResource = Instantiate(cameraPrefab, DeviceTypeManager.Instance.Camera_.transform);
                DontDestroyOnLoad(loadingCameraResource);
                // Null-conditional because Create returns null when there is no device camera.
                screen3D?.Initialize();

                screenFade = screen3D;

                var nowLoadingPrefab = Resources.Load(NOWLOADING_PATH) as GameObject;
                nowLoadingResource = Instantiate(nowLoadingPrefab);
                nowLoading = nowLoadingResource.GetComponent<NowLoading>();
            }
            else
            {
                ScreenFade screen = ScreenFade.Create();
                nowLoadingResource = screen.nowLoading;
                screenFade = screen;

                nowLoading = nowLoadingResource.GetComponent<NowLoading>();
            }

            nowLoadingResource.SetActive(false);
            // Tips are optional and live on the fade object; null when absent.
            tips = screenFade?.GetComponent<TipsController>();

            // Keeps the display's whole root alive across scene loads; OnDestroy removes it.
            DontDestroyOnLoad(nowLoadingResource.transform.root.gameObject);
            DontDestroyOnLoad(Instance);

            // Ready is the only state in which LoadOn starts a fade-out and in which ScreenFadeOut
            // and ScreenFadeIn act.
            loadState = LoadState.Ready;
        }

        /// <summary>
        /// 破棄
        /// </summary>
        void OnDestroy()
        {
            // Removes what Awake created outside this object, since those objects were marked to
            // survive scene loads.
            if (loadingCameraResource != null)
            {
                Destroy(loadingCameraResource);
                loadingCameraResource = null;
            }
            if (this.nowLoadingResource != null && this.nowLoadingResource.transform.root.gameObject != null)
            {
                Destroy(this.nowLoadingResource.transform.root.gameObject);
                this.nowLoadingResource = null;
            }
        }

        /// <summary>
        /// ローディングアイコンの変更
        /// </summary>
        /// <param name="changeIcon"></param>
        public void ChangeLoadingIcon(NowLoading.IconType changeIcon)
        {
            nowLoading.ChangeImage(changeIcon);
        }

        public void Update()
        {
            // Creeps the gauge forward while it is unfinished and the bridge is not showing its
            // own world download progress.
            if (
              progress < 1 &&
              !SingletonMonoBehaviour<IW_Bridge>.Instance.WorldDownloadShowProgress
            )
            {
                elapsedTime += Time.deltaTime;
                // Every 0.1 s the gauge gains 0.002, about 0.02 per second.
                if (elapsedTime >= timeOut)
                {
                    elapsedTime = 0;
                    // Caps creep just past the current step: with 4 steps and moveCount 2
                    // (progressOne 0.25), progress grows only while 0.5 > progress - 0.025, so it
                    // stops near 0.525 until ProgressNext sets the next step.
                    if (moveCount * this.progressOne > this.progress - this.progressOne * 0.1f)
                    {
                        this.progress += this.movespeed;
                        SetProgress(this.progress);
                    }
                }
            }
        }

        public void LateUpdate()
        {
            if (is3D)
            {
                //カメラに追従させる
                var pos = loadingCameraResource.transform.position + loadingCameraResource.transform.forward * UI_DIST;
                nowLoadingResource.transform.position = pos;
                nowLoadingResource.transform.rotation = loadingCameraResource.transform.rotation;

                var euler = nowLoadingResource.transform.eulerAngles;
                nowLoadingResource.transform.eulerAngles = euler;
            }
        }

        /// <summary>
        /// Plain screen fades without the loading display; refused while any load sequence is
        /// active.
        /// </summary>
        public void ScreenFadeOut(Action callback = null)
        {
            if (this.loadState != LoadState.Ready)
            {
                Debug.LogWarning("class LoadManager ロード表示中のためフェードアウトインできませんでした");
                return;
            }

            if (screenFade)
            {
                screenFade.StartFadeOut(callback);
            }
        }

        public void ScreenFadeIn(Action callback = null)
        {
            if (this.loadState != LoadState.Ready)
            {
                Debug.LogWarning("class LoadManager ロード表示中のためフェードインできませんでした");
                return;
            }

            if (screenFade)
            {
                screenFade.StartFadeIn(callback);
            }
        }



        /// <summary>
        /// ローディング表示開始
        /// </summary>
        /// <param name="progressNum">0 回転アイコン 1以上 プログレスバー</param>
        public void LoadOn(int progressNum = 0, UnityAction<int> readyCallback = null, int downloadTotalSize = 0)
        {
            // Zero or less selects the spinner; any positive count selects the gauge with that
            // many steps.
            var iconType = NowLoading.IconType.Circle;
            if (progressNum > 0)
            {
                iconType = NowLoading.IconType.Gage;
            }
            // The remaining-time estimate restarts on every call, including calls that the switch
            // below rejects.
            downloadStartTime = DateTime.Now;
            downloadStartSize = 0;
            this.downloadTotalSize = downloadTotalSize;
            remainingTime = TimeSpan.Zero;
            remainingTimeCounter = 0;
            remainingTimePhase = RemainingTimePhase.Running;
            switch (this.loadState)
            {
                case LoadState.Ready:
                    {
                        // Set before the fade starts, so a second LoadOn during the fade falls to
                        // the default case.
                        loadState = LoadState.FadeOut;
                        nowLoading.ChangeImage(iconType);
                        // Recreates the camera fade when a previous ScreenFade3d has destroyed
                        // itself after its fade-in.
                        if (is3D && screenFade == null)
                        {
                            ScreenFade3d screen3D = ScreenFade3d.Create();
                            screen3D?.Initialize();
                            screenFade = screen3D;
                        }
                        // Runs once the screen is covered: blocks clicks, adds the LoadVR movement
                        // lock on 3D/VR devices, shows the display and tips, enters Load for the
                        // gauge, then hands progressNum to the caller.
                        screenFade.StartFadeOut(() =>
                        {
                            if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
                            {
                                SingletonMonoBehaviour<ClickBlocker>.Instance.Open(ClickBlocker.LayerId.Back, 1.0f);
                            }
                            if (DeviceTypeManager.Instance.device < DeviceTypeManager.Device.VR || DeviceTypeManager.Instance.ui3D)
                            {
                                SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("LoadVR");
                            }
                            if (nowLoadingResource)
                            {
                                nowLoadingResource.SetActive(true);
                            }
                            if (tips)
                            {
                                tips.SetView(true);
                            }
                            if (iconType == NowLoading.IconType.Gage)
                            {
                                // Spinner loads stay in FadeOut, which LoadEnd accepts.
                                loadState = LoadState.Load;
                            }
                            readyCallback?.Invoke(progressNum);
                        });

                        break;
                    }
                // Lets a finished gauge phase start another one without fading again.
                case LoadState.LoadEnd:
                    {
                        if (iconType == NowLoading.IconType.Gage)
                        {
                            loadState = LoadState.Load;
                        }
                        break;
                    }
                default:
                    {
                        Debug.LogError("class LoadManager 想定していないタイミングでロード表示処理が呼ばれました");
                        return;
                    }
            }

            // In the Ready case this runs right after the fade-out starts, before its callback, so
            // the gauge already starts from 0.
            if (iconType == NowLoading.IconType.Gage)
            {
                SetProgressNum(progressNum);
            }
        }

        /// <summary>
        /// Only a running gauge phase can be marked finished; any other state is left alone.
        /// </summary>
        public void SetLoadStateEnd()
        {
            if (this.loadState != LoadState.Load)
            {
                return;
            }
            this.loadState = LoadState.LoadEnd;
        }

        /// <summary>
        /// ロード終了
        /// </summary>
        public void LoadEnd()
        {
            if (this.loadState == LoadState.Ready)
            {
                //フェードアウト後の中断ならObject削除
                Destroy(this.gameObject);
                return;
            }

            // A fade-in already under way makes repeated calls do nothing.
            if (loadState == LoadState.FadeIn)
            {
                return;
            }

            if (DeviceTypeManager.Instance.device < DeviceTypeManager.Device.VR || DeviceTypeManager.Instance.ui3D)
            {
                // Releases the movement lock that the fade-out callback in LoadOn added.
                SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("LoadVR");
            }
            nowLoadingResource.SetActive(false);
            if (tips)
            {
                tips.SetView(false);
            }
            loadState = LoadState.FadeIn;

            // After the fade-in the manager returns to Ready, notifies listeners and destroys
            // itself, so the next load needs a new LoadManager.
            Action action = () =>
            {
                screenFade.StartFadeIn(() =>
                {
                    loadState = LoadState.Ready;
                    fadeinFinishedEvent.Invoke();
                    Destroy(this.gameObject);
                });
            };

            if(fadeinStartingEvent != null){
                fadeinStartingEvent(res => {
                    if(res) {
                        action();
                    } else {
                        // Declining skips the fade-in; in 3D the camera fade component goes with
                        // it, and loadState stays FadeIn until destruction.
                        if (is3D && screenFade != null)
                        {
                            Destroy(screenFade);
                        }
                        Destroy(this.gameObject);
                    }
                });
            } else {
                action();
            }
        }

        /// <summary>
        /// アバター選択時アバター読み込みのオン
        /// </summary>
        /// <param name="isOn">true : オン</param>
        public static void SetSelectAvatarLoad(bool isOn)
        {
            // Both static helpers do nothing until AvatarLoading has been set.
            if (avatarNowLoading != null)
            {
                avatarNowLoading.SetAvatarLoading(isOn);
            }
        }

        /// <summary>
        /// アバター選択時アバターのローディングアイコンの位置取得
        /// </summary>
        /// <param name="pos"></param>
        public static void SetAvatarLoadIconPos(Vector3 pos)
        {
            if (avatarNowLoading != null)
            {
                avatarNowLoading.transform.position = pos;
            }
        }
    }
}
