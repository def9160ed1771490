/*
 * Shows a captured photo for a limited time and reports when the preview ends. ShowPreviewImage
 * activates the UI and starts a countdown from previewTime, which Update decrements each frame.
 * When the countdown drops below zero, or the close button or the image is clicked,
 * HidePreviewImage deactivates the UI, resets the countdown to -1 and invokes OnEndPreview, whose
 * second argument is always false here. Callers set the texture and aspect beforehand through
 * SetPreviewImage and SetPreviewImageAspect.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.World;
using Delta.VtClient;
using Caldatra.Bassist;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 写真撮影後のプレビュー処理を行うクラス
    /// </summary>
    public class PhotoPreview : MonoBehaviour
    {
        /// <summary>プレビュー画像のUI</summary>
        [SerializeField]
        private RawImage previewImage;
        /// <summary>プレビュー画像を閉じるときのボタンのUI</summary>
        [SerializeField]
        private UiColliderCallbacker closeButton;
        /// <summary>プレビュー画像中央のボタンのUI</summary>
        [SerializeField]
        private UiColliderCallbacker previewImageButton;
        /// <summary>プレビュー画像と閉じるボタンをまとめているGameObject</summary>
        [SerializeField]
        private GameObject uiObject;
        
        /// <summary>
        /// Seconds a preview stays visible before it hides itself.
        /// </summary>
        [SerializeField]
        private float previewTime = 3f;
        
        /// <summary>
        /// Remaining preview seconds; any negative value means no preview is running, so Update
        /// returns at once.
        /// </summary>
        private float lastPreviewTime = -1f;
        
        // プレビュー画像のサイズ
        private Vector2 previewImageSize;
        // プレビュー画像直下にある、白枠のRectTransform
        private RectTransform rectTransform;
        /// <summary>プレビュー終了時に呼ばれます</summary>
        /// <param name="写真を閉じるボタンによるものかどうか"></param>
        /// <param name="ワールドに撮影した画像を投影したかどうか"></param>
        public Action<bool, bool> OnEndPreview;

        /// <summary>
        /// プレビュー時間を取得する
        /// </summary>
        public float PreviewTime => previewTime;
        
        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            // Captures the original size once as the base that SetPreviewImageAspect scales from,
            // so repeated aspect changes do not compound.
            previewImageSize = rectTransform.sizeDelta;

            closeButton.Callback = OnCloseButton;
            previewImageButton.Callback = OnClickPreviewImage;

            // Starts hidden; OnEndPreview fires here only if a handler was already assigned.
            HidePreviewImage(false);
        }

        private void Update()
        {
            if (lastPreviewTime < 0f)
            {
                return;
            }
                
            // Example: with previewTime 3 at 60 fps, about 180 frames pass before the value goes
            // negative and the preview hides.
            lastPreviewTime -= Time.deltaTime;
                //プレビュー時間が指定時間を過ぎたらPreview終了
            if (lastPreviewTime < 0f)
            {
                HidePreviewImage(false);
            }
        }

        /// <summary>
        /// プレビュー画像のアスペクト比を設定する
        /// </summary>
        /// <param name="aspect">プレビュー画像のアスペクト比</param>
        public void SetPreviewImageAspect(float aspect)
        {
            // Only the width scales: with a stored size of 400x300 and aspect 1.5 the frame
            // becomes 600x300.
            rectTransform.sizeDelta = new Vector2(previewImageSize.x * aspect, previewImageSize.y);
        }

        /// <summary>
        /// プレビュー画像のテクスチャを取得する
        /// </summary>
        /// <returns></returns>
        public Texture2D GetPreviewTexture()
        {
            // The as-cast yields null if the assigned texture is not a Texture2D.
            return previewImage.texture as Texture2D;
        }

        /// <summary>
        /// プレビュー画像を設定する
        /// </summary>
        /// <param name="image">設定するプレビュー画像</param>
        public void SetPreviewImage(Texture2D image)
        {
            previewImage.texture = image;
        }

        /// <summary>
        /// プレビュー画像UIを表示する
        /// </summary>
        public void ShowPreviewImage()
        {
            uiObject.SetActive(true);
            // Calling this while a preview is already shown restarts the full countdown.
            lastPreviewTime = previewTime;
        }

        /// <summary>プレビュー画像UIを非表示にする</summary>
        private void HidePreviewImage(bool onCloseButton)
        {
            uiObject.SetActive(false);
            lastPreviewTime = -1f;
            
            // プレビューが終了したときにコールバックを呼び出し
            OnEndPreview?.Invoke(onCloseButton, false);
        }

        /// <summary>プレビュー画像を非表示にする</summary>
        /// <param name="screenshot"></param>
        public void HidePreview(bool screenshot)
        {
            // Hides with the close-button flag false whatever screenshot holds.
            HidePreviewImage(false);
        }


        /// <summary>写真を閉じるボタンを押したときに呼ばれる</summary>
        public void OnCloseButton()
        {
            HidePreviewImage(true);
        }

        /// <summary>プレビュー画像を押したとき</summary>
        public void OnClickPreviewImage()
        {
            // Only the Pike project reacts to the click; the other projects go straight to hiding
            // the preview.
            switch (AppConfig.projectId)
            {
                case AppConfig.ProjectId.Pike:
                    // ピチカートプロジェクトの場合

                    // 年齢制限のある場所なら画像共有は利用できない
                    if (SingletonMonoBehaviour<RoomInfoManager>.Instance.ageLimitRoomFlag)
                    {
                        // In an age-limited room, an OK-only notice opens instead of the save
                        // dialog.
                        PopupCommonOk popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false) as PopupCommonOk;
                        popup.Initialize("確認", "年齢制限のあるエリアのため\n画像共有は利用できません。");
                    }
                    else
                    {
                        PopupPhotoSave popup = PopupManager.Instance.OpenPopup
                            ("Prefab/Menu/PopUp/PhotoSave_Popup", false, true) as PopupPhotoSave;
                        // The texture comes from the PhotoPreview held by CaldatraCameraUIManager,
                        // not directly from this instance.
                        popup.SetImage(SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance.PhotoPreview.GetPreviewTexture());
                    }
                    break;
                case AppConfig.ProjectId.Delta:
                    // デルタプロジェクトの場合
                    break;
                case AppConfig.ProjectId.Life:
                    // ライフプロジェクトの場合
                    // 特になし
                    break;
                case AppConfig.ProjectId.Chemistry:
                    // ケミストリープロジェクトの場合
                    // 特になし
                    break;
            }
            
            // Every project ends by hiding the preview, reported to OnEndPreview as not a
            // close-button action.
            HidePreview(true);
        }
    }
}
