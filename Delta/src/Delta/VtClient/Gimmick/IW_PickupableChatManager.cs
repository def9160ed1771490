/*
 * Keeps a list of pickup-type chat objects with no duplicates. SetPickupableChat adds to the list,
 * and EndScene empties it when the scene changes.
 */
using Frontier.VtClient.Gimmick;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.VtClient.Gimmick
{
    /// <summary>
    /// 現在保持しているピックアップ型チャットを管理するマネージャー
    /// </summary>
    public class IW_PickupableChatManager : MonoBehaviour
    {
        #region メンバ変数
        /// <summary>生成されて、まだピックアップされていない配列</summary>
        private List<IW_PickupableChat> chatArray_ = new List<IW_PickupableChat>();
        #endregion

        #region メソッド
        /// <summary>
        /// チャットを配列に追加する処理(登録済みの場合は追加しない)
        /// </summary>
        /// <param name="newChat">追加するチャット</param>
        public void SetPickupableChat(IW_PickupableChat newChat)
        {
            // Contains scans the whole list, so a chat already registered is skipped rather than
            // added a second time.
            if (!chatArray_.Contains(newChat))
            {
                chatArray_.Add(newChat);
            }
        }

        /// <summary>
        /// シーン切り替え時配列を消去
        /// </summary>
        public void EndScene()
        {
            chatArray_.Clear();
        }
        #endregion
    }
}
