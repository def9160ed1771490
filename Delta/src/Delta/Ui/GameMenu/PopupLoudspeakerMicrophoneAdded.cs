/*
 * Fills the loudspeaker mic list with one node per mic slot. Initialize takes the slot count and
 * channel from the loudspeaker manager, then asks the voice service about each slot. Each node is
 * marked as free, held by this player, or held by someone else and shown with that user's room
 * name. Nodes are kept between calls, so calling Initialize again refreshes the same rows.
 */
using System.Collections.Generic;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 拡声器マイク一覧: one NodeLoudspeakerMicrophoneAdded per loudspeaker mic, showing who holds
    /// it (this player, someone else, or nobody).
    /// </summary>
    public class PopupLoudspeakerMicrophoneAdded : PopupBase
    {
        [SerializeField] private NodeLoudspeakerMicrophoneAdded nodePrefab;
        [SerializeField] private Transform nodeParent;

        private readonly List<NodeLoudspeakerMicrophoneAdded> nodes_ = new List<NodeLoudspeakerMicrophoneAdded>();

        public void Initialize()
        {
            var loudSpeaker = LoudSpeakerVoiceChatManager.Instance;
            // The world channel is used when the world has no loudspeaker area.
            bool isWorldChannel = !loudSpeaker.IsEnabledLoudspeakerArea;
            string myUuid = Avatar.UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

            for (int micIndex = 0; micIndex < loudSpeaker.LoudspeakMicMax; micIndex++)
            {
                // A node is made only when the list has no entry for this slot yet, so a later
                // call creates none for slots already built.
                if (nodes_.Count <= micIndex)
                {
                    var node = Instantiate(nodePrefab.gameObject, nodeParent).GetComponent<NodeLoudspeakerMicrophoneAdded>();
                    node.gameObject.SetActive(true);
                    nodes_.Add(node);
                }

                if (!MMVVServiceManager.Instance.MicIsUsed(micIndex, isWorldChannel))
                {
                    nodes_[micIndex].SetFrame(NodeLoudspeakerMicrophoneAdded.FrameType.None);
                    continue;
                }
                string ownerUuid = MMVVServiceManager.Instance.GetMicOwnerCharacterUuid(micIndex, isWorldChannel);
                if (ownerUuid == myUuid)
                {
                    nodes_[micIndex].SetFrame(NodeLoudspeakerMicrophoneAdded.FrameType.Self, micIndex, ownerUuid);
                }
                else
                {
                    // A holder that the room info does not know is shown with an empty name.
                    string ownerName = RoomInfoManager.Instance.GetRoomUserinfo(ownerUuid)?.name ?? "";
                    nodes_[micIndex].SetFrame(NodeLoudspeakerMicrophoneAdded.FrameType.Other, micIndex, ownerUuid, ownerName);
                }
            }
        }
    }
}
