/*
 * Fills a screen's Text components with UI texts of the current language, pairing each with a
 * label by index. It also wraps long strings into lines using an estimated character width.
 * Initialize must run before LineBreakText for the line-start rule to apply, since the character
 * set stays empty until then.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Core.Language
{
    /// <summary>
    /// 画面のテキストのローカライズ
    /// Puts the UI texts of the current language into a screen's Text components and breaks long
    /// texts into lines.
    /// </summary>
    public class LocalizeTextManager : Singleton<LocalizeTextManager>
    {
        /// <summary>
        /// 行頭に置かない文字(禁則文字)
        /// </summary>
        private const string NotLineStartChars = "、。，．,.・：；:;？！?!ー―‐…‥」』）〕］｝〉》】’”)]}ぁぃぅぇぉっゃゅょゎァィゥェォッャュョヮヵヶ";

        private readonly HashSet<char> notLineStart = new HashSet<char>();

        /// <summary>
        /// 初期化。禁則文字を登録する
        /// </summary>
        public void Initialize()
        {
            // Clearing first means repeated calls leave the same set.
            notLineStart.Clear();
            foreach (char c in NotLineStartChars)
            {
                notLineStart.Add(c);
            }
        }

        /// <summary>
        /// texts[i] に labels[i] の UI テキストを設定する。labels は画面の TEXT_UI_* の名前一覧で、
        /// texts はその順に並ぶ。数が合わない場合は短い方まで設定する
        /// </summary>
        /// <param name="root">テキストを持つ画面(2D のロード画面などは親の画面を渡す)</param>
        public void SetUITexts(Transform root, Text[] texts, string[] labels)
        {
            if (texts == null || labels == null)
            {
                return;
            }
            Localizer localiz = ApplicationLanguage.Instance.Localiz;
            // With 5 texts and 3 labels, only the first 3 texts are set.
            int count = Math.Min(texts.Length, labels.Length);
            for (int i = 0; i < count; i++)
            {
                if (texts[i] != null)
                {
                    texts[i].text = localiz.GetUIText(labels[i]);
                }
            }
        }

        /// <summary>
        /// 本文を最大 maxWord 文字に切り詰め、text の幅に収まるよう改行を入れる。
        /// 全角文字はフォントサイズ分、半角文字はその半分の幅として数え、禁則文字は前の行に残す。
        /// 幅が分からない(0 以下)場合は改行を入れない
        /// </summary>
        public string LineBreakText(string body, Text text, int maxWord)
        {
            if (string.IsNullOrEmpty(body))
            {
                return body;
            }
            // The cut counts UTF-16 characters, not display width.
            if (body.Length > maxWord)
            {
                body = body.Substring(0, maxWord);
            }

            float width = text != null ? text.rectTransform.rect.width : 0f;
            float fontSize = text != null ? text.fontSize : 0f;
            // A missing Text, or a rect or font size of zero or less, returns the truncated body
            // unbroken.
            if (width <= 0f || fontSize <= 0f)
            {
                return body;
            }

            var result = new StringBuilder(body.Length + body.Length / 8);
            float lineWidth = 0f;
            foreach (char c in body)
            {
                if (c == '\n')
                {
                    result.Append(c);
                    lineWidth = 0f;
                    continue;
                }

                // Characters below 0x80 count as half width: at font size 20, 'A' is 10 and 'あ' is
                // 20.
                float charWidth = c < 0x80 ? fontSize * 0.5f : fontSize;
                // A break needs content already on the line, so an over-wide first character is
                // still placed. A character that may not start a line stays on the current line
                // even past the width. At width 100 and size 20, five full-width characters fill
                // the line and a sixth starts a new one, but a sixth '。' stays and the line counts
                // 120.
                if (lineWidth > 0f && lineWidth + charWidth > width && !notLineStart.Contains(c))
                {
                    result.Append('\n');
                    lineWidth = 0f;
                }
                result.Append(c);
                lineWidth += charWidth;
            }
            return result.ToString();
        }
    }
}
