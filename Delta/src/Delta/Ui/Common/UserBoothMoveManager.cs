/*
 * Builds and drives a booth-list window that lets the player search booths by name or product
 * category and warp to one. WorldJoinSetUp runs on world entry: it gathers every booth teleport
 * target in the scene into allBoothList and shows or hides the HUD button. Initialize then takes
 * the UI parts from a MoveBoothWindow, creates one icon per booth and per category, and wires the
 * buttons. While the window is open, Update locks movement when the search field has focus and
 * shows the reset button only when there is text. Search, category and reset handlers only toggle
 * icon visibility, a confirmed booth click warps the player, and Close clears the icon lists and
 * releases the window.
 */
using Delta.Core.Utility;
using UnityEngine;
using IwSdk.Component.Mark;
using UnityEngine.UI;
using Delta.Device;
using System.Collections.Generic;
using Delta.Core.Language;
using System.Globalization;
using Delta.Ui.GameMenu;

namespace Delta.Ui.Common
{
    /// <summary>
    /// ブースの一覧表示・ブースへのワープ管理クラス
    /// UserBoothMoveManager.
    /// </summary>
    public class UserBoothMoveManager : SingletonMonoBehaviour<UserBoothMoveManager>
    {

        /// <summary>
        /// Filled by WorldJoinSetUp and read by Initialize, so WorldJoinSetUp must run first for
        /// icons to appear.
        /// </summary>
        [Header("全てのブースのリスト")]
        [SerializeField] List<IW_BoothTeleport.TargetData> allBoothList = new List<IW_BoothTeleport.TargetData>();

        [Space(10)]

        [Header("使用するブース名Prefab")]
        [SerializeField] GameObject moveBoothIcon;
        [Header("ブース名生成位置")]
        [SerializeField] Transform content;
        [Header("カテゴリ名生成位置")]
        [SerializeField] Transform categoryContent;

        [Header("ブース検索テキスト")]
        [SerializeField] Text boothSearchText;

        [Header("ブース検索ボタン")]
        [SerializeField] UiColliderCallbacker searchButton;
        [Header("ブース一覧リセットボタン")]
        [SerializeField] UiColliderCallbacker resetButton;
        [Header("カテゴリ選択リセットボタン")]
        [SerializeField] UiColliderCallbacker resetButtonCategory;

        [Header("検索結果無しオブジェクト")]
        [SerializeField] GameObject notice;

        [Header("閉じるボタン")]
        [SerializeField] UiColliderCallbacker closeButton;

        [Header("検索ボタンオブジェクト")]
        [SerializeField] GameObject searchObj;
        [Header("ブース一覧オブジェク")]
        [SerializeField] GameObject boothObj;
        [Header("カテゴリ検索オブジェクト")]
        [SerializeField] GameObject categoryObj;

        /// <summary>
        /// The first teleport found in the scene; category names and category searches both come
        /// from it alone.
        /// </summary>
        IW_BoothTeleport boothTeleport;
        IW_BoothTeleport[] booths;
        IW_BoothTeleport[] categories;
        /// <summary>
        /// Icons created by Initialize. Close clears these lists without destroying the icons,
        /// which are removed the next time Initialize clears the content parents.
        /// </summary>
        List<MoveBoothIcon> boothNodeList = new List<MoveBoothIcon>();
        List<MoveBoothIcon> categoryNodeList = new List<MoveBoothIcon>();
        GameObject resetButtonObj;
        InputField ifMessage;
        MoveBoothWindow moveboothwindow;

