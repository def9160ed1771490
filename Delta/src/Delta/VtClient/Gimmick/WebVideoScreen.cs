using UnityEngine;

namespace Delta.VtClient.Gimmick
{
    /// <summary>
    /// The screen mesh a web video monitor plays on, made on the monitor's thumbnail and hidden until the
    /// video is shown.
    /// </summary>
    public class WebVideoScreen : MonoBehaviour
    {
        private const string PREFAB_PATH = "Prefab/Gimmick/WebVideoScreen";

        #region メンバー変数
        private string monitorName_ = "";
        #endregion

        #region プロパティ
        public string monitorName { get { return monitorName_; } }
        #endregion

        #region メソッド
        /// <summary>
        /// Makes the screen (from its prefab when there is one, else a bare mesh) under the thumbnail.
        /// </summary>
        public static WebVideoScreen CreateWebVideoScreen(Transform parent)
        {
            GameObject prefab = Resources.Load<GameObject>(PREFAB_PATH);
            GameObject obj;
            if (prefab != null)
            {
                obj = Instantiate(prefab, parent, false);
            }
            else
            {
                obj = new GameObject("WebVideoScreen");
                obj.transform.SetParent(parent, false);
                obj.AddComponent<MeshFilter>();
                obj.AddComponent<MeshRenderer>();
            }
            WebVideoScreen screen = obj.GetComponent<WebVideoScreen>();
            if (screen == null)
            {
                screen = obj.AddComponent<WebVideoScreen>();
            }
            return screen;
        }

        public void Initialize(string monitorName)
        {
            monitorName_ = monitorName;
            gameObject.SetActive(false);
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }
        #endregion
    }
}
