using UnityEngine;

namespace IwSdk.Component.Area
{
    /// <summary>
    /// Base of the world's areas: a trigger collider that tells the client, through the delegates
    /// it sets, when an avatar (an object on the Delta_Player layer) comes in, stays and leaves.
    /// The subclass names what the area is for.
    /// </summary>
    public class IW_AreaBase : MonoBehaviour
    {
        //--------------------------------------------------------------
        public delegate void AvatarDelegate(GameObject avatarObj, IW_AreaBase thisComponent);

        AvatarDelegate avatarHit_ = null;       //入った
        AvatarDelegate avatarStay_ = null;      //中にいる
        AvatarDelegate avatarExit_ = null;      //出た

        //--------------------------------------------------------------
        public void SetAvatarHitDelegate(AvatarDelegate delg)
        {
            avatarHit_ = delg;
        }

        public void SetAvatarStayDelegate(AvatarDelegate delg)
        {
            avatarStay_ = delg;
        }

        public void SetAvatarExitDelegate(AvatarDelegate delg)
        {
            avatarExit_ = delg;
        }

        //--------------------------------------------------------------
        static bool IsAvatar(Collider other)
        {
            return other.gameObject.layer == LayerMask.NameToLayer("Delta_Player");
        }

        //--- Area用トリガーコールバック ---
        void OnTriggerEnter(Collider other)
        {
            if (IsAvatar(other))
            {
                avatarHit_?.Invoke(other.gameObject, this);
            }
        }

        void OnTriggerStay(Collider other)
        {
            if (IsAvatar(other))
            {
                avatarStay_?.Invoke(other.gameObject, this);
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (IsAvatar(other))
            {
                avatarExit_?.Invoke(other.gameObject, this);
            }
        }
    }
}
