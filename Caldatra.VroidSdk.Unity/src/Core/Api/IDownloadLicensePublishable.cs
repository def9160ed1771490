using System;
using Caldatra.VroidSdk.Api.DataModel;

namespace Caldatra.VroidSdk.Api
{
    /// <summary>
    /// Issues download licenses for character models (needs a signed-in account), and downloads
    /// through them.
    /// </summary>
    public interface IDownloadLicensePublishable : IModelDownloadable
    {
        void PostDownloadLicenses(string characterModelId, Action<DownloadLicense> onSuccess, Action<ApiErrorFormat> onError);
    }
}
