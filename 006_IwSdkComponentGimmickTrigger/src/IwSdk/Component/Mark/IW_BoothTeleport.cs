using UnityEngine;
using IwSdk.Component.Gimmick;

namespace IwSdk.Component.Mark
{
    public class IW_BoothTeleport : MonoBehaviour
    {
    }
}
