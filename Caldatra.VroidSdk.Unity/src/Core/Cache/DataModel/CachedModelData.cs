using System;
using System.Runtime.Serialization;

namespace Caldatra.VroidSdk.Cache.DataModel
{
    /// <summary>
    /// One cached model file: its name, when it was last used and until when its license allows
    /// keeping it. The data member names are the index file's format.
    /// </summary>
    [DataContract]
    public sealed class CachedModelData
    {
        [DataMember(Name = "fileName")]
        public string FileName { get; private set; }

        /// <summary>
        /// UTC.
        /// </summary>
        [DataMember(Name = "lastAccessTime")]
        public DateTime LastAccessTime { get; private set; }

        /// <summary>
        /// UTC.
        /// </summary>
        [DataMember(Name = "expiresAt")]
        public DateTime ExpiresAt { get; private set; }

        public CachedModelData(string fileName, DateTime expiresAt)
        {
            FileName = fileName;
            ExpiresAt = expiresAt.ToUniversalTime();
            LastAccessTime = DateTime.UtcNow;
        }

        public bool IsExpired()
        {
            return DateTime.UtcNow >= ExpiresAt;
        }

        /// <summary>
        /// Called when the file is used again under a new license: the later expiry wins and the
        /// entry counts as just used.
        /// </summary>
        public void UpdateToLongestExpirationTime(DateTime expiresAt)
        {
            expiresAt = expiresAt.ToUniversalTime();
            if (expiresAt > ExpiresAt)
            {
                ExpiresAt = expiresAt;
            }
            LastAccessTime = DateTime.UtcNow;
        }
    }
}
