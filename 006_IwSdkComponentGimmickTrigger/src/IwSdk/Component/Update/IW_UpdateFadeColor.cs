using UnityEngine;
using IwSdk.Component.Gimmick;

namespace IwSdk.Component.Update
{
    public class IW_UpdateFadeColor : IW_UpdateBase
    {
    }
}
