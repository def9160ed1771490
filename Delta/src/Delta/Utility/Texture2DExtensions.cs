/*
 * Conversions that produce readable RGBA Texture2D copies from other textures, webcam frames or
 * encoded image bytes, plus rotations that build new textures by remapping GetPixels32 indices.
 * Each method allocates a new texture and leaves its source unchanged. The 90 and 270 rotations
 * swap width and height.
 */
using UnityEngine;

namespace Delta.Utility
{
    public static class Texture2DExtensions
    {
        public static Texture2D TextureToTexture2D(Texture source)
        {
            // ReadPixels copies from the active render texture, so the source is first blitted
            // into a temporary texture that is made active. Afterwards the previous active target
            // is restored and the temporary released, so other rendering is unaffected.
            var previous = RenderTexture.active;
            var temporary = RenderTexture.GetTemporary(source.width, source.height,
                0, RenderTextureFormat.Default);

            Graphics.Blit(source, temporary);
            RenderTexture.active = temporary;

            var texture = new Texture2D(source.width, source.height,
                TextureFormat.RGBA32, false);

            texture.ReadPixels(new Rect(0f, 0f, temporary.width, temporary.height), 0, 0);
            texture.Apply();

            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(temporary);

            return (texture);
        }

        public static Texture2D WebCamTextureToTexture2D(WebCamTexture source)
        {
            var texture = new Texture2D
                (source.width, source.height, TextureFormat.RGBA32, false);
            Debug.Log("WebCamTextureToTexture2D texture width : " + texture.width);
            Debug.Log("WebCamTextureToTexture2D texture height : " + texture.height);

            // Takes the webcam's current frame at its reported size.
            texture.SetPixels(source.GetPixels());
            texture.Apply();

            return (texture);
        }

        public static Texture2D LoadFromBytes(byte[] data)
        {
            Debug.Log("Texture2DExtension.LoadFromBytes data lenght : " + data.Length);

            // The 2×2 size is a placeholder; LoadImage resizes the texture to the decoded image.
            // Null data throws earlier, at the length log.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            texture.LoadImage(data);
            Debug.Log("Texture2DExtension.LoadFromBytes texture width : " + texture.width);
            Debug.Log("Texture2DExtension.LoadFromBytes texture height : " + texture.height);

            return (texture);
        }

        //90度回転
        public static Texture2D Rotate90(Texture2D originalTexture)
        {
            //縦横ピクセル数の取得
            var originalPixels = originalTexture.GetPixels32();
            Color32[] rotatedPixels = new Color32[originalPixels.Length];
            int originalWidth = originalTexture.width;
            int originalHeight = originalTexture.height;

            // Example with width 3 and height 2: pixel i 0, j 0 writes destination index 1 and
            // reads source index 5. The source is read back to front, which equals applying
            // Rotate270 to the Rotate180 of the image.
            for (int i = 0; i < originalHeight; i++)
            {
                for (int j = 0; j < originalWidth; j++)
                {
                    //90度回転後の座標計算
                    var x = (j + 1) * originalHeight - i - 1;
                    //Configurationファイルに記入する座標は左上が(0, 0)なので数式は非対称
                    var y = originalPixels.Length - 1 - (i * originalWidth + j);

                    rotatedPixels[x] = originalPixels[y];
                }
            }
            Texture2D rotatedTexture = new Texture2D(originalHeight, originalWidth);
            rotatedTexture.SetPixels32(rotatedPixels);
            rotatedTexture.Apply();

            return (rotatedTexture);
        }

        public static Texture2D Rotate180(Texture2D originalTexture)
        {
            var originalPixels = originalTexture.GetPixels32();
            Color32[] rotatedPixels = new Color32[originalPixels.Length];
            int originalWidth = originalTexture.width;
            int originalHeight = originalTexture.height;

            for (int i = 0; i < originalPixels.Length; i++)
            {
                // Reversing the whole row-major array flips both axes at once; with 4 pixels,
                // index 0 goes to 3 and index 3 to 0.
                rotatedPixels[originalPixels.Length - i - 1] = originalPixels[i];
            }

            Texture2D rotatedTexture = new Texture2D(originalWidth, originalHeight);
            rotatedTexture.SetPixels32(rotatedPixels);
            rotatedTexture.Apply();

            return (rotatedTexture);
        }

        //270度回転
        public static Texture2D Rotate270(Texture2D originalTexture)
        {
            //縦横ピクセル数の取得
            var originalPixels = originalTexture.GetPixels32();
            Color32[] rotatedPixels = new Color32[originalPixels.Length];
            int originalWidth = originalTexture.width;
            int originalHeight = originalTexture.height;

            for (int i = 0; i < originalHeight; i++)
            {
                for (int j = 0; j < originalWidth; j++)
                {
                    //回転後の座標計算
                    var x = (j + 1) * originalHeight - i - 1;
                    //Configurationファイルに記入する座標は左上が(0, 0)なので数式は非対称
                    var y = i * originalWidth + j;

                    // Same destination index as Rotate90, but the source is read in order: with
                    // width 3 and height 2, source 0 goes to destination 1 and source 5 to
                    // destination 4.
                    rotatedPixels[x] = originalPixels[y];
                }
            }
            Texture2D rotatedTexture = new Texture2D(originalHeight, originalWidth);
            rotatedTexture.SetPixels32(rotatedPixels);
            rotatedTexture.Apply();

            return (rotatedTexture);
        }
    }
}
