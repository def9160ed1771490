using UnityEngine;
using IwSdk.Component.Gimmick;

namespace IwSdk.Component.Area
{
    public class IW_WebVideoPlayerArea : IW_AreaBase
    {
    }
}
