using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.World
{
    /// <summary>
    /// The world's list of textures that texture actions refer to by index.
    /// </summary>
    public class IW_TextureBank : MonoBehaviour
    {
        //--------------------------------------------------------------
        [SerializeField] List<Texture> textures_ = new List<Texture>();

        //--------------------------------------------------------------
        // index番目のテクスチャ。範囲外はnull
        public Texture GetTexture(int index)
        {
            return (0 <= index && index < textures_.Count) ? textures_[index] : null;
        }
    }
}
