/*
 * Builds the scrollable list of private text chat participants and opens a profile popup when a
 * row is selected. CreateMenu clears the grid, walks
 * PrivateTextChatManager.Instance.participationInfos, looks each uuid up in RoomInfoManager, and
 * turns each non-blocked room user, or each absent participant with a stored name, into a row for
 * gridScroll. The list is rebuilt on Initialize, on every OnEnable, and half a second after
 * UpdateList while the object is active; Close only clears it. Name and base-info changes are
 * passed to the grid without a rebuild.
 */
using Delta.Core.Utility;
using Delta.Ui.Common;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Delta.Ui.GameMenu
{
    public class PrivateTextChatUserList : MenuBase
    {
        /// <summary>
        /// Scrollエリア参照用
        /// </summary>
        [SerializeField]
        private PrivateTextChatUserGridScrollView gridScroll = null;

        /// <summary>
        /// 初期化処理
        /// </summary>
        private void Start()
        {

        }


        /// <summary>
        /// メニューを開いた時の処理
        /// </summary>
        /// <param name="option">任意のパラメータ</param>
        public override void Initialize(string option = null)
        {
            // Initialize and OnEnable can both rebuild on one opening; CreateMenu clears the grid
            // first, so rows are not duplicated.
            CreateMenu();
        }

        void OnEnable()
        {
            CreateMenu();
        }

        void OnDisable()
        {
        }

        /// <summary>
        /// メニューを閉じた時の処理
        /// </summary>
        public override void Close()
        {
            ClearData();
        }

        /// <summary>
        /// データ変化時の一覧を更新処理
        /// </summary>
        public void UpdateList()
        {
            // Unity cannot start a coroutine on an inactive object, and a hidden list is rebuilt
            // by OnEnable anyway, so inactive calls are dropped.
            if (gameObject.activeInHierarchy)
            {
                // Each call starts its own delayed rebuild, so three calls within half a second
                // rebuild three times.
                StartCoroutine(DelayInvoke(CreateMenu, 0.5f));
            }
        }
        public void UpdateName(string character_uuid, string character_name)
        {
            if (gridScroll != null)
            {
                // Only the grid's rows are touched; participationInfos keeps its old name until
                // the next CreateMenu copies the room name back.
                gridScroll.UpdateName(character_uuid, character_name);
            }
        }
        public void UpdateUserBaseInfoDisplay(string uuid=null)
        {
            if (gridScroll != null)
            {
                gridScroll.UpdateUserBaseInfoDisplay(uuid);
            }
        }
        /// <summary>
        /// ヘッダー部分の生成処理
        /// </summary>
        private void CreateHeader()
        {
        }

        /// <summary>
        /// 指定した処理を遅延実行する
        /// </summary>
        /// <param name="action">処理</param>
        /// <param name="seconds">遅延秒数</param>
        /// <returns>コルーチン</returns>
        private IEnumerator DelayInvoke(System.Action action, float seconds)
        {
            // WaitForSeconds counts scaled time, so the rebuild waits longer when Time.timeScale
            // is below 1.
            yield return new WaitForSeconds(seconds);
            action();
        }

        /// <summary>
        /// メニュー生成処理
        /// </summary>
        private void CreateMenu()
        {
            // The old rows are cleared before the lists are read, so a null participation list
            // still leaves an empty grid.
            ClearData();


            // 生成したノードのデータを格納していきます。
            List<PrivateTextChatUserGridScrollData> nodeDataList = new List<PrivateTextChatUserGridScrollData>();


            // When this is null, no rows are added and the grid is initialized with an empty list.
            List<PrivateTextChatManager.ParticipationInfo> parts = PrivateTextChatManager.Instance.participationInfos;
            if (parts != null)
            {
                foreach (PrivateTextChatManager.ParticipationInfo part in parts)
                {
                    Delta.Network.Container.RoomUserinfo roomUserinfo = RoomInfoManager.Instance.GetRoomUserinfo(part.uuid);
                    if (roomUserinfo != null)
                    {

                        PrivateTextChatUserGridScrollData personItem = new PrivateTextChatUserGridScrollData();
                        // Blocked users are skipped here and, since they were found in the room,
                        // never reach the name fallback below.
                        if (!roomUserinfo.isBlocked)
                        {
                            // The room name is stored back on the participation entry so the
                            // fallback branch can still show this user after they leave the room.
                            part.name = roomUserinfo.name;
                            personItem.uiInfo = new NodePrivateTextChatUser.ProfileInfo();
                            personItem.uiInfo.name = roomUserinfo.name;
                            personItem.uiInfo.uuId = roomUserinfo.characterUuid;
                            personItem.uiInfo.isOfficial = roomUserinfo.isOfficial;
                            personItem.uiInfo.isOnline = roomUserinfo.isOnline;
                            personItem.selectFunc = OnSelect;

                            nodeDataList.Add(personItem);
                        }
                    }
                    else
                    {
                        // A participant who is no longer in the room is shown as offline and
                        // non-official, but only if a name was stored earlier; with no name they
                        // are left out.
                        if (!string.IsNullOrEmpty(part.name))
                        {
                            PrivateTextChatUserGridScrollData personItem = new PrivateTextChatUserGridScrollData();
                            personItem.uiInfo = new NodePrivateTextChatUser.ProfileInfo();
                            personItem.uiInfo.name = part.name;
                            personItem.uiInfo.uuId = part.uuid;
                            personItem.uiInfo.isOfficial = false;
                            personItem.uiInfo.isOnline = false;
                            personItem.selectFunc = OnSelect;

                            nodeDataList.Add(personItem);
                        }
                    }
                }
            }

            if (gridScroll != null)
            {
                // Rows keep the order of participationInfos; the view starts at index 0 with FIT
                // positioning.
                gridScroll.Initialize(nodeDataList, 0, NORMEREL.ReuseScroll.GridScrollView<PrivateTextChatUserGridScrollCell, PrivateTextChatUserGridScrollData>.SpecifiedPositionType.FIT);
            }
        }

        private void ClearData()
        {
            if (gridScroll != null)
            {
                gridScroll.ClearListView();
            }
        }

        /// <summary>
        /// カード選択時の長押し判定完了時処理
        /// </summary>
        /// <param name="data">選択した対象のデータ</param>
        public void OnSelect(PrivateTextChatUserGridScrollData data)
        {
            // Rows without a uuid open nothing.
            if (!string.IsNullOrEmpty(data.uiInfo.uuId))
            {
                Common.MenuBase menu = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user", false, false);
                // The direct cast throws InvalidCastException if the opened menu is not a
                // ProfilePopup.
                ProfilePopup popup = (ProfilePopup)menu;
                popup.Initialize(data.uiInfo.uuId, ProfilePopup.Mode.Normal);
            }
        }

        public void OnClickAddUser()
        {
            // In cloud gaming under the Life project, adding a user is refused through
            // Title.TitleUi.Disabled and no picker opens.
            if (AppConfig.IsCloudGaming && AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                Title.TitleUi.Disabled();
                return;
            }

            Common.MenuBase menu = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/AreaMember", false, false);
            PopupAreaMember popup = (PopupAreaMember)menu;
            // The picker is opened in RequestPrivateTextChat mode rather than Normal.
            popup.Initialize(ProfilePopup.Mode.RequestPrivateTextChat);
        }
    }
}
