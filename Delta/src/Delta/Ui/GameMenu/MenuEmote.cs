/*
 * Emote menu window. Initialize starts a coroutine that waits for emote master data and the
 * server's emote list, and EmoteList then builds the scroll view and the bookmark set and closes
 * the window. Bookmarks mirror the slots of EmoteShortcutController. Changing one marks the menu
 * as edited, and CloseAsync then sends the shortcut update to the API once when the window closes.
 * Open resizes the panels only when the camera mode has changed since the last open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Delta.Ui.Common;
using Delta.Avatar;
using Delta.Avatar.Emote;
using Delta.Device;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.Master;
using Delta.Sound;

namespace Delta.Ui.GameMenu
{
    public class MenuEmote : MenuBase
    {
        /// <summary>
        /// Every emote the user owns that exists in the current project's master data, including
        /// those hidden from the scroll list. It is rebuilt on each EmoteList call.
        /// </summary>
        public List<EmoteData> emoteDatas
        {
            get
            {
                return emoteDatas_;
            }
        }

        [SerializeField]
        private UiColliderCallbacker close = default;

        [SerializeField]
        private EmoteScrollView mView = null;

        [SerializeField]
        private EmoteShortcutController mShortcutController = null;

        [SerializeField]
        private Animator popupAnimator = null;

        /// <summary>
        /// In each size pair, x sets the panel width (sizeDelta.x) and y sets its bottom offset
        /// (offsetMin.y). The Photo pairs are used in the photo camera modes.
        /// </summary>
        [SerializeField]
        private Vector2 NormalSizeScale = default;

        [SerializeField]
        private Vector2 NormalCellSizeScale = default;

        [SerializeField]
        private Vector2 PhotoSizeScale = default;

        [SerializeField]
        private Vector2 PhotoCellSizeScale = default;

        /// <summary>
        /// Camera mode the layout was last built for. Starting at None makes the first Open lay out
        /// the panels, unless the current mode is also None.
        /// </summary>
        private CameraMode mode = CameraMode.None;

        private List<EmoteData> mBookmarks = new List<EmoteData>();
        /// <summary>
        /// Set by a successful bookmark change and cleared after the shortcut update is sent on
        /// close.
        /// </summary>
        private bool mIsEdit;

        private List<EmoteData> emoteDatas_ = new List<EmoteData>();

        /// <summary>
        /// Becomes true once EmoteList has run, so the coroutine does not parse the stored list
        /// again after the request callback has already done so.
        /// </summary>
        private bool getEmoteListFlag_;

        public override void Initialize(string option = null)
        {
            mIsEdit = false;
            getEmoteListFlag_ = false;

            close.Callback = () =>
            {
                IWAudioManager.Instance.PlaySound("se_common_cancel");
                Close();
            };

            // Loading starts at initialization, not on Open, and EmoteList closes the window when
            // it finishes.
            StartCoroutine(GetEmoteData());
        }

        public override void Open()
        {
            base.Open();
            if (mode != Delta.Device.CameraModeManager.CurrentCameraMode)
            {
                mode = Delta.Device.CameraModeManager.CurrentCameraMode;
                foreach (var rec in GetMenuBaseObj())
                {
                    RectTransform rect = rec.GetComponent<RectTransform>();
                    if (rect)
                    {
                        // Photo and CaldatraPhoto both take the photo sizes, and every other mode
                        // takes the normal ones. The cell size is reset once for each panel that
                        // has a RectTransform.
                        if (Delta.Device.CameraModeManager.CurrentCameraMode == Delta.Device.CameraMode.Photo ||
                            Delta.Device.CameraModeManager.CurrentCameraMode == Delta.Device.CameraMode.CaldatraPhoto)
                        {
                            rect.sizeDelta = new Vector2(PhotoSizeScale.x, rect.sizeDelta.y);
                            rect.offsetMin = new Vector2(rect.offsetMin.x, PhotoSizeScale.y);
                            mView.ReCellSizeSet(PhotoCellSizeScale);
                        }
                        else
                        {
                            rect.sizeDelta = new Vector2(NormalSizeScale.x, rect.sizeDelta.y);
                            rect.offsetMin = new Vector2(rect.offsetMin.x, NormalSizeScale.y);
                            mView.ReCellSizeSet(NormalCellSizeScale);
                        }
                    }
                }
            }

            ScrollReset(mView.transform);
        }

        public override void Close()
        {
            StartCoroutine(CloseAsync());
        }

        private IEnumerator CloseAsync()
        {
            // Pending bookmark edits are sent before the animation plays, once per edit session.
            if (mIsEdit)
            {
                mShortcutController.DoUpdateAPI();
                mIsEdit = false;
            }

            if (popupAnimator != null)
            {
                popupAnimator.Play("MenuWindow_PopUp_Close");
                AnimatorStateInfo animatorState;
                // The first yield gives Play a frame to take effect before the state is read. The
                // loop then waits until layer 0's normalized time reaches 1.
                do
                {
                    yield return null;
                    animatorState = popupAnimator.GetCurrentAnimatorStateInfo(0);
                } while (animatorState.normalizedTime < 1);
            }

            MainMenu.Instance.Bottom.SetButtonEnabled(HUDBottom.FooterType.Emote, false);
            base.Close();

            //pikeの場合
            if (AppConfig.projectId == AppConfig.ProjectId.Pike)
            {
                //PDT-2663
                if (SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance != null)
                {
                    SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance.MoveButtonUIs();
                }

                yield return null;
            }
        }

        private IEnumerator GetEmoteData()
        {
            // When emotes are turned off, the window closes and nothing is loaded.
            if (!AppConfig.Instance.EmoteEnabled)
            {
                Close();
                yield break;
            }

            while (!SingletonMonoBehaviour<MasterDataManager>.Instance.GetMasterData<EmoteMaster>().IsLoaded)
            {
                yield return null;
            }
            // The request is sent only when the container's once flag is unset. Otherwise the
            // jsonData already stored is parsed below.
            if (!Delta.Network.Container.EmoteList.once)
            {
                Delta.Network.Container.EmoteList.Request((response) => EmoteList(response));
            }

            // Polls each frame until a response has filled jsonData.
            while (Delta.Network.Container.EmoteList.jsonData == "")
            {
                yield return null;
            }

            if (!getEmoteListFlag_)
            {
                EmoteList(Delta.Network.Container.EmoteList.GetResponse(Delta.Network.Container.EmoteList.jsonData));
            }
        }

        private bool OnBookmark(bool isBookmark, EmoteScrollData emote)
        {
            var master = emote.mMaster;
            var result = false;
            if (isBookmark)
            {
                // Adding fails when the emote is already bookmarked or the list already holds
                // ShortcutNum entries. For example, with ShortcutNum 3 and three bookmarks, a
                // fourth returns false and nothing changes.
                if (!IsMasterBookmark(master) && mBookmarks.Count < mShortcutController.ShortcutNum)
                {
                    mBookmarks.Add(master);
                    result = true;
                }
            }
            else
            {
                result = mBookmarks.Remove(master);
            }

            // Only a real change pushes the whole bookmark array to the shortcut slots and marks
            // the menu as edited.
            if (result)
            {
                mShortcutController.SetAll(mBookmarks.ToArray());
                mIsEdit = true;
            }
            return result;
        }

        public void ShortcutUpdate()
        {
            mShortcutController.DoUpdateAPI();
        }

        private void OnIconClick(EmoteScrollData data)
        {
            // Clears the pose state before playing the emote through the shortcut controller.
            MoveManager.Instance.IsPose = false;
            mShortcutController.DoEmote(data.mMaster);
        }

        private bool IsMasterBookmark(EmoteData emote)
        {
            return mBookmarks.Contains(emote);
        }

        private void EmoteList(EmoteListResponse response)
        {
            EmoteData[] emoteData = null;
            // The project picks the master data set: Pike uses PikeEmote, and the other three
            // projects share Emote.
            switch (AppConfig.projectId)
            {
                case AppConfig.ProjectId.Delta:
                case AppConfig.ProjectId.Life:
                case AppConfig.ProjectId.Chemistry:
                    emoteData = EmoteMasterData.Load(EmoteMasterData.DataType.Emote);
                    break;
                case AppConfig.ProjectId.Pike:
                    emoteData = EmoteMasterData.Load(EmoteMasterData.DataType.PikeEmote);
                    break;
            }

            List<EmoteUserInfo> tmpEmote = new List<EmoteUserInfo>(response.__dat.userEmoteList);
            List<EmoteUserInfo> List = new List<EmoteUserInfo>();
            // Keeps only the user entries whose emoteId is valid in that project's data set.
            for (int i = 0; i < tmpEmote.Count; i++)
            {
                switch (AppConfig.projectId)
                {
                    case AppConfig.ProjectId.Delta:
                    case AppConfig.ProjectId.Life:
                    case AppConfig.ProjectId.Chemistry:
                        if (EmoteMasterData.DataCheck(tmpEmote[i].emoteId, EmoteMasterData.DataType.Emote))
                        {
                            List.Add(tmpEmote[i]);
                        }
                        break;
                    case AppConfig.ProjectId.Pike:
                        if (EmoteMasterData.DataCheck(tmpEmote[i].emoteId, EmoteMasterData.DataType.PikeEmote))
                        {
                            List.Add(tmpEmote[i]);
                        }
                        break;
                }
            }

            tmpEmote = List;

            //コンテナボタン情報更新
            UserInfoManager.Instance.SetMyEmoteData(response.__dat.shortcut);
            // あと初期化
            mShortcutController.Initialize();

            // The three shortcut IDs are matched against master data in slot order. IDs with no
            // matching entry are skipped, so mBookmarks can end up holding fewer than three
            // emotes.
            var shortcut = response.__dat.shortcut;
            var shortcutTable = new int[]{
                shortcut.shortcut1Id,
                shortcut.shortcut2Id,
                shortcut.shortcut3Id,
            };

            mBookmarks.Clear();
            for (var i = 0; i < shortcutTable.Length; i++)
            {
                var data = System.Array.Find(emoteData, d => shortcutTable[i] == d.ID);
                if (data != null)
                {
                    mBookmarks.Add(data);
                }
            }

            var list = new List<EmoteScrollData>();
            emoteDatas_ = new List<EmoteData>();
            if(tmpEmote != null)
            {
                foreach (var info in tmpEmote)
                {
                    var data = System.Array.Find(emoteData, d => d.ID == info.emoteId);
                    if (data != null)
                    {
                        // The master entry takes the server's usability flag before it is listed.
                        data.isUsable = info.isUsable;
                        //炎上騎士団
                        if (data.AssetBundleName == "emote_06" || data.AssetBundleName == "emote_07" || data.AssetBundleName == "emote_18")
                            {
                            //EmoteListに入れない
                            }
                            else
                            {
                            list.Add(new EmoteScrollData(data, IsMasterBookmark(data)));
                            }

                        // Entries left out of the scroll list are still added here, so
                        // GetEmoteData can find them by bundle name.
                        emoteDatas_.Add(data);

                    }
                }
            }
            mView.Initialize(list, -1, NORMEREL.ReuseScroll.GridScrollView<EmoteScrollCell, EmoteScrollData>.SpecifiedPositionType.FIT);
            // The view's callbacks are assigned after it is initialized and are replaced on every
            // EmoteList call.
            mView.OnBookmarkFunc = OnBookmark;
            mView.OnIconClickFunc = OnIconClick;

            // Set before Close, so a GetEmoteData coroutine that is still running skips its own
            // parse.
            getEmoteListFlag_ = true;

            //最初開いて数秒後に閉じるようにする
            Close();
        }

        public EmoteData GetEmoteData(string assetBundleName)
        {
            // Returns the first entry with that asset bundle name, or null when none matches.
            return emoteDatas_.Find(x => x.AssetBundleName == assetBundleName);
        }
    }
}
