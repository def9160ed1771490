/*
 * Fills a reusable grid-scroll cell with either one event area or, when the bound data carries
 * folder entries, a folder of areas. UpdateData binds the data through the base class and then
 * calls SetInfo. SetInfo switches between the folder and room widgets, sets the icons and join
 * count, and requests a world thumbnail from ThumbnailManager. The thumbnail code last requested
 * is kept, so a rebind to the same area skips a new request and a rebind to a different one drops
 * the old reference first. OnDestroy drops the last reference. Once a non-folder, non-parallel
 * area is bound, Update keeps the join count in step with the live values every frame.
 */
using System;
using UnityEngine;
using Delta.Network.Thumbnail;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Ui.Common;
using Delta.Network;
using Delta.Network.Container;
using UnityEngine.UI;
using NORMEREL.ReuseScroll;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// エリアノード
    /// </summary>
    public class NodeArea : GridScrollCell<NodeAreaGridScrollData>
    {
        #region inspector
        /// <summary> サムネイル画像 </summary>
        [SerializeField]
        private Image thumbnailImage;

        [SerializeField]
        private Text roomName;

        [SerializeField]
        private Text joinNum;

        [SerializeField]
        private GameObject passwordIcon;

        [SerializeField]
        private GameObject ticketIcon;

        [SerializeField]
        private GameObject official;

        [SerializeField]
        private GameObject folderIcon;

        [SerializeField]
        private GameObject roomNameObj;

        [SerializeField]
        private GameObject folderNameObj;

        [SerializeField]
        private GameObject folderOffical;

        [SerializeField]
        private Text areaNum;

        [SerializeField]
        private Text folderName;

        [SerializeField]
        private Text iconCapacityText;

        [SerializeField]
        private Text iconAreaNumText;
        
        // テキストラベル
        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_NODEAREA))]
        private Text[] localizeTexts;
        #endregion inspector

        /// <summary>
        /// Thumbnail code last passed to StartRequest for this cell; null or empty means no
        /// reference is held. SetInfo compares it on each rebind and OnDestroy releases it.
        /// </summary>
        private string thumbnailBinaryCode = null;
        /// <summary>
        /// Set only at the end of the room branch of SetInfo and never cleared, so Update also
        /// checks isFolder_ to skip cells later rebound to a folder.
        /// </summary>
        private bool configured_;
        /// <summary>
        /// Recomputed on every SetInfo call from the bound data's folder list.
        /// </summary>
        private bool isFolder_ = false;

        /// <summary> 翻訳済みテキストの登録フラグ。 </summary>
        private bool configuredUITexts_;

        /// <summary>
        /// Fills the localized labels before the first bind; the later call from SetInfo becomes a
        /// no-op through configuredUITexts_.
        /// </summary>
        private void Awake()
        {
            this.SetUITexts();
        }

        private void Update()
        {
            // Parallel areas and folders hide or omit the join count, so only a bound,
            // non-parallel room is refreshed here.
            if (configured_ && data != null && data.eventAreaInfo != null && data.eventAreaInfo.isParallel == false && isFolder_ == false)
            {
                if (joinNum != null)
                {
                    // 参加人数の取り扱いはリアルタイムに行う
                    var joinInfo = string.Format("{0}/{1}", data.eventAreaInfo.joinRealNum, data.eventAreaInfo.joinMax);
                    // Assigns only when the formatted value changed, e.g. joinRealNum going from 3
                    // to 4 with joinMax 10 turns "3/10" into "4/10".
                    if(joinNum.text != joinInfo)
                        joinNum.text = joinInfo;
                }
            }
        }


        /// <summary>
        /// 各テキストへ値を登録する。
        /// </summary>
        private void SetUITexts()
        {
            // Runs at most once per cell, whichever of Awake or SetInfo reaches it first.
            if (this.configuredUITexts_ == true)
                return;

            // The labels in localizeTexts are matched by position to the TEXT_UI_NODEAREA enum
            // names.
            Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, this.localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_NODEAREA)));
            
            this.iconCapacityText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_NodeArea_1");
            this.iconAreaNumText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_NodeArea_1");

            this.configuredUITexts_ = true;
        }

        public void SetInfo()
        {
            this.SetUITexts();

            isFolder_ = false;
            // A null or empty folder list is treated as a single room, not a folder.
            if (null != data.folderDatas && 0 < data.folderDatas.Count)
            {
                isFolder_ = true;
            }

            folderIcon.SetActive(isFolder_);
            folderNameObj.SetActive(isFolder_);
            roomNameObj.SetActive(!isFolder_);

            if (isFolder_)
            {
                // Returning here also skips the official icon and the thumbnail request below.
                if (null == folderName || null == data.eventAreaInfo)
                {
                    return;
                }
                folderName.text = data.eventAreaInfo.name;
                // Shows the number of folder entries, e.g. 5 entries gives "5件".
                areaNum.text = string.Format("{0}件", data.folderDatas.Count);
                passwordIcon.SetActive(false);
                ticketIcon.SetActive(false);
                official.SetActive(false);
            }
            else
            {
                if (null == roomName || null == data.eventAreaInfo)
                {
                    return;
                }
                // The visible label goes through EventAreaInfo.GetAreaName, while the GameObject
                // keeps the raw area name.
                this.roomName.text = EventAreaInfo.GetAreaName(data.eventAreaInfo.name);
                gameObject.name = data.eventAreaInfo.name;
                // For parallel areas the whole join-count container, the parent of joinNum, is
                // hidden rather than just the text.
                if (data.eventAreaInfo.isParallel)
                {
                    joinNum.transform.parent.gameObject.SetActive(false);
                }
                else
                {
                    joinNum.transform.parent.gameObject.SetActive(true);
                    joinNum.text = string.Format("{0}/{1}", data.eventAreaInfo.joinRealNum, data.eventAreaInfo.joinMax);
                }
                // The password icon appears only for areas that need one and are not parallel.
                if (data.eventAreaInfo.needPassword && !data.eventAreaInfo.isParallel)
                {
                    // パスコードアイコンを表示する
                    passwordIcon.SetActive(true);
                }
                else
                {
                    passwordIcon.SetActive(false);
                }
                ticketIcon.SetActive(false);
                if (null != official)
                {
                    // 公式アイコンを表示する
                    official.SetActive(data?.eventAreaInfo?.isOfficialWorld ?? false);
                }

                configured_ = true;
            }
            //フォルダ用公式アイコン
            if (null != folderOffical)
            {
                // 公式アイコンを表示する
                folderOffical.SetActive(data?.eventAreaInfo?.isOfficialWorld ?? false);
            }

            // サムネイル画像
            if (thumbnailImage == null)
            {
                // Falls back to an Image on the cell's own GameObject when none was assigned.
                thumbnailImage = GetComponent<Image>();
            }
            var requestThumbnail = true;
            // An empty stored code means nothing was requested yet, so a new request is always
            // made.
            if (!string.IsNullOrEmpty(thumbnailBinaryCode))
            {
                // A different code means this cell was reused for another area, so the old
                // reference is released before the new request.
                if (thumbnailBinaryCode != data.eventAreaInfo.thumbnailBinaryCode)
                {
                    // すでにリクエストしているサムネイルと違うので削除する
                    ThumbnailManager.Instance.RemoveReference(thumbnailBinaryCode, thumbnailImage);
                }
                else
                {
                    // すでにリクエストしているサムネイルと同じなので何もしない
                    requestThumbnail = false;
                }
            }
            if (requestThumbnail)
            {
                // The code is stored before the request, so it is released later even if the
                // request reports failure.
                thumbnailBinaryCode = data.eventAreaInfo.thumbnailBinaryCode;
                // サムネイル画像のダウンロード (事前にダウンロードしていれば、利用されます）
                var request = ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.World, thumbnailBinaryCode, thumbnailImage, "world");
                // A failed request is only logged; the cell keeps its other contents.
                if (!request)
                {
                    Debug.LogWarningFormat("[NodeRoom] thumbnail<{0}> request = {1}", thumbnailBinaryCode, request);
                }
            }
        }


        /// <summary>
        /// Forwards the cell's index and its data to the selection delegate carried in the bound
        /// data, when one is set.
        /// </summary>
        public void OnSelectCell()
        {
            if (mData.mSelectCellDlg != null)
            {
                mData.mSelectCellDlg(mIndex, mData);
            }
        }


        /// <summary>
        /// The base call stores the index and data first, because SetInfo reads them.
        /// </summary>
        public override void UpdateData(int _index, NodeAreaGridScrollData _data)
        {
            base.UpdateData(_index, _data);
            this.SetInfo();
        }

        /// <summary>
        /// Releases the last thumbnail reference so the manager no longer targets this cell's
        /// Image.
        /// </summary>
        private void OnDestroy()
        {
            if (!string.IsNullOrEmpty(thumbnailBinaryCode))
            {
                // サムネイル画像の破棄
                ThumbnailManager.Instance.RemoveReference(thumbnailBinaryCode, thumbnailImage);
            }
        }
    }
}
