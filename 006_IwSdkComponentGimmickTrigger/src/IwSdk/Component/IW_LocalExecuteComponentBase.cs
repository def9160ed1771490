using UnityEngine;
using IwSdk.Component.Gimmick;

namespace IwSdk.Component
{
    public class IW_LocalExecuteComponentBase : MonoBehaviour
    {
    }
}
