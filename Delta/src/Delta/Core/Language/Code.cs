using UnityEngine;

namespace Delta.Core.Language
{
    /// <summary>
    /// 言語コード
    /// The app names a language by its three-letter code (jpn, eng): it picks the text tables and
    /// is sent to the server.
    /// </summary>
    public class Code
    {
        /// <summary>
        /// 言語のコードを取得する。日本語と英語以外は英語とする
        /// </summary>
        public string GetCode(SystemLanguage language)
        {
            switch (language)
            {
                case SystemLanguage.Japanese:
                    return "jpn";
                default:
                    return "eng";
            }
        }

        /// <summary>
        /// ISO 639-1 の二文字コード(Web ページに渡す言語指定)
        /// </summary>
        public static class ISO
        {
            /// <summary>
            /// アプリの言語コードから二文字コードを取得する
            /// </summary>
            public static string GetLanguageCode(string code)
            {
                switch (code)
                {
                    case "jpn":
                        return "ja";
                    default:
                        return "en";
                }
            }
        }
    }
}
