using UnityEngine;
using IwSdk.Component.Gimmick;

namespace IwSdk.Component.Gimmick.Avatar
{
    public class IW_Mirror : MonoBehaviour
    {
    }
}
