/*
 * Card for one received invite request. Open(NodeData) stores the request in myNodeData and opens
 * the card through the base Open. Closing destroys the card's object, either at once through Close
 * or some frames later through the CloseInviteView coroutine.
 */
using System.Collections;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 受け取った申請(招待)のカードのベース。申請 1 件ごとに複製して Open で出し、Close で破棄する
    /// </summary>
    public class ReceiveInviteRequestBase : MenuBase
    {
        /// <summary>見出し</summary>
        [SerializeField]
        protected Text headertext = null;

        /// <summary>申請した人の表示</summary>
        [SerializeField]
        protected NodeProfileSmall nodeProfileSmall = null;

        /// <summary>申請を受けるボタン</summary>
        [SerializeField]
        protected UiColliderButton button = null;

        /// <summary>カードの位置の基準</summary>
        [SerializeField]
        public RectTransform baseRectTransform = null;

        /// <summary>出している申請</summary>
        protected NodeData myNodeData;

        /// <summary>
        /// 申請を出す
        /// </summary>
        public virtual void Open(NodeData _data)
        {
            myNodeData = _data;
            Open();
        }

        /// <summary>
        /// カードを閉じて破棄する
        /// </summary>
        public override void Close()
        {
            base.Close();
            Destroy(gameObject);
        }

        /// <summary>
        /// 指定のフレーム数だけ待ってからカードを閉じる
        /// </summary>
        public IEnumerator CloseInviteView(int waitFrame)
        {
            // With waitFrame 0 or less the loop is skipped and the card closes on the coroutine's
            // first step; with 3 it closes three frames later.
            for (int i = 0; i < waitFrame; ++i)
            {
                yield return null;
            }
            // Unity's null check is true once the card is destroyed, so a card closed during the
            // wait is not closed twice.
            if (this != null)
            {
                Close();
            }
        }
    }
}
