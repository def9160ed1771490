using System;
using Delta.Core.Utility;

namespace Delta.Network.WebRequest
{
    /// <summary>
    /// URLを直接指定するリクエストの窓口。WebRequestManager の順番待ちに乗せるので、
    /// 成功時のコールバックでは WebRequestManager.JsonText に結果が入っている
    /// </summary>
    public class BonBon : SingletonMonoBehaviour<BonBon>
    {
        /// <summary>
        /// url を GET し、成功したら onSuccess を呼ぶ。失敗時は WebRequestManager の標準処理
        /// </summary>
        public void GenericRequest(string url, Action onSuccess)
        {
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartGetRequest(url, onSuccess);
        }
    }
}
