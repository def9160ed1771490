using UnityEngine;

namespace IwSdk.Component.Area
{
    /// <summary>
    /// An area that, while the avatar is inside, switches to the scene camera CameraBankId of the camera bank.
    /// </summary>
    public class IW_FixedCameraArea : IW_AreaBase
    {
        //--------------------------------------------------------------
        [SerializeField] int cameraBankId_ = 0;

        //--------------------------------------------------------------
        public int CameraBankId => cameraBankId_;
    }
}
