using UnityEngine;

namespace Delta.VtClient.Gimmick
{
    /// <summary>
    /// The world-space play menu of a web video monitor, made on the monitor's thumbnail.
    /// </summary>
    public class WebVideoPlayerMenu : MonoBehaviour
    {
        private const string PREFAB_PATH = "Prefab/Gimmick/WebVideoPlayerMenu";

        #region メンバー変数
        private string monitorName_ = "";
        private bool isVideoSync_ = false;
        #endregion

        #region プロパティ
        public string monitorName { get { return monitorName_; } }
        /// <summary>
        /// A synced video's menu is shown to staff only.
        /// </summary>
        public bool IsVideoSync { get { return isVideoSync_; } }
        #endregion

        #region メソッド
        /// <summary>
        /// Makes the menu (from its prefab when there is one) under the thumbnail.
        /// </summary>
        public static WebVideoPlayerMenu CreateWebPlayerMenu(Transform parent)
        {
            GameObject prefab = Resources.Load<GameObject>(PREFAB_PATH);
            GameObject obj = prefab != null ? Instantiate(prefab, parent, false) : new GameObject("WebVideoPlayerMenu");
            if (prefab == null)
            {
                obj.transform.SetParent(parent, false);
            }
            WebVideoPlayerMenu menu = obj.GetComponent<WebVideoPlayerMenu>();
            if (menu == null)
            {
                menu = obj.AddComponent<WebVideoPlayerMenu>();
            }
            return menu;
        }

        public void Initialize(string monitorName, bool isVideoSync)
        {
            monitorName_ = monitorName;
            isVideoSync_ = isVideoSync;
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }
        #endregion
    }
}
