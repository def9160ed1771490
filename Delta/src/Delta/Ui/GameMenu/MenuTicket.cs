/*
 * Drives a popup menu with four list views that swap by toggling their root objects: event
 * tickets, the areas of one ticket, the areas grouped under one folder, and the parallel slots of
 * one area. Initialize picks the start view. Outside a room it requests the ticket list from the
 * server; inside a room it rebuilds the area list from the ticket stored on UserInfoManager and
 * refreshes join counts. Choosing a ticket stores it on UserInfoManager and builds its area list.
 * An area node opens an AreaDetail popup, a folder node opens the folder view, and a parallel area
 * sends a join-info request whose callback builds the parallel view. OnDisable clears every grid,
 * so the next Initialize starts from empty lists.
 */
using Delta.Core.Utility;
using Delta.Core.GameTime;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;
using System;
using Delta.Avatar;
using Delta.Network.Container;
using Delta.Network.Thumbnail;
using NORMEREL.ReuseScroll;
using Delta.Core.Language;
using Delta.Network.WebRequest;
using Delta.Device;
using System.Linq;
using UnityEngine.Events;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// The views share one popup, and the return handlers only toggle roots, so a view that is
    /// returned to keeps whatever its grid already holds.
    /// </summary>
    public class MenuTicket : PopupBase
    {
        // ui内で使用する各コンテンツ情報
        [SerializeField] public TicketContentInfo ticketContentInfo;
        [SerializeField] public AreaContentInfo areaContentInfo;
        [SerializeField] public ParallelAreaContentInfo parallelAreaContentInfo;
        /// <summary>
        /// The folder view reuses AreaContentInfo because its grid is filled with the
        /// NodeAreaGridScrollData entries collected in a folder node's folderDatas.
        /// </summary>
        [SerializeField] public AreaContentInfo folderContentInfo;
        
        /// <summary>
        /// isViewComplete blocks TicketList from starting a second request while one is pending.
        /// initialized_ limits callback wiring to the first Initialize. debugEnabled_ switches the
        /// ticket source and disables ticket filtering.
        /// </summary>
        bool isViewComplete = false, initialized_, debugEnabled_;

        [SerializeField] private Text backtext;
        /// <summary>
        /// Holds the AreaDetail popup opened by the most recent area or parallel-slot click, and is
        /// replaced on each click.
        /// </summary>
        public AreaDetail areaDetailIns { get; set; } = null;
        //　外の共創CloudUI初期化
        public bool isEndInitTicketList_ { get; set; } = false;
        /// <summary>
        /// Cleared at the start of AreaList and raised at its end, but only when a ticket was
        /// passed in; a null ticket leaves it false.
        /// </summary>
        public bool isEndInitAreaList_ { get; set; } = false;
        /// <summary>
        /// Raised by ParallelRoomJoinInfo's callback once it returns, whether the server answered
        /// OK or with an error.
        /// </summary>
        public bool isEndInitParallelList_ { get; set; } = false;
        
        private enum ContentInfoId
        {
            Ticket,
            Area,
        }

        /// <summary>
        /// The non-None values are used directly as array indexes into the uis arrays.
        /// </summary>
        private enum TicketButtonType
        {
            None = 999,
            Filter = 0,
            Sort = 1,
        }

        private enum AreaButtonType
        {
            None = 999,
            Return = 0,
        }

        private enum ParallelAreaButtonType
        {
            None = 999,
            Return = 0,
        }


        private enum FolderButtonType
        {
            None = 999,
            Return = 0,
        }

        /// <summary>
        /// ui内で使用する各コンテンツ情報
        /// </summary>
        [Serializable]
        public class TicketContentInfo
        {
            public Text title;
            public GameObject root;
            public TicketGridScrollView gridScroll;
            /// <summary>
            /// selectIndex and specifiedType are passed unchanged to gridScroll.Initialize each
            /// time the list is rebuilt; nothing in this class writes them.
            /// </summary>
            public int selectIndex;
            public GridScrollView<NodeTicket, NodeTicketGridScrollData>.SpecifiedPositionType specifiedType;
            public UiColliderCallbacker[] uis;
        }

        [Serializable]
        public class AreaContentInfo
        {
            public Text title;
            public GameObject root;
            public AreaGridScrollView gridScroll;
            public int selectIndex;
            public GridScrollView<NodeArea, NodeAreaGridScrollData>.SpecifiedPositionType specifiedType;
            public UiColliderCallbacker[] uis;
        }

        [Serializable]
        public class ParallelAreaContentInfo
        {
            public Text title;
            public GameObject root;
            public ParallelAreaGridScrollView gridScroll;
            public int selectIndex;
            public GridScrollView<NodeParallelArea, ParallelAreaGridScrollData>.SpecifiedPositionType specifiedType;
            public UiColliderCallbacker[] uis;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize(bool debugEnabled = false)
        {
            // Every call clears the three flags, so outside code can poll them until the chosen
            // branch rebuilds its list.
            isEndInitTicketList_ = false;
            isEndInitAreaList_ = false;
            isEndInitParallelList_ = false;
            
            debugEnabled_ = debugEnabled;
            backtext.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_menuticket_2_1");

            // Button callbacks, the thumbnail request cap and the debug title suffix are set only
            // once; without this guard the " - Debug -" suffix would be appended again on each
            // opening.
            if (!initialized_)
            {
                ticketContentInfo.uis[(int)TicketButtonType.Filter].Callback = FilterPopup;
                ticketContentInfo.uis[(int)TicketButtonType.Sort].Callback = SortPopup;

                areaContentInfo.uis[(int)AreaButtonType.Return].Callback = Return;

                folderContentInfo.uis[(int)FolderButtonType.Return].Callback = FolderReturn;

                parallelAreaContentInfo.uis[(int)ParallelAreaButtonType.Return].Callback = NodesFromParallelReturn;

                // Caps ThumbnailManager at 4 concurrent requests.
                ThumbnailManager.Instance.SetRequestMax(4);

                if (debugEnabled_)
                {
                    ticketContentInfo.title.text += " - Debug -";
                }
            }

            // Outside a room the menu starts at the ticket list, and the area view's return button
            // stays visible so the user can go back to it.
            if (!SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
            {
                areaContentInfo.uis[(int)AreaButtonType.Return].gameObject.SetActive(true);
                ticketContentInfo.root.gameObject.SetActive(true);
                folderContentInfo.root.gameObject.SetActive(false);
                areaContentInfo.root.gameObject.SetActive(false);
                parallelAreaContentInfo.root.gameObject.SetActive(false);
                TicketList();
            } 
            // エリアリストから開始
            else
            {
                // In a room TicketList is never called, so the ticket grid stays empty; hiding the
                // area view's return button keeps the user from reaching that empty view.
                areaContentInfo.uis[(int)AreaButtonType.Return].gameObject.SetActive(false);
                ticketContentInfo.root.gameObject.SetActive(false);
                folderContentInfo.root.gameObject.SetActive(false);
                areaContentInfo.root.gameObject.SetActive(true);
                parallelAreaContentInfo.root.gameObject.SetActive(false);
                
                // Uses the ticket stored on UserInfoManager, which OnClickNodeTicket sets whenever
                // a ticket is chosen.
                areaContentInfo.title.text = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.name;
                AreaList(SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo);
                
                // Sends a request only when 60 seconds have passed since the shared timer was last
                // reset.
                GetRoomJoinInfo();
            }

            initialized_ = true;
        }

        private void OnDisable()
        {
            // Clearing the grids and isViewComplete here lets the next opening run TicketList
            // again, even if a request was still pending when the menu closed.
            ListReset();
            isViewComplete = false;
        }
        private void ListReset()
        {
            // All four grids are cleared, not only the one on screen.
            ticketContentInfo.gridScroll.Clear();
            areaContentInfo.gridScroll.Clear();
            folderContentInfo.gridScroll.Clear();
            parallelAreaContentInfo.gridScroll.Clear();
        }

        // チケット情報でリストを追加する(ダミーチケットも挿入しているので別メソッドにしました)
        private void AddTicketInfos(EventTicketType type, EventTicketInfo[] eventTicketInfos, List<NodeTicketGridScrollData> dataList)
        {
            // Ids continue from the list's current count, so repeated calls number entries
            // consecutively. For example, if 3 official tickets were added first, the first
            // organization ticket gets id 3.
            uint index = (uint)dataList.Count;

            // A null or empty array adds nothing and leaves the list unchanged.
            if (eventTicketInfos != null)
            {
                if (eventTicketInfos.Length > 0)
                {
                    foreach (EventTicketInfo eventTicketInfo in eventTicketInfos)
                    {
                        bool enabled = false;

                        // In debug every ticket is listed. Otherwise Official and Bought tickets
                        // are listed only when eventStatus equals Published, and Organization and
                        // Exam tickets are always listed.
                        if (debugEnabled_)
                        {
                            // デバッグ時のみ全チケットを有効
                            enabled = true;
                        }
                        else
                        {
                            // 管理画面で投稿されたイベントチケットで公開中のものを有効
                            if (type == EventTicketType.Official ||
                               type == EventTicketType.Bought)
                            {
                                if (eventTicketInfo.eventStatus == (int)EventTicketStatus.Published)
                                {
                                    enabled = true;
                                }
                            }
                            else
                            {
                                enabled = true;
                            }
                        }

                        if (enabled)
                        {
                            // Only enabled tickets advance index, so skipped tickets leave no gaps
                            // in the ids.
                            NodeTicketGridScrollData data = new NodeTicketGridScrollData();
                            data.eventTicketType = type;
                            data.eventTicketInfo = eventTicketInfo;
                            data.id = index;
                            data.mSelectCellDlg = OnClickNodeTicket;
                            dataList.Add(data);

                            index++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the tickets from the server and fills the ticket grid inside the request
        /// callback, not in this call.
        /// </summary>
        private void TicketList()
        {
            // 多重実行防止のためのフラグ操作
            if (isViewComplete)
            {
                return;
            }

            // Clears all four grids, not only the ticket grid, before the new list arrives.
            ListReset();
            // Set before the request starts and cleared in the OK branch of the callback or when
            // the menu is disabled, so after a failed request the next opening reloads the list.
            isViewComplete = true;

            // Only the non-debug callback raises this flag again.
            isEndInitTicketList_ = false;
            
            // The debug path asks only for the character's organization tickets, and all of them
            // pass the filter in AddTicketInfos.
            if (debugEnabled_)
            {
                // 所属団体のチケットリスト取得
                string characterUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                int device = (int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.RequestDevice;
                BaseRequestData baseRequest = TicketOrganizationListContainer.GetRequestData(characterUuid, device);
                // The callback runs after the request finishes and reads the raw response from
                // WebRequestManager.JsonText.
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("ticket/organization_list", WebRequestManager.ReceiveType.Json, (WWWForm)baseRequest,
                    async () =>
                    {
                        var dataList = new List<NodeTicketGridScrollData>();
                        var response = TicketOrganizationListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                        if (response.__bas.result == "OK")
                        {
                            AddTicketInfos(EventTicketType.Organization, response.__dat.eventTicketOrganizationInfos, dataList);

                            // チケットリスト作成
                            ticketContentInfo.gridScroll.Initialize(dataList, ticketContentInfo.selectIndex, ticketContentInfo.specifiedType);
                            isViewComplete = false;
                        }
                        return;
                    });
            }
            else
            {
                // 購入済みチケットリスト取得
                string characterUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                int device = (int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.RequestDevice;
                // The bought-ticket request also sends the product name configured in AppConfig.
                string productName = AppConfig.ticketBoughtProductName;
                BaseRequestData baseRequest = TicketBoughtListContainer.GetRequestData(characterUuid, device, productName);
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("ticket/bought_list", WebRequestManager.ReceiveType.Json, (WWWForm)baseRequest,
                    async () =>
                    {
                        var dataList = new List<NodeTicketGridScrollData>();
                        var response = TicketBoughtListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                        if (response.__bas.result == "OK")
                        {
                            // For the Life project, areas inside each ticket and avatars inside
                            // each area are sorted by name. Array.Sort reorders the response
                            // arrays in place, and these are the same EventTicketInfo objects
                            // stored in the grid data, so AreaList later shows areas
                            // alphabetically.
                            if (AppConfig.projectId is AppConfig.ProjectId.Life)
                            {
                                // Compares names with the current culture and ignores case, so
                                // "apple" sorts before "Banana".
                                var cmp = StringComparer.CurrentCultureIgnoreCase;
                                foreach (EventTicketInfo evInfo in response.__dat.eventTicketOfficialInfos)
                                {
                                    // Arrays with zero or one element are left as they are.
                                    if (evInfo.eventAreaInfos.Length > 1)
                                        Array.Sort<EventAreaInfo>(evInfo.eventAreaInfos, (a, b) => cmp.Compare(a.name, b.name));

                                    foreach (EventAreaInfo areaInfo in evInfo.eventAreaInfos)
                                    {
                                        foreach (var avatarInfo in areaInfo.eventAvatarInfos)
                                        {
                                            if (areaInfo.eventAvatarInfos.Length > 1)
                                                Array.Sort<EventAvatarInfo>(areaInfo.eventAvatarInfos, (a, b) => cmp.Compare(a.name, b.name));
                                        }
                                    }
                                }
                                // The same sorting is repeated for the organization, exam and
                                // bought groups.
                                foreach (EventTicketInfo evInfo in response.__dat.eventTicketOrganizationInfos)
                                {
                                    if (evInfo.eventAreaInfos.Length > 1)
                                        Array.Sort<EventAreaInfo>(evInfo.eventAreaInfos, (a, b) => cmp.Compare(a.name, b.name));

                                    foreach (EventAreaInfo areaInfo in evInfo.eventAreaInfos)
                                    {
                                        foreach (var avatarInfo in areaInfo.eventAvatarInfos)
                                        {
                                            if (areaInfo.eventAvatarInfos.Length > 1)
                                                Array.Sort<EventAvatarInfo>(areaInfo.eventAvatarInfos, (a, b) => cmp.Compare(a.name, b.name));
                                        }
                                    }
                                }
                                foreach (EventTicketInfo evInfo in response.__dat.eventTicketExamInfos)
                                {
                                    if (evInfo.eventAreaInfos.Length > 1)
                                        Array.Sort<EventAreaInfo>(evInfo.eventAreaInfos, (a, b) => cmp.Compare(a.name, b.name));

                                    foreach (EventAreaInfo areaInfo in evInfo.eventAreaInfos)
                                    {
                                        foreach (var avatarInfo in areaInfo.eventAvatarInfos)
                                        {
                                            if (areaInfo.eventAvatarInfos.Length > 1)
                                                Array.Sort<EventAvatarInfo>(areaInfo.eventAvatarInfos, (a, b) => cmp.Compare(a.name, b.name));
                                        }
                                    }
                                }
                                foreach (EventTicketInfo evInfo in response.__dat.eventTicketBoughtInfos)
                                {
                                    if (evInfo.eventAreaInfos.Length > 1)
                                        Array.Sort<EventAreaInfo>(evInfo.eventAreaInfos, (a, b) => cmp.Compare(a.name, b.name));

                                    foreach (EventAreaInfo areaInfo in evInfo.eventAreaInfos)
                                    {
                                        foreach (var avatarInfo in areaInfo.eventAvatarInfos)
                                        {
                                            if (areaInfo.eventAvatarInfos.Length > 1)
                                                Array.Sort<EventAvatarInfo>(areaInfo.eventAvatarInfos, (a, b) => cmp.Compare(a.name, b.name));
                                        }
                                    }
                                }
                            }
                                                                                                                    
                            // The call order fixes the grid order: official, organization, exam,
                            // then bought. For example, with 2 official, 1 organization, 0 exam
                            // and 3 bought tickets enabled, the ids run 0-1, 2, then 3-5.
                            AddTicketInfos(EventTicketType.Official, response.__dat.eventTicketOfficialInfos, dataList);
                            AddTicketInfos(EventTicketType.Organization, response.__dat.eventTicketOrganizationInfos, dataList);
                            AddTicketInfos(EventTicketType.Exam, response.__dat.eventTicketExamInfos, dataList);
                            AddTicketInfos(EventTicketType.Bought, response.__dat.eventTicketBoughtInfos, dataList);

                            // チケットリスト作成
                            ticketContentInfo.gridScroll.Initialize(dataList, ticketContentInfo.selectIndex, ticketContentInfo.specifiedType);
                            isViewComplete = false;
                            
                            isEndInitTicketList_ = true;
                        }
                        return;
                    });
            }
        }

        public void OnClickNodeTicket(int _index, NodeTicketGridScrollData data)
        {
            // A ticket with a non-empty kickEnded cannot be opened while game time is at or before
            // that moment; a notice popup appears and the ticket view stays. A kickEnded value
            // that DateTime.Parse cannot read makes the click throw.
            if(!string.IsNullOrEmpty(data.eventTicketInfo.kickEnded) && GameTimeManager.Instance.GetGameUnixTime() <= GameTimeManager.GetUnixTimeByDataTime(DateTime.Parse(data.eventTicketInfo.kickEnded)))
            {
                var popupOK = (PopupCommonOk)PopupManager.Instance.OpenPopup(PopupCommonOk.prefabPath);
                popupOK.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_menuticket_1_1"));
                return;
            }

            ticketContentInfo.root.gameObject.SetActive(false);
            areaContentInfo.root.gameObject.SetActive(true);
            areaContentInfo.title.text = data.eventTicketInfo.name;

            // Stores the ticket so that Initialize inside a room and both join-info requests can
            // read it later.
            SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo = data.eventTicketInfo;
            AreaList(data.eventTicketInfo);
        }

        // エリアリスト
        private void AreaList(EventTicketInfo eventTicketInfo)
        {
            // The grid is cleared before the null check, so a null ticket leaves an empty area
            // grid and this flag false.
            isEndInitAreaList_ = false;
            
            areaContentInfo.gridScroll.Clear();

            if (eventTicketInfo != null)
            {
                // Top-level areas are numbered first; folder nodes continue from the count they
                // reach.
                uint index = 0;

                // エリア情報でリストを追加する
                #region EventAreaInfos

                Dictionary<string, List<NodeAreaGridScrollData>> folder = new Dictionary<string, List<NodeAreaGridScrollData>>();
                var areaDataList = new List<NodeAreaGridScrollData>();
                foreach (EventAreaInfo eventAreaInfo in eventTicketInfo.eventAreaInfos)
                {
                    var areaName = string.Empty;
                    var folderName = string.Empty;
                    // When the name matches the folder pattern, the area goes into folderName's
                    // group instead of the top-level list, and it gets its id later.
                    var hit = EventAreaInfo.GetFolderNameRegexParam(eventAreaInfo.name, ref areaName, ref folderName);
                    if (hit)
                    {
                        NodeAreaGridScrollData mdata = new NodeAreaGridScrollData();
                        mdata.eventAreaInfo = eventAreaInfo;
                        mdata.mSelectCellDlg = OnClickNodeArea;
                        mdata.eventTicketInfo = eventTicketInfo;
                        // The first area seen for a folder creates its group, so every group holds
                        // at least one entry.
                        if (!folder.ContainsKey(folderName))
                            folder.Add(folderName, new List<NodeAreaGridScrollData>());
                        folder[folderName].Add(mdata);
                    }
                    else
                    {
                        NodeAreaGridScrollData data = new NodeAreaGridScrollData();
                        data.eventAreaInfo = eventAreaInfo;
                        data.id = index;
                        data.mSelectCellDlg = OnClickNodeArea;
                        data.eventTicketInfo = eventTicketInfo;
                        areaDataList.Add(data);

                        index++;
                    }
                }

                // Folder nodes are appended after all plain areas. For example, with areas A, B,
                // C, D where B and D fall into folder F, the ids are A 0, C 1, and F 2, and inside
                // F, B gets 0 and D gets 1.
                foreach (var it in folder)
                {
                    NodeAreaGridScrollData data = new NodeAreaGridScrollData();
                    data.folderDatas = it.Value;
                    // The folder node carries a new EventAreaInfo holding only the folder name and
                    // the thumbnail of its first member. First() cannot fail because every group
                    // was created with one entry.
                    data.eventAreaInfo = new EventAreaInfo();
                    data.eventAreaInfo.name = it.Key;
                    data.eventAreaInfo.thumbnailBinaryCode = it.Value.First().eventAreaInfo.thumbnailBinaryCode;
                    data.id = index;
                    // A folder node routes its click to OnClickNodeFolder instead of
                    // OnClickNodeArea.
                    data.mSelectCellDlg = OnClickNodeFolder;
                    data.eventTicketInfo = eventTicketInfo;

                    // Members are renumbered from 0 within their folder, because the folder grid
                    // is initialized from this list alone.
                    uint i = 0;
                    foreach (NodeAreaGridScrollData d in data.folderDatas)
                    {
                        d.id = i;
                        i++;
                    }
                    areaDataList.Add(data);

                    index++;
                }

                #endregion EventAreaInfos

                // エリアリスト作成
                areaContentInfo.gridScroll.Initialize(areaDataList, areaContentInfo.selectIndex, areaContentInfo.specifiedType);
                isEndInitAreaList_ = true;
            }
        }

        /// <summary>
        /// A plain area opens a detail popup at once. A parallel area first needs its slot list
        /// from the server, and the view switches inside that request's callback.
        /// </summary>
        public void OnClickNodeArea(int _index, NodeAreaGridScrollData data)
        {
            if(data.eventAreaInfo.isParallel == false)
            {
                areaDetailIns = (AreaDetail)PopupManager.Instance.OpenPopup(AreaDetail.prefabPath, true);
                if(data.eventAreaInfo != null)
                {
                    areaDetailIns.InitializeEventAreaInfo(data.eventAreaInfo);
                }
            }
            else
            {
                // Clearing first keeps another area's slots from showing while the request is
                // pending.
                parallelAreaContentInfo.gridScroll.Clear();
                ParallelRoomJoinInfo(data);
            }
        }

        public void OnClickParallelArea(int _index, ParallelAreaGridScrollData data)
        {
            // The detail popup also receives the slot index and the parallel view's root and grid.
            areaDetailIns = (AreaDetail)PopupManager.Instance.OpenPopup(AreaDetail.prefabPath, true);
            if (data.eventAreaInfo != null)
            {
                areaDetailIns.InitializeEventAreaInfo(data.eventAreaInfo, null, _index, parallelAreaContentInfo.root, parallelAreaContentInfo.gridScroll);
            }
        }

        /// <summary>
        /// The folder view is built straight from the node's folderDatas, with ids already set from
        /// 0 by AreaList, and no request is sent.
        /// </summary>
        public void OnClickNodeFolder(int _index, NodeAreaGridScrollData data)
        {
            folderContentInfo.gridScroll.Clear();

            folderContentInfo.title.text = data.eventAreaInfo.name;
            folderContentInfo.gridScroll.Initialize(data.folderDatas, folderContentInfo.selectIndex, folderContentInfo.specifiedType);
            ticketContentInfo.root.gameObject.SetActive(false);
            areaContentInfo.root.gameObject.SetActive(false);
            folderContentInfo.root.gameObject.SetActive(true);
        }

        /// <summary>
        /// Fliterポップアップ
        /// </summary>
        public void FilterPopup()
        {
        }

        /// <summary>
        /// Sortポップアップ
        /// </summary>
        public void SortPopup()
        {
        }

        /// <summary>
        /// Only roots are toggled, so the ticket grid shows the list it already had and is not
        /// rebuilt.
        /// </summary>
        private void Return()
        {
            ticketContentInfo.root.gameObject.SetActive(true);
            areaContentInfo.root.gameObject.SetActive(false);
        }

        private void NodesFromParallelReturn()
        {
            // Goes from the parallel-slot view back to the area view of the same ticket.
            areaContentInfo.root.gameObject.SetActive(true);
            parallelAreaContentInfo.root.gameObject.SetActive(false);
        }

        private void FolderReturn()
        {
            // Goes from the folder view back to the area view; the folder grid keeps its entries
            // until the next folder click clears it.
            ticketContentInfo.root.gameObject.SetActive(false);
            areaContentInfo.root.gameObject.SetActive(true);
            folderContentInfo.root.gameObject.SetActive(false);
        }

        /// <summary>
        /// エリアの参加人数情報を更新する
        /// </summary>
        private const float RoomJoinInfoUpdateTimeSec = 60.0f;
        /// <summary>
        /// Shared by GetRoomJoinInfo and ParallelRoomJoinInfo. Both reset it, so opening a parallel
        /// area also delays the next periodic refresh by 60 seconds.
        /// </summary>
        private TimeMeasurer roomJoinInfoTimeMeasurer_ = new TimeMeasurer(false);
        private void GetRoomJoinInfo()
        {
            if (roomJoinInfoTimeMeasurer_.HasPassed(RoomJoinInfoUpdateTimeSec) == false)
            {
                return;
            }
            // The timer is reset before the request is sent, so a failed or skipped request still
            // counts as the latest refresh.
            roomJoinInfoTimeMeasurer_.Reset();

            // 画面上のチケットの全エリアの参加人数を更新する
            if (SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo != null &&
                SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
            {
                BaseRequestData baseRequest = RoomJoinInfoListContainer.GetRequestData(
                        SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId.ToString());

                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("room/join_info_list", WebRequestManager.ReceiveType.Json, (WWWForm)baseRequest,
                () =>
                {
                    var response = RoomJoinInfoListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    if (response.__bas.result == "OK")
                    {
                        // The ticket and room state are checked again because they can change
                        // while the request is in flight.
                        if (response.__dat.roomJoinInfos != null &&
                            SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo != null &&
                            SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                        {
                            EventAreaInfo[] eventAreaInfos = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventAreaInfos;
                            if (eventAreaInfos != null)
                            {
                                // Each join record is matched to areas by id equal to roomId.
                                // Areas with no matching record keep their previous counts.
                                foreach (RoomJoinInfo roomJoinInfo in response.__dat.roomJoinInfos)
                                {
                                    foreach (EventAreaInfo eventAreaInfo in eventAreaInfos)
                                    {
                                        if (eventAreaInfo.id == roomJoinInfo.roomId)
                                        {
                                            // Writes into the EventAreaInfo objects held by the
                                            // stored ticket, which are the same objects the area
                                            // grid's data entries reference.
                                            eventAreaInfo.joinNum = roomJoinInfo.roomJoinNum;
                                            eventAreaInfo.joinRealNum = roomJoinInfo.roomJoinRealNum;
                                            eventAreaInfo.joinMax = roomJoinInfo.roomJoinMaxNum;
                                        }
                                    }
                                }
                                return;
                            }
                        }
                    }
                    else
                    {
                        // A non-OK result shows the server's error message and code. An OK result
                        // with missing data changes nothing.
                        ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                    }
                    return;
                });
            }
        }

        /// <summary>
        /// 並列エリアUI参加人数更新
        /// </summary>
        public void ParallelRoomJoinInfo(NodeAreaGridScrollData data)
        {
            // Resets the shared timer, although this method sends its request without waiting for
            // the interval.
            roomJoinInfoTimeMeasurer_.Reset();

            BaseRequestData baseRequest = RoomJoinInfoListContainer.GetRequestData(
                    SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId.ToString());

            // Filled inside the callback and handed to the parallel grid there.
            List<ParallelAreaGridScrollData> dataList = new List<ParallelAreaGridScrollData>();

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("room/join_info_list", WebRequestManager.ReceiveType.Json, (WWWForm)baseRequest,
            () =>
            {
                var response = RoomJoinInfoListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                if (response.__bas.result == "OK")
                {
                    if (response.__dat.roomJoinInfos != null)
                    {
                        EventAreaInfo[] eventAreaInfos = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventAreaInfos;
                        if (eventAreaInfos != null)
                        {
                            foreach (RoomJoinInfo roomJoinInfo in response.__dat.roomJoinInfos)
                            {
                                foreach (EventAreaInfo eventAreaInfo in eventAreaInfos)
                                {
                                    if (eventAreaInfo.id == roomJoinInfo.roomId)
                                    {
                                        // Unlike GetRoomJoinInfo, only joinMax is updated here,
                                        // for every matched area.
                                        eventAreaInfo.joinMax = roomJoinInfo.roomJoinMaxNum;

                                        // Only the clicked parallel area copies its parallelInfos
                                        // and builds the slot list.
                                        if (eventAreaInfo.isParallel == true && eventAreaInfo.id == data.eventAreaInfo.id)
                                        {
                                            eventAreaInfo.parallelInfos = roomJoinInfo.parallelInfos;

                                            // Adds one entry per parallel slot. All entries share
                                            // the same EventAreaInfo and differ only by id j,
                                            // which indexes parallelInfos; 3 slots give ids 0, 1
                                            // and 2.
                                            for (int j = 0; j < eventAreaInfo.parallelInfos.Length; j++)
                                            {
                                                var mdata = new ParallelAreaGridScrollData();
                                                mdata.eventAreaInfo = eventAreaInfo;
                                                mdata.id = (uint)j;
                                                mdata.mSelectCellDlg = OnClickParallelArea;
                                                dataList.Add(mdata);

                                                // Slots with no parallelObj are still listed; only
                                                // existing objects are activated.
                                                if (mdata.eventAreaInfo.parallelInfos[j].parallelObj != null)
                                                    mdata.eventAreaInfo.parallelInfos[j].parallelObj.SetActive(true);
                                            }
                                            // The view switches only after a matching parallel
                                            // area was found, so an error or an empty response
                                            // leaves the area view on screen.
                                            areaContentInfo.root.gameObject.SetActive(false);
                                            parallelAreaContentInfo.root.gameObject.SetActive(true);

                                            parallelAreaContentInfo.title.text = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.name;
                                            parallelAreaContentInfo.gridScroll.Initialize(dataList, parallelAreaContentInfo.selectIndex, parallelAreaContentInfo.specifiedType);
                                        }
                                    }

                                }
                            }
                                                     
                        }
                    }
                }
                else
                {
                    ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                }

                // Raised after both OK and error responses, so it marks that the request finished,
                // not that the list was built.
                isEndInitParallelList_ = true;
                return;
            });
        }
    }
}
