/*
 * Holds one player's UUID, display name and translation setting as a serializable record, with
 * translation OFF and empty strings by default.
 */
using UnityEngine;
using System;

namespace Delta.SpeechToText
{
    // プレイヤーのデータを格納するクラス

    [Serializable]
    public class PvcPlayerElement
    {
        [Header("ユーザーの翻訳機能利用状況")]
        public TranslationType userTranslationType = TranslationType.OFF;

        [Header("ユーザーのUUID")]
        public string userUUID = "";

        [Header("ユーザーの名前")]
        public string userName = "";
    }
}
