using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A gimmick set off from a UI button (or by the client directly) rather than by a world
    /// event; its actions sit under it.
    /// </summary>
    public class IW_Trigger : IW_GimmickBase
    {
        //--------------------------------------------------------------
    }
}
