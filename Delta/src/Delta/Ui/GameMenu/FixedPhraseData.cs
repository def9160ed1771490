/*
 * Holds fixed-phrase records and three string lists in a ScriptableObject asset, loaded from
 * Resources either eagerly through Initialize or lazily on the first read of Instance. Both paths
 * go through LoadFile, which stores the loaded asset in the shared static field, so later Instance
 * reads reuse it without loading again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    [CreateAssetMenu(fileName = "FixedPhraseData", menuName = "ScriptableObject/FixedPhraseData")]
    public class FixedPhraseData : ScriptableObject
    {
        private const string PATH = "ScriptableObject/FixedPhraseData";
        private static FixedPhraseData instance;
        public static FixedPhraseData Instance
        {
            get
            {
                // If no asset exists at PATH, every Instance read retries the load, logs the
                // failure and returns null.
                if (instance == null && LoadFile() == null)
                {
                    Debug.Log("定型文データ読み込み失敗");
                }
                return instance;
            }
        }

        public List<FixedPhrase> fixedPhraseList = new List<FixedPhrase>();
        public List<string> labelList = new List<string>();
        public List<string> titleList = new List<string>();
        public List<string> profileList = new List<string>();

        public static void Initialize()
        {
            instance = LoadFile();
        }

        /// <summary>
        /// Assigns the static field itself, so a call from the Instance getter also fills the cache
        /// for later reads.
        /// </summary>
        private static FixedPhraseData LoadFile()
        {
            instance = Resources.Load<FixedPhraseData>(PATH);

            return instance;
        }
    }

    [Serializable]
    public class FixedPhrase
    {
        [Tooltip("ID")]
        public int id;
        [Tooltip("定型文パターン番号")]
        public int labelIndex;
        [Tooltip("タイトル番号")]
        public int titleIndex;
        [Tooltip("紹介文番号")]
        public int profileIndex;
        [Tooltip("ワールドID")]
        public int worldIndex;
        [Tooltip("入室上限数")]
        public int maxJoin;
        [Tooltip("入室下限数")]
        public int minJoin;
    }
}
