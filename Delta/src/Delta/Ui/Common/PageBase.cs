using UnityEngine;

namespace Delta.Ui.Common
{
    /// <summary>
    /// PopupManager が重ねて表示する画面のベース
    /// </summary>
    public class PageBase : MenuBase
    {
        /// <summary>
        /// 画面のキー。PopupManager が開いたプレハブのファイル名(拡張子なし)を入れる
        /// </summary>
        public string keyName { get; set; }
    }
}
