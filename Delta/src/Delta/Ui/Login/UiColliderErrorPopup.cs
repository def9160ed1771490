/*
 * Configures and handles one button of an error popup. SetButtonState stores the chosen State,
 * hides the button for None, sets a localized label and records the action to run. BtAction, the
 * override run when the button is pressed, first releases the movement holds registered under
 * "ErrorPopupCreate". It then closes either the current popup or all popups according to the
 * stored state and runs the recorded action, mostly after closing finishes. In the main scene it
 * also leaves full-screen video, bridge view mode and camera mode for Continue and BackToTitle.
 */
using System;
using UnityEngine;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.Common;
using Delta.Ui.World;
using UnityEngine.UI;
using Delta.Ui.GameMenu;
using Delta.Network.Thumbnail;
using Delta.VtClient;

namespace Delta.Ui.Login
{
    public class UiColliderErrorPopup : UiColliderButton
    {
        /// <summary>エラー種別</summary>
        public enum State
        {
            None = -1,
            /// <summary>続ける</summary>
            Continue = 0,
            /// <summary>タイトルへ戻る</summary>
            BackToTitle = 1,
            /// <summary>ポップアップを閉じてボタンアクション実行</summary>
            Retry = 2,
            /// <summary>チケット選択画面へ戻る</summary>
            BackToTicketMenu = 3,
            /// <summary>キャンセル</summary>
            Cancel = 4,
            /// <summary>アプリケーション終了</summary>
            EndApp = 5,
        }

        /// <summary>
        /// Set from the Inspector and overwritten by SetButtonState; BtAction branches on it.
        /// </summary>
        [SerializeField]
        private State ErrorState;

        [SerializeField]
        private ErrorPopup errorPopup;

        /// <summary>ボタンのラベル</summary>
        [SerializeField]
        private Text text;

        /// <summary>
        /// The default branch indexes this by the State's integer value, so the entries line up
        /// with Continue, BackToTitle and Retry.
        /// </summary>
        private readonly string[] ERROR_BTN_LABEL =
        {
            "text_system_error_common_button_continue",           //続ける
            "text_system_error_common_button_backtotitle",        //タイトルへ戻る
            "text_system_error_common_button_retry",              //リトライ
        };

        /// <summary>ボタン状態設定</summary>
        /// <param name="state">エラーポップアップの状態</param>
        /// <param name="buttonAction">押下時のアクション</param>
        public void SetButtonState(State state, BtnActionDelegate buttonAction = null)
        {
            // The state and action are stored even for None, although the button is then hidden.
            ErrorState = state;

            //Noneの場合はボタンを表示しない
            this.gameObject.SetActive(state != State.None);

            // Localization source for the labels below.
            var p = ApplicationLanguage.Instance.Localiz;
            if (state != State.None)
            {
                switch (state)
                {
                    case State.BackToTitle:
                        text.text = p.GetUIText("text_ui_custom_uicollidererrorpopup_1_1");
                        break;
                    case State.Continue:
                        text.text = p.GetUIText("text_ui_custom_uicollidererrorpopup_1_2");
                        break;
                    case State.Retry:
                        text.text = p.GetUIText("text_ui_custom_uicollidererrorpopup_1_3");
                        break;
                    case State.BackToTicketMenu:
                        text.text = p.GetUIText("text_ui_custom_uicollidererrorpopup_1_4");
                        break;
                    case State.Cancel:
                        text.text = p.GetSystemText("text_system_common_button_cancel");
                        break;
                    case State.EndApp:
                        // EndApp uses a fixed, unlocalized label.
                        text.text = "アプリを終了する";
                        break;
                    default:
                        text.text = p.GetSystemText(ERROR_BTN_LABEL[(int)ErrorState]);
                        break;
                }
            }
            else
            {
                // None clears the label so a reused button shows no stale text.
                text.text = "";
            }

            // Replaces any previous action; null is allowed because every press branch calls it
            // through ?.Invoke.
            ButtonAction = buttonAction;
        }

