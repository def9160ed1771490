/*
 * Advances a RateValueUnit by Time.deltaTime each frame and draws two debug buttons showing its
 * rate and value. Pressing either button retargets the unit to 17 or 0 over five seconds.
 */
using UnityEngine;

namespace Delta.Core.Utility
{
    //（検証用）DoAction中のrate値を制御するクラス
    public class RateValueInterpolation : MonoBehaviour
    {
        RateValueUnit unit_ = new RateValueUnit();


        void Update()
        {
            unit_.Update(Time.deltaTime);
        }

        /// <summary>
        /// The unit starts from its current interpolated value, so calling this mid-transition
        /// continues without a jump.
        /// </summary>
        public void StartValue(float aim, float time)
        {
            unit_.Start(aim, time);
        }

        void OnGUI()
        {
            if (GUI.Button(new Rect(300f, 0f, 100f, 100f), "rate " + unit_.CurrentRate))
            {
                unit_.Start(17f, 5f);
            }

            if (GUI.Button(new Rect(300f, 100f, 100f, 100f), "val " + unit_.CurrentValue))
            {
                unit_.Start(0f, 5f);
            }
        }
    }
}
