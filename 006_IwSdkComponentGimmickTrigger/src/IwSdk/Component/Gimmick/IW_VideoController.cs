using UnityEngine;
using IwSdk.Component.Gimmick;

namespace IwSdk.Component.Gimmick
{
    public class IW_VideoController : IW_GimmickBase
    {
    }
}
