/*
 * Plays an emote on the user's avatar when the node is tapped, using the inspector-set emoteID and
 * a fixed DEAD_TIME passed to the emote manager.
 */
using UnityEngine;
using Delta.Ui.Common;
using UnityEngine.UI;
using Delta.Avatar.Emote;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.Thumbnail;
using NORMEREL.ReuseScroll;
using Delta.Sound;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// エモートノード
    /// </summary>
    public class NodeEmote : NodeBase
    {
        #region local const param
        /// <summary>
        /// Seconds passed with every emote play from this node.
        /// </summary>
        private const float DEAD_TIME = 2f;
        #endregion local const param

        #region inspector
        /// <summary> エモート名</summary>
        [SerializeField]
        private Text emoteText;

        [SerializeField]
        private string emoteName;

        /// <summary> エモートID </summary>
        public int emoteID;

        /// <summary> アイコン画像 </summary>
        [SerializeField]
        private Image iconImage;
        #endregion inspector

        public override void OnClickNode()
        {
            IWAudioManager.Instance.PlaySound("se_emote_001");
            UserInfoManager.Instance.AvatarInfo.AvatarParameter.EmoteManager.PlayEmote(emoteID, DEAD_TIME);
        }

        /// <summary>
        /// Appends the count to the label's current text instead of replacing it, e.g. label
        /// "Emote" with cnt 3 becomes "Emote3".
        /// </summary>
        public void SetInfo(int cnt)
        {
            if (emoteText)
            {
                emoteText.text += cnt.ToString();
            }
        }

        /// <summary>
        /// アイコン画像をセットする。
        /// </summary>
        /// <param name="sprite"> 適応する画像フレーム。 </param>
        public void SetIconImageSprite(Sprite sprite)
        {
            // Without an assigned Image the sprite is silently ignored.
            if (this.iconImage == null)
                return;
            this.iconImage.sprite = sprite;
        }
    }
}
