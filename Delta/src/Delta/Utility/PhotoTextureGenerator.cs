/*
 * Creates blank RGB24 textures whose height is photoResolusion and whose width follows the screen
 * aspect measured once in Awake.
 */
using UnityEngine;
namespace Delta.Utility {
    public class PhotoTextureGenerator : MonoBehaviour {
        public Texture2D Texture { get; private set; }
        public float TextureAspect { get; private set; }

        // PCのスクショの解像度によって画質が変わるのを防ぐため、記念ライブのスクショの縦の画質はPCの画質に依存しないように固定
        [SerializeField] private int photoResolusion = 0;
        private int photoResolusionHeight = 0;
        private int photoResolusionWidth = 0;

        private void Awake() {
            TextureAspect = (float)Screen.width / Screen.height;

            photoResolusionHeight = photoResolusion;
            // For example, 1080 on a 1920x1080 screen gives 1920 by 1080. The width is truncated,
            // not rounded.
            photoResolusionWidth = (int)(photoResolusion * TextureAspect);
        }

        /// <summary>
        /// 生成したテクスチャを渡す
        /// </summary>
        public Texture2D GenerateRenderTexture() {
            Texture = new Texture2D(photoResolusionWidth, photoResolusionHeight, TextureFormat.RGB24, false);
            return Texture;
        }
    }
}
