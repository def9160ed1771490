using UnityEngine;
using UnityEngine.UI;

namespace Delta.Webview {
    /// <summary>
    /// The canvas a web view is shown in: head (the whole frame), title bar with its close
    /// button, the web view area, browsing buttons, a mask and a blind.
    /// </summary>
    public class IndicateArea : MonoBehaviour
    {
        public RectTransform head;
        public RectTransform webviewArea;
        [SerializeField] private GameObject titleArea;
        [SerializeField] private Button titleCloseButton;
        public GameObject hoverCloseButton;
        public GameObject buttonForward;
        public GameObject buttonBack;
        public GameObject buttonReload;
        public GameObject Mask;
        public GameObject Blind;

        /// <summary>
        /// タイトル部分の表示切替
        /// </summary>
        public void EnableTitleArea(bool enable)
        {
            if (titleArea != null) titleArea.SetActive(enable);
        }

        /// <summary>
        /// タイトルの閉じるボタンを押せるか
        /// </summary>
        public void InteractableTitleCloseButton(bool interactable)
        {
            if (titleCloseButton != null) titleCloseButton.interactable = interactable;
        }

        /// <summary>
        /// Webview表示エリアを親に対するアンカー・ピボット・オフセットで設定
        /// </summary>
        public void SetAreaSize(Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 offsetMin, Vector2 offsetMax)
        {
            webviewArea.anchorMin = anchorMin;
            webviewArea.anchorMax = anchorMax;
            webviewArea.pivot = pivot;
            webviewArea.offsetMin = offsetMin;
            webviewArea.offsetMax = offsetMax;
        }

        /// <summary>
        /// 枠の大きさと位置(アンカー)を設定. A value not given keeps the prefab's.
        /// </summary>
        public void SetAreaSize(Vector2? areaSize, Vector2? anchor)
        {
            if (areaSize.HasValue)
            {
                head.sizeDelta = areaSize.Value;
            }
            if (anchor.HasValue)
            {
                head.anchorMin = anchor.Value;
                head.anchorMax = anchor.Value;
            }
        }
    }
}
