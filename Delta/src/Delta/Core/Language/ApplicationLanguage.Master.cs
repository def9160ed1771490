/*
 * Turns localize text master records into a label-to-text table for one Localizer type. It also
 * reloads the StreamingAssets masters in the current language so the System texts follow a
 * language change.
 */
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
                    // When labels repeat, the later record wins.
                    labelTexts[record.label] = record.text;
                }
            }
            localiz.SetTexts(type, labelTexts);
        }

        /// <summary>
        /// 起動時に読んだマスター(StreamingAssets)を今の言語で読み直し、システムテキストを設定し直す。
        /// マスターの初期化前(起動中の LanguageSetup)は何もしない
        /// </summary>
        private void ReloadMasterTexts()
        {
            MasterDataManager masters = MasterDataManager.getInstance;
            // A missing system text master means the masters have not been loaded yet, so nothing
            // is reloaded.
            if (masters == null || masters.GetMasterData<LocalizeSystemTextMaster>() == null)
            {
                return;
            }
            masters.ResetMasters(language);
            // The System texts are set only in the completion callback, after the reset masters
            // have been read again.
            masters.StartCoroutine(masters.LoadMastersFromStreamingAssets(() =>
                SetMasterText(Localizer.Type.System, masters.GetMasterData<LocalizeSystemTextMaster>())));
        }
    }
}
