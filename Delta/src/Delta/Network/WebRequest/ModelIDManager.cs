/*
 * Keeps the table that maps each downloaded binary ID to its cache file name, version and file
 * type, and converts it to and from JSON for saving. SetFileName and Remove change the table and
 * move the modification time forward. Loading from JSON adds entries without moving that time, so
 * a freshly loaded table does not look changed. JsonUtility cannot serialize a Dictionary, so the
 * table is written as an EntryList of id and value pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Network.WebRequest
{
    /// <summary>
    /// キャッシュしたバイナリのファイル(バイナリIDごとのファイル名・バージョン・形式)
    /// </summary>
    [Serializable]
    public class FileValue
    {
        public string fileName_ = "";   //!< キャッシュのファイル名(無ければ "")
        public int versionId_;          //!< バージョン
        public int fileType_;           //!< Constant.FileType の値
    }

    /// <summary>
    /// ダウンロードしたバイナリのIDとキャッシュファイルの対応表。
    /// AsyncBundleLoader が JSON にして暗号化して保存し、起動時に読み戻す。
    /// GetDate は表が最後に変わった時刻で、保存した時刻より新しければ保存し直す
    /// </summary>
    public class ModelIDManager
    {
        [Serializable]
        private class Entry
        {
            public string id;
            public FileValue value;
        }

        [Serializable]
        private class EntryList
        {
            public List<Entry> list = new List<Entry>();
        }

        private readonly Dictionary<string, FileValue> files_ = new Dictionary<string, FileValue>();

        private DateTime modified_ = DateTime.MinValue;

        /// <summary>保存中か(AsyncBundleLoader が立て、保存が済んだら下ろす)</summary>
        public bool SaveFlag { get; set; }

        /// <summary>
        /// バイナリIDのファイル。無ければファイル名が "" のもの
        /// </summary>
        public FileValue GetFileName(string binaryId)
        {
            FileValue value;
            if (binaryId != null && files_.TryGetValue(binaryId, out value))
            {
                // Returns the stored instance itself, so changing its fields changes the table
                // without updating GetDate.
                return value;
            }
            // Returns a fresh FileValue on every miss, including a null ID, so callers can test
            // fileName_ for empty instead of null.
            return new FileValue();
        }

        /// <summary>
        /// バイナリIDのファイルを登録する。同じIDならファイル名はそのまま使う
        /// </summary>
        /// <returns>キャッシュのファイル名</returns>
        public string SetFileName(string binaryId, int versionId, int fileType)
        {
            FileValue value;
            if (!files_.TryGetValue(binaryId, out value))
            {
                // A new ID gets a 32-digit hex GUID without hyphens as its file name. A known ID
                // keeps its name, and only its version and type are replaced.
                value = new FileValue { fileName_ = Guid.NewGuid().ToString("N") };
                files_[binaryId] = value;
            }
            value.versionId_ = versionId;
            value.fileType_ = fileType;
            Touch();
            return value.fileName_;
        }

        public void Remove(string binaryId)
        {
            // Only a real removal counts as a change, so removing an unknown ID leaves GetDate as
            // it was.
            if (files_.Remove(binaryId))
            {
                Touch();
            }
        }

        /// <summary>
        /// 表が最後に変わった時刻
        /// </summary>
        public DateTime GetDate()
        {
            return modified_;
        }

        public string DictionaryToJson()
        {
            var entries = new EntryList();
            foreach (var pair in files_)
            {
                entries.list.Add(new Entry { id = pair.Key, value = pair.Value });
            }
            return JsonUtility.ToJson(entries);
        }

        /// <summary>
        /// 保存した表を読み込む(変更とはみなさない)
        /// </summary>
        public void JsonToDiscionary(string json)
        {
            EntryList entries;
            try
            {
                entries = JsonUtility.FromJson<EntryList>(json);
            }
            catch (ArgumentException e)
            {
                Debug.LogWarning("ModelIDManager: " + e.Message);
                return;
            }
            if (entries?.list == null)
            {
                return;
            }
            foreach (var entry in entries.list)
            {
                if (!string.IsNullOrEmpty(entry.id) && entry.value != null)
                {
                    // Entries are merged over what is already in the table, and a later duplicate
                    // ID overwrites an earlier one.
                    files_[entry.id] = entry.value;
                }
            }
        }

        private void Touch()
        {
            var now = DateTime.UtcNow;
            // Keeps the time strictly increasing: if two changes fall in the same tick, or the
            // clock steps back, the time moves one tick past the last value, so a change never
            // looks older than an earlier save.
            modified_ = now > modified_ ? now : modified_.AddTicks(1);
        }
    }
}
