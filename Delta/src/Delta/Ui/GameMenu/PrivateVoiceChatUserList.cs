/*
 * Shows who is in the private voice chat and lets the local user leave. CreateMenu reads
 * PrivateVoiceChatManager's connection state: when connected it hides the not-joined notice,
 * enables Leave, and builds rows from the members of the PrivateWorld voice engine that
 * RoomInfoManager can match; in any other state it disables Leave, shows the notice and leaves the
 * grid empty. The header then shows the row count against a fixed cap of 10. Rebuilds happen on
 * Initialize, on every OnEnable, and half a second after UpdateList while active.
 */
using Delta.Core.Utility;
using Delta.Ui.Common;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace Delta.Ui.GameMenu
{
    public class PrivateVoiceChatUserList : MenuBase
    {
        /// <summary>
        /// ルーム名
        /// </summary>
        [SerializeField]
        private Text roomName = null;

        /// <summary>
        /// 通話人数表示テキスト
        /// </summary>
        [SerializeField]
        private Text roomJoinNumInfo = null;

        /// <summary>
        /// 「退室」ボタン
        /// </summary>
        [SerializeField]
        private Button buttonLeave = null;

        /// <summary>
        /// 「未入室」
        /// </summary>
        [SerializeField]
        private Text notice = null;

        /// <summary>
        /// Scrollエリア参照用
        /// </summary>
        [SerializeField]
        private ProfileSmallGridScrollView gridScroll = null;

        /// <summary>
        /// 初期化処理
        /// </summary>
        private void Start()
        {
            // The room title is set once from a localized UI text; later rebuilds do not change
            // it.
            roomName.text = Core.Language.ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_xxxx");
        }


        /// <summary>
        /// メニューを開いた時の処理
        /// </summary>
        /// <param name="option">任意のパラメータ</param>
        public override void Initialize(string option = null)
        {
            // Initialize and OnEnable may both rebuild on one opening; each rebuild clears the
            // grid first.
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
            if (gameObject.activeInHierarchy)
            {
                // The delay lets the voice engine's member list and the room user data settle;
                // several calls in half a second each rebuild.
                StartCoroutine(DelayInvoke(CreateMenu, 0.5f));
            }
        }

        /// <summary>
        /// ヘッダー部分の生成処理
        /// </summary>
        private void CreateHeader()
        {
            if (roomJoinNumInfo != null && RoomInfoManager.Instance.roomInfo != null)
            {
                // Uses the room's own join count and maximum, unlike CreateMenu, which counts
                // matched rows against 10.
                roomJoinNumInfo.text = RoomInfoManager.Instance.roomInfo.roomJoinNum + "／" + RoomInfoManager.Instance.roomInfo.roomJoinMaxNum;
            }
        }

        /// <summary>
        /// 指定した処理を遅延実行する
        /// </summary>
        /// <param name="action">処理</param>
        /// <param name="seconds">遅延秒数</param>
        /// <returns>コルーチン</returns>
        private IEnumerator DelayInvoke(System.Action action, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }

        /// <summary>
        /// メニュー生成処理
        /// </summary>
        private void CreateMenu()
        {
            // Clearing first means a disconnected state always ends with an empty grid.
            ClearData();

            // 生成したノードのデータを格納していきます。
            List<ProfileSmallGridScrollData> nodeDataList = new List<ProfileSmallGridScrollData>();

            // Only Connected counts; any other state is shown as not joined.
            if (PrivateVoiceChatManager.Instance.connectionState == ConnectionState.Connected)
            {
                // notice and buttonLeave are used without null checks, so both must be assigned in
                // the inspector.
                notice.gameObject.SetActive(false);
                buttonLeave.interactable = true;

                mmvv.MMVVEngine engine = MMVVServiceManager.Instance.GetMMVVEngine(MMVVServiceManager.ConnectionType.PrivateWorld);
                // A connected state with no PrivateWorld engine leaves the list empty while Leave
                // stays enabled.
                if (engine != null)
                {
                    foreach (mmvv.RoomMember memder in engine.members)
                    {
                        // Voice members are matched by their integer app user id, not by uuid;
                        // members unknown to RoomInfoManager are left out.
                        Delta.Network.Container.RoomUserinfo roomUserinfo = RoomInfoManager.Instance.GetRoomUserinfo(memder.appUserIntId);
                        if (roomUserinfo != null)
                        {
                            ProfileSmallGridScrollData personItem = new ProfileSmallGridScrollData();
                            personItem.uiInfo = new NodeProfileSmall.ProfileInfo();
                            personItem.uiInfo.name = roomUserinfo.name;
                            personItem.uiInfo.uuId = roomUserinfo.characterUuid;
                            // No blocked check is made here, and the official and online flags are
                            // always false in this list.
                            personItem.uiInfo.isOfficial = false;
                            personItem.uiInfo.isOnline = false;
                            personItem.selectFunc = OnSelect;

                            nodeDataList.Add(personItem);
                        }
                    }
                }
            }
            else
            {
                buttonLeave.interactable = false;
                notice.gameObject.SetActive(true);
            }

            if (gridScroll != null)
            {
                gridScroll.Initialize(nodeDataList, 0, NORMEREL.ReuseScroll.GridScrollView<ProfileSmallGridScrollCell, ProfileSmallGridScrollData>.SpecifiedPositionType.FIT);
            }

            // The cap is fixed at 10 rather than read from room info; three matched members show
            // "3／10". Members that could not be matched are not counted.
            const int ChVoiceChatUser = 10;
            // The label is only written when room info exists, even though only the row count is
            // shown.
            if (roomJoinNumInfo != null && RoomInfoManager.Instance.roomInfo != null)
            {
                roomJoinNumInfo.text = string.Format("{0}／{1}", nodeDataList.Count, ChVoiceChatUser);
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
            if (!string.IsNullOrEmpty(data.uiInfo.uuId))
            {
                Common.MenuBase menu = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user", false, false);
                // The direct cast throws InvalidCastException if the opened menu is not a
                // ProfilePopup.
                ProfilePopup popup = (ProfilePopup)menu;
                popup.Initialize(data.uiInfo.uuId, ProfilePopup.Mode.Normal);
            }
        }

        public void OnClickLeave()
        {
            // The list is not rebuilt here; it changes only through UpdateList, Initialize or
            // OnEnable.
            PrivateVoiceChatManager.Instance.SendLeave();
        }
    }
}
