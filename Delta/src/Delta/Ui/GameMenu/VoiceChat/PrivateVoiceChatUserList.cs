/*
 * Builds the grid of private voice chat participants from PrivateWorld connection members and
 * shows a joined count against the ten-person limit. Once a second, UpdateUserList works out the
 * row count and the joined count from the web camera size, builds a candidate list through the
 * base class, and rebuilds the grid only when that list differs from the one shown. The joined
 * count is written to participationNum only inside CreateUserList, so the label changes on screen
 * only when a rebuild happens. OnClickLeave passes leaving on to PrivateVoiceChatManager.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.RealTime;
using Delta.Ui.GameMenu.VoiceChat;
using ImageDistribution;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu.VoiceChat
{
    /// <summary>
    /// プライベートユーザーリストクラス
    /// </summary>
    public class PrivateVoiceChatUserList : VoiceChatUserListBase
    {
        [SerializeField] 
        private LayoutElement layoutElement;
        
        /// <summary>
        /// Receives the joined count as joinNum_ over UserListNum, written during each rebuild.
        /// </summary>
        [SerializeField] 
        private Text participationNum;
        
        // 参加人数
        public const int UserListNum = 10;

        // カメラ表示人数
        public const int UserFaceNum = 6;

        // 更新時間間隔（秒）
        private Delta.Core.Utility.TimeMeasurer updateTimeMeasurer_ = new TimeMeasurer(false);
        private const float UpdateTimeSec = 1.0f;

        // 実体メンバー数
        private int userNum_ = 0;

        // 参加人数
        private int joinNum_ = 0;

        public override void Start()
        {
            base.Start();
        }

        public override void Update()
        {
            base.Update();
            if(isCreatedUserList_)
            {
                if(updateTimeMeasurer_.HasPassed(UpdateTimeSec))
                {
                    updateTimeMeasurer_.Reset();
                    UpdateUserList(false, false);
                }
            }
        }

        /// <summary>
        /// 招待リスト作成
        /// </summary>
        /// <param name="cleanup">お掃除フラグ</param>
        public override void CreateUserList(bool cleanup = false)
        {
            CreateUserListBegin(cleanup);

            lock(ImageDistributionManager.locker)
            {
                ClearData();

                if (scrollRect_ != null)
                {
                    scrollRect_.vertical = true;

                    if (rectTransform_ != null)
                    {
                        rectTransform_.sizeDelta = new Vector2(sizeDelta_.x, 1000);
                    }
                }

                List<VoiceChatUserGridScrollData> _ScrollDataList = new List<VoiceChatUserGridScrollData>();

                if (voiceChatInfos_ == null)
                {
                    voiceChatInfos_ = GetVoiceChatInfos(MMVVServiceManager.ConnectionType.PrivateWorld);
                }

                for(int i = 0; i < userNum_; ++i)
                {
                    if(i < voiceChatInfos_.Count)
                    {
                        VoiceChatInfo voiceChatInfo = voiceChatInfos_[i];

                        VoiceChatUserGridScrollData _VoiceChatUserGridScrollData = new VoiceChatUserGridScrollData();
                        _VoiceChatUserGridScrollData.uiInfo = new NodeVoiceChatUser.ProfileInfo();
                        _VoiceChatUserGridScrollData.uiInfo.voiceChatInfo = voiceChatInfo;
                        _VoiceChatUserGridScrollData.uiInfo.voiceChatType = VoiceChatType.PrivateVoiceChat;
                        _VoiceChatUserGridScrollData.selectFunc = OnSelect;
                        _ScrollDataList.Add(_VoiceChatUserGridScrollData);
                    }
                }

                if (gridScroll != null)
                {
                    gridScroll.UpdateSize();
                    gridScroll.Initialize(_ScrollDataList);
                    isCreatedUserList_ = true;
                }

                if (participationNum != null)
                {
                    // For example, with joinNum_ at 4 the label reads 参加人数  4 / 10; the right side
                    // is always the constant UserListNum.
                    participationNum.text = string.Format("参加人数  {0} / {1}", joinNum_, UserListNum);
                }

                if(layoutElement != null)
                {
                    layoutElement.minHeight = gridScroll.GetContentHeight();

                    if (rectTransform_ != null)
                    {
                        rectTransform_.sizeDelta = new Vector2(sizeDelta_.x, layoutElement.minHeight);
                    }
                }

                if (scrollRect_ != null)
                {
                    scrollRect_.vertical = false;
                }
            }
            CreateUserListEnd();
        }

        /// <summary>
        /// ユーザリスト更新（強制更新）
        /// </summary>
        public override void UpdateUserList(bool force = false, bool cleanup = false)
        {
            List<VoiceChatInfo> prevInfos = null;
            if(VoiceChatInfoManager.Instance.webCameraSize == VoiceChatInfoManager.WebCameraSize.Max)
            {
                userNum_ = UserListNum;
                // This call passes no row count and no previous list, so for PrivateWorld the base
                // class sorts members by userId, puts the local user first and cuts nothing.
                // CreateUserList then shows at most the first ten.
                prevInfos = GetVoiceChatInfos(MMVVServiceManager.ConnectionType.PrivateWorld);
                // The count comes from the returned list, which includes the local user when one
                // is found, and is capped at ten.
                joinNum_ = Mathf.Min(UserListNum, prevInfos.Count);
            }
            else if(VoiceChatInfoManager.Instance.webCameraSize == VoiceChatInfoManager.WebCameraSize.Normal)
            {
                userNum_ = UserFaceNum;
                // The raw list holds only players from OtherAvatarManager, so one is added for the
                // local user. Eight others give min(10, 9) = 9, and twelve others give 10.
                List<VoiceChatInfo> voiceChatInfos = GetRawVoiceChatInfos(MMVVServiceManager.ConnectionType.PrivateWorld);
                joinNum_ = Mathf.Min(UserListNum, voiceChatInfos.Count + 1);
                // The raw list is passed in so it is not scanned twice. While voiceChatInfos_ is
                // null the base class sorts by userId; otherwise it keeps the previous order and
                // appends newcomers. Either way it puts the local user first and cuts the list to
                // six.
                prevInfos = GetVoiceChatInfos(MMVVServiceManager.ConnectionType.PrivateWorld, userNum_, voiceChatInfos_, voiceChatInfos);
            }
            else
            {
                userNum_ = 0;
                joinNum_ = 0;
            }

            // With any other camera size prevInfos stays null, so neither the grid nor the joined
            // label is rebuilt, even though joinNum_ is now 0.
            if(prevInfos != null)
            {
                bool updateRequired = force;
                if(!updateRequired)
                {
                    updateRequired = compareUserList(prevInfos, voiceChatInfos_);
                }

                if (updateRequired)
                {
                    voiceChatInfos_ = prevInfos;

                    CreateUserList(cleanup);
                }
            }
        }

        /// <summary>
        /// 退室ボタン
        /// </summary>
        public void OnClickLeave()
        {
            SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.SendLeave();
        }
    }
}
