/*
 * Shows a paged tutorial popup. Initialize builds a list of usable page numbers from the image
 * objects, skipping any listed as ignored for the current device type. It then creates one page
 * button per page and shows the requested page. NextPage, PreviousPage and MovePage move a 1-based
 * position through that list. Each calls SetTutrial to load localized text and activate the
 * matching image, then EnablePageChange to mark the current button. Update enables or disables the
 * arrow buttons every frame, and Cancel can store a per-character read flag that makes a later
 * checked Initialize return early.
 */
using Delta.Avatar;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using Delta.SaveData;
using System.Collections.Generic;
using Delta.Device;
using Delta.Core.Language;
using Delta.Core.Utility;

namespace Delta.Ui.GameMenu
{
    public class PopupTutrial : PopupBase
    {
        [SerializeField] private Text titleText = null;
        [SerializeField] private GameObject[] tutrialImageDatas = null;
        [SerializeField] private Text tutrialText = null;
        [SerializeField] private Button previousButton = null;
        [SerializeField] private Button nextButton = null;
        [SerializeField] private UiColliderTutrial basePageButton = null;
        [SerializeField] private Transform parentPageButton = null;
        [SerializeField] private UiColliderTutrial closeButton = null;

        System.Action onClose;
        public System.Action onClose_ { set { onClose = value; } }

        private List<UiColliderTutrial> pageButtons = new List<UiColliderTutrial>();
        /// <summary>
        /// Holds 1-based page numbers (image index + 1) that survived device filtering, in
        /// ascending image order; pageNum is a 1-based position in this list, so Objects[pageNum-1]
        /// is the page on screen.
        /// </summary>
        private List<int> Objects = new List<int>();

        [SerializeField] private GameObject readCheck = null;
        [SerializeField] private Image readCheckImage = null;
        [SerializeField] private GameObject[] pcIgnoreOptionObjects = null;
        [SerializeField] private GameObject[] smartphoneIgnoreOptionObjects = null;

        public const string READ_CHECK_TEXT = "TutrialRead";

