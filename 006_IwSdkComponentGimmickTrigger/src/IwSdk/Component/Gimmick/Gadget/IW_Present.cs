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
        public uint PresentGimmickId { get; set; } = 0;
    }
}
