using System;
using System.Threading.Tasks;

namespace Caldatra.VroidSdk.Networking.Connections
{
    /// <summary>
    /// One request to one URL. Each verb comes in a callback form, whose onError receives non-2xx
    /// replies and network errors, and a Task form, whose task faults with
    /// HttpRequestFailedException in those cases.
    /// </summary>
    public interface IHttpConnection
    {
        /// <summary>
        /// Called with a value from 0 to 1 while the response is downloaded.
        /// </summary>
        Action<float> OnDownloadProgressChanged { get; set; }
        Action<float> OnUploadProgressChanged { get; set; }
        IHttpParam Param { get; set; }

        void GetAsync(Action<IHttpResponse> onSuccess, Action<HttpRequestFailedException> onError);
        Task<IHttpResponse> GetAsync();
        void PostAsync(Action<IHttpResponse> onSuccess, Action<HttpRequestFailedException> onError);
        Task<IHttpResponse> PostAsync();
        void PutAsync(Action<IHttpResponse> onSuccess, Action<HttpRequestFailedException> onError);
        Task<IHttpResponse> PutAsync();
        void DeleteAsync(Action<IHttpResponse> onSuccess, Action<HttpRequestFailedException> onError);
        Task<IHttpResponse> DeleteAsync();
    }
}
