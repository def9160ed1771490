/*
 * Drives the edit-mode footer menu. Initialize localizes the labels, wires the four footer
 * buttons, and rebuilds one NotSpeakerAreaElement for each no-speaker area held by
 * EditModeManager; it also hides the canvas when a ShareContentManager exists and is not in
 * gimmick edit mode. SetEditMenuCanvas swaps this canvas with the main menu's top and bottom UIs,
 * resetting the footer state on show and the area visualizers on hide. A button's selected look is
 * kept by rewriting its normal animation trigger between "Normal" and "Highlighted". The send
 * button confirms through a popup and then posts the current element list to the server.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.EditMode;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.GameMenu.VoiceChat;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Ui.GameMenu;

namespace Delta.Ui.Common
{
    public class EditMenuCanvas : MonoBehaviour
    {
        /// <summary>
        /// Filled at runtime from EditModeManager's areas. The same list is handed back to
        /// EditModeManager when sending, so it must hold the live elements.
        /// </summary>
        [Header("生成した発言禁止制御UI要素のリスト ※設定不要")]
        [SerializeField]
        private List<NotSpeakerAreaElement> notSpeakerAreaElementList = new List<NotSpeakerAreaElement>();

        /// <summary>
        /// Each value's number is its index into uis (GimmickEdit 0 through SendApplicationButton
        /// 3), so reordering the enum requires reordering the serialized array.
        /// </summary>
        public enum FooterType
        {
            GimmickEdit,//ギミック再配置モードにする
            NotSpeakerAreaEditOn,//発言禁止制御UIを表示する
            NotSpeakerAreaEditOff,//発言禁止制御UIを非表示する
            SendApplicationButton,//発言禁止制御情報を送信する
        }

        [SerializeField, EnumNamedArray(typeof(FooterType))]
        private UiColliderCallbacker[] uis;
   
        [Header("発言禁止制御UI格納用")]
        [SerializeField]
        private GameObject notSpeakerAreaEditUI = null;
        [Header("発言禁止制御UI要素の生成位置格納用")]
        [SerializeField]
        private Transform notSpeakerAreaEditContent = null;

        [SerializeField, EnumNamedArray(typeof(Core.Language.LocalizeTextLabel.TEXT_UI_EDITMENUCANVAS))]
        private Text[] localizeTexts;

        /// <summary>
        /// Entry i receives the text of localizeTexts[i], but only when that Text's parent holds
        /// this same TextMeshProUGUI; the first null entry ends the copying.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI[] localizeTextMeshs;//TextMeshPro用ローカライズ文字列格納用

        /// <summary>
        /// 変数を初期化する
        /// </summary>
        public void Initialize()
        {
            //用意されている処理を使用してテキスト要素の文字列を更新する
            Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, localizeTexts, System.Enum.GetNames(typeof(Core.Language.LocalizeTextLabel.TEXT_UI_EDITMENUCANVAS)));

            //TextMeshPro用の文字列をローカライズ
            for (int i = 0; i < localizeTextMeshs.Length; i++)
            {
                if(localizeTextMeshs[i] == null)
                {
                    break;
                }

                for (int j = 0; j < localizeTexts.Length; j++)
                {
                    //localizeTextsとlocalizeTextMeshsの親要素が一致していれば相違ない
                    TextMeshProUGUI parentText = localizeTexts[i]?.transform?.parent?.GetComponent<TextMeshProUGUI>();
                    if (parentText != localizeTextMeshs[i])
                    {
                        break;
                    }

                    // A missing Text writes an empty string.
                    localizeTextMeshs[i].text = localizeTexts[i]?.text ?? "";

                    break;
                }
            }

            // Callbacks are assigned, not added, so repeated Initialize calls replace the handlers
            // instead of stacking them.
            uis[(int)FooterType.GimmickEdit].Callback = OnGimmickEdit;
            uis[(int)FooterType.NotSpeakerAreaEditOn].Callback = OnNotSpeakerAreaEditOn;
            uis[(int)FooterType.NotSpeakerAreaEditOff].Callback = OnNotSpeakerAreaEditOff;
            uis[(int)FooterType.SendApplicationButton].Callback = OnSendApplicationButton;

            // Without a content parent, the old elements are kept and no new ones are created.
            if (notSpeakerAreaEditContent != null)
            {
                //一旦リセット
                for (int i = 0; i < notSpeakerAreaElementList.Count; i++)
                {
                    // Elements from an earlier Initialize are destroyed first so that repeated
                    // calls do not leave duplicates.
                    GameObject.Destroy(notSpeakerAreaElementList[i].gameObject);
                }
                notSpeakerAreaElementList.Clear();

                //発言禁止エリア情報の数だけ当該リソースを生成する
                for (int i = 0; i < SingletonMonoBehaviour<EditModeManager>.Instance.getNotSpeakerAreas.Count; i++)
                {
                    GameObject prefab = Instantiate(Resources.Load("Prefab/Menu/EditMenu/NotSpeakerAreaElement"), notSpeakerAreaEditContent) as GameObject;
                    // A null instance, or one without the element component, adds nothing. The
                    // list can therefore be shorter than the area list, and positions need not
                    // match area indexes.
                    if (prefab == null)
                    {
                        continue;
                    }

                    NotSpeakerAreaElement element = prefab.GetComponent<NotSpeakerAreaElement>();
                    if (element == null)
                    {
                        continue;
                    }

                    element.SetElement(SingletonMonoBehaviour<EditModeManager>.Instance.getNotSpeakerAreas[i]);
                    notSpeakerAreaElementList.Add(element);
                }
            }

            // HasInstance guards the lookup, so with no ShareContentManager the canvas keeps its
            // current active state.
            if (SingletonMonoBehaviour<ShareContentManager>.HasInstance && !SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode)
            {
                SetEditMenuCanvas(false);
            }
        }

        /// <summary>
        /// EditMenuCanvasを表示するか
        /// </summary>
        public void SetEditMenuCanvas(bool activeflag)
        {
            // Showing hides the main menu bars first. The canvas is activated before ResetMenu
            // because activeInHierarchy is false for anything under an inactive object, and
            // ResetMenu's check on the edit UI would miss it if that UI sits below this canvas.
            if (activeflag)
            {
                //UIを非表示する
                MainMenu.Instance.HideBottomUIs();
                MainMenu.Instance.HideTopUIs();

                //メニューを開く
                gameObject.SetActive(true);

                ResetMenu();
            }
            else
            {
                //UIを展開する
                MainMenu.Instance.ShowBottomUIs();
                MainMenu.Instance.ShowTopUIs();

                //メニューを閉じる
                gameObject.SetActive(false);

                //全ての発言禁止範囲表示用オブジェクトを非表示に戻す
                SingletonMonoBehaviour<EditModeManager>.Instance.ResetColliderVisualizers();
            }
        }

        /// <summary>
        /// 全ての発言禁止エリア表示用ボタンをリセットする
        /// </summary>
        public void ResetNotSpeakerAreaListUIButton(NotSpeakerAreaElement choiceelement = null)
        {
            // choiceelement gets the highlighted look and every other element the normal look.
            // With the default null, every non-null element becomes normal, because null entries
            // are skipped before the comparison. Example: with elements A, B and C and B passed
            // in, B turns highlighted while A and C turn normal.
            if (notSpeakerAreaElementList == null)
            {
                return;
            }

            //全ての表示切替ボタンの状態を切り替え
            for (int i = 0; i < notSpeakerAreaElementList.Count; i++)
            {
                Button areaButton = notSpeakerAreaElementList[i]?.getareaButton?.GetComponent<Button>();
                // Elements whose area button lacks a Button, animator or trigger set are left
                // untouched.
                if (notSpeakerAreaElementList[i] == null
                || areaButton == null
                || areaButton.animationTriggers == null
                || areaButton.animator == null)
                {
                    continue;
                }

                if (notSpeakerAreaElementList[i] == choiceelement)
                {
                    // Only the opposite state is switched, so a button already in the wanted
                    // state, or one using another trigger name, keeps its animation. Rewriting
                    // normalTrigger makes the Button fall back to that look whenever it returns to
                    // normal. ResetTrigger drops a queued trigger of the old name, and Play shows
                    // the new state at once, which needs animator states with these names.
                    if (areaButton.animationTriggers.normalTrigger == "Normal")
                    {
                        areaButton.animationTriggers.normalTrigger = "Highlighted";
                        areaButton.animator.ResetTrigger("Normal");
                        areaButton.animator.Play("Highlighted");
                    }
                }
                else
                {
                    if (areaButton.animationTriggers.normalTrigger == "Highlighted")
                    {
                        areaButton.animationTriggers.normalTrigger = "Normal";
                        areaButton.animator.ResetTrigger("Highlighted");
                        areaButton.animator.Play("Normal");
                    }
                }
            }
        }
        /// <summary>
        /// Restores the opening footer: the gimmick-edit button shown as selected, the edit-on
        /// button visible and edit-off hidden, the area edit panel closed and no area selected.
        /// </summary>
        private void ResetMenu()
        {
            //UI表示状態について
            uis[(int)FooterType.GimmickEdit].GetComponent<Button>().animationTriggers.normalTrigger = "Highlighted";
            uis[(int)FooterType.NotSpeakerAreaEditOn].GetComponent<Button>().animationTriggers.normalTrigger = "Normal";
            uis[(int)FooterType.NotSpeakerAreaEditOn].gameObject.SetActive(true);
            uis[(int)FooterType.NotSpeakerAreaEditOff].GetComponent<Button>().animationTriggers.normalTrigger = "Highlighted";
            uis[(int)FooterType.NotSpeakerAreaEditOff].gameObject.SetActive(false);

            var id = Core.Utility.AppConfig.projectId;
            switch (id)
            {
                case Core.Utility.AppConfig.ProjectId.Pike:
                    //このプロジェクトではシェア追加などが出来ない為、「発言禁止・制御」を非表示としておきます
                    uis[(int)FooterType.NotSpeakerAreaEditOn].gameObject.SetActive(false);
                    break;
            }

            if (notSpeakerAreaEditUI != null && notSpeakerAreaEditUI.activeInHierarchy)
            {
                notSpeakerAreaEditUI.SetActive(false);
            }

            ResetNotSpeakerAreaListUIButton();
        }

        /// <summary>
        /// 「ギミック再配置」モードに設定
        /// </summary>
        private void OnGimmickEdit()
        {
            // The button works as the exit from gimmick edit mode. It does nothing when edit mode
            // is already off, and nothing while the gimmick setting popup on top is showing its
            // play range.
            PageBase currentPopup = PopupManager.Instance.GetCurrent();
            //「アバター再生」モード有効化状態でギミック設定ポップアップが開いているならば何もせず返す
            if (currentPopup != null && currentPopup.TryGetComponent<GimmickSettingPopup>(out var popup) && popup.IsViewPlayRange)
            {
                return;
            }

            if (SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode)
            {
                SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode = false;

                SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.gimmickEditMark_.SetDispGimmickEditMark(false);

                SetEditMenuCanvas(false);
            }
        }

        /// <summary>
        /// 発言禁止制御UIを表示
        /// </summary>
        private void OnNotSpeakerAreaEditOn()
        {
            // On and Off act as one toggle: each hides itself and shows the other.
            uis[(int)FooterType.NotSpeakerAreaEditOn].gameObject.SetActive(false);
            uis[(int)FooterType.NotSpeakerAreaEditOff].gameObject.SetActive(true);

            if (notSpeakerAreaEditUI != null && !notSpeakerAreaEditUI.activeInHierarchy)
            {
                notSpeakerAreaEditUI.SetActive(true);
            }
        }

        /// <summary>
        /// 発言禁止制御UIを非表示にする
        /// ※非表示作業前には全ての表示切替ボタンの状態を切り替えておく
        /// </summary>
        private void OnNotSpeakerAreaEditOff()
        {
            // Closing also clears every area selection and hides all area visualizers, so no area
            // stays highlighted after the panel is gone.
            uis[(int)FooterType.NotSpeakerAreaEditOn].gameObject.SetActive(true);
            uis[(int)FooterType.NotSpeakerAreaEditOff].gameObject.SetActive(false);

            if (notSpeakerAreaEditUI != null && notSpeakerAreaEditUI.activeInHierarchy)
            {
                notSpeakerAreaEditUI.SetActive(false);
            }

            //全ての表示切替ボタンをリセット
            ResetNotSpeakerAreaListUIButton();

            //全ての発言禁止範囲表示用オブジェクトを非表示に戻す
            SingletonMonoBehaviour<EditModeManager>.Instance.ResetColliderVisualizers();
        }

        /// <summary>
        /// 発言禁止制御情報をサーバーに送信する
        /// </summary>
        private void OnSendApplicationButton()
        {
            //送信確認のポップアップを開く
            var confirmMessage = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", false, false);
            // The popup is checked with Unity's bool conversion, so a null or destroyed popup
            // leads to nothing being sent.
            if (confirmMessage)
            {
                // The request data is built from the element list when OK is pressed, not when the
                // popup opens.
                confirmMessage.Initialize(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("確認", System.Array.Empty<object>()),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_editmenucanvas1_1"),
                    new Common2ButtonPopup.Param(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_editmenucanvas1_2"),   //「OK」ボタン(登録する)
                        () =>
                        {
                            //サーバーに送る情報リストを作っておく
                            var webFormBaseRequestData = NotSpeakerAreaUpdateContainer.GetRequestData(SingletonMonoBehaviour<EditModeManager>.Instance.GetNotSpeakerAreaEditList(notSpeakerAreaElementList));

                            //発言禁止エリア制御情報をサーバーに送信
                            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("gimmick_content/voice_chat/update", WebRequestManager.ReceiveType.Json, (WWWForm)webFormBaseRequestData, () =>
                            {
                                // Only an "OK" result resets the selections and visualizers and
                                // shows the success message. Any other result shows the failure
                                // message and logs it, leaving the current selection visible.
                                NotSpeakerAreaUpdateResponse response = NotSpeakerAreaUpdateContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                                if (response.__bas.result == "OK")
                                {
                                    //全ての表示切替ボタンをリセット
                                    ResetNotSpeakerAreaListUIButton();

                                    //全ての発言禁止範囲表示用オブジェクトを非表示に戻す
                                    SingletonMonoBehaviour<EditModeManager>.Instance.ResetColliderVisualizers();

                                    //ポップアップ生成
                                    PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);

                                    //初期化
                                    popup.Initialize(
                                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("確認", System.Array.Empty<object>()),
                                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_editmenucanvas1_3")
                                    );
                                }
                                else
                                {
                                    //ポップアップ生成
                                    PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);

                                    //初期化
                                    popup.Initialize(
                                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_editmenucanvas1_4"),
                                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_editmenucanvas1_5")
                                    );

                                    Debug.Log("発言禁止エリア制御情報送信に失敗");
                                }
                            });
                        },       //「OK」ボタンを押した時に呼び出すハンドラ
                        true,"")
                    ,null, 1000
                );
            }
        }
    }
}
