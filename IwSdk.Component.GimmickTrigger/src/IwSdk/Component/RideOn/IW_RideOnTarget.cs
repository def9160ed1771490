using UnityEngine;

namespace IwSdk.Component.RideOn
{
    /// <summary>
    /// Something an avatar can ride on (a vehicle, a moving floor); SerialId names it to the
    /// other players so they attach the rider to the same object.
    /// </summary>
    public class IW_RideOnTarget : MonoBehaviour
    {
        //--------------------------------------------------------------
        [SerializeField] uint serialId_ = 0;

        //--------------------------------------------------------------
        public uint SerialId => serialId_;
    }
}
