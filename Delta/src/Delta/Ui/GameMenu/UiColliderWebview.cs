/*
 * Maps a webview toolbar button to Back, Forward, Reload or Close on the shared WebviewControl.
 * Close is also the fallback, so a button left at None or at any unlisted value closes the
 * webview.
 */
using Delta.Core.Utility;
using Delta.Ui.Common;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    public class UiColliderWebview : UiColliderButton
    {
        #region メンバー変数

        public enum ActionType
        {
            None = 0,

            Close,
            Back,
            Forward,
            Reload
        }


        [SerializeField]
        private ActionType type_;

        #endregion


        #region 基本動作

        /// <summary>
        /// Skips base.Initialize and only initializes a NodeBase on the same object when present;
        /// it always returns true.
        /// </summary>
        public override bool Initialize()
        {
            NodeBase node = this.GetComponent<NodeBase>();
            if (node)
                node.Initialize();

            return true;
        }

        /// <summary>
        /// Initializes itself on Start rather than waiting for an outside caller.
        /// </summary>
        private void Start()
        {
            this.Initialize();
        }

        #endregion


        #region ボタンアクション

        protected override void BtAction()
        {
            switch (this.type_)
            {
                case ActionType.Forward:

                    SingletonMonoBehaviour<Webview.WebviewControl>.Instance.GoForward();
                    break;

                case ActionType.Back:

                    SingletonMonoBehaviour<Webview.WebviewControl>.Instance.GoBack();
                    break;

                case ActionType.Reload:

                    SingletonMonoBehaviour<Webview.WebviewControl>.Instance.Reload();
                    break;

                case ActionType.Close:
                default:

                    SingletonMonoBehaviour<Webview.WebviewControl>.Instance.Close();
                    break;
            }
        }

        #endregion
    }
}
