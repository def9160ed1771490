/*
 * Binds each tip button to its tip id. Initialize looks up the scene's UseTipController once and
 * gives every assigned button a callback that passes its id to that controller.
 */
using System;
using UnityEngine;

using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// いろしずく(ギフト)を選ぶポップアップ。選んだいろしずくを UseTipController に渡す
    /// </summary>
    public class PopupSelectTip : PopupBase
    {
        /// <summary>
        /// いろしずくのボタンとその番号
        /// </summary>
        [Serializable]
        public class TipButton
        {
            public UiColliderCallbacker button = null;
            public int tipId = 0;
        }

        [SerializeField] private TipButton[] tipButtons = new TipButton[0];

        /// <summary>
        /// ボタンを押したら、そのいろしずくを使う確認に進むようにする
        /// </summary>
        public void Initialize()
        {
            // If no controller is found here, the buttons still get callbacks, but their clicks do
            // nothing.
            var useTipController = FindObjectOfType<UseTipController>();
            foreach (var tipButton in tipButtons)
            {
                if (tipButton.button == null)
                {
                    continue;
                }
                // The id is copied now, so a click uses the id as it was at Initialize.
                int tipId = tipButton.tipId;
                tipButton.button.ClearCallback();
                tipButton.button.Callback = () =>
                {
                    if (useTipController != null)
                    {
                        useTipController.OnSelectUseTip(tipId);
                    }
                };
            }
        }
    }
}
