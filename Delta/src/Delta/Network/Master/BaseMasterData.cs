/*
 * Loads one master table from a SQLite database that arrives as a byte array, and keeps its rows
 * as an array of IMasterDataRecord. LoadDB writes the bytes to a temporary file and opens it
 * read-only. It passes the connection to the subclass's LoadTable, which can fill the rows through
 * LoadRecords, then deletes the file and stores the version and update time. GetRecordValues reads
 * the rows back as a typed array, and ClearRecords returns the object to its unloaded state.
 */
namespace Delta.Network.Master {
    using System.IO;
    using System;
    using SQLite4Unity3d;
    using UnityEngine;

    /// <summary>
    /// マスターファイルのベース
    /// </summary>
    public abstract class BaseMasterData {
        public abstract string MasterName { get; }
        /// <summary>
        /// バージョン
        /// </summary>
        protected int version = 0;
        /// <summary>
        /// 最終更新日時(Unix時間(ゲーム内時間))
        /// </summary>
        protected ulong lastUpdate = 0;

        /// <summary>
        /// ロード済みフラグ
        /// </summary>
        protected bool isLoaded = false;

        /// <summary>
        /// Null until LoadRecords runs with a non-null query, and set back to null by ClearRecords.
        /// </summary>
        private IMasterDataRecord[] records = null;

        protected abstract void LoadTable(SQLiteConnection connection);

        /// <summary>
        /// Defaults to false; subclasses can override it to report true.
        /// </summary>
        public virtual bool IsStreamingAssets {
            get { return false; }
        }

        /// <summary>
        /// バージョン
        /// </summary>
        public int Version { get { return version; } }
        /// <summary>
        /// 最終更新日時(Unix時間(ゲーム内時間))
        /// </summary>
        public ulong LastUpdate { get { return lastUpdate; } }
        /// <summary>
        /// ロード済みフラグ
        /// </summary>
        public bool IsLoaded { get { return isLoaded; } }
        /// <summary>
        /// レコード配列
        /// </summary>
        public IMasterDataRecord[] Records { get { return records; } }

        /// <summary>
        /// 要素をジェネリクスな配列で受け取る
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T[] GetRecordValues<T>() where T : IMasterDataRecord {
            // Returns null rather than an empty array, both before loading and when the table had
            // no rows, so callers must check for null.
            if (records == null || records.Length == 0) {
                return null;
            }
            // Each element is cast to T; if any stored record is not a T, the cast throws
            // InvalidCastException.
            return Array.ConvertAll(records, value => (T)value);
        }

        protected void LoadRecords<T>(TableQuery<T> query) where T : IMasterDataRecord, new() {
            if (query == null) {
                return;
            }
            // Count() runs a separate count over the query before the foreach enumerates it again,
            // and the array is sized from that count. A null query returns early and leaves the
            // previous records in place.
            records = new IMasterDataRecord[query.Count()];
            int index = 0;
            foreach (T record in query) {
                records[index++] = record as IMasterDataRecord;
            }
        }

        private void CheckExistsDirectory(string path) {
            string directory = Path.GetDirectoryName(path);
            if (!Directory.Exists(directory)) {
                Directory.CreateDirectory(directory);
            }
        }

        private void CheckExistsTmpFile(string path) {
            if (File.Exists(path)) {
                File.Delete(path);
            }
        }

        private void CreateTmpFile(string path, byte[] data) {
            CheckExistsDirectory(path);
            CheckExistsTmpFile(path);
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write)) {
                fs.Write(data, 0, data.Length);
            }
        }

        public void LoadDB(byte[] bytes, int version, ulong lastUpdateTime, string tmpFileDir) {
            // Null bytes only log a message; records, version and update time keep their earlier
            // values.
            if (bytes == null) {
                Debug.Log("DBバイナリデータがNULLです");
                return;
            }
            // The path is plain concatenation, so tmpFileDir must end with a separator: tmpFileDir
            // "tmp/" with MasterName "Item" gives "tmp/Item".
            string path = tmpFileDir + MasterName;
            CreateTmpFile(path, bytes);
            using (SQLiteConnection connection = new SQLiteConnection(path, SQLiteOpenFlags.ReadOnly, false)) {
                LoadTable(connection);
                isLoaded = true;
            }
            if (isLoaded) {
                // The file is deleted only after the using block has disposed the connection, so
                // it is no longer open.
                CheckExistsTmpFile(path);
            }

            if (!isLoaded) {
                version = 0;
                lastUpdateTime = 0;
                Debug.Log("データベースへのアクセス失敗");
            }
            this.version = version;
            this.lastUpdate = lastUpdateTime;
        }

        public virtual void ClearRecords() {
            records = null;
            version = 0;
            lastUpdate = 0;
            isLoaded = false;
        }
    }
}
