/*
 * Keeps the stack of open popups for the scene. OpenPopup loads a prefab from Resources,
 * instantiates it under this object, tags it with its file name and flags, appends it to pages and
 * opens it, so the last entry is the front popup. A single mask image is kept directly behind the
 * front visible popup by UpdateMask, which runs after every change to pages, visibility or mask
 * settings. BeginAnimation, EndAnimation and Remove are internal hooks that keep animationCount
 * and pages current. On 3D UI devices the whole object is moved in front of the head and then
 * follows it each frame in LateUpdate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Delta.Core.Utility;
using Delta.Device;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// ポップアップの管理
    /// Opens popup prefabs from Resources as children of this object and keeps them in opening
    /// order; the last one is in front. A path that gives no prefab is logged and opens nothing
    /// (OpenPopup returns null).
    /// </summary>
    public class PopupManager : SingletonMonoBehaviour<PopupManager>
    {
        /// <summary>最前面のポップアップの後ろに置く入力ブロック用のマスク</summary>
        [SerializeField]
        private Image mask = null;

        /// <summary>開いている順のポップアップ</summary>
        private readonly List<PopupBase> pages = new List<PopupBase>();

        /// <summary>開閉アニメーション中の数</summary>
        private int animationCount;

        /// <summary>マスクを表示するか(HidePopupMask / SetPopupMask)</summary>
        private bool isMaskEnabled = true;

        /// <summary>
        /// Cached by SetPopupMenueFront; until that runs it is null and LateUpdate does nothing.
        /// </summary>
        private HeadFrontMove headFront;

        /// <summary>マスクの色(isBlackMask のポップアップが最前面でないとき)</summary>
        private Color maskColor;

        /// <summary>メニューボタンでポップアップを閉じられるか</summary>
        public bool CanOpenAndCloseMenu { get; set; } = true;

        protected override void Awake()
        {
            base.Awake();
            // The mask's inspector color is kept as the normal color. SetMaskAlpha changes only
            // its alpha, and UpdateMask swaps in black only while the front popup asks for it.
            maskColor = mask ? mask.color : Color.clear;
        }

        /// <summary>開閉アニメーション中のポップアップがあるか</summary>
        public bool PopupAnimation { get { return animationCount > 0; } }

        /// <summary>
        /// 初期化。開いているポップアップを破棄してマスクを戻す
        /// </summary>
        public void Initialize()
        {
            // Clear destroys every popup, including ones opened with isIndependence; then the mask
            // and menu flags go back to their defaults.
            Clear();
            isMaskEnabled = true;
            CanOpenAndCloseMenu = true;
            UpdateMask();
        }

        /// <summary>
        /// ポップアップを開く
        /// </summary>
        /// <param name="prefabPath">Resources からのプレハブのパス</param>
        /// <param name="isWorldView">3D の UI で頭の正面に出すか</param>
        /// <param name="isAnimation">開閉のアニメーションを再生するか</param>
        /// <param name="block">最前面の間、メニューボタンで閉じられないようにするか</param>
        /// <param name="isBlackMask">後ろのマスクを不透明な黒にするか</param>
        /// <param name="isIndependence">CloseAllPopup で閉じずに残すか</param>
        public PopupBase OpenPopup(string prefabPath, bool isWorldView = true, bool isAnimation = true, bool block = false, bool isBlackMask = false, bool isIndependence = false)
        {
            // Resources.Load gives null for a missing path or for an asset that is not a
            // GameObject, and both cases stop here before anything is created.
            GameObject prefab = Resources.Load(prefabPath) as GameObject;
            if (prefab == null)
            {
                Debug.LogWarningFormat("PopupManager: no popup prefab at {0}", prefabPath);
                return null;
            }

            GameObject obj = Instantiate(prefab, transform);
            // Searches inactive children too, so the PopupBase may sit on a disabled child. The
            // instance is destroyed when none is found, so nothing is left under this object.
            PopupBase popup = obj.GetComponentInChildren<PopupBase>(true);
            if (popup == null)
            {
                Debug.LogWarningFormat("PopupManager: the prefab at {0} has no popup", prefabPath);
                Destroy(obj);
                return null;
            }

            // GetPage looks popups up by this key; for example, "Prefab/Menu/_Main/PopupCommon_ok"
            // gives "PopupCommon_ok". Two popups from one prefab share a key, and GetPage returns
            // the newer one.
            popup.keyName = Path.GetFileNameWithoutExtension(prefabPath);
            popup.IsBlock = block;
            popup.IsBlackMask = isBlackMask;
            popup.IsIndependence = isIndependence;
            // The popup is already in pages, and counted as the front, before Open runs.
            pages.Add(popup);
            UpdateMask();
            if (isWorldView && Is3DUi())
            {
                SetPopupMenueFront();
            }
            popup.Open(obj, isAnimation);
            return popup;
        }

        /// <summary>
        /// ポップアップを開き、T として返す(T でなければ null)
        /// </summary>
        public T OpenPopup<T>(string prefabPath, bool isWorldView = true, bool isAnimation = true, bool block = false, bool isBlackMask = false, bool isIndependence = false) where T : PopupBase
        {
            // A popup of another type still opens and stays in pages; only the returned reference
            // is null.
            return OpenPopup(prefabPath, isWorldView, isAnimation, block, isBlackMask, isIndependence) as T;
        }

        /// <summary>
        /// ポップアップを開き、T として返す。TParam1 / TParam2 は T のボタンの設定の型で、開き方には関わらない
        /// </summary>
        public T OpenPopup<T, TParam1, TParam2>(string prefabPath, bool isWorldView = true, bool isAnimation = true) where T : PopupBase
        {
            return OpenPopup<T>(prefabPath, isWorldView, isAnimation);
        }

        /// <summary>
        /// 最前面のポップアップ(無ければ null)
        /// </summary>
        public PopupBase GetPopup()
        {
            // The front popup is the last entry, whether or not it is hidden.
            return pages.Count > 0 ? pages[pages.Count - 1] : null;
        }

        /// <summary>
        /// T のポップアップのうち最前面のもの(無ければ null)
        /// </summary>
        public T GetPopup<T>() where T : PopupBase
        {
            // Walks from the front, so with two PopupCommonOk open the newer one is returned.
            for (int i = pages.Count - 1; i >= 0; i--)
            {
                T page = pages[i] as T;
                if (page != null)
                {
                    return page;
                }
            }
            return null;
        }

        /// <summary>
        /// 現在の(最前面の)画面
        /// </summary>
        public PageBase GetCurrent()
        {
            return GetPopup();
        }

        /// <summary>
        /// キーの画面を T として取得する(無ければ null)
        /// </summary>
        public T GetPage<T>(string key) where T : PageBase
        {
            for (int i = pages.Count - 1; i >= 0; i--)
            {
                if (pages[i].keyName == key)
                {
                    // A popup whose key matches but whose type is not T gives null, without
                    // looking further back.
                    return pages[i] as T;
                }
            }
            return null;
        }

        /// <summary>
        /// 開いている画面があるか
        /// </summary>
        public bool IsExistsPage()
        {
            return pages.Count > 0;
        }

        /// <summary>
        /// すべてのポップアップ(isIndependence で開いたものを除く)を閉じ、すべて閉じ終わったら onClosed を呼ぶ
        /// </summary>
        public void CloseAllPopup(Action onClosed = null)
        {
            // Independent popups are left open and are not counted.
            var closing = pages.FindAll(page => !page.IsIndependence);
            if (closing.Count == 0)
            {
                onClosed?.Invoke();
                return;
            }

            int remaining = closing.Count;
            // Closes from the front backwards, with a shared counter that starts at the number
            // being closed. For example, with three popups, onClosed runs when the third callback
            // brings the counter from 1 to 0. With nothing to close, onClosed runs at once.
            for (int i = closing.Count - 1; i >= 0; i--)
            {
                closing[i].Close(() =>
                {
                    remaining--;
                    if (remaining == 0)
                    {
                        onClosed?.Invoke();
                    }
                });
            }
        }

        /// <summary>
        /// すべてのポップアップをアニメーションなしで即座に破棄する
        /// </summary>
        public void Clear()
        {
            // pages is emptied before any DestroyNow and the loop walks a copy, so a call back
            // into Remove finds nothing to remove and cannot change the list being walked.
            var destroying = new List<PopupBase>(pages);
            pages.Clear();
            // The count is reset with the popups gone, so PopupAnimation does not stay true for
            // animations that will not end. Because EndAnimation stops at zero, a later call
            // cannot make it negative.
            animationCount = 0;
            foreach (PopupBase page in destroying)
            {
                if (page != null)
                {
                    page.DestroyNow();
                }
            }
            UpdateMask();
        }

        /// <summary>
        /// メニューボタンを押したときの挙動。閉じられるなら最前面のポップアップ(block で開いたものを除く)を閉じ、
        /// 閉じられないときは正面に移動する
        /// </summary>
        public void MenuButton()
        {
            // With menu closing turned off, the button only brings the popups in front of the
            // head.
            if (!CanOpenAndCloseMenu)
            {
                SetPopupMenueFront();
                return;
            }

            PopupBase front = pages.Count > 0 ? pages[pages.Count - 1] : null;
            // A front popup opened with block stays open, and popups behind it are not reached.
            if (front != null && !front.IsBlock)
            {
                front.Close();
            }
        }

        /// <summary>
        /// 開いているポップアップを隠す
        /// </summary>
        public void HidePopupChild()
        {
            foreach (PopupBase page in pages)
            {
                // Hiding only deactivates root objects while pages keeps them, so UpdateMask finds
                // no visible popup and hides the mask.
                page.RootObject.SetActive(false);
            }
            UpdateMask();
        }

        /// <summary>
        /// 隠したポップアップを表示する
        /// </summary>
        public void ShowPopupChild()
        {
            foreach (PopupBase page in pages)
            {
                page.RootObject.SetActive(true);
            }
            UpdateMask();
        }

        /// <summary>
        /// マスクを隠す
        /// </summary>
        public void HidePopupMask()
        {
            // The flag outlasts popups opening and closing: the mask stays hidden until
            // SetPopupMask or Initialize turns it back on.
            isMaskEnabled = false;
            UpdateMask();
        }

        /// <summary>
        /// マスクを(ポップアップがあれば)表示する
        /// </summary>
        public void SetPopupMask()
        {
            isMaskEnabled = true;
            UpdateMask();
        }

        /// <summary>
        /// マスクの不透明度を設定する
        /// </summary>
        public void SetMaskAlpha(float alpha)
        {
            // Only the alpha of the stored color changes; a black mask ignores it while its popup
            // is in front.
            maskColor.a = alpha;
            UpdateMask();
        }

        /// <summary>
        /// 入力を受けるとonCancelを呼ぶ全面の透明なボタンを parent の一番後ろに作る
        /// </summary>
        public GameObject CreateCancelScreen(Transform parent, Action onCancel)
        {
            var screen = new GameObject("CancelScreen", typeof(RectTransform));
            var rect = screen.GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            // As the first sibling it sits behind the parent's other children, so it catches only
            // input that misses them.
            rect.SetAsFirstSibling();
            // Anchors at the corners with zero offsets stretch it over the whole parent.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            var image = screen.AddComponent<Image>();
            // The Button needs a graphic for raycasts to hit, so a fully transparent Image is used
            // and the screen stays invisible.
            image.color = new Color(0f, 0f, 0f, 0f);
            var button = screen.AddComponent<Button>();
            button.onClick.AddListener(() => onCancel?.Invoke());
            return screen;
        }

        /// <summary>
        /// ワールドスペースのポップアップのスケール(基本 0.001)に scale を掛ける
        /// </summary>
        public void SetWorldSpaceMenuScale(float scale)
        {
            RectTransform rect = GetComponent<RectTransform>();
            if (rect)
            {
                // The base value is fixed rather than multiplied into the current scale, so calls
                // do not compound: scale 2 gives 0.002 every time.
                rect.localScale = new Vector3(0.001f, 0.001f, 0.001f) * scale;
            }
        }

        /// <summary>
        /// ポップアップを頭の正面に移動する
        /// </summary>
        public void SetPopupMenueFront()
        {
            // Looked up on every call and stored for LateUpdate.
            headFront = GetComponent<HeadFrontMove>();

            // Nothing moves without a HeadFrontMove on this object and a head object.
            if (headFront && MoveManager.Instance.HeadObj)
            {
                headFront.SetMoveFront(MoveManager.Instance.HeadObj, 1.2f, MoveManager.Instance.HeadObj.position.y);
            }
        }

        /// <summary>
        /// 3D の UI の間は頭に付いて動く
        /// </summary>
        private void LateUpdate()
        {
            if (headFront && Is3DUi())
            {
                headFront.UpdatePosition();
            }
        }

        /// <summary>
        /// PopupAnimation stays true while any BeginAnimation is unmatched by an EndAnimation.
        /// </summary>
        internal void BeginAnimation()
        {
            animationCount++;
        }

        internal void EndAnimation()
        {
            if (animationCount > 0)
            {
                animationCount--;
            }
        }

        /// <summary>
        /// 閉じたポップアップを一覧から外す
        /// </summary>
        internal void Remove(PopupBase popup)
        {
            // Removing a popup that is not listed changes nothing but still refreshes the mask.
            pages.Remove(popup);
            UpdateMask();
        }

        /// <summary>
        /// マスクを最前面の表示中のポップアップのすぐ後ろに置く。無ければ隠す
        /// </summary>
        private void UpdateMask()
        {
            if (!mask)
            {
                return;
            }

            PopupBase front = null;
            // Searches from the front for the newest popup whose root is active, skipping null
            // entries and hidden popups, so a hidden front popup passes the mask to the one behind
            // it.
            for (int i = pages.Count - 1; i >= 0; i--)
            {
                if (pages[i] != null && pages[i].RootObject.activeSelf)
                {
                    front = pages[i];
                    break;
                }
            }

            bool show = isMaskEnabled && front != null;
            mask.gameObject.SetActive(show);
            // Opaque black replaces maskColor only while this front popup has IsBlackMask;
            // maskColor returns once that popup leaves the front.
            mask.color = show && front.IsBlackMask ? Color.black : maskColor;
            // Reordering happens only when the popup and the mask share a parent, since sibling
            // order means nothing across parents.
            if (show && front.RootObject.transform.parent == mask.transform.parent)
            {
                // The front popup is the last visible one, so putting the mask and then the popup
                // last leaves the mask right behind it.
                mask.transform.SetAsLastSibling();
                front.RootObject.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// UI を 3D(ワールドスペース)で出す端末か
        /// </summary>
        private static bool Is3DUi()
        {
            // Device values ordered before Pc count as 3D, as does the ui3D flag on any device.
            return (DeviceTypeManager.Device)DeviceTypeManager.Instance.device < DeviceTypeManager.Device.Pc || DeviceTypeManager.Instance.ui3D;
        }
    }
}
