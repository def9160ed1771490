using System;
using NORMEREL.ReuseScroll;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 定型文選択リストの1行のデータ
    /// </summary>
    public class SelectFixedPhraseGridScrollData : GridScrollData
    {
        public class Info
        {
            /// <summary>
            /// 0 is the "write your own chat" entry.
            /// </summary>
            public int id = 0;
            public string label = "";
        }

        public Info info = null;

        /// <summary>
        /// Called with this data when the row is selected.
        /// </summary>
        public Action<SelectFixedPhraseGridScrollData> selectFunc = null;
    }
}
