using UnityEngine;
using IwSdk.Component.Gimmick;

namespace IwSdk.Component.Area
{
    public class IW_PrivateSpeakerArea : IW_AreaBase
    {
    }
}
