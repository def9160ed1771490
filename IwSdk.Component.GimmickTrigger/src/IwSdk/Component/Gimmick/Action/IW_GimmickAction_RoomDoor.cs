using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Door of a room: moves the player to the room the door opens.
    /// </summary>
    public class IW_GimmickAction_RoomDoor : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_ROOM_DOOR;
        }
    }
}
