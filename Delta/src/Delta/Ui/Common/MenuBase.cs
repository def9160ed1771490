/*
 * Gives menus a shared open and close model built on the GameObject's own active flag. Open and
 * Close set that flag, MenuButton picks one of them by reading activeSelf, and subclasses override
 * any of these to add behaviour. It also exposes the serialized menu objects to subclasses and
 * provides a helper that rewinds a scroll view.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// メニューのベース。表示・非表示はオブジェクトのアクティブで切り替える
    /// </summary>
    public abstract class MenuBase : MonoBehaviour
    {
        /// <summary>表示を切り替えたり大きさを合わせたりするメニューのオブジェクト</summary>
        [SerializeField]
        private GameObject[] menuBaseObj = new GameObject[0];

        /// <summary>
        /// 初期化。一度だけの処理は派生側が Once を呼んで行う
        /// </summary>
        public virtual void Initialize(string option = null)
        {
        }

        /// <summary>
        /// 1回だけ実行する初期化
        /// </summary>
        protected virtual void Once()
        {
        }

        /// <summary>
        /// メニューを開く
        /// </summary>
        public virtual void Open()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// メニューを閉じる
        /// </summary>
        public virtual void Close()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// メニューのボタンを押したときの挙動。開いていれば閉じ、閉じていれば開く
        /// </summary>
        public virtual void MenuButton()
        {
            // activeSelf ignores the parents, so a menu under a hidden parent still counts as
            // open, and the button closes it.
            if (gameObject.activeSelf)
            {
                Close();
            }
            else
            {
                Open();
            }
        }

        /// <summary>
        /// メニューのオブジェクト
        /// </summary>
        protected GameObject[] GetMenuBaseObj()
        {
            return menuBaseObj;
        }

        /// <summary>
        /// root の中のスクロールビューを先頭(一番上・一番左)に戻す
        /// </summary>
        protected void ScrollReset(Transform root)
        {
            // Only the first ScrollRect found is reset, and inactive ones are included in the
            // search; a null root does nothing.
            ScrollRect scrollRect = root ? root.GetComponentInChildren<ScrollRect>(true) : null;
            if (scrollRect)
            {
                // In normalized coordinates, x = 0 is the left edge and y = 1 is the top.
                scrollRect.normalizedPosition = new Vector2(0f, 1f);
            }
        }
    }
}
