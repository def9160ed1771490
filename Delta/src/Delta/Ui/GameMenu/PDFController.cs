/*
 * Loads PDF documents listed in the scene's IW_PDFBank and renders their pages as textures for a
 * UI Image. MakePdfDocument returns the cached document when the bank index matches, otherwise
 * reads embedded bytes or a local file, or starts a download coroutine and returns null; callers
 * then wait on WaitDownloadEnd and read PdfData.document. One document and one page texture are
 * held at a time, and SetDocument and UnloadPdfResources release the old ones. Page navigation
 * takes the index by ref and re-renders through SetPDFImage, while thumbnails are rendered apart
 * and freed right after PNG encoding.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

using Paroxe.PdfRenderer;
using IwSdk.Component.Gimmick.World;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 共有する PDF の読み込みと表示。ワールドの PDF バンク(IW_PDFBank)の番号で文書を作り、
    /// URL の文書はダウンロードしてから使う。ページはテクスチャにしてスクリーンの Image に貼る
    /// </summary>
    public class PDFController : MonoBehaviour
    {
        /// <summary>
        /// 読み込んだ文書
        /// </summary>
        public class PdfDataInfo
        {
            /// <summary>
            /// -1 with a null document is the empty state that UnloadPdfResources restores, so no
            /// lookup treats it as loaded.
            /// </summary>
            public int bankIdx = -1;
            public PDFDocument document = null;
        }

        /// <summary>ページを描くときの長辺のピクセル数</summary>
        private const int RENDER_SIZE = 2048;
        /// <summary>サムネイルの長辺のピクセル数</summary>
        private const int THUMBNAIL_SIZE = 256;

        /// <summary>今の文書(ダウンロード中は前の文書のまま)</summary>
        public PdfDataInfo PdfData { get; private set; } = new PdfDataInfo();

        /// <summary>ダウンロード中か</summary>
        public bool isDownload { get; private set; } = false;

        /// <summary>
        /// Destroyed before each new page is rendered, so only one page texture is alive at a time.
        /// </summary>
        private Texture2D pageTexture_ = null;

        /// <summary>
        /// バンクの bankIdx 番の文書を作る。ダウンロードが要るときは始めて null を返す
        /// (WaitDownloadEnd の後に PdfData.document を使う)
        /// </summary>
        public PDFDocument MakePdfDocument(int bankIdx)
        {
            // Asking again for the loaded index neither reloads nor re-downloads.
            if (PdfData.document != null && PdfData.bankIdx == bankIdx)
            {
                return PdfData.document;
            }
            var bank = FindObjectOfType<IW_PDFBank>();
            // No bank in the scene or an index outside its list gives null without starting a
            // download.
            if (bank == null || bankIdx < 0 || bank.PDFList_.Count <= bankIdx)
            {
                return null;
            }
            var data = bank.PDFList_[bankIdx];
            // Source order: embedded bytes first, then a local file at path_, then path_ used as a
            // URL.
            if (data.buff_ != null)
            {
                return SetDocument(bankIdx, data.buff_.bytes);
            }
            if (File.Exists(data.path_))
            {
                return SetDocument(bankIdx, File.ReadAllBytes(data.path_));
            }
            // Only one download runs at a time; a call during a download returns null without
            // queueing, and an empty path never starts one.
            if (!isDownload && !string.IsNullOrEmpty(data.path_))
            {
                StartCoroutine(Download(bankIdx, data.path_));
            }
            return null;
        }

        private IEnumerator Download(int bankIdx, string url)
        {
            // Set before the first yield so WaitDownloadEnd sees the download from the start.
            isDownload = true;
            using (var request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.Success)
                {
                    // On failure PdfData is left as it was, so waiting callers find the previous
                    // document or null.
                    SetDocument(bankIdx, request.downloadHandler.data);
                }
                else
                {
                    Debug.LogWarningFormat("PDFController: download of {0} failed: {1}", url, request.error);
                }
            }
            // Cleared after the request is disposed in both outcomes, which lets WaitDownloadEnd
            // finish.
            isDownload = false;
        }

        private PDFDocument SetDocument(int bankIdx, byte[] bytes)
        {
            // Releases the old document and page texture before the new document replaces them.
            UnloadPdfResources();
            PdfData = new PdfDataInfo { bankIdx = bankIdx, document = new PDFDocument(bytes) };
            return PdfData.document;
        }

        /// <summary>
        /// ダウンロードが終わるのを待って onEnd を呼ぶ
        /// </summary>
        public IEnumerator WaitDownloadEnd(Action onEnd)
        {
            // Checks once per frame; with no download running, onEnd is called without waiting a
            // frame.
            while (isDownload)
            {
                yield return null;
            }
            onEnd?.Invoke();
        }

        /// <summary>
        /// 文書の pageIdx ページをスクリーンに貼る。scale は拡大率、imagePos はスクリーン上の位置
        /// </summary>
        public void SetPDFImage(PDFDocument document, Image screen, int pageIdx, float scale, Vector3 imagePos)
        {
            // Missing inputs or an out-of-range page leave the screen unchanged.
            if (document == null || screen == null || pageIdx < 0 || document.GetPageCount() <= pageIdx)
            {
                return;
            }
            if (pageTexture_ != null)
            {
                Destroy(pageTexture_);
            }
            pageTexture_ = RenderPage(document, pageIdx, RENDER_SIZE);
            screen.sprite = Sprite.Create(pageTexture_, new Rect(0, 0, pageTexture_.width, pageTexture_.height), new Vector2(0.5f, 0.5f));
            screen.rectTransform.localScale = new Vector3(scale, scale, 1f);
            screen.rectTransform.anchoredPosition = imagePos;
        }

        /// <summary>
        /// 次のページへ(最後のページなら動かない)
        /// </summary>
        public void NextPage(int bankIdx, Image screen, ref int pageIdx, float scale, Vector3 imagePos)
        {
            var document = MakePdfDocument(bankIdx);
            // Nothing moves at the last page or while the document is not ready: with 5 pages and
            // pageIdx 4, pageIdx stays 4. MakePdfDocument may also start a download here.
            if (document == null || pageIdx + 1 >= document.GetPageCount())
            {
                return;
            }
            ++pageIdx;
            SetPDFImage(document, screen, pageIdx, scale, imagePos);
        }

        /// <summary>
        /// 前のページへ(最初のページなら動かない)
        /// </summary>
        public void PrevPage(int bankIdx, Image screen, ref int pageIdx, float scale, Vector3 imagePos)
        {
            var document = MakePdfDocument(bankIdx);
            // pageIdx 0 stays 0; a document that is not ready also leaves it unchanged.
            if (document == null || pageIdx <= 0)
            {
                return;
            }
            --pageIdx;
            SetPDFImage(document, screen, pageIdx, scale, imagePos);
        }

        /// <summary>
        /// ページのサムネイルの PNG
        /// </summary>
        public byte[] GetThumbnailImageBytes(PDFDocument document, int pageIdx)
        {
            if (document == null || pageIdx < 0 || document.GetPageCount() <= pageIdx)
            {
                return null;
            }
            // The texture is destroyed right after encoding, as only the PNG bytes are returned.
            var texture = RenderPage(document, pageIdx, THUMBNAIL_SIZE);
            var bytes = texture.EncodeToPNG();
            Destroy(texture);
            return bytes;
        }

        /// <summary>
        /// 文書と貼ったテクスチャを捨てる
        /// </summary>
        public void UnloadPdfResources()
        {
            if (pageTexture_ != null)
            {
                Destroy(pageTexture_);
                pageTexture_ = null;
            }
            // A fresh empty info means the next MakePdfDocument for any index loads again.
            PdfData.document?.Dispose();
            PdfData = new PdfDataInfo();
        }

        private static Texture2D RenderPage(PDFDocument document, int pageIdx, int longSide)
        {
            Vector2 size = document.GetPageSize(pageIdx);
            // Scales the longer side to longSide: a 612x792 page at 2048 gives ratio about 2.586,
            // so 1583x2048 pixels; the floor of 1 avoids dividing by zero for a zero size.
            float ratio = longSide / Mathf.Max(size.x, size.y, 1f);
            using (var renderer = new PDFRenderer())
            {
                // Each side is kept at least 1 pixel, and the renderer is disposed once the
                // texture is made.
                return renderer.RenderPageToTexture(document.GetPage(pageIdx),
                    Mathf.Max(1, Mathf.RoundToInt(size.x * ratio)), Mathf.Max(1, Mathf.RoundToInt(size.y * ratio)));
            }
        }
    }
}
