using System;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;


namespace Delta.Ui.GameMenu.ShareContent
{
    /// <summary>
    /// Image view inside the share popup. The image given is owned by the viewer and destroyed with its
    /// sprite by UnloadResources.
    /// </summary>
    public class ImageContentViewer : MonoBehaviour
    {
        /// <summary>
        /// 画像パラメータ
        /// </summary>
        public class ImageParam
        {
            public Texture2D image = default;

            public ImageParam(Texture2D texture)
            {
                image = texture;
            }
        }

        [SerializeField]
        private Image                     screen_;
        [SerializeField]
        private UiColliderCallbacker      callbackerCloseBase;
        [SerializeField]
        private UiColliderCallbacker      callbackerCloseScreen;

        private Texture2D image_;
        private Sprite sprite_;
        private Action parentCloseAction_;


        /// <summary>
        /// Shows the image keeping its aspect ratio; callbacks are rebound on every call.
        /// </summary>
        public void Initialize(Texture2D image, Action closeAction = null)
        {
            // Showing the same image again keeps it; another image replaces (and frees) the old one.
            if (image != image_)
            {
                UnloadResources();
            }

            parentCloseAction_ = closeAction;
            callbackerCloseBase.Callback = OnClickedClose;
            callbackerCloseScreen.Callback = OnClickedClose;

            image_ = image;
            if (image_ != null && sprite_ == null)
            {
                sprite_ = Sprite.Create(image_, new Rect(0.0f, 0.0f, image_.width, image_.height), new Vector2(0.5f, 0.5f));
                screen_.sprite = sprite_;
                screen_.preserveAspect = true;
            }
        }


        public void OnClickedClose()
        {
            if(parentCloseAction_ != null)
            {
                parentCloseAction_.Invoke();
            }
        }


        /// <summary>
        /// リソースを破棄
        /// </summary>
        public void UnloadResources()
        {
            if (screen_ != null && screen_.sprite == sprite_)
            {
                screen_.sprite = null;
            }
            if (sprite_ != null)
            {
                Destroy(sprite_);
                sprite_ = null;
            }
            if (image_ != null)
            {
                Destroy(image_);
                image_ = null;
            }
        }
    }
}
