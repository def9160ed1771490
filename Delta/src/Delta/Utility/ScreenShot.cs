/*
 * Copies the rendered frame into a caller's texture one band of rows per frame, reading from the
 * camera's target texture when it has one and otherwise from whatever render target is active.
 * TakeScreenShot starts the coroutine, isSplitReadingPixels blocks a second start until the copy
 * ends, and onFinished runs only after Apply.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Delta.Utility {
    /// <summary>
    /// カメラに付けて、描画が終わった後の画面をテクスチャに読む。
    /// 読み取りは数フレームに分け、その間 isSplitReadingPixels が true になる
    /// </summary>
    public class ScreenShot : MonoBehaviour {
        /// <summary>1 フレームで読む行数</summary>
        private const int SplitRows = 256;

        /// <summary>分割して読み取り中か</summary>
        public bool isSplitReadingPixels { get; private set; }

        /// <summary>
        /// 撮影する。texture の大きさだけ読み、終わったら onFinished を呼ぶ(読み取り中なら何もしない)
        /// </summary>
        public void TakeScreenShot(Texture2D texture, Action onFinished) {
            if (isSplitReadingPixels || texture == null) {
                return;
            }
            StartCoroutine(ReadPixels(texture, onFinished));
        }

        private IEnumerator ReadPixels(Texture2D texture, Action onFinished) {
            isSplitReadingPixels = true;
            var camera = GetComponent<Camera>();
            for (int y = 0; y < texture.height; y += SplitRows) {
                // ReadPixels must run after rendering has finished, so each band waits for the end
                // of its own frame.
                yield return new WaitForEndOfFrame();
                var previous = RenderTexture.active;
                if (camera != null && camera.targetTexture != null) {
                    RenderTexture.active = camera.targetTexture;
                }
                // The last band is clipped to what is left: a 600-row texture reads 256, 256 and
                // then 88 rows, at y 0, 256 and 512.
                int rows = Mathf.Min(SplitRows, texture.height - y);
                texture.ReadPixels(new Rect(0, y, texture.width, rows), 0, y, false);
                RenderTexture.active = previous;
            }
            texture.Apply();
            isSplitReadingPixels = false;
            onFinished?.Invoke();
        }
    }
}
