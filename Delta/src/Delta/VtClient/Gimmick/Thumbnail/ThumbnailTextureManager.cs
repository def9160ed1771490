using System.Collections.Generic;
using UnityEngine;

namespace Delta.VtClient.Gimmick.Thumbnail
{
    /// <summary>
    /// Keeps the downloaded thumbnail textures by file name, counted by the thumbnails that show them, with
    /// whether each was decoded natively (PNG/JPEG) or not. When the last thumbnail lets go, the delete type
    /// decides what happens to the texture.
    /// </summary>
    public class ThumbnailTextureManager : MonoBehaviour
    {
        /// <summary>
        /// Seconds an unused Countdown texture is kept before it is destroyed.
        /// </summary>
        public const float COUNTDOWN_TIME = 10.0f;

        public class TexturePosition
        {
            public enum DeleteType
            {
                NoDelete = 0,   // 使われなくなっても残す
                Countdown       // 使われなくなってから COUNTDOWN_TIME 秒後に削除
            }

            public string fileName_;
            public Texture2D texture_;
            public bool isNative_;
            public int count_;
            public DeleteType deleteType_;
            public float countdown_;
        }

        #region メンバー変数
        private Dictionary<string, TexturePosition> textures_ = new Dictionary<string, TexturePosition>();
        #endregion

        #region メソッド
        /// <summary>
        /// Holds the texture for the file with one user; a texture held before for the same file is
        /// destroyed.
        /// </summary>
        public void RegistImmidiate(Texture2D texture, string fileName, TexturePosition.DeleteType deleteType, bool isNative)
        {
            TexturePosition position;
            if (!textures_.TryGetValue(fileName, out position))
            {
                position = new TexturePosition();
                position.fileName_ = fileName;
                textures_.Add(fileName, position);
            }
            else if (position.texture_ != null && position.texture_ != texture)
            {
                Destroy(position.texture_);
            }
            position.texture_ = texture;
            position.isNative_ = isNative;
            position.count_ = 1;
            position.deleteType_ = deleteType;
            position.countdown_ = COUNTDOWN_TIME;
        }

        /// <summary>
        /// Returns the held texture of the file and counts one more user, or null when none is held.
        /// </summary>
        public Texture2D IncrementIfFind(string fileName, TexturePosition.DeleteType deleteType, out bool isNative)
        {
            TexturePosition position;
            if (!textures_.TryGetValue(fileName, out position) || position.texture_ == null)
            {
                isNative = false;
                return null;
            }
            position.count_++;
            position.deleteType_ = deleteType;
            position.countdown_ = COUNTDOWN_TIME;
            isNative = position.isNative_;
            return position.texture_;
        }

        /// <summary>
        /// Puts a newly downloaded texture in place of the held one of the file, keeping its users. Refuses
        /// (false) when nothing is held for the file.
        /// </summary>
        public bool ReplaceTexture(Texture2D texture, string fileName, TexturePosition.DeleteType deleteType, bool isNative)
        {
            TexturePosition position;
            if (texture == null || !textures_.TryGetValue(fileName, out position))
            {
                return false;
            }
            if (position.texture_ != null && position.texture_ != texture)
            {
                Destroy(position.texture_);
            }
            position.texture_ = texture;
            position.isNative_ = isNative;
            position.deleteType_ = deleteType;
            position.countdown_ = COUNTDOWN_TIME;
            return true;
        }

        /// <summary>
        /// Counts one user less; at none the texture is kept or counted down, as the delete type says.
        /// </summary>
        public void Unregist(string fileName, TexturePosition.DeleteType deleteType)
        {
            TexturePosition position;
            if (string.IsNullOrEmpty(fileName) || !textures_.TryGetValue(fileName, out position))
            {
                return;
            }
            if (position.count_ > 0)
            {
                position.count_--;
            }
            position.deleteType_ = deleteType;
            position.countdown_ = COUNTDOWN_TIME;
        }

        /// <summary>
        /// Destroys every held texture.
        /// </summary>
        public void Clear()
        {
            foreach (TexturePosition position in textures_.Values)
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
            List<string> expired = null;
            foreach (TexturePosition position in textures_.Values)
            {
                if (position.count_ > 0 || position.deleteType_ != TexturePosition.DeleteType.Countdown)
                {
                    continue;
                }
                position.countdown_ -= Time.deltaTime;
                if (position.countdown_ <= 0.0f)
                {
                    if (expired == null)
                    {
                        expired = new List<string>();
                    }
                    expired.Add(position.fileName_);
                }
            }
            if (expired != null)
            {
                foreach (string fileName in expired)
                {
                    if (textures_[fileName].texture_ != null)
                    {
                        Destroy(textures_[fileName].texture_);
                    }
                    textures_.Remove(fileName);
                }
            }
        }

        private void OnDestroy()
        {
            Clear();
        }
        #endregion
    }
}
