using UnityEngine;
using IwSdk.Component.Gimmick;

namespace IwSdk.Component.SceneCamera
{
    public class IW_CameraParameter : MonoBehaviour
    {
    }
}
