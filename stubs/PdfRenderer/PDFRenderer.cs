// Stand-in for Paroxe.PdfRenderer's PDFRenderer and PDFViewer. Nothing is drawn here: a rendered page is a
// blank white texture of the size asked for; the viewer keeps where its bytes come from, the page to open at
// and the callback for its close button. When it starts it reads its document from its bytes supplier (the named
// method of the component, called as the library calls it) and opens it at that page; its page buttons turn the
// page one on or back within the document.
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

        /// <summary>The document shown (null until the viewer has started with a supplier) and the page shown.</summary>
        public PDFDocument Document { get; private set; }
        public int CurrentPageIndex { get; private set; }

        void Start()
        {
            var supply = BytesSupplierComponent == null ? null : BytesSupplierComponent.GetType().GetMethod(BytesSupplierFunctionName ?? "", Type.EmptyTypes);
            if (supply == null || !(supply.Invoke(BytesSupplierComponent, null) is byte[] bytes)) return;
            Document = new PDFDocument(bytes);
            CurrentPageIndex = Mathf.Clamp(LoadAtPageIndex, 0, Math.Max(0, Document.GetPageCount() - 1));
        }

        public void GoToNextPage()
        {
            if (Document != null && CurrentPageIndex < Document.GetPageCount() - 1) CurrentPageIndex++;
        }

        public void GoToPreviousPage()
        {
            if (Document != null && CurrentPageIndex > 0) CurrentPageIndex--;
        }
    }
}
