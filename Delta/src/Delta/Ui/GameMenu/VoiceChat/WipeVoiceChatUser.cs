/*
 * Keeps an ordered list of the app user IDs shown in the camera-image wipe, moves each added
 * user's WebCamImage under the info root, and keeps the isAddedWipeVoiceChatUser flag of that
 * user's voice chat info in step. The uuid overloads only map a uuid to its ID through
 * VoiceChatInfoManager, and they do nothing for an unknown uuid.
 */
using System.Collections.Generic;
using Delta.Core.Utility;
using ImageDistribution;
using UnityEngine;

namespace Delta.Ui.GameMenu.VoiceChat
{
    /// <summary>
    /// ボイスチャット中のユーザーのカメラ映像を画面の小窓(ワイプ)に並べる
    /// </summary>
    public class WipeVoiceChatUser : SingletonMonoBehaviour<WipeVoiceChatUser>
    {
        [System.Serializable]
        public class Info
        {
            /// <summary>
            /// 映像を並べる親
            /// </summary>
            public GameObject root = null;
        }

        [SerializeField]
        private Info info_ = new Info();

        public Info info { get { return this.info_; } }

        /// <summary>
        /// ワイプに出しているユーザー(アプリ内ユーザーID、並び順)
        /// </summary>
        private readonly List<uint> users_ = new List<uint>();

        public void AddUser(string uuid)
        {
            var voiceChatInfo = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.GetVoiceChatInfo(uuid);
            if (voiceChatInfo == null)
            {
                return;
            }
            AddUser(voiceChatInfo.appUserIntId);
        }

        public void AddUser(uint appUserIntId)
        {
            // The ID goes into the list even when no camera image exists yet, and adding it again
            // keeps its first place in the order.
            if (!users_.Contains(appUserIntId))
            {
                users_.Add(appUserIntId);
            }

            WebCamImage webCamImage;
            if (SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.webCamImages.TryGetValue(appUserIntId, out webCamImage)
                && webCamImage != null)
            {
                if (this.info_.root != null)
                {
                    // Passing false keeps the image's local position, rotation and scale, so its
                    // placement follows the root's layout.
                    webCamImage.transform.SetParent(this.info_.root.transform, false);
                }
                if (webCamImage.voiceChatInfo != null)
                {
                    webCamImage.voiceChatInfo.isAddedWipeVoiceChatUser = true;
                }
            }
            SetVoiceChatInfoFlag(appUserIntId, true);
        }

        public void RemoveUser(string uuid)
        {
            var voiceChatInfo = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.GetVoiceChatInfo(uuid);
            if (voiceChatInfo == null)
            {
                return;
            }
            RemoveUser(voiceChatInfo.appUserIntId);
        }

        public void RemoveUser(uint appUserIntId)
        {
            // Only the list and the flag change here; the camera image keeps the parent it was
            // given when it was added.
            users_.Remove(appUserIntId);
            SetVoiceChatInfoFlag(appUserIntId, false);
        }

        /// <summary>
        /// 指定のユーザーをワイプから外す。null ならすべて外す
        /// </summary>
        public void RemoveUsers(List<uint> appUserIntIds)
        {
            // With null, the list is copied first: RemoveUser removes from users_, and a foreach
            // over users_ itself would throw as soon as the list changed.
            var targets = appUserIntIds == null ? new List<uint>(users_) : appUserIntIds;
            foreach (var id in targets)
            {
                RemoveUser(id);
            }
        }

        private void SetVoiceChatInfoFlag(uint appUserIntId, bool added)
        {
            var voiceChatInfo = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.GetVoiceChatInfo(appUserIntId);
            if (voiceChatInfo != null)
            {
                voiceChatInfo.isAddedWipeVoiceChatUser = added;
            }
        }
    }
}
