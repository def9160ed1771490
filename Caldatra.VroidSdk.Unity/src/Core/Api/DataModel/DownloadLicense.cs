using System;
using System.Globalization;

namespace Caldatra.VroidSdk.Api.DataModel
{
    /// <summary>
    /// Permission to download one version of a character model until expires_at.
    /// </summary>
    public class DownloadLicense
    {
        public string id;
        public string character_model_id;
        public string character_model_version_id;
        public string expires_at;

        /// <summary>
        /// Name of the cached model file: licenses for the same model version share it.
        /// </summary>
        public string FileName => character_model_version_id;

        /// <summary>
        /// expires_at (ISO 8601) in UTC.
        /// </summary>
        public DateTime ExpiresAtDateTime()
        {
            return DateTime.Parse(expires_at, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }
}
