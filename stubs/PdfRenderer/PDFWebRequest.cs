// Stand-in for Paroxe.PdfRenderer's PDFWebRequest: downloads a PDF file over HTTP (through the engine
// stand-in's UnityWebRequest) and gives its bytes once done.
using System;
using UnityEngine.Networking;

namespace Paroxe.PdfRenderer
{
    public class PDFWebRequest : IDisposable
    {
        private readonly UnityWebRequest request;

        public PDFWebRequest(string url)
        {
            request = UnityWebRequest.Get(url);
        }

        public void SendWebRequest()
        {
            request.SendWebRequest();
        }

        public bool isDone { get { return request.isDone; } }

        public float downloadProgress { get { return request.downloadProgress; } }

        public string error { get { return request.error; } }

        /// <summary>The downloaded file; null until done, or when the request failed.</summary>
        public byte[] bytes
        {
            get { return request.isDone && string.IsNullOrEmpty(request.error) ? request.downloadHandler.data : null; }
        }

        public void Dispose()
        {
            request.Dispose();
        }
    }
}
