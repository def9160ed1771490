/*
 * Lists the users in the current room, with a name search, a refresh button that locks for 30
 * seconds, and a nearby-avatar mode. Initialize fetches room info and then user info from the API
 * before calling CreateMenu; UpdateList and the refresh button fetch user info only. CreateMenu
 * takes one of two paths: in the Life project with RequestNameCard or RequestPrivateVoiceChat mode
 * it lists up to 10 non-blocked joined users whose avatars are closer than 5 units, nearest first;
 * otherwise it lists non-exhibitor staff who are in the room, then the remaining non-blocked
 * joined users. Both paths end in UserListSearch, which filters only after a search click and
 * toggles the empty notice. OnSelect either passes the chosen uuid to popupAreaMember or opens a
 * profile popup, depending on profilePopupMode.
 */
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.Common;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class RoomUserList : Common.MenuBase
    {
        /// <summary>
        /// ルーム人数
        /// </summary>
        [SerializeField]
        private Text roomJoinNumInfo = null;

        /// <summary>
        /// Scrollエリア参照用
        /// </summary>
        [SerializeField]
        private ProfileSmallGridScrollView gridScroll = null;

        /// <summary>
        /// 「更新」ボタン
        /// </summary>
        [SerializeField]
        private Button updateBtn = null;

        /// <summary>
		///テキスト
		/// </summary>
        [SerializeField, Core.Utility.EnumNamedArray(typeof(Core.Language.LocalizeTextLabel.TEXT_UI_ROOMUSERLIST))]
        private Text[] localizeTexts = null;

        /// <summary>
        /// Holds the refresh-button lock so PopupOpen can resume it and PopupClose can stop it and
        /// drop it.
        /// </summary>
        private IEnumerator coroutine;

        /// <summary>
        /// Upper limit on rows in the nearby-avatar list.
        /// </summary>
        private const int DirectAccessUserMax = 10;        //直接声をかけるリストに優先的に表示する人数　キャラ距離順
        /// <summary>
        /// Avatars at 5 units or farther are excluded; only distances strictly below this are kept.
        /// </summary>
        private const float DirectAccessDistance = 5f;     //直接声をかけるリストに優先的に表示する距離   

        #region 検索機能

        /// <summary>
        /// 誰を検索するかテキスト表示用
        /// </summary>
        [Header("ブース検索テキスト")]
        [SerializeField]
        private Text boothSearchText = null;

        /// <summary>
        /// 検索フォーム格納用
        /// </summary>
        [Header("検索フォーム格納用")]
        [SerializeField]
        private InputField ifMessage = null;

        /// <summary>
        /// ユーザー検索格納用
        /// </summary>
        [Header("ユーザー検索ボタン格納用")]
        [SerializeField]
        private UiColliderCallbacker searchButton = null;

        /// <summary>
        /// ユーザーが0人の場合に表示する
        /// </summary>
        [Header("ユーザーが0人の際に表示するテキスト")]
        [SerializeField]
        private Text notice = null;

        /// <summary>
        /// ユーザーリストに入っている一時的な検索ワード
        /// 表示時に一度消去するためのフラグ
        /// </summary>
        bool searchflag = false;
        #endregion

        /// <summary>
        /// Decides both which CreateMenu path runs and what OnSelect does; it defaults to Normal.
        /// </summary>
        public ProfilePopup.Mode profilePopupMode
        {
            get
            {
                return profilePopupMode_;
            }

            set
            {
                profilePopupMode_ = value;
            }
        }

        private ProfilePopup.Mode profilePopupMode_ = ProfilePopup.Mode.Normal;

        /// <summary>
        /// Receives the chosen uuid in request modes; while it is null, selecting a row in those
        /// modes does nothing.
        /// </summary>
        public PopupAreaMember popupAreaMember
        {
            get
            {
                return popupAreaMember_;
            }

            set
            {
                popupAreaMember_ = value;
            }
        }

        private PopupAreaMember popupAreaMember_ = null;

        private void Start()
        {
            // The label texts are paired with the names of TEXT_UI_ROOMUSERLIST, so the order of
            // localizeTexts follows that enum.
            LocalizeTextManager.Instance.SetUITexts(this.transform, this.localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_ROOMUSERLIST)));

            // Without a search button, searchflag is never set and every list is shown unfiltered.
            if (searchButton != null)
                searchButton.Callback = OnSearchClick;
            else
                Debug.Log("RoomUserList.cs Start() : searchButtonがNullになっています。");
        }

        private void Update()
        {
            if (ifMessage != null && this.gameObject.activeSelf)
            {
                // The key is added each frame while the search field has focus and removed once it
                // loses focus; adding and removing the same key repeatedly must therefore be
                // harmless.
                if (ifMessage.isFocused)
                {
                    MoveController.Instance.EnableControlStacker.Add("UserListSearch");
                }
                else
                {
                    MoveController.Instance.EnableControlStacker.Remove("UserListSearch");
                }
            }
            else if (ifMessage == null)
                Debug.Log("RoomUserList.cs Update() : ifMessageがNullになっています。");
        }

        private void OnDisable()
        {
            // Removing on disable keeps the key from staying behind when the list is hidden while
            // the field is focused.
            MoveController.Instance.EnableControlStacker.Remove("UserListSearch");
        }

        /// <summary>
        /// メニューを開いた時の処理
        /// </summary>
        /// <param name="option">任意のパラメータ</param>
        public override void Initialize(string option = null)
        {
            //APIで取得指定に変更した
            RoomInfoManager.Instance.GetRoomInfoFromAPI(() => { RoomInfoManager.Instance.GetUserInfoFromAPI(CreateMenu); }, null);
        }

        /// <summary>
        /// メニューを開いた時の処理
        /// MenuBaseに実装されてないので自作
        /// </summary>
        public void PopupOpen()
        {
            // The button is re-enabled on every opening, even while a lock is still pending.
            updateBtn.interactable = true;
            // A stored lock is resumed instead of fetching again; with none stored this acts as a
            // refresh click, fetching users and locking the button for 30 seconds.
            if (coroutine != null)
                StartCoroutine(coroutine);
            else
                OnUpdateBtnClick(updateBtn);

            if (ifMessage != null && this.gameObject.activeSelf)
            {
                // The search field is emptied on each opening; the search itself reads
                // boothSearchText, not this field.
                ifMessage.text = "";
            }
            else if (ifMessage == null)
                Debug.Log("RoomUserList.cs OnEnable() : ifMessageがNullになっています。");
        }

        /// <summary>
        /// メニューを閉じた時の処理
        /// MenuBaseに実装されてないので自作
        /// </summary>
        public void PopupClose()
        {
            // Dropping the lock means the next PopupOpen fetches users again instead of resuming.
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
                coroutine = null;
            }
            if (ifMessage != null && this.gameObject.activeSelf)
            {
                ifMessage.text = "";
            }
            else if (ifMessage == null)
                Debug.Log("RoomUserList.cs OnDisable() : ifMessageがNullになっています。");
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
            // Room info is not refetched here, so the maximum in the header comes from the last
            // room info fetch.
            RoomInfoManager.Instance.GetUserInfoFromAPI(CreateMenu);
        }

        /// <summary>
        /// ヘッダー部分の生成処理
        /// </summary>
        private void CreateHeader()
        {
            if (roomJoinNumInfo != null && RoomInfoManager.Instance.roomInfo != null)
            {
                // Uses roomJoinRealNum, while CreateMenu writes joinUserList.Count to the same
                // label.
                roomJoinNumInfo.text = RoomInfoManager.Instance.roomInfo.roomJoinRealNum + "／" + RoomInfoManager.Instance.roomInfo.roomJoinMaxNum;
            }
        }

        #region 検索ボタンの処理

        private void OnSearchClick()
        {
            // The flag is consumed by the next UserListSearch, so the filter applies to this build
            // only; a later UpdateList or refresh shows the full list even if the search text
            // remains.
            searchflag = true;
            CreateMenu();
        }

        ///ユーザー検索は周辺検索のところだとキャラ距離も考慮するので対象外
        private void UserListSearch(ref List<ProfileSmallGridScrollData> nodeList)
        {
            // A null list returns before the notice is updated.
            if (nodeList == null)
            {
                Debug.Log("RoomUserList.cs UserListSearch() : nodeListがNullになっています。");
                return;
            }

            if (searchflag)
            {
                // The flag is reset before filtering so only one build is filtered per click.
                searchflag = false;
                var workList = new List<ProfileSmallGridScrollData>();

                CompareInfo cmp = CultureInfo.CurrentCulture.CompareInfo;
                //boothSearchTextがnullなら検索ワードがnullの扱いにして処理進行
                string searchkey = "";

                // With no search text the key stays empty and every row passes.
                if (boothSearchText != null)
                    searchkey = boothSearchText?.text ?? "";
                else
                    Debug.Log("RoomUserList.cs UserListSearch() : boothSearchTextがNullになっています。");

                // A row passes if the key is empty or found in the name by case-sensitive
                // Contains, by ordinal ignore-case search, or by current-culture ignore-case
                // search; "ali" keeps "Alice" through the ignore-case checks.
                for (int i = 0; i < nodeList.Count; ++i)
                {
                    //検索テキストにヒットした場合、リストに格納する
                    if(
                        searchkey == ""
                        || nodeList[i].uiInfo.name.Contains(searchkey)
                        || nodeList[i].uiInfo.name.IndexOf(searchkey, System.StringComparison.OrdinalIgnoreCase) >= 0
                        || cmp.IndexOf(nodeList[i].uiInfo.name, searchkey, CompareOptions.IgnoreCase) >= 0
                        )
                    {
                        workList.Add(nodeList[i]);
                    }
                }

                // Through ref, the caller's variable now holds the filtered list, and that list
                // goes to the grid.
                nodeList = workList;
            }

            // With no notice assigned, the filtered list still reaches the caller; only the notice
            // toggle is skipped.
            if (notice == null)
            {
                Debug.Log("RoomUserList.cs UserListSearch() : noticeがNullになっています。");
                return;
            }

            //テキストを表示
            if (nodeList.Count <= 0)
            {
                // Shown when no rows remain, whether the room is empty or nothing matched.
                notice.gameObject.SetActive(true);
            }
            else
            {
                notice.gameObject.SetActive(false);
            }

        }
        #endregion

        /// <summary>
        /// メニュー生成処理
        /// </summary>
        private void CreateMenu()
        {
            // Old rows are cleared before any list is read.
            ClearData();

            // 生成したノードのデータを格納していきます。
            var nodeDataList = new List<ProfileSmallGridScrollData>();

            //申請等で使う場合はAPIから取得したキャラuuidをメインで表示する
            List<Delta.Network.Container.RoomUserinfo> joinUsers
                = new List<Delta.Network.Container.RoomUserinfo>(RoomInfoManager.Instance.joinUserList);

            // joinUsers is a copy of joinUserList, so removing staff from it below leaves the
            // manager's list unchanged; bAvatarUserinfo collects the joined users matched to
            // staff.
            List<Delta.Network.Container.RoomUserinfo> bAvatarUserinfo = new List<Delta.Network.Container.RoomUserinfo>();
            int exibitorNum = 0;
            // The nearby-avatar path is used only in the Life project and only for the name card
            // and voice chat request modes; RequestPrivateTextChat uses the full list.
            if (Delta.Core.Utility.AppConfig.projectId == Delta.Core.Utility.AppConfig.ProjectId.Life)
            {
                if (profilePopupMode == ProfilePopup.Mode.RequestNameCard || profilePopupMode == ProfilePopup.Mode.RequestPrivateVoiceChat)
                {
                    string val = null;
                    var distanceDic = new List<OtherPlayer>();
                    // Null avatars and avatars 5 units or farther are skipped.
                    foreach (var player in OtherAvatarManager.Instance.OtherList.UserDic)
                    {
                        OtherPlayer other = player.Value;
                        if (other == null || other.distance >= DirectAccessDistance)
                            continue;

                        distanceDic.Add(other);
                    }

                    // Sorts nearest first; the comparer never returns 0, so equal distances come
                    // out in no fixed order.
                    distanceDic.Sort((a, b) => { return (a.distance < b.distance) ? -1 : 1; });

                    // With 14 avatars in range, entries from index 10 onward are removed, keeping
                    // the nearest 10.
                    if (distanceDic.Count > DirectAccessUserMax)
                        distanceDic.RemoveRange(DirectAccessUserMax, distanceDic.Count - DirectAccessUserMax);

                    foreach (var player in distanceDic)
                    {
                        val = player.SyncObj?.CharacterID ?? "";
                        // Each nearby avatar is matched to a joined user by character uuid; the
                        // first non-blocked match adds one row, and blocked or unmatched avatars
                        // add none.
                        foreach (Delta.Network.Container.RoomUserinfo Userinfo in joinUsers)
                        {
                            ProfileSmallGridScrollData personItem = new ProfileSmallGridScrollData();

                            if (!Userinfo.isBlocked && val == Userinfo.characterUuid)
                            {
                                personItem.uiInfo = new NodeProfileSmall.ProfileInfo();

                                personItem.uiInfo.name = Userinfo.name;
                                personItem.uiInfo.uuId = Userinfo.characterUuid;
                                personItem.uiInfo.isOfficial = Userinfo.isOfficial;
                                personItem.uiInfo.isOnline = Userinfo.isOnline;

                                // Only rows in this path are marked for voice chat display.
                                personItem.uiInfo.isVisibleVoiceChatMode = true;

                                personItem.selectFunc = OnSelect;

                                nodeDataList.Add(personItem);
                                break;
                            }
                        }

                        // Stops once 10 rows have been added.
                        if (nodeDataList.Count >= DirectAccessUserMax)
                            break;
                    }

                    // The search filter and empty notice also apply to the nearby list.
                    UserListSearch(ref nodeDataList);

                    //Scrollしない場にはここで終了する
                    if (gridScroll != null)
                    {
                        gridScroll.Initialize(nodeDataList, 0, NORMEREL.ReuseScroll.GridScrollView<ProfileSmallGridScrollCell, ProfileSmallGridScrollData>.SpecifiedPositionType.FIT);
                    }

                    // Returning here skips the header count and the staff and joined-user lists.
                    return;
                }
            }

            //ページIdごと分類ソートしてpersonItemを設定
            foreach (Delta.Network.Container.StaffInfo exhibitor in RoomInfoManager.Instance.staffInfos)
            {
                // 出展者だったら
                if (exhibitor.gradeId == Delta.Network.Container.StaffInfo.GradeId.Exhibitor)
                {
                    // Exhibitors who have joined are only counted; they get no staff row, are not
                    // added to bAvatarUserinfo, and so appear in the general list below.
                    foreach (Delta.Network.Container.RoomUserinfo Userinfo in joinUsers)
                    {
                        if (Userinfo.characterUuid == exhibitor.uuid)
                        {
                            exibitorNum++;
                            break;
                        }
                    }

                    continue;
                }

                {
                    // Other staff start with the staff record's name and offline; the row is kept
                    // only if the staff member has joined.
                    ProfileSmallGridScrollData personItem = new ProfileSmallGridScrollData();

                    personItem.uiInfo = new NodeProfileSmall.ProfileInfo();
                    personItem.uiInfo.name = exhibitor.name;
                    personItem.uiInfo.uuId = exhibitor.uuid;
                    personItem.uiInfo.isOfficial = false;
                    personItem.uiInfo.isOnline = false;
                    personItem.selectFunc = OnSelect;

                    foreach (Delta.Network.Container.RoomUserinfo Userinfo in joinUsers)
                    {
                        if (Userinfo.characterUuid == exhibitor.uuid)
                        {
                            // Guests are not counted in exibitorNum, but still get a row.
                            if (exhibitor.gradeId != Delta.Network.Container.StaffInfo.GradeId.Guest)
                            {
                                exibitorNum++;
                            }

                            // The joined user's name replaces the staff name only when it is not
                            // null.
                            if (Userinfo.name != null)
                            {
                                personItem.uiInfo.name = Userinfo.name;
                            }

                            // Recorded so this user is removed from joinUsers and not listed
                            // twice.
                            bAvatarUserinfo.Add(Userinfo);

                            personItem.uiInfo.isOnline = true;
                            break;
                        }
                    }

                    // Staff not found among joined users are dropped.
                    if (personItem.uiInfo.isOnline)
                        nodeDataList.Add(personItem);
                }
            }

            if (roomJoinNumInfo != null && RoomInfoManager.Instance.roomInfo != null)
            {
                // Counts every joined user, including blocked ones and exhibitors; 12 joined with
                // a maximum of 50 shows "12／50".
                roomJoinNumInfo.text = RoomInfoManager.Instance.joinUserList.Count + "／" + RoomInfoManager.Instance.roomInfo.roomJoinMaxNum;
            }

            foreach (Delta.Network.Container.RoomUserinfo Userinfo in bAvatarUserinfo)
            {
                // Removes matched staff from the copy so the general loop does not add them again.
                joinUsers.Remove(Userinfo);
            }

            //出展者情報以外をリストに格納する
            foreach (Delta.Network.Container.RoomUserinfo Userinfo in joinUsers)
            {
                ProfileSmallGridScrollData personItem = new ProfileSmallGridScrollData();
                
                // Blocked users are left out of the general list.
                if (!Userinfo.isBlocked)
                {
                    personItem.uiInfo = new NodeProfileSmall.ProfileInfo();
                    personItem.uiInfo.name = Userinfo.name;
                    personItem.uiInfo.uuId = Userinfo.characterUuid;
                    personItem.uiInfo.isOfficial = Userinfo.isOfficial;
                    personItem.uiInfo.isOnline = Userinfo.isOnline;
                    personItem.selectFunc = OnSelect;

                    nodeDataList.Add(personItem);
                }
            }

            // Filtering runs after staff and joined users are combined, so staff rows come before
            // other users.
            UserListSearch(ref nodeDataList);

            if (gridScroll != null)
            {
                gridScroll.Initialize(nodeDataList, 0, NORMEREL.ReuseScroll.GridScrollView<ProfileSmallGridScrollCell, ProfileSmallGridScrollData>.SpecifiedPositionType.FIT);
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
        public void OnSelect(ProfileSmallGridScrollData data)
        {
            // In request modes the row only reports its uuid back to the area member popup and no
            // profile opens.
            if (profilePopupMode == ProfilePopup.Mode.RequestPrivateTextChat || profilePopupMode == ProfilePopup.Mode.RequestNameCard || profilePopupMode == ProfilePopup.Mode.RequestPrivateVoiceChat)
            {
                if (popupAreaMember_ != null)
                {
                    popupAreaMember_.ChangeCharacterUUID(data.uiInfo.uuId);
                }
            }
            else 
            {
                Common.MenuBase menu = Common.PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user", true, false);
                ProfilePopup popup = (ProfilePopup)menu;
                // The profile popup is opened in the current mode, so a popup opened from here
                // shows profiles the same way.
                popup.Initialize(data.uiInfo.uuId, profilePopupMode);
            }
        }

        public void OnUpdateBtnClick(Button btn)
        {
            // The field is overwritten without stopping an earlier lock that is still running.
            coroutine = InvalidButton(btn, 30f);
            StartCoroutine(coroutine);
        }

        private IEnumerator InvalidButton(Button btn, float waitTime)
        {
            float currentTime = 0;
            // Starts a user fetch that calls CreateMenu when the API responds, then locks the
            // button.
            RoomInfoManager.Instance.GetUserInfoFromAPI(CreateMenu);

            btn.interactable = false;

            // Time.deltaTime is scaled time, so the button stays locked longer when Time.timeScale
            // is below 1 and never unlocks while it is 0.
            while (currentTime < waitTime)
            {
                currentTime += Time.deltaTime;
                yield return null;
            }
            btn.interactable = true;
        }

        public void UpdateUserBaseInfoDisplay(string uuid = null)
        {
            if (gridScroll != null)
            {
                // Updates rows already in the grid without fetching or rebuilding; a null uuid is
                // passed through as is.
                gridScroll.UpdateUserBaseInfoDisplay(uuid);
            }
        }
    }
}
