using UnityEngine;
using IwSdk.Component.Gimmick;

namespace IwSdk.Component.Gimmick.Gadget
{
    public class IW_Slide : IW_GimmickBase
    {
    }
}
