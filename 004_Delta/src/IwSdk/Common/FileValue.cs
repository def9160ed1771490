using System;

namespace IwSdk.Common
{
    /// <summary>
    /// キャッシュしたファイルの情報。ファイル名が空ならキャッシュは無い
    /// </summary>
    [Serializable]
    public class FileValue
    {
        /// <summary>キャッシュのファイル名</summary>
        public string fileName_ = "";

        /// <summary>キャッシュしたデータのバージョン</summary>
        public int versionId_;

        /// <summary>ファイルの種類</summary>
        public int fileType_;
    }
}
