using Delta.Core.Utility;
using UnityEngine;

namespace Delta.Core.Language
{
    /// <summary>
    /// アプリの言語設定
    /// Holds the current language and the texts of its tables (set from the master tables in
    /// ApplicationLanguage.Master.cs).
    /// </summary>
    public partial class ApplicationLanguage : Singleton<ApplicationLanguage>
    {
        private readonly Code code = new Code();
        private readonly Localizer localiz = new Localizer();
        private string language;

        /// <summary>言語コード</summary>
        public Code Code { get { return code; } }

        /// <summary>テキストの取得</summary>
        public Localizer Localiz { get { return localiz; } }

        /// <summary>現在の言語コード</summary>
        public string Language { get { return language; } }

        public ApplicationLanguage()
        {
            language = code.GetCode(SystemLanguage.Japanese);
        }

        /// <summary>
        /// 言語を設定する。テキストはマスターを読み直して SetMasterText で設定し直す
        /// </summary>
        public void LanguageSetup(SystemLanguage systemLanguage)
        {
            language = code.GetCode(systemLanguage);
            ReloadMasterTexts();
        }

        /// <summary>
        /// 現在の言語が指定の言語かどうか
        /// </summary>
        public bool CurrentLanguageComparisonWith(SystemLanguage systemLanguage)
        {
            return language == code.GetCode(systemLanguage);
        }
    }
}
