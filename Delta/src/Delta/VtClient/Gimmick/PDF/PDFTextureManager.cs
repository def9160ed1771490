using System.Collections.Generic;
using Paroxe.PdfRenderer;
using UnityEngine;

namespace Delta.VtClient.Gimmick.PDF
{
    /// <summary>
    /// Keeps the textures made from PDF pages, one per bank position and page, counted by the displays that
    /// show them. When the last display lets go, the delete type decides what happens to the texture.
    /// </summary>
    public class PDFTextureManager : MonoBehaviour
    {
        /// <summary>
        /// Longest side of a page texture, in pixels.
        /// </summary>
        public const int TEXTURE_SIZE_MAX = 2048;

        /// <summary>
        /// Seconds an unused Countdown texture is kept before it is destroyed.
        /// </summary>
        public const float COUNTDOWN_TIME = 10.0f;

        public class TexturePosition
        {
            public enum DeleteType
            {
                NoDelete = 0,   // 使われなくなっても残す
                AutoDelete,     // 使われなくなった次のフレームで削除
                Countdown,      // 使われなくなってから COUNTDOWN_TIME 秒後に削除
                Manual          // 使われなくなった時点で削除
            }

            public int bank_;
            public int page_;
            public Texture2D texture_;
            public int count_;
            public DeleteType deleteType_;
            public float countdown_;
        }

        #region メンバー変数
        private List<TexturePosition> textures_ = new List<TexturePosition>();
        #endregion

        #region メソッド
        /// <summary>
        /// Returns the page's texture, making it from the document when it is not held yet, and counts one
        /// more user.
        /// </summary>
        public Texture2D Regist(PDFDocument document, int bank, int page, TexturePosition.DeleteType deleteType)
        {
            Texture2D found = IncrementIfFind(bank, page, deleteType);
            if (found != null)
            {
                return found;
            }

            Vector2 size = document.GetPageSize(page);
            float rate = Mathf.Min(1.0f, TEXTURE_SIZE_MAX / Mathf.Max(size.x, size.y));
            int width = Mathf.Max(1, (int)(size.x * rate));
            int height = Mathf.Max(1, (int)(size.y * rate));

            Texture2D texture;
            using (PDFRenderer renderer = new PDFRenderer())
            {
                texture = renderer.RenderPageToTexture(document.GetPage(page), width, height);
            }
            RegistImmidiate(texture, bank, page, deleteType);
            return texture;
        }

        /// <summary>
        /// Holds an already made texture for the page with one user; a texture held before for the same
        /// page is destroyed.
        /// </summary>
        public void RegistImmidiate(Texture2D texture, int bank, int page, TexturePosition.DeleteType deleteType)
        {
            TexturePosition position = Find(bank, page);
            if (position == null)
            {
                position = new TexturePosition();
                position.bank_ = bank;
                position.page_ = page;
                textures_.Add(position);
            }
            else if (position.texture_ != null && position.texture_ != texture)
            {
                Destroy(position.texture_);
            }
            position.texture_ = texture;
            position.count_ = 1;
            position.deleteType_ = deleteType;
            position.countdown_ = COUNTDOWN_TIME;
        }

        /// <summary>
        /// Returns the held texture of the page and counts one more user, or null when none is held.
        /// </summary>
        public Texture2D IncrementIfFind(int bank, int page, TexturePosition.DeleteType deleteType)
        {
            TexturePosition position = Find(bank, page);
            if (position == null || position.texture_ == null)
            {
                return null;
            }
            position.count_++;
            position.deleteType_ = deleteType;
            position.countdown_ = COUNTDOWN_TIME;
            return position.texture_;
        }

        /// <summary>
        /// Counts one user less; at none the texture is kept, destroyed at once, next frame or after the
        /// countdown, as the delete type says.
        /// </summary>
        public void Unegist(int bank, int page, TexturePosition.DeleteType deleteType)
        {
            TexturePosition position = Find(bank, page);
            if (position == null)
            {
                return;
            }
            if (position.count_ > 0)
            {
                position.count_--;
            }
            position.deleteType_ = deleteType;
            position.countdown_ = COUNTDOWN_TIME;
            if (position.count_ == 0 && deleteType == TexturePosition.DeleteType.Manual)
            {
                Remove(position);
            }
        }

        /// <summary>
        /// Destroys every held texture.
        /// </summary>
        public void Clear()
        {
            foreach (TexturePosition position in textures_)
            {
                if (position.texture_ != null)
                {
                    Destroy(position.texture_);
                }
            }
            textures_.Clear();
        }

        private void Update()
        {
            for (int i = textures_.Count - 1; i >= 0; i--)
            {
                TexturePosition position = textures_[i];
                if (position.count_ > 0)
                {
                    continue;
                }
                switch (position.deleteType_)
                {
                    case TexturePosition.DeleteType.AutoDelete:
                    case TexturePosition.DeleteType.Manual:
                        Remove(position);
                        break;
                    case TexturePosition.DeleteType.Countdown:
                        position.countdown_ -= Time.deltaTime;
                        if (position.countdown_ <= 0.0f)
                        {
                            Remove(position);
                        }
                        break;
                }
            }
        }

        private void OnDestroy()
        {
            Clear();
        }

        private TexturePosition Find(int bank, int page)
        {
            return textures_.Find(t => t.bank_ == bank && t.page_ == page);
        }

        private void Remove(TexturePosition position)
        {
            if (position.texture_ != null)
            {
                Destroy(position.texture_);
            }
            textures_.Remove(position);
        }
        #endregion
    }
}
