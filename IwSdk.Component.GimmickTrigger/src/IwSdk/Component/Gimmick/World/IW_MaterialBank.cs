using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.World
{
    /// <summary>
    /// The world's list of materials that material actions refer to by index.
    /// </summary>
    public class IW_MaterialBank : MonoBehaviour
    {
        //--------------------------------------------------------------
        [SerializeField] List<Material> materials_ = new List<Material>();

        //--------------------------------------------------------------
        // index番目のマテリアル。範囲外はnull
        public Material GetMaterial(int index)
        {
            return (0 <= index && index < materials_.Count) ? materials_[index] : null;
        }
    }
}
