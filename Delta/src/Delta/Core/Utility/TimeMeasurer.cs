using UnityEngine;

namespace Delta.Core.Utility
{
    /// <summary>
    /// 一定時間ごとの処理用タイマー: HasPassed reports whether the given seconds have gone by since
    /// the last Reset (real time). While force is set it reports true at once, so a new measurer
    /// (force true unless told otherwise) fires on its first check.
    /// </summary>
    public class TimeMeasurer
    {
        public bool force;
        float startTime_;

        public TimeMeasurer(bool force = true)
        {
            this.force = force;
            startTime_ = Time.realtimeSinceStartup;
        }

        public bool HasPassed(float sec)
        {
            return force || Time.realtimeSinceStartup - startTime_ >= sec;
        }

        public void Reset()
        {
            force = false;
            startTime_ = Time.realtimeSinceStartup;
        }
    }
}
