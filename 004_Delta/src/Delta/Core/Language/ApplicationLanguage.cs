using System.Collections.Generic;
using Delta.Core.Utility;
using Delta.Network.Master;
using UnityEngine;

namespace Delta.Core.Language
{
    /// <summary>
    /// アプリの言語設定
    /// Holds the current language and the texts of its tables.
    /// </summary>
    public class ApplicationLanguage : Singleton<ApplicationLanguage>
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
        }

        /// <summary>
        /// 現在の言語が指定の言語かどうか
        /// </summary>
        public bool CurrentLanguageComparisonWith(SystemLanguage systemLanguage)
        {
            return language == code.GetCode(systemLanguage);
        }

        /// <summary>
        /// マスターのテキストを種類のテキストとして設定する。マスターが無ければ空になる
        /// </summary>
        public void SetMasterText(Localizer.Type type, TextMaster master)
        {
            var labelTexts = new Dictionary<string, string>();
            LocalizeTextRecord[] records = master?.GetRecordValues<LocalizeTextRecord>();
            if (records != null)
            {
                foreach (LocalizeTextRecord record in records)
                {
                    labelTexts[record.label] = record.text;
                }
            }
            localiz.SetTexts(type, labelTexts);
        }
    }
}
