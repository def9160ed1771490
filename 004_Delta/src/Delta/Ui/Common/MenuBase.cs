using UnityEngine;

namespace Delta.Ui.Common
{
    /// <summary>
    /// メニューのベース。表示・非表示はオブジェクトのアクティブで切り替える
    /// </summary>
    public abstract class MenuBase : MonoBehaviour
    {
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
            if (gameObject.activeSelf)
            {
                Close();
            }
            else
            {
                Open();
            }
        }
    }
}