        /// <summary>
        /// Does nothing unless a window is set, which happens between Initialize and Close.
        /// </summary>
        void Update()
        {
            if (moveboothwindow == null)
                return;

            if (ifMessage == null)
                ifMessage = boothSearchText?.transform?.parent?.GetComponent<InputField>();

            if (ifMessage != null)
            {
                if (gameObject.activeSelf)
                {
                    // While the search field has focus, the "UserBoothMove" entry blocks movement
                    // controls so typing does not move the player. Focus loss removes it again.
                    if (ifMessage.isFocused)
                        MoveController.Instance.EnableControlStacker.Add("UserBoothMove");
                    else
                        MoveController.Instance.EnableControlStacker.Remove("UserBoothMove");
                }
            }
            // 文字列が入っていない時はリセットボタンを非表示に
            if (boothSearchText.text == "" && resetButtonObj.activeSelf)
                resetButton.gameObject.SetActive(false);

            // Needs resetButtonObj, which is assigned at the end of a full Initialize.
            if (boothSearchText.text != "" && !resetButtonObj.activeSelf)
                resetButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// ブースの一覧表示・ブースへのワープ管理クラスの初期化
        /// </summary>
        public void Initialize(MoveBoothWindow moveBoothWindow_)
        {
            // The window supplies the UI references through ref, overwriting any serialized
            // values.
            moveboothwindow = moveBoothWindow_;

            if (moveboothwindow != null)
            {
                moveboothwindow.LocalizeTexts();
                moveboothwindow.SetElement(ref moveBoothIcon, ref content, ref categoryContent, ref boothSearchText, ref searchButton, ref resetButton, ref notice, ref closeButton, ref searchObj, ref boothObj, ref categoryObj, ref resetButtonCategory);
            }

            // If a required part is missing, no callbacks or icons are set up.
            if (moveBoothIcon == null || content == null || categoryContent == null || boothSearchText == null || searchButton == null || notice == null)
                return;

            // 検索ボタンクリック設定
            searchButton.Callback = OnSearchClick;
            resetButton.Callback = OnResetClick;
            resetButtonCategory.Callback = OnResetClick;

            closeButton.Callback = () =>
            {
                Close();
            };

            List<string> categoryNameList = new List<string>();

            // 子オブジェクトを削除
            foreach (Transform t in content.transform)
                Destroy(t.gameObject);

            // 子オブジェクトを削除
            foreach (Transform t in categoryContent.transform)
                Destroy(t.gameObject);


            // Children destroyed above are removed at the end of the frame in Unity, so destroying
            // while iterating the transform is allowed. An icon whose prefab lacks a
            // MoveBoothIcon, text or button is destroyed and skipped.
            for (int i = 0; i < allBoothList.Count; i++)
            {
                // Prefabコピー
                var obj = Instantiate(moveBoothIcon, content.position, content.rotation, content);

                var iconObj = obj?.GetComponent<MoveBoothIcon>();

                var moveBoothIconTmp = iconObj;

                // ブースNameにブースの名前を設定
                var tmpBoothName = allBoothList[i].boothName_;
                // Declared inside the loop, so each click callback captures its own booth's name,
                // transform and range.
                var tmp = allBoothList[i].transform_;
                var randRange = allBoothList[i].positionRange_;

                if (moveBoothIconTmp == null || moveBoothIconTmp.boothText == null || moveBoothIconTmp.bottonCool == null)
                {
                    Destroy(obj);
                    continue;
                }

                moveBoothIconTmp.LocalizeTexts();
                moveBoothIconTmp.boothText.text = allBoothList[i].boothName_;

                // ブース検索ボタンクリック設定
                moveBoothIconTmp.bottonCool.Callback = () =>
                {
                    OnBoothNameClick(tmpBoothName, tmp, randRange);
                };
                boothNodeList.Add(moveBoothIconTmp);
            }

            // One category icon per product name from boothTeleport, shown with the unselected
            // look from sprInfo[1].
            foreach (string categoryName in boothTeleport.ProductList)
            {
                // Prefabコピー
                var obj = Instantiate((Resources.Load("Prefab/Menu/MoveBooth/CategoryIcon") as GameObject), categoryContent.position, categoryContent.rotation, categoryContent);

                var iconObj = obj?.GetComponent<MoveBoothIcon>();

                var categoryIcon = iconObj;

                // ブースNameにブースの名前を設定

                if (categoryIcon == null || categoryIcon.boothText == null || categoryIcon.bottonCool == null)
                    Destroy(obj);
                else
                {
                    categoryIcon.boothText.text = categoryName;

                    // ブース検索ボタンクリック設定
                    categoryIcon.bottonCool.Callback = () =>
                    {
                        OnCategoryButtonClick(categoryIcon);
                    };
                    categoryIcon.iconImage.sprite = categoryIcon.sprInfo[1].image;
                    categoryIcon.boothText.color = categoryIcon.sprInfo[1].textColor;
                    categoryIcon.button.animationTriggers.normalTrigger = "Normal";
                    categoryIcon.button.animator.Play("Normal");

                    categoryNameList.Add(categoryIcon.boothText.text);
                    categoryNodeList.Add(categoryIcon);
                }
            }

            // The no-result notice starts hidden when at least one booth exists.
            if (allBoothList.Count > 0)
                notice.SetActive(false);

            // The search box is moved to the top of the category panel when any category exists,
            // and otherwise to the top of the booth panel.
            if (categoryNameList.Count > 0)
            {
                categoryObj.SetActive(true);
                searchObj.transform.SetParent(categoryObj.transform);
                searchObj.transform.SetSiblingIndex(0);
            }
            else
            {
                categoryObj.SetActive(false);
                searchObj.transform.SetParent(boothObj.transform);
                searchObj.transform.SetSiblingIndex(0);
            }
            // Cached for Update's visibility check on the reset button.
            resetButtonObj = resetButton.gameObject;
        }

    /// <summary>
    /// ワールド入室時に呼ばれる。ブースの一覧表示・ブースへのワープ管理クラスの準備をする
    /// </summary>
    public void WorldJoinSetUp()
    {
        // 検索するブースを予め全てリストにまとめておく
        boothTeleport = (IW_BoothTeleport)FindObjectOfType(typeof(IW_BoothTeleport));

        // Every teleport component is scanned, so targets from several components in one scene are
        // merged into a single list. Null targets are dropped.
        var boothType = typeof(IW_BoothTeleport);
        booths = (IW_BoothTeleport[])FindObjectsOfType(boothType);

        allBoothList.Clear();
        boothNodeList.Clear();

        // これで2重でシーンにブースがついているの対応可能
        foreach (IW_BoothTeleport iw_bt in booths)
        {
            if (iw_bt != null)
            {
                for (int i = 0; i < iw_bt.targetList_.Count; i++)
                {
                    if (iw_bt.targetList_[i] != null)
                    {
                        allBoothList.Add(iw_bt.targetList_[i]);
                    }
                }
            }
        }

        // The HUD move-booth button is shown only if at least one target was found.
        if (allBoothList.Count > 0)
            MainMenu.Instance.Top.SetButtonActive(HUDTop.HUDTopType.MoveBooth, true);
        else
            MainMenu.Instance.Top.SetButtonActive(HUDTop.HUDTopType.MoveBooth, false);
    }

    /// <summary>
    /// Clears the field and reruns the search, so every booth becomes visible and the notice is
    /// hidden.
    /// </summary>
    public void SearchTextReset()
    {
        if (boothSearchText == null)
            return;

        InputField ifMessage = boothSearchText?.transform?.parent?.GetComponent<InputField>();

        if (ifMessage == null) return;

        ifMessage.text = "";
        OnSearchClick();
    }

    /// <summary>
    /// ブースのボタンがクリックされた時の処理。ブースへのワープ処理を行う。
    /// </summary>
    private void OnBoothNameClick(string boothname, Transform warppos, float randrange)
    {
        // An empty name or missing transform opens no popup.
        if (boothname == null || boothname == "" || warppos == null)
            return;

        // メニューへ誘導

        var popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", false, false);

        popup?.Initialize(
            ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"),
            ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_userboothmovemanager_1_1", boothname),
            new Common2ButtonPopup.Param(
                ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                () =>
                {
                    // With a nonzero range, x and z each shift by a random amount in [-range,
                    // range]: range 2 moves the point at most 2 units on each axis. Height is
                    // unchanged, and the target's rotation is used for facing.
                    var warpPos = warppos.position;

                    if (randrange != 0)
                    {
                        warpPos.x += UnityEngine.Random.Range(-randrange, randrange);
                        warpPos.z += UnityEngine.Random.Range(-randrange, randrange);
                    }

                    // ボタンがクリックされたブースの方向へワープする
                    MoveManager.Instance.SetWarpMove(warpPos, warppos.eulerAngles);
                    // The window closes after a warp or a cancel.
                    Close();
                }, true, "se_common_ok"),
            new Common2ButtonPopup.Param(
                ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
                () => { Close(); }, true, "se_common_cancel"),
            1000
        );
    }

    /// <summary>
    /// 検索ボタンがクリックされた時の処理。入力された文字列で検索を行う。
    /// </summary>
    void OnSearchClick()
    {
        // Any category selection is cleared first, because a text search always runs over all
        // booths.
        foreach (var categoryIcon in categoryNodeList)
        {
            categoryIcon.iconImage.sprite = categoryIcon.sprInfo[1].image;
            categoryIcon.boothText.color = categoryIcon.sprInfo[1].textColor;
            categoryIcon.button.animationTriggers.normalTrigger = "Normal";
            categoryIcon.button.animator.ResetTrigger("Highlighted");
            categoryIcon.button.animator.Play("Normal");
            // Turning interactable off and on again drops any selection left by the category
            // button's Select call.
            categoryIcon.button.interactable = false;
            categoryIcon.button.interactable = true;
        }

        // 入力文字列
        var signal = boothSearchText.text;

        var isExistsBooth = false;

        // Empty text shows all booths. Otherwise a booth matches by case-sensitive, ordinal
        // case-insensitive or culture-aware case-insensitive containment: "hall" finds "Main
        // Hall".
        var ci = CultureInfo.CurrentCulture.CompareInfo;

        for (var i = 0; i < boothNodeList.Count; i++)
        {
            // ブース名と入力された文字列を部分一致で比較
            var isStartBool = false;

            if (signal == "" || boothNodeList[i].boothText.text.Contains(signal) || boothNodeList[i].boothText.text.IndexOf(signal, System.StringComparison.OrdinalIgnoreCase) >= 0 || ci.IndexOf(boothNodeList[i].boothText.text, signal, CompareOptions.IgnoreCase) >= 0)
            {
                isStartBool = true;
                isExistsBooth = true;
            }
            // 入力文字列が無ければすべてのブース名表示する
            // 部分一致ならブース名表示する
            // 部分一致でないならブース名非表示
            boothNodeList[i].gameObject.SetActive(isStartBool);
        }

        // 該当するブースがなければ検索結果無しオブジェクトを表示する
        if (isExistsBooth == false)
            notice.SetActive(true);
        else
            notice.SetActive(false);
    }

    /// <summary>
    /// Makes every booth visible, empties the search field, hides the notice and returns all
    /// category icons to the unselected look.
    /// </summary>
    void OnResetClick()
    {
        // ブースを全て表示する
        for (var i = 0; i < boothNodeList.Count; i++)
            boothNodeList[i].gameObject.SetActive(true);

        // インプットフィールドを空にする
        boothSearchText.transform.parent.GetComponent<InputField>().text = "";

        notice.SetActive(false);

        foreach (var categoryIcon in categoryNodeList)
        {
            categoryIcon.iconImage.sprite = categoryIcon.sprInfo[1].image;
            categoryIcon.boothText.color = categoryIcon.sprInfo[1].textColor;
            categoryIcon.button.animationTriggers.normalTrigger = "Normal";
            categoryIcon.button.animator.ResetTrigger("Highlighted");
            categoryIcon.button.animator.Play("Normal");
        }
    }

    /// <summary>
    /// Shows only the booths in the chosen product category. The search text is ignored.
    /// </summary>
    void OnCategoryButtonClick(MoveBoothIcon moveBoothIcon)
    {
        notice.SetActive(false);

        // カテゴリ検索
        List<IW_BoothTeleport.TargetData> categoryBooth = boothTeleport.SearchBoothListByProduct(moveBoothIcon.boothText.text);

        foreach (var categoryIcon in categoryNodeList)
        {
            categoryIcon.iconImage.sprite = categoryIcon.sprInfo[1].image;
            categoryIcon.boothText.color = categoryIcon.sprInfo[1].textColor;
            categoryIcon.button.animationTriggers.normalTrigger = "Normal";
            categoryIcon.button.animator.ResetTrigger("Highlighted");
            categoryIcon.button.animator.Play("Normal");
        }

        // The chosen icon switches to the selected look from sprInfo[0]. Its normal trigger is
        // emptied so the animator stays on Highlighted rather than returning to Normal.
        moveBoothIcon.iconImage.sprite = moveBoothIcon.sprInfo[0].image;
        moveBoothIcon.boothText.color = moveBoothIcon.sprInfo[0].textColor;
        moveBoothIcon.button.animationTriggers.normalTrigger = "";
        moveBoothIcon.button.animator.ResetTrigger("Normal");
        moveBoothIcon.button.animator.Play("Highlighted");
        moveBoothIcon.button.Select();

        // ブース名一致確認
        for (var i = 0; i < boothNodeList.Count; i++)
        {
            bool isStartBool = false;

            var nodeText = boothNodeList[i].boothText.text;

            foreach (var targetD in categoryBooth)
            {
                // A booth icon stays visible if any category target's name contains the icon's
                // text. For example, an icon "Hall" is kept for a target named "Hall A".
                if (targetD.boothName_.Contains(nodeText))
                {
                    isStartBool = true;
                    break;
                }
            }

            // カテゴリ検索で引っ掛からなかったものを非表示
            boothNodeList[i].gameObject.SetActive(isStartBool);
        }
    }

    /// <summary>
    /// Releases the window, so Update stops and a new Initialize is needed to open it again.
    /// </summary>
    private void Close()
    {
        categoryNodeList.Clear();
        boothNodeList.Clear();
        if (moveboothwindow != null)
            moveboothwindow.Close(null);
        moveboothwindow = null;
    }
}
}
