using System;

namespace Delta.Network.Container
{
    /// <summary>
    /// APIのエラー情報
    /// </summary>
    [Serializable]
    public class ErrorContainer
    {
        /// <summary>
        /// The names match the JSON keys exactly, so renaming a field stops it from being filled.
        /// </summary>
        public int errCode;     //!< エラーコード
        public string errMsg;   //!< エラーメッセージ
        public int errVar;      //!< エラー変数
        public string errLoc;   //!< エラー箇所
    }
}
