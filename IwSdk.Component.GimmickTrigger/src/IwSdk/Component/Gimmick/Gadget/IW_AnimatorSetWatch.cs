using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// Puts a looping animation in step with the shared clock: once the client's time
    /// (UnitTimeFunction, seconds) is known, the state starts at the point of its cycle that
    /// time falls on, so every player sees the same phase.
    /// </summary>
    public class IW_AnimatorSetWatch : MonoBehaviour
    {
        //--------------------------------------------------------------
        public delegate double GetUnixTimeDelegate();

        public GetUnixTimeDelegate UnitTimeFunction = null;    //共有の時刻（クライアントが設定）

        //--------------------------------------------------------------
        [SerializeField] Animator animator_ = null;
        [SerializeField] string stateName_ = "";
        [SerializeField] float cycleTime_ = 0f;     //1周の秒数

        bool isSet_ = false;

        //--------------------------------------------------------------
        void Update()
        {
            if (isSet_ || UnitTimeFunction == null || animator_ == null || cycleTime_ <= 0f)
            {
                return;
            }
            var now = UnitTimeFunction();
            if (now <= 0)
            {
                return;
            }
            animator_.Play(stateName_, 0, (float)(now % cycleTime_ / cycleTime_));
            isSet_ = true;
        }
    }
}
