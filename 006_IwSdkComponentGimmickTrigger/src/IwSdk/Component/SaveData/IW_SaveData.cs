using UnityEngine;
using IwSdk.Component.Gimmick;

namespace IwSdk.Component.SaveData
{
    public class IW_SaveData : MonoBehaviour
    {
    }
}
