using UnityEngine;
using IwSdk.Component.Gimmick;

namespace IwSdk.Component.Gimmick.World
{
    public class IW_World : MonoBehaviour
    {
    }
}