        /// <summary>ボタン代表押下処理</summary>
        protected override void BtAction()
        {
            // With no open popup the press does nothing, and the holds below are not released
            // either.
            var popup = PopupManager.Instance.GetPopup();
            if (popup == null)
                return;

            // リザルト画面からゲーム画面へ戻るとき、カメラモードを解除する処理を行う
            Action onExitCameraMode = null;
            // Outside the main scene onExitCameraMode stays null. Delta, Life and Chemistry take
            // the callback from CameraUIManager, Pike from CaldatraCameraUIManager. It is passed
            // on only in the Continue and BackToTitle branches.
            if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main)
            {
                switch (AppConfig.projectId)
                {
                    case AppConfig.ProjectId.Delta:
                    case AppConfig.ProjectId.Life:
                    case AppConfig.ProjectId.Chemistry:
                        onExitCameraMode = SingletonMonoBehaviour<CameraUIManager>.Instance.OnExitCameraMode;
                        break;
                    case AppConfig.ProjectId.Pike:
                        onExitCameraMode = SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance.OnExitCameraMode;
                        break;
                }
            }
            
            // Releases the movement-control hold registered under this key.
            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("ErrorPopupCreate");
            // The bridge-gimmick hold is released only for devices ordered before Desktop in the
            // enum, or when 3D UI is on.
            if (DeviceTypeManager.Instance.device < DeviceTypeManager.Device.Desktop || DeviceTypeManager.Instance.ui3D)
            {
                SingletonMonoBehaviour<MoveController>.Instance.EnableBridgeGimmickStacker.Remove("ErrorPopupCreate");
            }
            
            switch (ErrorState)
            {
                case State.Continue:
                    // Continue runs the action right after Close, without waiting for a completion
                    // callback as the other states do.
                    popup.Close();
                    //リトライアクション実行
                    ButtonAction?.Invoke(this);

                    if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main)
                    {
                        VideoSelector.ExitFullScreen();
                        if (SingletonMonoBehaviour<IW_Bridge>.HasInstance)
                        {
                            SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.ExitViewMode();
                        }
                        if (SingletonMonoBehaviour<CameraModeManager>.HasInstance)
                        {
                            SingletonMonoBehaviour<CameraModeManager>.Instance.ExitCameraMode(onExitCameraMode);
                        }
                    }
                    break;
                case State.BackToTitle:
                    // The title return happens only after every popup has closed: the action runs
                    // first, then main-scene cleanup including thumbnails, then ChangeStartScene.
                    PopupManager.Instance.CloseAllPopup(
                        () =>
                        {
                            //ポップアップ閉じた後タイトルへ戻る
                            ButtonAction?.Invoke(this);

                            if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main)
                            {
                                ThumbnailManager.Instance.ThumbnailManageClean();
                                VideoSelector.ExitFullScreen();
                                if (SingletonMonoBehaviour<IW_Bridge>.HasInstance &&
                                    SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick != null )
                                {
                                    SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.ExitViewMode();
                                }
                                if (SingletonMonoBehaviour<CameraModeManager>.HasInstance)
                                {
                                    SingletonMonoBehaviour<CameraModeManager>.Instance.ExitCameraMode(onExitCameraMode);
                                }
                            }
                            
                            SceneManager.Instance.ChangeStartScene();
                        }
                    );
                    break;
                case State.Retry:
                // Retry and Cancel close just the current popup and then run the action.
                case State.Cancel:
                    popup.Close(
                        () =>
                        {
                            //ポップアップ閉じた後リトライアクション実行
                            ButtonAction?.Invoke(this);
                        }
                    );
                    break;
                case State.BackToTicketMenu:
                    // Closes all popups, runs the action, then has MainScene return to ticket
                    // selection.
                    PopupManager.Instance.CloseAllPopup(
                        () =>
                        {
                            //ポップアップ閉じた後リトライアクション実行
                            ButtonAction?.Invoke(this);
                            SingletonMonoBehaviour<MainScene>.Instance.BackToTicketMenu();
                        }
                    );
                    break;
                case State.EndApp:
                    // No exit call is made here; the recorded action runs once all popups have
                    // closed.
                    PopupManager.Instance.CloseAllPopup(
                        () =>
                        {
                            ButtonAction?.Invoke(this);
                        }
                    );
                    break;
                default:
                    // Reached for None or undefined values; the holds were already released above,
                    // but no popup closes.
                    Debug.LogWarning("Not set button state : " + name);
                    break;
            }
        }
    }
}
