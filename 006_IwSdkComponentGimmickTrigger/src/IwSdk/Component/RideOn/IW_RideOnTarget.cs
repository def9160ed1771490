using UnityEngine;
using IwSdk.Component.Gimmick;

namespace IwSdk.Component.RideOn
{
    public class IW_RideOnTarget : MonoBehaviour
    {
    }
}
