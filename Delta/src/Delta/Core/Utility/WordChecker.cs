using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Delta.Core.Utility
{
    /// <summary>
    /// 禁止ワードのチェックと置き換え、テキストチャットのフィールド分け
    /// The words come from the text asset Resources/NGWords, one a line, loaded when the checker
    /// starts (AppStarter touches Instance); without it no word is forbidden.
    /// </summary>
    public class WordChecker : SingletonMonoBehaviour<WordChecker>
    {
        /// <summary>
        /// Separates the fields of a chat payload. JSON escapes every control character, so it
        /// never occurs inside the JSON body.
        /// </summary>
        public const char FieldSeparator = '\u001f';

        const char Mask = '*';

        static readonly List<string> words = new List<string>();

        protected override void Awake()
        {
            base.Awake();
            words.Clear();
            var asset = Resources.Load<TextAsset>("NGWords");
            if (asset == null) return;
            foreach (var line in asset.text.Split('\n'))
            {
                var w = line.Trim();
                if (w.Length > 0) words.Add(w.ToLowerInvariant());
            }
        }

        /// <summary>
        /// The text with every forbidden word masked, letter case ignored.
        /// </summary>
        public static string Replace(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var lower = text.ToLowerInvariant();
            char[] chars = null;
            foreach (var w in words)
            {
                for (int i = lower.IndexOf(w, StringComparison.Ordinal); i >= 0; i = lower.IndexOf(w, i + w.Length, StringComparison.Ordinal))
                {
                    if (chars == null) chars = text.ToCharArray();
                    for (int k = i; k < i + w.Length && k < chars.Length; k++) chars[k] = Mask;
                }
            }
            return chars == null ? text : new string(chars);
        }

        /// <summary>
        /// True when the text holds no forbidden word.
        /// </summary>
        public static bool Verify(string text)
        {
            if (string.IsNullOrEmpty(text)) return true;
            var lower = text.ToLowerInvariant();
            foreach (var w in words)
            {
                if (lower.Contains(w)) return false;
            }
            return true;
        }

        /// <summary>
        /// False for characters a text field cannot show: control characters other than a line
        /// break, surrogate halves (pictographs), private use and unassigned code points.
        /// </summary>
        public static bool IsDisplayable(char c)
        {
            if (c == '\n') return true;
            switch (char.GetUnicodeCategory(c))
            {
                case UnicodeCategory.Control:
                case UnicodeCategory.Surrogate:
                case UnicodeCategory.PrivateUse:
                case UnicodeCategory.OtherNotAssigned:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Appends a field to a chat payload.
        /// </summary>
        public static void AddFieldString(ref string text, string field)
        {
            text = text + FieldSeparator + field;
        }

        /// <summary>
        /// The fields of a chat payload, the body first.
        /// </summary>
        public static string[] SplitFieldString(string text)
        {
            return text?.Split(FieldSeparator);
        }
    }
}
