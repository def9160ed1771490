/*
 * Gives each private-info bar subclass a one-time button hookup and a Close that ends the bar's
 * life. Initialize may be called any number of times, but Once runs only on the first call. After
 * Close the object is destroyed, so a closed bar cannot be opened again.
 */
using Delta.Ui.Common;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// プライベートの状態を知らせるバーのベース。ボタンを押すと ButtonAction、閉じると破棄する
    /// </summary>
    public abstract class PrivateInfoMenuBase : MenuBase
    {
        /// <summary>バーの種類</summary>
        [SerializeField]
        public PrivateInfomationManager.InfoType infoType;

        [SerializeField]
        private UiColliderButton button = null;

        private bool isInitialized;

        public override void Initialize(string option = null)
        {
            if (!isInitialized)
            {
                Once();
                isInitialized = true;
            }
        }

        protected override void Once()
        {
            if (button)
            {
                button.AddAction(ButtonAction);
            }
        }

        /// <summary>
        /// ボタンを押したとき
        /// </summary>
        public abstract void ButtonAction();

        /// <summary>
        /// バーを閉じて破棄する
        /// </summary>
        public override void Close()
        {
            base.Close();
            Destroy(gameObject);
        }
    }
}
