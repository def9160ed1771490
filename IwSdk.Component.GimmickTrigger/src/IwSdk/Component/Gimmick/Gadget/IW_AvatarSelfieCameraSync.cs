/*
 * Stores two bone transforms and an offset from SetAvatarSelfieCamera. On each LateUpdate it
 * places this object offset along the attach bone's forward axis and turns it toward the lookat
 * bone.
 */
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// Makes a camera follow an avatar: it sits offset in front of one humanoid bone (attach)
    /// and looks at another (lookat).
    /// </summary>
    public class IW_AvatarSelfieCameraSync : MonoBehaviour
    {
        //--------------------------------------------------------------
        Transform attach_ = null;
        Transform lookat_ = null;
        float offset_ = 0f;

        //--------------------------------------------------------------
        public void SetAvatarSelfieCamera(GameObject avatar, HumanBodyBones attach, HumanBodyBones lookat, float offset)
        {
            var animator = avatar != null ? avatar.GetComponentInChildren<Animator>() : null;
            var human = animator != null && animator.isHuman;
            // Without a humanoid animator, attach falls back to the avatar root and lookat to the
            // same transform.
            attach_ = human ? animator.GetBoneTransform(attach) : (avatar != null ? avatar.transform : null);
            lookat_ = human ? animator.GetBoneTransform(lookat) : attach_;
            offset_ = offset;
        }

        //--------------------------------------------------------------
        void LateUpdate()
        {
            if (attach_ == null)
            {
                return;
            }
            transform.position = attach_.position + attach_.forward * offset_;
            // Skipping when the positions match avoids calling LookRotation with a zero vector,
            // for example when offset is 0 and both bones are the same transform.
            if (lookat_ != null && lookat_.position != transform.position)
            {
                transform.rotation = Quaternion.LookRotation(lookat_.position - transform.position);
            }
        }
    }
}
