/*
 * Interval trigger. Once its count of elapsed seconds exceeds Interval, it asks the attached
 * IW_GimmickBase to run CallOnTimer, either once or, when repeat is set, every interval. The count
 * advances in HolderUpdate. Awake subscribes HolderUpdate and SetHolderId to the gimmick's
 * IW_HolderSynchronize events, and OnDestroy unsubscribes them. For locally cast gimmicks,
 * SetHoldrUpdate sets the holder's NoNeedTryHold, and Update then drives the count every frame.
 * SetDurationTimeCount rebuilds the count and the repeat counter from a start time and the current
 * time.
 */
using IwSdk.Common;
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Trigger
{
    public class IW_GimmickTrigger_OnTimer : IW_GimmickTriggerCluster
    {
        //--------------------------------------------------------------
        public const float MINIMUM = 0.01f;
        public const float MAXIMUM = 3600f;
        [SerializeField]
        float interval = MINIMUM;    //繰り返しの感覚
        [SerializeField]
        bool repeat = false;        //繰り返すか否か

        int repeatCounter_ = 0;        //繰り返しカウンタ
        double counter_ = 0.0;         //カウント時間
        double execTime_ = 0.0;        //実行した時間
        private double syncTimer = -1; // ゲームの起動時間からの秒数
        IW_HolderSynchronize holder = null;
        bool isHolderUpdateSet_ = false;

        //--------------------------------------------------------------
        public double Counter => counter_;
        public double SyncTimer { get => syncTimer; set => syncTimer = value; }
        /// <summary>
        /// syncTimer starts at -1, so this stays false until SyncTimer or SetDurationTimeCount
        /// stores a time of 0 or more.
        /// </summary>
        public bool IsEnableSyncTimer => 0 <= syncTimer;
        public double ExecTime
        {
            get { return execTime_; }
            set { execTime_ = value; }
        }

        //--------------------------------------------------------------
        public float Interval
        {
            get { return interval; }
            set { interval = value; }
        }

        //--------------------------------------------------------------
        public bool Repeat
        {
            get { return repeat; }
            set { repeat = value; }
        }

        //--------------------------------------------------------------
        private IW_GimmickTrigger_OnTimer()
        {
            // 送信枠を使う必要あり
            this.NeedExtraReceiver = true;
        }

        //--------------------------------------------------------------
        protected override void OnReset()
        {
            // Every reset appends an OnTimer action cluster after the base reset runs.
            base.OnReset();

            // 初期アクション追加
            MakeActionCluster(IW_GimmickActionType.OnTimer, true);
        }

        private void Awake()
        {
            SetHoldrUpdate();
            OnTimerReset();
        }

        private void Update()
        {
            // Only the flag set by SetHoldrUpdate for local gimmicks makes Update call
            // HolderUpdate directly.
            if(holder && holder.NoNeedTryHold)
            {
                HolderUpdate(holder);
            }
        }

        private void OnEnable()
        {
            OnTimerReset();
        }

        private void OnDisable()
        {
            OnTimerReset();
        }

        private void OnTimerReset()
        {
            // Runs on Awake, OnEnable and OnDisable. Without repeat, the repeat counter is cleared
            // along with execTime_, so a one-shot timer that already fired will fire again after
            // being disabled and re-enabled.
            counter_ = 0.0;
            execTime_ = 0.0;
            if(!repeat)
            {
                repeatCounter_ = 0;
            }
        }

        public void SetDurationTimeCount(double syncTime, double nowTime)
        {
            var durationTime = nowTime - syncTime;
            if (durationTime < 0)
            {
                durationTime = 0;
            }
            counter_ = durationTime;
            // Example with syncTime 100, now 107.5 and interval 2: the duration is 7.5,
            // repeatCounter_ becomes 3, and counter_ becomes 1.5. A start time in the future is
            // clamped to 0 and leaves both values at 0. Without repeat, any duration of at least
            // one interval sets repeatCounter_ above 0, so that timer will not fire.
            repeatCounter_ = (counter_ == 0) ? 0 : (int)(durationTime / interval);

            if (0 < repeatCounter_)
            {
                counter_ = durationTime - (interval * repeatCounter_);
            }
            this.SyncTimer = syncTime;
        }

        public void SetHoldrUpdate()
        {
            // The flag makes the event handlers subscribe only once. It stays false when no
            // gimmick or holder is found, so a later call can try again.
            if(!isHolderUpdateSet_)
            {
                var gimmick = FindGimmickBaseAttached(transform);
                if (gimmick != null)
                {
                    this.holder = gimmick.GetComponent<IW_HolderSynchronize>();
                    if (this.holder)
                    {
                        if(gimmick.TryGetComponent<IW_GimmickBase>(out var g))
                        {
                            if(g.CastType == IW_CastType.Local)
                            {
                                this.holder.NoNeedTryHold = true;
                            }
                        }
                        this.holder.OnHolderUpdate += HolderUpdate;
                        this.holder.OnHolderChanged += SetHolderId;
                        isHolderUpdateSet_ = true;
                    }
                }
            }
        }

        private void OnDestroy()
        {
            if (this.holder)
            {
                this.holder.OnHolderChanged -= SetHolderId;
                this.holder.OnHolderUpdate -= HolderUpdate;
            }
        }

        private void SetHolderId(IW_GimmickSynchronize sync)
        {
            // The sync argument is ignored; the check uses the holder found in SetHoldrUpdate, and
            // only the holder asks the parent gimmick to set the timer.
            if (IW_GimmickSynchronize.IsHolder(holder))
            {
                var gimmickBase = GetComponentInParent<IW_GimmickBase>();
                if (gimmickBase != null)
                {
                    gimmickBase.CallonTimerHolderSetTimer(this);
                }
            }
        }

        private void HolderUpdate(IW_HolderSynchronize sync)
        {
            // 時間はなるだけセットされいないといけない
            if(0 == IW_GimmickBase.GetServerTime())
            {
                // The count does not advance until a non-zero server time is available.
                return;
            }

            // すでに実行しているなら無効
            if (execTime_ != 0.0 && !repeat)
            {
                // In this class, execTime_ changes only through the ExecTime setter and
                // OnTimerReset, so without it a one-shot timer is stopped by repeatCounter_.
                return;
            }

            counter_ += Time.deltaTime;

            // 1回目と、繰り返し設定がなされた時のみ実行する
            if (repeatCounter_ == 0 || repeat)
            {
                // 値が超えていた場合、アクション通知
                if (Interval < counter_)
                {
                    // 実行時間を参照
                    var gimmick = FindGimmickBaseAttached(transform);
                    if (gimmick != null)
                    {
                        var owner = gimmick.GetComponent<IW_GimmickBase>();
                        owner.CallOnTimer(this);
                    }

                    // カウントを増やしておく
                    repeatCounter_++;

                    // リピートが有効になっているなら、カウントも0にしておく
                    if (repeat)
                    {
                        // Resetting to 0 discards the time past Interval, so each repeat period is
                        // counted from the frame that fired.
                        counter_ = 0;
                    }
                }
            }
        }
    }
}
