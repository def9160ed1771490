/*
 * Gives other code a static handle to the scene's menu and worlds menu, so either can be closed
 * without holding a reference. Awake points Instance at the most recently woken copy.
 */
using UnityEngine;

namespace Delta.Ui.Common
{
    /// <summary>
    /// 画面に出しているメニューとワールド一覧のメニューを持ち、まとめて閉じる。
    /// シーンに置かれている間だけ Instance が入る(なければ null)
    /// </summary>
    public class MenuInstance : MonoBehaviour
    {
        public static MenuInstance Instance { get; private set; }

        /// <summary>メニュー</summary>
        [SerializeField]
        private MenuBase menu = null;

        /// <summary>ワールド一覧のメニュー</summary>
        [SerializeField]
        private MenuBase worldsMenu = null;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            // Clearing only when Instance still points here means destroying an older copy does
            // not wipe out a newer one.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>メニューを閉じる</summary>
        public void CloseMenu()
        {
            if (menu)
            {
                // Close is virtual, so any closing behaviour a subclass adds also runs.
                menu.Close();
            }
        }

        /// <summary>ワールド一覧のメニューを閉じる</summary>
        public void CloseWorldsMenu()
        {
            if (worldsMenu)
            {
                worldsMenu.Close();
            }
        }
    }
}
