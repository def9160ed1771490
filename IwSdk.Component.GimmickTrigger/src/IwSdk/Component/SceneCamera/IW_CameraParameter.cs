using UnityEngine;

namespace IwSdk.Component.SceneCamera
{
    /// <summary>
    /// Settings of a presence camera gimmick: the ground point it is placed from.
    /// </summary>
    public class IW_CameraParameter : MonoBehaviour
    {
        //--------------------------------------------------------------
        [SerializeField] Transform ground_ = null;  //地面の位置（無ければ自身）

        //--------------------------------------------------------------
        public Vector3 GetGroundPosition()
        {
            return ground_ != null ? ground_.position : transform.position;
        }
    }
}
