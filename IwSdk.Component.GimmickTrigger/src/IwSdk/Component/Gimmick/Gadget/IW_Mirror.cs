using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A mirror: it asks the client for the main camera (MainCameraGetter) and keeps its own
    /// camera at the main camera's reflection in the mirror plane (the object's up axis).
    /// </summary>
    public class IW_Mirror : MonoBehaviour
    {
        //--------------------------------------------------------------
        public delegate Camera MainCameraGetterDelegate();

        public MainCameraGetterDelegate MainCameraGetter { get; set; } = null;

        [SerializeField] Camera mirrorCamera_ = null;   //映す側のカメラ

        //--------------------------------------------------------------
        void LateUpdate()
        {
            var main = MainCameraGetter?.Invoke();
            if (main == null || mirrorCamera_ == null)
            {
                return;
            }
            var normal = transform.up;
            var pos = main.transform.position;
            var dist = Vector3.Dot(pos - transform.position, normal);
            mirrorCamera_.transform.position = pos - normal * (2f * dist);
            var fwd = Vector3.Reflect(main.transform.forward, normal);
            var up = Vector3.Reflect(main.transform.up, normal);
            mirrorCamera_.transform.rotation = Quaternion.LookRotation(fwd, up);
        }
    }
}
