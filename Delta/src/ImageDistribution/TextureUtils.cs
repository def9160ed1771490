/*
 * Static helpers for CPU-side Texture2D edits: vertical flip, centred crop, bilinear resize, GPU
 * resize into a new texture and solid fill. Scale stores ratios and row widths in static fields
 * that BilinearScale then reads, so the two run as one step.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace ImageDistribution
{
    public class TextureUtils
    {
        /// <summary>
        /// Row widths of the source (w1) and destination (w2) arrays; ratioX and ratioY are the
        /// source step per destination pixel. Scale sets all four before BilinearScale reads them.
        /// </summary>
        private static int w1;
        private static float ratioX;
        private static float ratioY;
        private static int w2;

        /// <summary>
        /// Swaps row y with row height-1-y over the lower half: for height 5, rows 0 and 4 and rows
        /// 1 and 3 swap, and row 2 stays. The pixel array is row-major, so row y starts at y*width.
        /// </summary>
        public static void Flip(Texture2D texture)
        {
            int width = texture.width;
            int height = texture.height;
            Color32[] data = texture.GetPixels32();

            for (int y = 0; y < height / 2; y++)
            {
                int yIndex1 = y * width;
                int yIndex2 = (height - y - 1) * width;

                for (int x = 0; x < width; x++)
                {
                    Color32 color = data[yIndex1 + x];
                    data[yIndex1 + x] = data[yIndex2 + x];
                    data[yIndex2 + x] = color;
                }
            }

            texture.SetPixels32(data);
            texture.Apply();
        }

        public static Texture2D Crop(Texture2D srcTex, int desWidth, int desHeight)
        {
            Texture2D desTex = new Texture2D(desWidth, desHeight);
            Crop(srcTex, desTex);
            return desTex;
        }

        public static void Crop(Texture2D srcTex, Texture2D desTex)
        {
            int startX = 0;
            int startY = 0;
            int width = Mathf.Min(desTex.width, srcTex.width);
            int height = Mathf.Min(desTex.height, srcTex.height);

            // When the source is larger, startX is the whole surplus and GetPixels starts at half
            // of it, so the crop is centred: 640 wide into 480 gives startX 160 and reads columns
            // 80 to 559.
            if (srcTex.width > desTex.width)
            {
                startX = srcTex.width - desTex.width;
                width = desTex.width;
            }

            if (srcTex.height > desTex.height)
            {
                startY = srcTex.height - desTex.height;
                height = desTex.height;
            }

            // If srcTex is smaller than desTex in a dimension, width or height is the srcTex
            // size and only that block is written to desTex.
            Color[] pixels = srcTex.GetPixels(startX / 2, startY / 2, width, height);
            desTex.SetPixels(0, 0, width, height, pixels);
            desTex.Apply();
        }

        /// <summary>
        /// The scaled colours are computed before Resize, because the texture's old contents are
        /// not kept across Resize, and are written back at the new size.
        /// </summary>
        public static void Scale(Texture2D srcTex, int desWidth, int desHeight)
        {
            Color[] pixels = Scale(srcTex.GetPixels(), srcTex.width, srcTex.height, desWidth, desHeight);
            srcTex.Resize(desWidth, desHeight);
            srcTex.SetPixels(pixels);
            srcTex.Apply();
        }

        public static Color[] Scale(Color[] srcColors, int srcWidth, int srcHeight, int desWidth, int desHeight)
        {
            Color[] desColors = new Color[desWidth * desHeight];
            // ratioX is (srcWidth-1)/desWidth, so the right neighbour m+1 stays inside the row:
            // 101 into 50 gives ratio 2, and j=49 reads columns 98 and 99. Rows work the same way.
            ratioX = (1.0f / (((float) desWidth) / (srcWidth - 1)));
            ratioY = (1.0f / (((float) desHeight) / (srcHeight - 1)));
            w1 = srcWidth;
            w2 = desWidth;
            BilinearScale(srcColors, desColors, 0, desHeight);
            return desColors;
        }

        public static Texture2D ResizeTexture(Texture2D srcTexture, int newWidth, int newHeight)
        {
            Texture2D tex = new Texture2D(newWidth, newHeight);
            Graphics.ConvertTexture(srcTexture, tex);
            return tex;
        }

        /// <summary>
        /// For destination row n, source rows i=floor(n*ratioY) and i+1 are each blended across by
        /// the fraction of j*ratioX, then the two results are blended by the fraction of n*ratioY.
        /// </summary>
        private static void BilinearScale(Color[] srcColors, Color[] desColors, int start, int end)
        {
            for (int n = start; n < end; n++)
            {
                int i = (int) Mathf.Floor(n * ratioY);
                int i1 = i * w1;
                int i2 = (i + 1) * w1;
                int yw = n * w2;

                for (int j = 0; j < w2; j++)
                {
                    int m = (int)Mathf.Floor(j * ratioX);
                    float v = (j * ratioX) - m;
                    desColors[yw + j] = ColorLerpUnclamped(ColorLerpUnclamped(srcColors[i1 + m], srcColors[i1 + m + 1], v), ColorLerpUnclamped(srcColors[i2 + m], srcColors[i2 + m + 1], v), (n * ratioY) - i);
                }
            }
        }
        /// <summary>
        /// Blends all four channels with no clamp; BilinearScale only passes fractions in [0,1).
        /// </summary>
        static Color ColorLerpUnclamped(Color c1, Color c2, float value)
        {
            return new Color(c1.r + (c2.r - c1.r) * value, c1.g + (c2.g - c1.g) * value, c1.b + (c2.b - c1.b) * value, c1.a + (c2.a - c1.a) * value);
        }

        /// <summary>
        /// Returns without change for a null or unreadable texture. The fast path sets one prepared
        /// array in a single call, the slow path sets each pixel; both end with Apply.
        /// </summary>
        public static void SetPixelFull(Texture2D texture, Color color, bool fast = true)
        {
            if (texture != null)
            {
                if (!texture.isReadable)
                {
                    return;
                }

                if (fast)
                {
                    Color[] pixels = new Color[texture.width * texture.height];
                    for (int i = 0; i < pixels.Length; i++)
                    {
                        pixels[i] = color;
                    }
                    texture.SetPixels(pixels);
                }
                else
                {
                    for (int x = 0; x < texture.width; x++)
                    {
                        for (int y = 0; y < texture.height; y++)
                        {
                            texture.SetPixel(x, y, color);
                        }
                    }
                }
                texture.Apply();
            }
        }
    }
}
