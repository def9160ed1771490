using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A seat: posGetObject_ marks where the sitter's hips go, SitAvatarObject is the avatar
    /// sitting on it now (null when free).
    /// </summary>
    public class IW_Chair : IW_GimmickBase
    {
        //--------------------------------------------------------------
        public GameObject posGetObject_ = null;     //座る位置
        public GameObject dirGetObject_ = null;     //座る向き

        //--------------------------------------------------------------
        public Transform SitAvatarObject { get; set; } = null;  //座っているアバター
    }
}
