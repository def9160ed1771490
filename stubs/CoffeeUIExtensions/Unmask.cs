// Stand-in for Coffee.UIExtensions' Unmask component, which cuts a hole in a UI mask. The stand-in engine
// draws nothing, so it is a plain component; its RectTransform gives the hole's size.
using UnityEngine;

namespace Coffee.UIExtensions
{
    public class Unmask : MonoBehaviour
    {
    }
}
