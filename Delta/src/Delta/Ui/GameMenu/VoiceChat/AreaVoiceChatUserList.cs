/*
 * Builds the grid of area voice chat participants from PrivateArea connection members and keeps it
 * in step with the room about once a second. UpdateUserList turns the web camera size into a row
 * count and asks the base class for an ordered, trimmed list. It calls CreateUserList only when
 * the order of users differs from the one shown. CreateUserList places the grid rebuild between
 * the base class's begin and end steps, so the web camera images and the wipe view follow the new
 * list. The periodic check in Update starts only after a rebuild has set isCreatedUserList_.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Ui.GameMenu.VoiceChat;
using ImageDistribution;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu.VoiceChat
{
    /// <summary>
    /// エリアチャットユーザーリストクラス
    /// </summary>
    public class AreaVoiceChatUserList : VoiceChatUserListBase
    {
        /// <summary>
        /// When this is set, its minHeight is matched to the grid content height after each
        /// rebuild, so the surrounding layout fits the list.
        /// </summary>
        [SerializeField] 
        private LayoutElement layoutElement;
        
        // メンバー数
        public const int UserListNum = 10;

        // カメラ表示人数
        public const int UserFaceNum = 6;

        // 更新時間間隔（秒）
        private Delta.Core.Utility.TimeMeasurer updateTimeMeasurer_ = new TimeMeasurer(false);
        private const float UpdateTimeSec = 1.0f;

        // 実体メンバー数
        private int userNum_ = 0;

        public override void Start()
        {
            base.Start();
        }

        public override void Update()
        {
            base.Update();
            // Before the first successful CreateUserList this flag is false, so the first build
            // has to come from a direct CreateUserList or a forced UpdateUserList.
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
                        // While the grid is rebuilt it gets a fixed 1000 height with vertical
                        // scrolling on. After Initialize, both are replaced by the content height
                        // and a rect that does not scroll.
                        rectTransform_.sizeDelta = new Vector2(sizeDelta_.x, 1000);
                    }
                }

                List<VoiceChatUserGridScrollData> _ScrollDataList = new List<VoiceChatUserGridScrollData>();

                if (voiceChatInfos_ == null)
                {
                    voiceChatInfos_ = GetVoiceChatInfos(MMVVServiceManager.ConnectionType.PrivateArea);
                }

                // userNum_ is set only by UpdateUserList, so a direct call that comes before it
                // builds an empty grid. When fewer infos exist than userNum_, only the available
                // ones become rows.
                for(int i = 0; i < userNum_; ++i)
                {
                    if(i < voiceChatInfos_.Count)
                    {
                        VoiceChatInfo voiceChatInfo = voiceChatInfos_[i];

                        VoiceChatUserGridScrollData _VoiceChatUserGridScrollData = new VoiceChatUserGridScrollData();
                        _VoiceChatUserGridScrollData.uiInfo = new NodeVoiceChatUser.ProfileInfo();
                        _VoiceChatUserGridScrollData.uiInfo.voiceChatInfo = voiceChatInfo;
                        _VoiceChatUserGridScrollData.uiInfo.voiceChatType = VoiceChatType.AreaVoiceChat;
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
            // Max gives 10 rows, Normal gives 6, and any other size gives 0. A count of 0 makes
            // GetVoiceChatInfos skip its final cut, but the loop in CreateUserList then adds no
            // rows.
            if(VoiceChatInfoManager.Instance.webCameraSize == VoiceChatInfoManager.WebCameraSize.Max)
            {
                userNum_ = UserListNum;
            }
            else if(VoiceChatInfoManager.Instance.webCameraSize == VoiceChatInfoManager.WebCameraSize.Normal)
            {
                userNum_ = UserFaceNum;
            }
            else
            {
                userNum_ = 0;
            }

            List<VoiceChatInfo> prevInfos = GetVoiceChatInfos(MMVVServiceManager.ConnectionType.PrivateArea, userNum_, voiceChatInfos_);
            bool updateRequired = force;
            if(!updateRequired)
            {
                // A different uuid at any position, including a reordering or a change in length,
                // triggers a rebuild. While voiceChatInfos_ is still null, the comparison reports
                // no change.
                updateRequired = compareUserList(prevInfos, voiceChatInfos_);
            }

            if (updateRequired)
            {
                voiceChatInfos_ = prevInfos;
                CreateUserList(cleanup);
            }
        }
    }
}
