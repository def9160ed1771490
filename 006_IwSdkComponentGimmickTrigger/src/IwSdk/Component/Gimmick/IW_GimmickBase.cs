using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Trigger;
using UnityEngine;

namespace IwSdk.Component.Gimmick
{
    /// <summary>
    /// Root of a gimmick: its triggers (IW_GimmickTriggerCluster) sit on objects under it. The
    /// client that runs the gimmicks hands in, through the static Set*Delegate calls, what to do
    /// when a trigger fires and where the shared server time comes from.
    /// </summary>
    public class IW_GimmickBase : MonoBehaviour
    {
        //--------------------------------------------------------------
        public delegate void OnTimerDelegate(IW_GimmickBase rThis, IW_GimmickTrigger_OnTimer timerTrigger);
        public delegate double ServerTimeDelegate();

        static OnTimerDelegate onTimer_ = null;             //タイマー発火時の処理
        static ServerTimeDelegate serverTime_ = null;       //サーバータイムの取得

        //--------------------------------------------------------------
        [SerializeField]
        IW_CastType castType_ = IW_CastType.Broadcast;      //アクションの送信範囲

        //--------------------------------------------------------------
        public IW_CastType CastType => castType_;

        //--------------------------------------------------------------
        public void SetCastType(IW_CastType type)
        {
            castType_ = type;
        }

        //--------------------------------------------------------------
        public static void SetOnTimerDelegate(OnTimerDelegate delg)
        {
            onTimer_ = delg;
        }

        //--------------------------------------------------------------
        public static void SetServerTimeDelegate(ServerTimeDelegate delg)
        {
            serverTime_ = delg;
        }

        //--------------------------------------------------------------
        // サーバータイム（秒）。取得先がなければ0
        public static double GetServerTime()
        {
            return serverTime_ != null ? serverTime_() : 0;
        }

        //--------------------------------------------------------------
        // タイマーが時間に達した
        public void CallOnTimer(IW_GimmickTrigger_OnTimer timer)
        {
            onTimer_?.Invoke(this, timer);
        }

        //--------------------------------------------------------------
        // ホルダになった時、タイマーを共有の開始時刻に合わせる。開始時刻が未受信なら今から数える
        public void CallonTimerHolderSetTimer(IW_GimmickTrigger_OnTimer timer)
        {
            var now = GetServerTime();
            if (now == 0)
            {
                return;
            }
            timer.SetDurationTimeCount(timer.IsEnableSyncTimer ? timer.SyncTimer : now, now);
        }
    }
}
