using IwSdk.Component.Gimmick.Action;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A present box of the room; the client numbers the boxes (PresentGimmickId) so an opening
    /// sent by one player finds the same box on the others.
    /// </summary>
    public class IW_Present : IW_GimmickBase
    {
        //--------------------------------------------------------------
        [SerializeField] IW_GimmickAction_RoomPresent actRoomPresent_ = null;     //開ける時のアクション
        [SerializeField] IW_GimmickAction_ObjectDestroy actObjectDestroy_ = null; //隠す時に消すアクション

        //--------------------------------------------------------------
        public uint PresentGimmickId { get; set; } = 0;
        public IW_GimmickAction_RoomPresent ActRoomPresent => actRoomPresent_;
        public IW_GimmickAction_ObjectDestroy ActObjectDestroy => actObjectDestroy_;
    }
}
