/*
 * Serializable pair of strings attached to one translated text, with Header labels for the
 * inspector.
 */
using System;
using UnityEngine;

namespace Delta.RozettaAPI
{
    /// <summary>
    /// 翻訳する文字列1つに付けるカスタム情報(いつ・誰の発言か)
    /// </summary>
    [Serializable]
    public class CustomTextChangeData
    {
        [Header("作成日時")]
        public string setTime = "";
        [Header("発言者のUUID")]
        public string speakerUUID = "";
    }
}
