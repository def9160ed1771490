/*
 * Callback and Task forms of the same three calls, each on a license id: read the license,
 * download the model file, or download its optimized file.
 */
using System;
using System.Threading.Tasks;
using Caldatra.VroidSdk.Api.DataModel;

namespace Caldatra.VroidSdk.Api
{
    /// <summary>
    /// Reads download licenses and downloads the model files they allow.
    /// </summary>
    public interface IModelDownloadable
    {
        void GetDownloadLicenses(string licenseId, Action<DownloadLicense> onSuccess, Action<ApiErrorFormat> onError);

        /// <summary>
        /// Progress goes to onProgress; ModelDataCache.Fetch calls either this or the optimized
        /// download, depending on its optimized flag.
        /// </summary>
        void GetDownloadLicensesDownload(string licenseId, Action<byte[]> onSuccess, Action<float> onProgress,
            Action<ApiErrorFormat> onError);

        void GetDownloadLicensesOptimizedDownload(string licenseId, Action<byte[]> onSuccess, Action<float> onProgress,
            Action<ApiErrorFormat> onError);

        Task<DownloadLicense> GetDownloadLicensesAsync(string licenseId);

        Task<byte[]> GetDownloadLicensesDownloadAsync(string licenseId, Action<float> onProgress);

        Task<byte[]> GetDownloadLicensesOptimizedDownloadAsync(string licenseId, Action<float> onProgress);
    }
}
