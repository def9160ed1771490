/*
 * Holds one entry of the older temporary model cache format, with path and times kept as strings.
 * ExpiresAtDateTime parses the expiry with DateTime.Parse, which throws on text it cannot read.
 */
using System;
using System.Runtime.Serialization;

namespace Caldatra.VroidSdk.Cache.Legacy
{
    /// <summary>
    /// 一時3Dモデルキャッシュの期限切れデータ
    /// </summary>
    [DataContract]
    internal sealed class LegacyCacheData
    {
        [DataMember(Name = "_filePath")]
        public string FilePath { set; get; }

        [DataMember(Name = "_lastAccessTime")]
        public string LastAccessTime { set; get; }

        [DataMember(Name = "_expiresAt")]
        public string ExpiresAt { set; get; }

        public DateTime ExpiresAtDateTime()
        {
            return DateTime.Parse(ExpiresAt);
        }
    }
}
