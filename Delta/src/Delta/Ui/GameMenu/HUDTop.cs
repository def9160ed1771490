/*
 * Runs the top HUD bar. A serialized array of collider buttons, indexed by the HUDTopType enum, is
 * wired to menu, popup and webview actions on first initialization, and per-project rules decide
 * which tutorial and loudspeaker buttons are visible. Other code then toggles or disables
 * individual buttons by type, sets the room name text, and opens or closes the booth-move window
 * through MoveBooth. Each project variant has a single-user and a two-user loudspeaker button.
 * currentTypeLoudspeaker_ tracks which one is shown, and ChangeColliderLoudspeakerButton swaps
 * them while carrying over the interactable state.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.SaveData;
using Delta.Ui.Common;
using Delta.Ui.Title;
using Delta.Webview;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class HUDTop : MenuBase
    {
        public enum HUDTopType
        {
            Open = 0,
            Notice,
            Present,
            Tracking,
            Facial,
            Housing,
            UI,
            Lobby,
            MicMute,
            MicON_Area,
            MicON_2D,
            MicON_3D,
            MicON_Circle,
            MoveBooth,
            Support,
            TextChat,
            Tutorial,
            TutorialLife,
            Loudspeaker,
            LoudspeakerLife,
            Loudspeaker2,
            LoudspeakerLife2,
        }

        // ルーム名置き場
        [SerializeField]
        private Text roomName = null;
        // 告知通知文置き場
        [SerializeField]
        private Text newsText = null;

        /// <summary>
        /// Element order must follow HUDTopType, because every lookup indexes the array with
        /// (int)type; for example, uis[(int)HUDTopType.Lobby] is element 7.
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(HUDTopType))]
        private UiColliderCallbacker[] uis = null;
        [SerializeField]
        private GameObject noticeVoiceChat = null;    // ボイスチャット申請通知用

        //移動画面UIオブジェクトのリンク
        private GameObject moveBoothUI = null;
        //移動画面コンポーネントのリンク
        private MoveBoothWindow moveBoothWindow = null;
        //拡声器種類
        HUDTopType currentTypeLoudspeaker_ = HUDTopType.Loudspeaker;
        /// <summary>
        /// These two fields are the pair the swap chooses between: typeLoudspeaker1_ is the
        /// single-user button and typeLoudspeaker2_ the two-user one. Once reassigns both to the
        /// Life variants when the project is Life.
        /// </summary>
        HUDTopType typeLoudspeaker1_ = HUDTopType.Loudspeaker;
        HUDTopType typeLoudspeaker2_ = HUDTopType.Loudspeaker2;
        public GameObject NoticeVoiceChat => noticeVoiceChat;

        private bool isInitialize = false;      //初期化完了済みフラグ

        private IEnumerator moveBoothOff = null;

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize(string option = null)
        {
            if (!isInitialize)
            {
                Once();
            }
            // This runs on every Initialize call, not only the first: guests who join without easy
            // login have the lobby button hidden.
            if (!AppConfig.EasyLoginEnabled && AppConfig.IsJoinGuest)
            {
                uis[(int)HUDTopType.Lobby].gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// 1回だけ実行
        /// </summary>
        protected override void Once()
        {
            // ボタン追加まとめ
            uis[(int)HUDTopType.Open].Callback = OnSelectOpenMenu;
            uis[(int)HUDTopType.Notice].Callback = OnSelectNotice;
            uis[(int)HUDTopType.Present].Callback = OnSelectPresent;
            uis[(int)HUDTopType.Tracking].Callback = OnSelectTracking;
            uis[(int)HUDTopType.Facial].Callback = OnSelectFacial;
            uis[(int)HUDTopType.Housing].Callback = OnSelectHousing;
            uis[(int)HUDTopType.UI].Callback = OnSelectHUD;
            uis[(int)HUDTopType.Lobby].Callback = OnSelectLobby;
            uis[(int)HUDTopType.MoveBooth].Callback = OnMoveBooth;
            uis[(int)HUDTopType.Support].Callback = OnSupport;
            uis[(int)HUDTopType.TextChat].Callback = OnSelectTextChatInput;

            // Both tutorial variants share one handler, and all four loudspeaker variants below
            // share another; only their visibility differs by project.
            uis[(int)HUDTopType.Tutorial].Callback = OnSelectOpenTutorial;
            uis[(int)HUDTopType.TutorialLife].Callback = OnSelectOpenTutorial;

            //拡声器クリック処理
            uis[(int)HUDTopType.Loudspeaker].Callback = OnLoudspeaker;
            uis[(int)HUDTopType.LoudspeakerLife].Callback = OnLoudspeaker;
            uis[(int)HUDTopType.Loudspeaker2].Callback = OnLoudspeaker;
            uis[(int)HUDTopType.LoudspeakerLife2].Callback = OnLoudspeaker;
            // Life shows the Life tutorial and the single-user Life loudspeaker, while every other
            // project shows the default pair. In both cases the two-user loudspeaker starts hidden
            // and the current type starts at the single-user variant.
            if (AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                uis[(int)HUDTopType.Tutorial].gameObject.SetActive(false);
                uis[(int)HUDTopType.TutorialLife].gameObject.SetActive(true);

                uis[(int)HUDTopType.Loudspeaker].gameObject.SetActive(false);
                uis[(int)HUDTopType.LoudspeakerLife].gameObject.SetActive(true);

                uis[(int)HUDTopType.Loudspeaker2].gameObject.SetActive(false);
                uis[(int)HUDTopType.LoudspeakerLife2].gameObject.SetActive(false);

                currentTypeLoudspeaker_ = HUDTopType.LoudspeakerLife;
                typeLoudspeaker1_ = HUDTopType.LoudspeakerLife;
                typeLoudspeaker2_ = HUDTopType.LoudspeakerLife2;
            }
            else
            {
                uis[(int)HUDTopType.Tutorial].gameObject.SetActive(true);
                uis[(int)HUDTopType.TutorialLife].gameObject.SetActive(false);

                uis[(int)HUDTopType.Loudspeaker].gameObject.SetActive(true);
                uis[(int)HUDTopType.LoudspeakerLife].gameObject.SetActive(false);

                uis[(int)HUDTopType.Loudspeaker2].gameObject.SetActive(false);
                uis[(int)HUDTopType.LoudspeakerLife2].gameObject.SetActive(false);

                currentTypeLoudspeaker_ = HUDTopType.Loudspeaker;
                typeLoudspeaker1_ = HUDTopType.Loudspeaker;
                typeLoudspeaker2_ = HUDTopType.Loudspeaker2;
            }
            //PIKEはチュートリアルボタン消す
            if (AppConfig.projectId == AppConfig.ProjectId.Pike)
            {
                uis[(int)HUDTopType.Tutorial].gameObject.SetActive(false);
            }

            // These three buttons always start hidden and can be revealed later with
            // SetButtonActive.
            if(uis[(int)HUDTopType.MoveBooth] != null)
            {
                uis[(int)HUDTopType.MoveBooth].gameObject.SetActive(false);
            }
            if(uis[(int)HUDTopType.TextChat] != null)
            {
                uis[(int)HUDTopType.TextChat].gameObject.SetActive(false);
            }
            if(uis[(int)HUDTopType.Support] != null)
            {
                uis[(int)HUDTopType.Support].gameObject.SetActive(false);
            }
            
            isInitialize = true;
        }

        public Button GetColliderButton(HUDTopType type)
        {
            return uis[(int)type].ColliderButton;
        }
        public Button GetColliderLoudspeakerButton()
        {
            // Returns whichever loudspeaker button is currently shown, which depends on the
            // project and the last ChangeColliderLoudspeakerButton call.
            return uis[(int)currentTypeLoudspeaker_].ColliderButton;
        }
        public void ChangeColliderLoudspeakerButton(bool added)
        {
            //拡声器1人と2人のボタンを入れ替える
            var newType = added ? typeLoudspeaker2_ : typeLoudspeaker1_;
            // Nothing changes when the requested variant is already shown, so repeated calls with
            // the same flag have no effect.
            if(currentTypeLoudspeaker_ == newType)
            {
                return;
            }
            var oldType = currentTypeLoudspeaker_;
            currentTypeLoudspeaker_ = newType;
            // The old button's interactable state moves to the new button, and the old one is
            // reset to interactable before it is hidden, so it is not disabled when shown again.
            // Example outside Life: current is Loudspeaker (disabled) and added is true, so
            // Loudspeaker2 is shown disabled and Loudspeaker is hidden but interactable.
            var old_interactable = uis[(int)oldType].ColliderButton.interactable;
            uis[(int)oldType].ColliderButton.interactable = true;
            uis[(int)oldType].gameObject.SetActive(false);
            uis[(int)currentTypeLoudspeaker_].gameObject.SetActive(true);
            uis[(int)currentTypeLoudspeaker_].ColliderButton.interactable = old_interactable;
        }

        // メニュー解放
        public void OnSelectOpenMenu()
        {
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Profile, true);
        }
        // チュートリアルメニュー解放
        public void OnSelectOpenTutorial()
        {
            MainMenu.Instance.GameMenu.TutorialMenu(UiColliderMenu.MenuObjectType.Option, true);
        }

        private void OnSelectNotice()
        {
            WebviewControl.Instance.WebviewIndicate_Full(WebviewControl.Instance.NoticeURL);
        }
        private void OnSelectPresent()
        {
        }
        private void OnSelectTracking()
        {
        }
        private void OnSelectFacial()
        {
        }
        private void OnSelectHousing()
        {
        }
        private void OnSelectHUD()
        {
        }

        private void OnSelectLobby()
        {
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Ticket, true);
        }
        /// <summary>
        /// Plays the close animation and deactivates moveBoothUI once the animation finishes. It
        /// waits for the end of the frame before polling, so the state read is the one requested by
        /// Play. It then checks layer 0 each frame until normalizedTime reaches 1.
        /// </summary>
        private IEnumerator MoveBoothOffAnim(Animator anim)
        {
            anim.Play("MenuWindow_Down_Close");
            //終わるのを待つ
            yield return new WaitForEndOfFrame();
            while (true)
            {
                // Stops early if the animator or its object is gone or inactive, or if moveBoothUI
                // is missing or inactive. On this path moveBoothUI is deactivated only when the
                // animator side was the cause.
                if(anim == null || !anim.gameObject.activeInHierarchy || moveBoothUI == null || !moveBoothUI.activeInHierarchy)
                {
                    //既に削除されている＆同じく同じオブジェクトが違うので抜ける
                    if (anim == null || !anim.gameObject.activeInHierarchy)
                    {
                        if (moveBoothUI != null)
                        {
                            moveBoothUI.SetActive(false);
                        }
                    }
                    // Both exit paths stop the coroutine stored in moveBoothOff and leave the
                    // field null.
                    if (moveBoothOff != null)
                    {
                        //時間重なったので削除
                        StopCoroutine(moveBoothOff);
                        moveBoothOff = null;
                    }
                    yield break;
                }
                else
                {
                    if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                    {
                        break;
                    }
                    else
                    {
                        yield return null;
                    }
                }
            }
            moveBoothUI.SetActive(false);
            if (moveBoothOff != null)
            {
                //時間重なったので削除
                StopCoroutine(moveBoothOff);
                moveBoothOff = null;
            }
        }
        // ムーブボタン
        public void OnMoveBooth()
        {
            //移動（エリア移動）
            MoveBooth();
        }

        /// <summary>
        /// With true (the default), opens the booth-move popup and hands it to the
        /// UserBoothMoveManager singleton when one exists. With false, closes the window from the
        /// last open, if any.
        /// </summary>
        public void MoveBooth(bool setactiveflag = true)
        {
            if (setactiveflag)
            {
                //移動（エリア移動）
                moveBoothWindow = PopupManager.Instance.OpenPopup<MoveBoothWindow>("Prefab/Menu/MoveBooth/MoveBoothWindow");
                Core.Utility.SingletonMonoBehaviour<UserBoothMoveManager>.Instance?.Initialize(moveBoothWindow);
            }
            else
            {
                if (moveBoothWindow != null)
                {
                    moveBoothWindow.Close();
                }
            }
        }

        // 拡声器ボタン
        public void OnLoudspeaker()
        {
            // The popup is opened and initialized with no arguments, whichever loudspeaker variant
            // was pressed.
            PopupManager.Instance.OpenPopup<PopupLoudspeakerMicrophoneAdded>("Prefab/Menu/_Main/LoudspeakerMicrophoneAdded").Initialize();
        }

        public void OnSupport()
        {
            PopupManager.Instance.OpenPopup<ReportTextEdit>("Prefab/Menu/PopUp/Report", true).Initialize(ReportTextEdit.ReportType.Support);
        }

        // テキストチャット入力ボタン
        public void OnSelectTextChatInput()
        {
            // Guests in the Life project without full abilities are sent to the ticket prompt
            // instead of the text chat input; everyone else goes through the bottom menu's
            // handler.
            if (AppConfig.IsJoinGuest && !AppConfig.IsUseAllAbility && AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                TitleUi.NeedTicket();

            }
            else
            {
                MainMenu.Instance.Bottom.OnSelectTextChatInput();
            }
        }
        // 特定ボタンを出す
        public void SetButtonActive(HUDTopType type, bool enabled)
        {
            // Toggles the whole button object, whereas SetButtonEnabled and SwitchButtonEnabled
            // pass the flag to the UiColliderCallbacker itself.
            uis[(int)type].gameObject.SetActive(enabled);
        }
        // 特定ボタンを表示を変えずに切り替える
        public void SetButtonEnabled(HUDTopType type, bool enabled)
        {
            uis[(int)type].SetButtonEnabled(enabled);
        }

        public void SwitchButtonEnabled(HUDTopType type, bool enabled)
        {
            uis[(int)type].SwitchButtonEnabled(enabled);
        }

        // UIHUDに表示「ルーム名」を設定する
        public void SetRoomName(string name)
        {
            // A missing Text reference makes this a no-op rather than an error.
            if (roomName != null)
            {
                roomName.text = name;
            }
        }
        public void OnClickNoticeVoiceChat()
        {

        }

    }
}
