/*
 * Supplies the shared machinery for the voice chat user lists: the cached scroll and layout parts
 * of the grid, the participant list each subclass shows, and the steps around a rebuild. A
 * subclass's CreateUserList calls CreateUserListBegin, rebuilds the grid under a lock, and then
 * calls CreateUserListEnd, which registers Loudspeaker web camera users and listed users with
 * WipeVoiceChatUser. GetRawVoiceChatInfos gathers the eligible other players for a connection
 * type. GetVoiceChatInfos orders and trims them with the local user first, and compareUserList
 * decides whether that order differs from voiceChatInfos_, the list the grid was last built from.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.RealTime;
using ImageDistribution;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu.VoiceChat
{
    /// <summary>
    /// ユーザーリスト基底クラス
    /// </summary>
    public class VoiceChatUserListBase : MonoBehaviour
    {
        [SerializeField]
        public VoiceChatUserGridScrollView gridScroll;

        protected ScrollRect scrollRect_;
        protected RectTransform rectTransform_;
        /// <summary>
        /// Original size of the grid rect, captured in Awake; subclasses keep its width and change
        /// only the height.
        /// </summary>
        protected Vector2 sizeDelta_ = Vector2.zero;

        protected bool isCreatedUserList_ = false;

        /// <summary>
        /// Null until a subclass first fetches or assigns a list. GetVoiceChatInfos() returns this
        /// list object itself, not a copy, and UpdateUserList replaces it on each rebuild.
        /// </summary>
        protected List<VoiceChatInfo> voiceChatInfos_ = null;

        public virtual void Awake()
        {
            if (gridScroll != null)
            {
                scrollRect_ = gridScroll.gameObject.GetComponent<ScrollRect>();
                rectTransform_ = gridScroll.gameObject.GetComponent<RectTransform>();
                // Captured before any rebuild resizes the rect, so sizeDelta_.x stays the grid's
                // original width.
                sizeDelta_ = rectTransform_.sizeDelta;
            }
        }

        public virtual void Start()
        {
        }

        public virtual void Update()
        {
            // Runs every frame in every subclass, whether or not a list has been built yet.
            gridScroll.UpdateVoiceChatIcon();
        }

        /// <summary>
        /// リスト作成開始処理
        /// </summary>
        /// <param name="cleanup">お掃除フラグ</param>
        protected void CreateUserListBegin(bool cleanup = false)
        {
            // With cleanup, the ids of users in Loudspeaker mode who have a web camera image, plus
            // the local user, are gathered and then removed from three places.
            if (cleanup)
            {
                List<uint> idList = new List<uint>();
                foreach(var webCamImage in SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.webCamImages.Values)
                {
                    if(webCamImage.voiceChatInfo != null &&
                        webCamImage.voiceChatInfo.voiceChatMode == Delta.Avatar.UserInfoManager.VoiceChatMode.Loudspeaker)
                    {
                        idList.Add(webCamImage.voiceChatInfo.appUserIntId);
                    }
                }

                VoiceChatInfo selfVoiceChatInfo = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.selfPlayerVoiceChatInfo;
                // The local user's id is added only if it was not already collected from a
                // Loudspeaker image, so no id appears twice in the list.
                if(selfVoiceChatInfo != null && !idList.Contains(selfVoiceChatInfo.appUserIntId))
                {
                    idList.Add(selfVoiceChatInfo.appUserIntId);
                }

                // The same id list is removed from the wipe view, the chat viewing controllers and
                // the stored web camera images.
                SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.RemoveUsers(idList);
                SingletonMonoBehaviour<ImageDistributionManager>.Instance.RemoveForChatViewingControllers(idList);
                SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.RemoveWebCamImages(idList);
            }
            else
            {
                // Without cleanup nothing is removed; the stored images go through
                // MoveStackWebCamImages instead.
                SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.MoveStackWebCamImages();
            }
        }

        /// <summary>
        /// リスト作成終了処理
        /// </summary>
        protected void CreateUserListEnd()
        {
            // There are two checks. The outer one registers every Loudspeaker web camera user with
            // the wipe view whenever web camera chat is in use. The inner one adds the remaining
            // listed users only when it is in use for the current chat type.
            if (SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.IsUseWebCameraForChat())
            {
                List<string> uuidList = new List<string>();
                foreach (var webCamImage in SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.webCamImages.Values)
                {
                    if (webCamImage.voiceChatInfo != null &&
                        webCamImage.voiceChatInfo.voiceChatMode == Delta.Avatar.UserInfoManager.VoiceChatMode.Loudspeaker)
                    {
                        SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.AddUser(webCamImage.voiceChatInfo.userBaseInfoDisplayController.uuid);
                        // uuidList records who has already been added, so the listed-user pass
                        // below skips them.
                        uuidList.Add(webCamImage.voiceChatInfo.userBaseInfoDisplayController.uuid);
                    }

                }

                if(SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.IsUseWebCameraForChat(SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.currentType))
                {
                    if (voiceChatInfos_ != null)
                    {
                        foreach(VoiceChatInfo voiceChatInfo in voiceChatInfos_)
                        {
                            // Listed entries are read without a null check; GetVoiceChatInfos
                            // adds no null self entry.
                            if(!uuidList.Contains(voiceChatInfo.userBaseInfoDisplayController.uuid))
                            {
                                SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.AddUser(voiceChatInfo.userBaseInfoDisplayController.uuid);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 招待リスト作成
        /// </summary>
        /// <param name="cleanup">お掃除フラグ</param>
        public virtual void CreateUserList(bool cleanup = false)
        {
        }

        /// <summary>
        /// ユーザリスト更新（強制更新）
        /// </summary>
        public virtual void UpdateUserList(bool force = false, bool cleanup = false)
        {
        }

        /// <summary>
        /// ユーザリストクリア
        /// </summary>
        public void ClearVoiceChatInfos()
        {
            // Clearing keeps the list object, so CreateUserList does not refetch it. The next
            // compareUserList sees an empty previous list, so any non-empty result triggers a
            // rebuild.
            if (voiceChatInfos_ != null)
            {
                voiceChatInfos_.Clear();
            }
        }

        /// <summary>
        /// エリアチャット情報取得
        /// </summary>
        /// <returns>ユーザリスト</returns>
        public List<VoiceChatInfo> GetVoiceChatInfos()
        {
            return voiceChatInfos_;
        }

        /// <summary>
        /// データクリア
        /// </summary>
        public void ClearData()
        {
            if (gridScroll != null)
            {
                gridScroll.ClearListView();
            }
        }
        
        /// <summary>
        /// 選択リスト情報取得
        /// </summary>
        /// <param name="data">スクロール情報</param>
        public void OnSelect(VoiceChatUserGridScrollData data)
        {
        }

        /// <summary>
        /// プレイヤーからエリアチャット情報取得
        /// </summary>
        /// <param name="connectionType">ネットワーク接続タイプ</param>
        /// <returns></returns>
        protected List<VoiceChatInfo>
        GetRawVoiceChatInfos(
            MMVVServiceManager.ConnectionType connectionType
        )
        {
            // The id is 0 when there is no self avatar; a non-zero id turns on the parallel staff
            // filter below.
            int parallelId = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar?.GetParallelId() ?? 0;

            List<VoiceChatInfo> voiceChatInfos = new List<VoiceChatInfo>();
            foreach (OtherPlayer otherPlayer in SingletonMonoBehaviour<OtherAvatarManager>.Instance.OtherList.UserDic.Values)
            {
                if (otherPlayer != null)
                {
                    MunObjSync munObjSync = otherPlayer.SyncObj;
                    if(munObjSync != null)
                    {
                        // Only players whose avatar code exactly equals the fixed code are
                        // skipped; an empty or missing code is kept.
                        if(string.IsNullOrEmpty(munObjSync.avatarCode) || 
                            munObjSync.avatarCode != "avt_99999999-9999-9999-9999-999999999999")
                        {
                            VoiceChatInfo voiceChatInfo = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.GetVoiceChatInfo(munObjSync.CharacterID);
                            // Every kept entry matches the requested base connection type and has
                            // a live room member. The sort comparers in GetVoiceChatInfos rely on
                            // that when they read roomMember.
                            if (voiceChatInfo != null && voiceChatInfo.base_connectionType == connectionType)
                            {
                                if (voiceChatInfo.roomMember != null && !voiceChatInfo.roomMember.isDeletedRoomMember)
                                {
                                    // Parallel staff are left out only while the local avatar has
                                    // a non-zero parallel id.
                                    if(parallelId == 0 || !munObjSync.IsParallelStaff())
                                    {
                                        voiceChatInfos.Add(voiceChatInfo);
                                    }
                                }
                            }
                        }
                    }   
                }
            }

            // The order follows the enumeration of UserDic, so callers sort the result.
            return voiceChatInfos;
        }

        /// <summary>
        /// ユーザリスト情報取得
        /// </summary>
        /// <param name="connectionType">ユーザリストタイプ</param>
        /// <param name="userListNum">ユーザ数、0なら全ユーザ取得</param>
        /// <param name="prevVoiceChatInfos">前回のリスト情報</param>
        /// <returns></returns>
        protected List<VoiceChatInfo>
        GetVoiceChatInfos(
            MMVVServiceManager.ConnectionType connectionType,
            int userListNum = 0, 
            List<VoiceChatInfo> prevVoiceChatInfos = null,
            List<VoiceChatInfo> voiceChatInfos = null
        )
        {
            // The local user always takes a slot, leaving one fewer for others. userListNum 6
            // becomes 5, while prevUserListNum keeps 6 for the final cut.
            bool selfExist = true;
            int prevUserListNum = userListNum;
            if (selfExist)
            {
                userListNum--;
            }

            // Callers that already hold the raw list pass it in to avoid a second scan of the
            // players.
            if(voiceChatInfos == null)
            {
                voiceChatInfos = GetRawVoiceChatInfos(connectionType);
            }

            switch (connectionType)
            {
                case MMVVServiceManager.ConnectionType.Normal:
                case MMVVServiceManager.ConnectionType.PrivateArea:
                case MMVVServiceManager.ConnectionType.PrivateWorld:
                    {
                        // PrivateWorld takes the order-keeping path only when a previous list
                        // exists; its first build falls through to the userId sort below.
                        if(connectionType != MMVVServiceManager.ConnectionType.PrivateWorld || prevVoiceChatInfos != null)
                        {
                            List<VoiceChatInfo> newInfos = null;

                            if (prevVoiceChatInfos != null)
                            {
                                newInfos = new List<VoiceChatInfo>(prevVoiceChatInfos);
                            }

                            if (newInfos == null)
                            {
                                // On the first build for these types the newest arrival comes
                                // first, because b minus a places a larger arrivalTime earlier.
                                voiceChatInfos.Sort((VoiceChatInfo a, VoiceChatInfo b) => (int)(b.roomMember.arrivalTime - a.roomMember.arrivalTime));
                            }
                            else
                            {
                                // Previous entries keep their old order. Any that switched
                                // connection type, lost their room member, have not arrived or
                                // were deleted are dropped.
                                for (int i = newInfos.Count - 1; i >= 0; --i)
                                {
                                    var newInfo = newInfos[i];
                                    if (newInfo.base_connectionType != connectionType ||
                                        newInfo.roomMember == null ||
                                        !newInfo.roomMember.hasArrived ||
                                        newInfo.roomMember.isDeletedRoomMember
                                        )
                                    {
                                        newInfos.RemoveAt(i);
                                    }
                                }

                                voiceChatInfos.Sort((VoiceChatInfo a, VoiceChatInfo b) => (int)(b.roomMember.arrivalTime - a.roomMember.arrivalTime));

                                // Walking the newest-first list backwards appends newcomers oldest
                                // first, behind everyone already shown. Entries already present
                                // keep their place, and members that have not arrived are not
                                // added.
                                for(int i = voiceChatInfos.Count - 1; i >= 0; --i)
                                {
                                    VoiceChatInfo newInfo = voiceChatInfos[i];
                                    if (newInfo.roomMember != null &&
                                        newInfo.roomMember.hasArrived &&
                                        !newInfo.roomMember.isDeletedRoomMember)
                                    {
                                        if (!newInfos.Contains(newInfo))
                                        {
                                            newInfos.Add(newInfo);
                                        }
                                    }
                                }

                                // Entries past the visible slots that have a receive buffer are
                                // moved to the front, at most userListNum of them. After RemoveAt
                                // and Insert(0), index holds the entry that was just before it, so
                                // it is checked without a decrement. For example, with 5 slots and
                                // 8 entries where only index 6 has a buffer, that entry moves to
                                // 0. The loop then checks index 6 (the former 5) and index 5 (the
                                // former 4), and stops at 4.
                                int num = 0;
                                int index = newInfos.Count - 1;
                                while(index >= userListNum && index >= 0)
                                {
                                    VoiceChatInfo newInfo = newInfos[index];
                                    if(newInfo.isExistRecvBuffer)
                                    {
                                        newInfos.RemoveAt(index);
                                        newInfos.Insert(0, newInfo);
                                        ++num;
                                        if(num >= userListNum)
                                        {
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        --index;
                                    }
                                }

                                voiceChatInfos = newInfos;
                            }
                        }
                        else
                        {
                            // Ascending userId: a comes after b when its userId is larger.
                            voiceChatInfos.Sort((VoiceChatInfo a, VoiceChatInfo b) => b.roomMember.userId < a.roomMember.userId? 1 : -1);
                        }
                    }
                    break;

                default:
                    {
                        voiceChatInfos.Sort((VoiceChatInfo a, VoiceChatInfo b) => b.roomMember.userId < a.roomMember.userId? 1 : -1);
                    }
                    break;
            }

            if (selfExist)
            {
                // 自分を一番前に
                string charaUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                VoiceChatInfo selfVoiceChatInfo = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.GetVoiceChatInfo(charaUuid);
                // The local user goes first; if none is found, nothing is inserted.
                if (selfVoiceChatInfo != null)
                {
                    voiceChatInfos.Insert(0, selfVoiceChatInfo);
                }
            }
            // The cut uses the requested count with the local user included. With 6 slots, the
            // local user and nine others make 10 entries, and the last 4 are removed; a count of 0
            // keeps them all.
            if(prevUserListNum > 0 && voiceChatInfos.Count > prevUserListNum)
            {
                int removeCount = voiceChatInfos.Count - prevUserListNum;
                voiceChatInfos.RemoveRange(voiceChatInfos.Count - removeCount, removeCount);
            }

            return voiceChatInfos;
        }

        /// <summary>
        /// リスト比較
        /// </summary>
        /// <param name="voiceChatInfos1">更新ユーザリスト情報</param>
        /// <param name="voiceChatInfos2">前回ユーザリスト情報</param>
        /// <returns>false：更新必要なし true：更新</returns>
        public bool compareUserList(List<VoiceChatInfo> voiceChatInfos1, List<VoiceChatInfo> voiceChatInfos2)
        {
            bool changed = false;
            // If either list is null the result is false, so a non-forced update never builds the
            // very first list.
            if(voiceChatInfos1 != null && voiceChatInfos2 != null)
            {
                // Positions missing from the shorter list count as hash 0, so a length change is
                // reported: [A, B] against [A, B, C] differs at index 2. Because the check goes by
                // position, a pure reordering is also reported.
                int count = Mathf.Max(voiceChatInfos1.Count, voiceChatInfos2.Count);
                for(int i = 0; i < count; ++i)
                {
                    int lhashCode = 0;
                    int rhashCode = 0;
                    if(i < voiceChatInfos1.Count)
                    {
                        lhashCode = voiceChatInfos1[i].userBaseInfoDisplayController.uuid.GetHashCode();
                    }
                    if(i < voiceChatInfos2.Count)
                    {
                        rhashCode = voiceChatInfos2[i].userBaseInfoDisplayController.uuid.GetHashCode();
                    }

                    if(lhashCode != rhashCode)
                    {
                        changed = true;
                        break;
                    }
                }
            }
            return changed;
        }

        public void SetWebCamImage(uint appUserIntId, WebCamImage webCamImage)
        {
            gridScroll.SetWebCamImage(appUserIntId, webCamImage);
        }
    }
}
