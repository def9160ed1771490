using UnityEngine;
using UnityEngine.Playables;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A timeline (PlayableDirector on the same object) that gimmick actions play, stop and move.
    /// </summary>
    public class IW_Timeline : IW_GimmickBase
    {
        //--------------------------------------------------------------
        PlayableDirector Director => GetComponent<PlayableDirector>();

        //--------------------------------------------------------------
        // time秒の位置から再生
        public void Play(float time)
        {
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
            Director?.Stop();
        }

        // 再生位置を合わせる
        public void SetCurrentTime(float time)
        {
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
