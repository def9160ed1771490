/*
 * Helpers that write objects to files as JSON through JsonUtility and read them back, with
 * optional AesManager encryption of the whole text for plain objects. JsonUtility handles only
 * serializable objects with fields, so the nested Serialization wrappers carry lists and
 * dictionaries. The dictionary form copies entries into parallel key and value lists before
 * serialization and rebuilds the dictionary afterwards. Failures during file access are logged
 * rather than thrown.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Utility
{
    /// <summary>
    /// Unity標準 JsonUtilityの拡張
    /// </summary>
    public class JsonUtilityExtensions
    {
        /// <summary>
        /// 一時配列Serializeに渡す
        /// </summary>
        [Serializable]
        public class Serialization<T>
        {
            // ジェネリックだとListでSerializeFieldにしないと
            // Inspectorに表示されずシリアライズがされないため定義
            [SerializeField]
            List<T> target;

            /// <summary>
            /// Returns the stored list itself, not a copy.
            /// </summary>
            public List<T> ToList()
            { return target; }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="target"></param>
            public Serialization(List<T> target)
            {
                this.target = target;
            }
        }

        [Serializable]
        public class Serialization<TKey, TValue> : ISerializationCallbackReceiver
        {
            [SerializeField]
            private List<TKey> keys;         // Key

            [SerializeField]
            private List<TValue> values;     // Value

            // ジェネリックだとSerializeFieldにしないと
            // Inspectorに表示されずシリアライズがされないため定義
            public Dictionary<TKey, TValue> target;

            public Dictionary<TKey, TValue> ToDictionary()
            { return target; }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="target"></param>
            public Serialization(Dictionary<TKey, TValue> target)
            {
                this.target = target;
            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public Serialization()
            {
                target = new Dictionary<TKey, TValue>();
            }
            /// <summary>
            /// Dictionary's Keys and Values enumerate in the same order, so index i in each list
            /// forms one entry. A null target throws here.
            /// </summary>
            public void OnBeforeSerialize()
            {
                // Dictionaryを配列に変換
                keys = new List<TKey>(target.Keys);
                values = new List<TValue>(target.Values);
            }

            public void OnAfterDeserialize()
            {
                // Only the shorter list's length is used, so extra keys or values are dropped. A
                // duplicate key makes Add throw ArgumentException, and a missing list throws on
                // Count.
                var count = Math.Min(keys.Count, values.Count);
                // Dictionaryを一時配列から復元
                target = new Dictionary<TKey, TValue>(count);
                for (var i = 0; i < count; i++)
                {
                    target.Add(keys[i], values[i]);
                }
            }
        }

        /// <summary>
        /// クラスのデータをjson形式で保存する
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data">データ</param>
        /// <param name="filePath">保存先ファイル名orパス＋ファイル名</param>
        public static void SaveToJson<T>(T data, string filePath, bool encrypt = false)
        {
            // When encrypt is set, the log shows the ciphertext. StreamWriter with append false
            // replaces any existing file. A failure opening the file happens before the try block
            // and reaches the caller, while write failures are only logged.
            var json = encrypt ? AesManager.Encrypt(JsonUtility.ToJson(data)) : JsonUtility.ToJson(data);
            Debug.Log("JsonDataManager.SaveToJson: Save Json Data - " + json);
            var sw = new StreamWriter(filePath, false);
            try
            {
                sw.Write(json);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            finally
            {
                sw.Close();
            }
        }

        /// <summary>
        /// ディクショナリ型データをjson形式で保存する
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data">データ</param>
        /// <param name="filePath">保存先ファイル名orパス＋ファイル名</param>
        public static void SaveToJson<TKey, TValue>(Dictionary<TKey, TValue> data, string filePath)
        {
            // 辞書データとして整形
            var json = JsonUtility.ToJson(new Serialization<TKey, TValue>(data));

            // There is no encryption option here. The file holds the keys and values lists, so it
            // can be read back with LoadFromJsonData of the same Serialization type followed by
            // ToDictionary.
            Debug.Log("JsonDataManager.SaveToJson: Save Json Data - " + json);

            var sw = new StreamWriter(filePath, false);
            try
            {
                sw.Write(json);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            finally
            {
                sw.Close();
            }
        }

        /// <summary>
        /// Json形式のファイルを読み込んでクラスのデータに入れる
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="filePath">読み込むファイル名orパス＋ファイル名</typeparam>
        /// <returns></returns>
        public static T LoadFromJsonData<T>(string filePath, bool decrypt = false)
        {
            // Stays default(T), which is null for reference types, if opening, decrypting or
            // parsing throws, since every exception is logged and swallowed.
            T data = default(T);
            var readData = "";
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open))
                using (StreamReader sr = new StreamReader(fs)) //読み込むjsonファイルのパスを指定
                {
                    readData = decrypt ? AesManager.Decrypt(sr.ReadToEnd()) : sr.ReadToEnd(); //ファイル内容全てを文字列に変換（催促）
                    // The text is logged only when it was not decrypted.
                    Debug.Log("JsonDataManager.LoadFromJsonData: StreamReader Read - " + (decrypt ? "(decrypted data)" : readData));

                    data = JsonUtility.FromJson<T>(readData);   //実際に使う場合はこの返り値を受け取る
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            return data;
        }
    }
}
