using System;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Network.WebRequest;

namespace Delta.Network.Master
{
    /// <summary>
    /// WebRequestManager でのダウンロード。callback(成功したか, 受信データ)
    /// A failed download is reported and skipped so the requests queued after it still run.
    /// </summary>
    public class WebDLTask
    {
        public WebDLTask(string api, WWWForm form, WebRequestManager.ReceiveType receiveType, Action<bool, byte[]> callback)
        {
            var manager = SingletonMonoBehaviour<WebRequestManager>.Instance;
            manager.StartRequest(api, receiveType, form,
                () =>
                {
                    callback?.Invoke(true, receiveType == WebRequestManager.ReceiveType.Byte ? manager.Bytes : System.Text.Encoding.UTF8.GetBytes(manager.JsonText));
                },
                (errCode, container) =>
                {
                    callback?.Invoke(false, null);
                    manager.FailedNextRequest();
                });
        }
    }
}
