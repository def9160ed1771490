using UnityEngine;

namespace IwSdk.Component.Gimmick.Avatar
{
    /// <summary>
    /// Settings an avatar carries for the client: which motion set (male or female) it moves
    /// with, and the avatar's own animator controller once the client has replaced it.
    /// </summary>
    public class IW_AvatarParameter : MonoBehaviour
    {
        //--------------------------------------------------------------
        // モーションの性別。同じ意味の名前は同じ値（男性が既定）
        public enum MotionGenderType
        {
            GenderMale = 0,
            GenderFemale = 1,
            Unknown = 2,

            Man = GenderMale,
            Boy = GenderMale,
            DEFAULT = GenderMale,
            Woman = GenderFemale,
            Girl = GenderFemale,
            FEMALE = GenderFemale,
        }

        //--------------------------------------------------------------
        [SerializeField] MotionGenderType motionGender_ = MotionGenderType.GenderMale;

        //--------------------------------------------------------------
        public MotionGenderType MotionGender => motionGender_;

        // 差し替える前のアバターのコントローラ
        public AnimatorOverrideController OldAnimator { get; set; } = null;
    }
}
