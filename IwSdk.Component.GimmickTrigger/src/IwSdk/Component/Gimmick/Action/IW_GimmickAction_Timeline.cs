/*
 * Holds the settings of a timeline action: which operation to run, the time used by SETTIME, and
 * two flags. It finds the PlayableDirector it acts on by scanning the receivers in order and
 * returning the first one that carries that component.
 */
using IwSdk.Common.Constant;
using UnityEngine;
using UnityEngine.Playables;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Operates the receivers' timelines (PlayableDirector).
    /// </summary>
    public class IW_GimmickAction_Timeline : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public enum TimelineAction
        {
            NONE,
            PLAY,       //再生
            SETTIME,    //時間指定再生
            RESUME,     //再開
            PAUSE,      //ポーズ
            STOP,       //ストップ
            /// <summary>
            /// Play is an alias with the same value as PLAY, so either name selects the same
            /// operation.
            /// </summary>
            Play = PLAY,
        }

        public TimelineAction timelineOperation = TimelineAction.PLAY;
        public double second = 0;               //SETTIMEの時刻
        public bool emergencyCall = false;      //再生中でも実行する
        public bool preventMultiplePlay = false;

        //--------------------------------------------------------------
        public TimelineAction GetTimelineOperation()
        {
            return timelineOperation;
        }

        //--------------------------------------------------------------
        public double GetSecond()
        {
            return second;
        }

        //--------------------------------------------------------------
        // 最初の対象のPlayableDirector
        public PlayableDirector GetPlayableDirector()
        {
            // Null receivers are skipped and the scan stops at the first match; if no receiver has
            // a director the method returns null, so callers must check.
            foreach (var obj in GetReceiver())
            {
                var director = obj != null ? obj.GetComponent<PlayableDirector>() : null;
                if (director != null)
                {
                    return director;
                }
            }
            return null;
        }

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.TIMELINE_ACTION;
        }
    }
}
