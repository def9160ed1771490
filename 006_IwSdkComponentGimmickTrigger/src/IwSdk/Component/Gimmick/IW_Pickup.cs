using UnityEngine;
using IwSdk.Component.Gimmick;

namespace IwSdk.Component.Gimmick
{
    public class IW_Pickup : IW_GimmickBase
    {
    }
}
