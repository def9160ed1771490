/*
 * Derives the API server's scheme and host from WebRequestManager.URL.
 */
using System;

namespace Delta.Network.WebRequest
{
    /// <summary>
    /// アプリ全体で使う接続先の値
    /// </summary>
    public static class GlobalData
    {
        /// <summary>
        /// APIサーバーのスキームとホスト(末尾の / なし)。WebRequestManager.URL の設定から作る。設定が無ければ ""
        /// </summary>
        public static string HttpsDomain
        {
            get
            {
                var url = WebRequestManager.URL;
                return string.IsNullOrEmpty(url) ? "" : new Uri(url).GetLeftPart(UriPartial.Authority);
            }
        }
    }
}
