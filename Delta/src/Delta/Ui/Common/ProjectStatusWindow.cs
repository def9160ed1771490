using Delta.Network.WebRequest;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// Small window kept on screen that names the server the client is connected to, shown when
    /// it is not the release server.
    /// </summary>
    public class ProjectStatusWindow : MonoBehaviour
    {
        [SerializeField] private Text connectTypeText = null;

        /// <summary>
        /// ウィンドウを作って表示. It survives scene changes.
        /// </summary>
        public static ProjectStatusWindow ViewWindow(WebRequestManager.ConnectURLtype type)
        {
            var obj = new GameObject("ProjectStatusWindow");
            DontDestroyOnLoad(obj);
            var window = obj.AddComponent<ProjectStatusWindow>();
            window.connectTypeText = obj.AddComponent<Text>();
            window.SetConnectType(type);
            return window;
        }

        /// <summary>
        /// 接続先の表示を更新
        /// </summary>
        public void SetConnectType(WebRequestManager.ConnectURLtype type)
        {
            if (connectTypeText != null)
            {
                connectTypeText.text = type.ToString();
            }
        }
    }
}
