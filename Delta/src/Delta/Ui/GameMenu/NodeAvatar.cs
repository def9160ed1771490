/*
 * Fills a reusable grid-scroll cell with one avatar choice and marks it selected when it matches
 * the avatar the user currently has. SetInfo, called from UpdateData, branches on the avatar type.
 * Preset, VRM and area avatars go through ThumbnailManager, with a loading overlay until the
 * thumbnail is cached. VRoid and Vrc avatars download an image directly in a coroutine, and the
 * custom and invisible entries use a bundled default sprite. A matching cell shows its marker,
 * enables the popup's OK button and calls the selection delegate. OnSelectCell handles taps,
 * sending VRoid favorites through a terms popup and unavailable avatars to a warning.
 */
using NORMEREL.ReuseScroll;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Collections;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Thumbnail;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// Receives its index and NodeAvatarGridScrollData from the reuse-scroll base class; data and
	/// mData are read from there.
	/// </summary>
	public class NodeAvatar : GridScrollCell<NodeAvatarGridScrollData>
	{
        [SerializeField]
        Text avatarName = null;

        [SerializeField]
        Image thumbnailImage = null;

        /// <summary> 現在選択中マーカー </summary>
        [SerializeField]
        public GameObject nowSelect;        

        [SerializeField]
        GameObject official = null;

        /// <summary>
        /// Code compared on rebind to decide whether to request the thumbnail again.
        /// ReleaseThumbnail passes it to RemoveReference and clears it.
        /// </summary>
        private string thumbnailBinaryCode = null;

        /// <summary> アバターがロード中であることを表示するObject </summary>
        GameObject avatarNowloading_ = null;

        /// <summary> VRoidサムネイル取得中のコルーチン </summary>
        private Coroutine getImageCoroutine_ = null;

        /// <summary>
        /// Rebuilds the whole cell for the current data, since the cell may still show a different
        /// avatar from an earlier bind.
        /// </summary>
        public void SetInfo()
        {
            // The marker is cleared first; each branch below shows it again only when this entry
            // matches the user's current avatar.
            nowSelect.SetActive(false);
            // A VRoid or Vrc image still loading for the previous avatar is stopped, so it cannot
            // land on this one, and its loading overlay is hidden.
            if (getImageCoroutine_ != null)
            {
                StopCoroutine(getImageCoroutine_);
                getImageCoroutine_ = null;
                avatarNowloading_.SetActive(false);
            }
            switch (data.avatarType)
            {
                case PopupAvatarListView.AvatarType.Preset:
                case PopupAvatarListView.AvatarType.VRM:
                case PopupAvatarListView.AvatarType.Area:
                    // Returning here skips the thumbnail, the selection check and the official
                    // icon update.
                    if (null == avatarName || null == data.avatarInfo)
                    {
                        return;
                    }
                    if (avatarName)
                    {
                        avatarName.text = data.avatarInfo.binaryName;
                    }
                    this.gameObject.name = data.avatarInfo.binaryName;
                    // Calls Initialize on the cell's UiColliderBase when one is attached,
                    // otherwise only logs.
                    if (this && GetComponent<UiColliderBase>())
                    {
                        this.GetComponent<UiColliderBase>()?.Initialize();
                    }
                    else
                    {
                        Debug.Log("壊れたデータ　ChangeAvatar");
                    }

                    // サムネイル画像
                    var reloadThumbnail = true;
                    if (!string.IsNullOrEmpty(thumbnailBinaryCode))
                    {
                        // A different code means the cell was reused for another avatar, so the
                        // old manager reference is dropped before requesting the new one.
                        if (thumbnailBinaryCode != data.avatarInfo.binaryCode)
                        {
                            // すでにリクエストしているサムネイルと違うので削除する
                            ThumbnailManager.Instance.RemoveReference(thumbnailBinaryCode, thumbnailImage);
                        }
                        else
                        {
                            // すでにリクエストしているサムネイルと同じなので何もしない
                            reloadThumbnail = false;
                        }
                    }

                    if (reloadThumbnail)
                    {
                        thumbnailBinaryCode = data.avatarInfo.binaryCode;

                        // サムネのキャッシュがあるか
                        if (ThumbnailManager.Instance.IsExistThumbnailList(thumbnailBinaryCode) == false)
                        {
                            // 初回ダウンロード
                            if (avatarNowloading_ != null)
                            {
                                // Any earlier overlay is destroyed so that only one is ever
                                // attached to the cell.
                                Destroy(avatarNowloading_);
                            }
                            avatarNowloading_ = Instantiate(Resources.Load("Prefab/Utility/Loading/AvatarNowloading") as GameObject, gameObject.transform);
                            StartCoroutine(WaitDownloadThumbail());
                        }

                        // サムネイル画像のダウンロード (事前にダウンロードしていれば、利用されます）
                        ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.Avatar, thumbnailBinaryCode, thumbnailImage, "plain");
                    }
                    // Counts as selected only when the user has neither a VRoid nor a created Vrc
                    // avatar and the original avatar's code equals this entry's. For example,
                    // original code "a1" selects the entry whose binaryCode is "a1".
                    if (UserInfoManager.Instance.AvatarInfo.VroidAvatarInfo == null && UserInfoManager.Instance.AvatarInfo.CreatedVrcAvatarInfo == null)
                    {
                        var originalBinaryCode = UserInfoManager.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo?.binaryCode;
                        if (!string.IsNullOrEmpty(originalBinaryCode) && originalBinaryCode == data.avatarInfo.binaryCode)
                        {
                            nowSelect.SetActive(true);
                            PopupManager.Instance.GetPopup<PopupAvatarListView>()?.EnableOkButton();
                            // Even when selected, the delegate is called only for available
                            // entries.
                            if (mData.mSelectCellDlg != null && mData.available)
                            {
                                mData.mSelectCellDlg(mIndex, mData);
                            }
                        }
                    }
                    break;

                case PopupAvatarListView.AvatarType.VRoid:
                case PopupAvatarListView.AvatarType.VRoidFavorite:
                case PopupAvatarListView.AvatarType.VRoidPreset:
                    // The VRoid types are matched by characterId instead of binaryCode and load
                    // their picture from binaryPath.
                    avatarName.text = data.avatarInfo.binaryName;
                    gameObject.name = data.avatarInfo.binaryName;
                    
                    // This image does not come from ThumbnailManager, so any reference from an
                    // earlier bind is dropped.
                    ReleaseThumbnail();
                    // The handle is kept so the next SetInfo can stop this download before it
                    // overwrites another avatar's image.
                    getImageCoroutine_ = StartCoroutine(GetImage(data.avatarInfo.binaryPath));
                    // Selected when a VRoid avatar is set, no created Vrc avatar exists, and the
                    // character ids are equal.
                    if (UserInfoManager.Instance.AvatarInfo.VroidAvatarInfo != null && UserInfoManager.Instance.AvatarInfo.CreatedVrcAvatarInfo == null &&
                        UserInfoManager.Instance.AvatarInfo.VroidAvatarInfo.characterId == data.avatarInfo.characterId)
                    {
                        nowSelect.SetActive(true);
                        PopupManager.Instance.GetPopup<PopupAvatarListView>()?.EnableOkButton();
                        if (mData.mSelectCellDlg != null && mData.available)
                        {
                            mData.mSelectCellDlg(mIndex, mData);
                        }
                    }
                    break;

                case PopupAvatarListView.AvatarType.Vrc:
                    avatarName.text = data.avatarInfo.binaryName;
                    // Unlike the VRoid branch, the GameObject is named by binaryCode here.
                    gameObject.name = data.avatarInfo.binaryCode;

                    ReleaseThumbnail();
                    // The picture path comes from VrcAvatarCreateMenu rather than from the entry's
                    // data.
                    getImageCoroutine_ = StartCoroutine(GetImage(VrcAvatarCreateMenu.Instance.vrcAvatarThumbnailImagePath));
                    // Any created Vrc avatar marks this entry as selected.
                    if (UserInfoManager.Instance.AvatarInfo.CreatedVrcAvatarInfo != null)
                    {
                        nowSelect.SetActive(true);
                        PopupManager.Instance.GetPopup<PopupAvatarListView>()?.EnableOkButton();
                        if (mData.mSelectCellDlg != null && mData.available)
                        {
                            mData.mSelectCellDlg(mIndex, mData);
                        }
                    }
                    break;

                case PopupAvatarListView.AvatarType.DefaultAvatarCustom:
                    // Uses a fixed label instead of the entry's name.
                    avatarName.text = "カスタムアバター";
                    gameObject.name = "カスタムアバター";
                    ReleaseThumbnail();
                    // The code is stored without a manager request, so a later ReleaseThumbnail
                    // still passes it to RemoveReference.
                    thumbnailBinaryCode = data.avatarInfo.binaryCode;
                    thumbnailImage.sprite = Resources.Load<Sprite>("Avatar_Thumbnail/DefaultAvatarThumbnail");
                    // Selected when the user has no original avatar info at all.
                    if (UserInfoManager.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo == null)
                    {
                        nowSelect.SetActive(true);
                        PopupManager.Instance.GetPopup<PopupAvatarListView>()?.EnableOkButton();
                        if (mData.mSelectCellDlg != null && mData.available)
                        {
                            mData.mSelectCellDlg(mIndex, mData);
                        }
                    }
                    break;
                case PopupAvatarListView.AvatarType.InvisibleAvatar:
                    avatarName.text = data.avatarInfo.binaryName;
                    gameObject.name = data.avatarInfo.binaryCode;
                    ReleaseThumbnail();
                    thumbnailImage.sprite = Resources.Load<Sprite>("Avatar_Thumbnail/DefaultAvatarThumbnail");
                    // Same selection rule as the preset branch: no VRoid or created Vrc avatar,
                    // and matching original binaryCode.
                    if (UserInfoManager.Instance.AvatarInfo.VroidAvatarInfo == null && UserInfoManager.Instance.AvatarInfo.CreatedVrcAvatarInfo == null)
                    {
                        var originalBinaryCode = UserInfoManager.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo?.binaryCode;
                        if (!string.IsNullOrEmpty(originalBinaryCode) && originalBinaryCode == data.avatarInfo.binaryCode)
                        {
                            nowSelect.SetActive(true);
                            PopupManager.Instance.GetPopup<PopupAvatarListView>()?.EnableOkButton();
                            if (mData.mSelectCellDlg != null && mData.available)
                            {
                                mData.mSelectCellDlg(mIndex,mData);
                            }
                        }
                    }
                    break;
            }

            // Runs for every type unless the preset branch returned early.
            if (null != official)
            {
                // 公式アイコンを表示する
                official.SetActive(data?.avatarInfo?.isOfficialAvatar ?? false);
            }
        }

        /// <summary>
        /// Taps do nothing unless the data carries a selection delegate.
        /// </summary>
        public void OnSelectCell()
        {
            if (mData.mSelectCellDlg != null)
            {
                var popup = PopupManager.Instance.GetPopup<PopupAvatarListView>();
                System.Action func = null;
                if (mData.available == true)
                {
                    // Clears the markers on the other cells, enables OK, reports the selection and
                    // then shows this cell's marker.
                    func = () =>
                    {
                        popup?.NowSelectReset();
                        popup?.EnableOkButton();
                        mData.mSelectCellDlg(mIndex, mData);
                        nowSelect.SetActive(true);
                    };
                    // VRoid favorites hand func to the terms-of-service popup instead of running
                    // it at once.
                    if (mData.avatarType == PopupAvatarListView.AvatarType.VRoidFavorite)
                    {
                        // 利用規約確認ポップアップを表示する
                        var popupTerms = PopupManager.Instance.OpenPopup<AvatarTermsOfService>("Prefab/Menu/Popup/AvatarTermsOfService");
                        popupTerms.Initialize(mData.characterModel, new AvatarTermsOfService.Param(null, func, true));
                    }
                    else
                    {
                        func();
                    }
                }
                else
                {
                    // The warning text is built from the localized template and the availability
                    // info the popup returns for this model.
                    var availableInfo = popup.GetAvailableInfo(mData.characterModel, mData.characterModelProperty);
                    var popupOk = PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok");
                    popupOk.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_warning"), string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodeavatar_1_1"), availableInfo));
                }
            }
        }

        /// <summary>
        /// Drops the thumbnail manager's reference held for the previous avatar, so its thumbnail
        /// cannot land on this cell and a later rebind to that avatar loads it again.
        /// </summary>
        void ReleaseThumbnail()
        {
            if (!string.IsNullOrEmpty(thumbnailBinaryCode))
            {
                ThumbnailManager.Instance.RemoveReference(thumbnailBinaryCode, thumbnailImage);
                thumbnailBinaryCode = null;
            }
        }

        /// <summary>
        /// The base call stores index and data first, because SetInfo reads both.
        /// </summary>
        public override void UpdateData(int _index, NodeAvatarGridScrollData _data)
        {
            base.UpdateData(_index, _data);
            this.SetInfo();
        }

        /// <summary>
        /// Shows the overlay and the manager's loading sprite, then downloads a texture from the
        /// given path or URL. On a network or HTTP error it logs, hides the overlay and keeps the
        /// loading sprite.
        /// </summary>
        IEnumerator GetImage(string url)
        {

            if (avatarNowloading_ != null)
            {
                Destroy(avatarNowloading_);
            }
            avatarNowloading_ = Instantiate(Resources.Load("Prefab/Utility/Loading/AvatarNowloading") as GameObject, this.gameObject.transform);

            thumbnailImage.sprite = ThumbnailManager.Instance.GetLoadingImage("plain");
            UnityWebRequest www = UnityWebRequestTexture.GetTexture(url);
            yield return www.SendWebRequest();//ダウンロード終了まで待機

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.LogError("VRoidサムネエラー" + www.error);
                avatarNowloading_.SetActive(false);
                yield break;
            }
            else
            {
                Texture texture = ((DownloadHandlerTexture)www.downloadHandler).texture;
                // Builds a sprite covering the whole texture with a centered pivot, e.g. 256×256
                // gives Rect(0,0,256,256).
                thumbnailImage.sprite = Sprite.Create((Texture2D)(object)texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)); ;
                avatarNowloading_.SetActive(false);
            }
        }

        /// <summary>
        /// Polls once per frame until the thumbnail code appears in the manager's cache, then hides
        /// the overlay. It does nothing if no overlay exists when it starts.
        /// </summary>
        private IEnumerator WaitDownloadThumbail()
        {
            if (avatarNowloading_ != null)
            {
                while (true)
                {
                    if (ThumbnailManager.Instance.IsExistThumbnailList(thumbnailBinaryCode) == true)
                    {
                        avatarNowloading_.SetActive(false);
                        break;
                    }
                    yield return null;
                }
            }
        }
	}
}
