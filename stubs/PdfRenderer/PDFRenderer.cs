// Stand-in for Paroxe.PdfRenderer's PDFRenderer and PDFViewer. Nothing is drawn here: a rendered page is a
// blank white texture of the size asked for; the viewer keeps where its bytes come from, the page to open at
// and the callback for its close button.
using System;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFRenderer : IDisposable
    {
        public Texture2D RenderPageToTexture(PDFPage page, int width, int height)
        {
            var texture = new Texture2D(width, height);
            var pixels = new Color32[width * height];
            for (int i = 0; i < pixels.Length; i++) {
                pixels[i] = new Color32(255, 255, 255, 255);
            }
            texture.SetPixels32(pixels);
            texture.Apply();
            return texture;
        }

        public void Dispose()
        {
        }
    }

    public class PDFViewer : MonoBehaviour
    {
        public Component BytesSupplierComponent;
        public string BytesSupplierFunctionName;
        public int LoadAtPageIndex;
        private Action closeCallback;

        public void SetCloseCallback(Action callback)
        {
            closeCallback = callback;
        }
    }
}
