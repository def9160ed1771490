/*
 * Allows teleporting onto this area only when the user's room authority is at least the serialized
 * authorityType, compared by enum order.
 */
using UnityEngine;
using Delta.Avatar;
using IwSdk.Common.Constant;
using Delta.Core.Utility;

namespace Delta.Device
{
    public class TeleportAreaVr : MonoBehaviour
    {
        [SerializeField]
        IW_AuthorityType authorityType;
        public bool canTeleport()
        {
            if (UserInfoManager.getInstance.userRoomAuthority >= authorityType)
            {
                return true;
            }
            return false;
        }
    }
}
