using UnityEngine;

namespace IwSdk.Component.Gimmick.World.Housing
{
    /// <summary>
    /// Base of the housing interior markers: a component on a placed interior piece whose
    /// subclass names the kind of piece (carpet, floor, wall ...).
    /// </summary>
    public class IW_HousingInteriorBase : MonoBehaviour
    {
        //--------------------------------------------------------------
    }
}
