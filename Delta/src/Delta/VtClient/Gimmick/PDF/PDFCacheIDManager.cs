using System;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.VtClient.Gimmick.PDF
{
    /// <summary>
    /// The list of downloaded files and the time of each copy, kept as JSON in the (encrypted) cache file.
    /// It tells when the list has changed since it was last loaded or saved.
    /// </summary>
    public class PDFCacheIDManager
    {
        [Serializable]
        private class PDFCacheList
        {
            public List<PDFCacheDictionaryData> list_ = new List<PDFCacheDictionaryData>();
        }

        #region メンバー変数
        private Dictionary<string, PDFCacheDictionaryData> dictionary_ = new Dictionary<string, PDFCacheDictionaryData>();
        private int modifiedCount_ = 0;
        private int saveLoadCount_ = 0;
        #endregion

        #region プロパティ
        /// <summary>
        /// True while a save of the list is under way.
        /// </summary>
        public bool SaveFlag { get; set; }
        #endregion

        #region メソッド
        public PDFCacheDictionaryData SearchData(string fileName)
        {
            PDFCacheDictionaryData data;
            dictionary_.TryGetValue(fileName, out data);
            return data;
        }

        /// <summary>
        /// Records (or updates) a downloaded file and the time of its copy.
        /// </summary>
        public void SetFileName(string fileName, uint unixTime)
        {
            PDFCacheDictionaryData data;
            if (!dictionary_.TryGetValue(fileName, out data))
            {
                data = new PDFCacheDictionaryData();
                data.fileName_ = fileName;
                dictionary_.Add(fileName, data);
            }
            data.unixTime_ = unixTime;
            modifiedCount_++;
        }

        public void JsonToDicsionary(string json)
        {
            PDFCacheList cacheList = JsonUtility.FromJson<PDFCacheList>(json);
            dictionary_.Clear();
            if (cacheList != null && cacheList.list_ != null)
            {
                foreach (PDFCacheDictionaryData data in cacheList.list_)
                {
                    if (data != null && !string.IsNullOrEmpty(data.fileName_))
                    {
                        dictionary_[data.fileName_] = data;
                    }
                }
            }
            modifiedCount_++;
        }

        public string DictionaryToJson()
        {
            PDFCacheList cacheList = new PDFCacheList();
            cacheList.list_.AddRange(dictionary_.Values);
            return JsonUtility.ToJson(cacheList);
        }

        /// <summary>
        /// True when the list changed after the last SynchroSaveLoadDate.
        /// </summary>
        public bool IsModifiedData()
        {
            return modifiedCount_ != saveLoadCount_;
        }

        /// <summary>
        /// Marks the list as matching the cache file (just loaded or saved).
        /// </summary>
        public void SynchroSaveLoadDate()
        {
            saveLoadCount_ = modifiedCount_;
        }
        #endregion
    }
}
