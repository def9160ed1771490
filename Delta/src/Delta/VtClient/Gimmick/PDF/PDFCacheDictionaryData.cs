using System;

namespace Delta.VtClient.Gimmick.PDF
{
    /// <summary>
    /// One downloaded file in the cache list: its name (folder and file) and the unix time of the copy on
    /// disk.
    /// </summary>
    [Serializable]
    public class PDFCacheDictionaryData
    {
        public string fileName_;
        public uint unixTime_;
    }
}
