using System.Collections.Generic;
using Delta.Network.Master;

namespace Delta.Core.Language
{
    public partial class ApplicationLanguage
    {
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