        private int tabNum = 0;
        /// <summary>
        /// A position in Objects, not the page number itself; it stays 0 until Initialize finds the
        /// requested page.
        /// </summary>
        private int pageNum = 0;
        private int maxPageNum = 0;
        private bool isReadCheck = false;

        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_TUTRIALPOPUP))]
        private Text[] localizeTexts = null;

        //初期化
        public void Initialize(int tab = 1, int pageMax = 13, int page = 1, bool isCheck = true)
        {
            // With checking on and the stored value for this character equal to READ_CHECK_TEXT,
            // setup is skipped entirely, so no page buttons are created and no page is shown.
            if(isCheck && SaveDataManager.GetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "DeltaTutrialReadingCheck", "") == READ_CHECK_TEXT) {
                return;
            }
            tabNum = tab;
            maxPageNum = pageMax;
            isReadCheck = isCheck;

            //ボタンカウント
            for(int iCnt = 0; iCnt < tutrialImageDatas.Count(); iCnt++) {
                //使用しないボタンを非表示
                switch(SingletonMonoBehaviour<DeviceTypeManager>.Instance.device) {
                    case DeviceTypeManager.Device.Pc:
                        if(pcIgnoreOptionObjects.Contains(tutrialImageDatas[iCnt])) {
                            continue;
                        }
                        break;
                    case DeviceTypeManager.Device.Smartphone:
                        if(smartphoneIgnoreOptionObjects.Contains(tutrialImageDatas[iCnt])) {
                            continue;
                        }
                        break;
                }
                // With five images where the third is ignored on this device, Objects becomes 1,
                // 2, 4, 5.
                Objects.Add(iCnt + 1);
            }
            //Max値調整
            if(Objects.Count < maxPageNum)
            {
                // maxPageNum becomes the smaller of pageMax and the usable page count; with
                // pageMax 13 and four usable pages it is 4, and only the first maxPageNum entries
                // of Objects are ever reached.
                maxPageNum = Objects.Count;
            }
            //指定したPageが使用不可なら
            if(!Objects.Contains(page))
            {
                //使用可能な先頭に変更
                var newPage = Objects[0];
                // Keeps the smallest entry. Because Objects is filled in ascending order, this is
                // Objects[0], and at least one usable image is required here.
                for(int iCnt = 1; iCnt < Objects.Count; iCnt++)
                {
                    newPage = newPage < Objects[iCnt] ? newPage : Objects[iCnt];
                }
                page = newPage;
            }

            //ページ送り用ボタン生成
            for(int iCnt = 0; iCnt < maxPageNum; iCnt++) {
                //プレハブをもとにページ送りぼたんのオブジェクトを生成する
                UiColliderTutrial instance = Instantiate(basePageButton, parentPageButton);
                //生成したボタンを管理しているリストに入れる
                pageButtons.Add(instance);
                // The name ends in the 0-based index; MovePage identifies the pressed button by
                // matching this name.
                pageButtons[iCnt].name = "page_button_" + iCnt;
                pageButtons[iCnt].gameObject.SetActive(true);
            }

            //指定ページの画面にする
            for(int iCnt = 0; iCnt < maxPageNum; ++iCnt) {
                // Only the first maxPageNum entries are searched, so a requested page beyond them
                // leaves pageNum at 0 and nothing shown.
                if(Objects[iCnt] == page)
                {
                    SetTutrial(tabNum, Objects[iCnt]); //指定したタブと指定ページを表示する
                    // EnablePageChange expects a 1-based position, hence iCnt+1.
                    EnablePageChange(iCnt+1); //表示するページのボタンの色を変える
                    pageNum = iCnt + 1;
                    break;
                }
            }

            // The read checkbox is shown only in check mode, since Cancel stores the flag only
            // then.
            readCheck.SetActive(isReadCheck);
        }

        //更新
        private void Update()
        {
            //ページ切り替えボタンの更新
            if (previousButton != null)
            {
                //一ページ目
                if (pageNum == 1)
                {
                    // The null check covers previousButton only; nextButton is updated inside the
                    // same block.
                    previousButton.interactable = false;
                }
                else
                {
                    //ページがめくれる場合にはボタンを表示でき、反応できるようにする
                    previousButton.interactable = true;
                }
                //最終ページ
                if (pageNum == maxPageNum)
                {
                    // At the last reachable position Next is disabled; NextPage also enforces this
                    // bound itself.
                    nextButton.interactable = false;
                }
                else
                {
                    nextButton.interactable = true;
                }
            }
        }

        /// <summary>
        /// 指定のタブ、ページにあるチュートリアルを開く
        /// </summary>
        /// <param name="tab"></param>
        /// <param name="page"></param>
        public void SetTutrial(int tab, int page)
        {
            // Both keys are built from tab and page, so tab 1 page 4 asks for the caption key
            // ending in "_1_4page".
            titleText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_tutrialpopup_base_title_name_text") + " " + 
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_option_optionmenu_setting_scrollview_viewport_content_tutrial_" + tab + "_" + page + "page");

            tutrialText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_tutrialpopup_base_title_" + tab + "_" + page + "page_text");
            // Turning spaces into no-break spaces (U+00A0) stops the Text component from wrapping
            // lines at them.
            tutrialText.text = tutrialText.text.Replace(" ", "\u00A0");
            EnableImageChange(tab, page);
        }

        //NEXT画面に進む
        public void NextPage()
        {
            // Stops at maxPageNum, so Objects is never indexed past the reachable range.
            if (pageNum < maxPageNum)
            {
                //ページ番号を更新する
                pageNum++;
                //画像とテキストなどを更新する
                SetTutrial(tabNum, Objects[pageNum-1]);
                //表示するページが更新された場合にはページ送りボタンの色を設定する
                EnablePageChange(pageNum);
            }
           
        }
        //BACK画面に戻る
        public void PreviousPage()
        {
            if (pageNum > 1)
            {
                //ページ番号を更新する
                pageNum--;
                //画像とテキストなどを更新する
                SetTutrial(tabNum, Objects[pageNum-1]);
                //表示するページが更新された場合にはページ送りボタンの色を設定する
                EnablePageChange(pageNum);
            }
            
        }

        /// <summary>
        /// 指定したページに進む
        /// </summary>
        /// <param name="game">押されたページ送りボタン</param>
        public void MovePage(GameObject game)
        {
            for (int i = 0; i < pageButtons.Count; ++i)
            {
                // Position i in pageButtons corresponds to Objects[i], because both were filled in
                // the same order.
                if (pageButtons[i].name == game.name)
                {
                    pageNum = i + 1;
                    SetTutrial(tabNum, Objects[i]);
                    EnablePageChange((i + 1));
                    return;
                }
            }
        }
        public void SwitchReadCheck()
        {
            // The image's enabled state is the checkbox value that Cancel reads.
            readCheckImage.enabled = !readCheckImage.enabled;
        }
        //画面を閉じる
        public void Cancel()
        {
            // Empties the list only; the instantiated button objects remain children of
            // parentPageButton.
            pageButtons.Clear();
            // The flag is written only in check mode, with the box ticked, and only if nothing has
            // been stored yet for this character.
            if(isReadCheck && readCheckImage.enabled && SaveDataManager.GetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "DeltaTutrialReadingCheck", "") == "") {
                SaveDataManager.SetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "DeltaTutrialReadingCheck", READ_CHECK_TEXT);
            }
            // Passes the callback supplied through onClose_, which may be null.
            Close(onClose);

        }

        /// <summary>
        /// 表示する画像を変える
        /// </summary>
        /// <param name="page"></param>
        private void EnableImageChange(int tab, int page)
        {
            for (int i = 0; i < tutrialImageDatas.Length; ++i)
            {
                // Image objects must be named "<tab>_<page>page_image"; every other image is
                // hidden, so if none matches, all images are hidden.
                if ((tab + "_" + page + "page_image") == tutrialImageDatas[i].name)
                {
                    tutrialImageDatas[i].SetActive(true);
                }
                else
                {
                    tutrialImageDatas[i].gameObject.SetActive(false);
                }
            }
        }

        private void EnablePageChange(int page)
        {
            for (int i = 0; i < pageButtons.Count; ++i)
            {
                // Page buttons without a Button component keep their current look.
                Button button = pageButtons[i].GetComponent<Button>();
                if(button != null)
                {
                    if (page - 1 == i)
                    {
                        ButtonAnimSet(button, true);
                    }
                    else
                    {
                        ButtonAnimSet(button, false);
                    }
                }
            }
        }

        private void ButtonAnimSet(Button button, bool enabled)
        {
            if (button == null)
            {
                return;
            }
            if(enabled)
            {
                // For the current page the trigger names are swapped, so its idle state is
                // Highlighted and hovering plays Normal; Play forces the state at once instead of
                // waiting for a transition.
                button.animationTriggers.normalTrigger = "Highlighted";
                button.animationTriggers.highlightedTrigger = "Normal";
                button.animator.ResetTrigger("Normal");
                button.animator.Play("Highlighted");
            }
            else
            {
                // Restores the standard mapping for every page that is not current.
                button.animationTriggers.normalTrigger = "Normal";
                button.animationTriggers.highlightedTrigger = "Highlighted";
                button.animator.ResetTrigger("Highlighted");
                button.animator.Play("Normal");
            }
        }

    }

}
