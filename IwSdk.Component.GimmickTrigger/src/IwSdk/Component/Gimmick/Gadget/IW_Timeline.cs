using IwSdk.Component.Gimmick.Action;
using UnityEngine;
using UnityEngine.Playables;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A timeline (PlayableDirector on the same object) that gimmick actions play, stop and move.
    /// When the client has handed in an operate function (SetOperateFunction), Play, Stop and
    /// SetCurrentTime go through it so the client can share the operation; otherwise they work
    /// on the director directly.
    /// </summary>
    public class IW_Timeline : IW_GimmickBase
    {
        //--------------------------------------------------------------
        public delegate void OperateFunction(IW_GimmickBase gimmick, IW_GimmickAction_Timeline.TimelineAction operation, double tm);

        OperateFunction operate_ = null;    //タイムライン操作を行う処理（クライアントが設定）

        //--------------------------------------------------------------
        PlayableDirector Director => GetComponent<PlayableDirector>();

        //--------------------------------------------------------------
        public void SetOperateFunction(OperateFunction func)
        {
            operate_ = func;
        }

        //--------------------------------------------------------------
        // time秒の位置から再生
        public void Play(float time)
        {
            if (operate_ != null)
            {
                operate_(this, IW_GimmickAction_Timeline.TimelineAction.PLAY, time);
                return;
            }
            var director = Director;
            if (director == null)
            {
                return;
            }
            director.time = time;
            director.Play();
        }

        public void Stop()
        {
            if (operate_ != null)
            {
                operate_(this, IW_GimmickAction_Timeline.TimelineAction.STOP, 0);
                return;
            }
            Director?.Stop();
        }

        // 再生位置を合わせる
        public void SetCurrentTime(float time)
        {
            if (operate_ != null)
            {
                operate_(this, IW_GimmickAction_Timeline.TimelineAction.SETTIME, time);
                return;
            }
            var director = Director;
            if (director == null)
            {
                return;
            }
            director.time = time;
            director.Evaluate();
        }
    }
}
