/*
 * Tracks whether a collider on the Delta_Player layer is inside this object's trigger, exposing
 * the result through _getdetectionFlag.
 */
using UnityEngine;

namespace IwSdk.Component.Area
{
    public class IW_AvatarDetectionArea : MonoBehaviour
    {
        private bool _detectionFlag = false;
        public bool _getdetectionFlag{get=> _detectionFlag;}

        //--- Area用トリガーコールバック ---
        public void OnTriggerEnter(Collider other)
        {
            if(other.gameObject.layer == LayerMask.NameToLayer("Delta_Player"))
            {
                _detectionFlag = true;
                
            }
        }
        /// <summary>
        /// A single player collider leaving clears the flag even if another is still inside,
        /// because only a boolean is kept, not a count.
        /// </summary>
        public void OnTriggerExit(Collider other)
        {
            if(other.gameObject.layer == LayerMask.NameToLayer("Delta_Player"))
            {
                _detectionFlag = false;
            }
        }
    }
}
