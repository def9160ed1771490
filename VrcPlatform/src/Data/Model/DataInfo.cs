/*
 * Bundles model payloads: FBX and VRM bytes with their URLs, plus seven texture slots for hair,
 * head, body, cloth, face image and the clothes normal and specular maps. Model data and URLs are
 * plain settable properties. Each texture slot is a read-only property that creates its
 * TextureInfo on first read and then keeps it. Callers fill a slot by setting Data, Ext or Url on
 * the object the getter returns.
 */
using SimpleJSON;

namespace Vrc.Platform.Data.Model
{
    public class DataInfo
    {
        /// <summary>
        /// Each backing field stays null until its getter first runs; nothing else assigns it.
        /// </summary>
        private TextureInfo _HairTexture;
        private TextureInfo _HeadTexture;
        private TextureInfo _BodyTexture;
        private TextureInfo _ClothTexture;
        private TextureInfo _FaceImage;
        private TextureInfo _ClothesNormalMap;
        private TextureInfo _ClothesSpecularMap;

        /// <summary>
        /// Byte payloads and URLs are set independently, so either, both or neither may be present,
        /// and nothing here checks one against the other.
        /// </summary>
        public byte[] FbxData { get; set; }
        public byte[] VrmData { get; set; }

        public string FbxUrl { get; set; }
        public string VrmUrl { get; set; }

        public TextureInfo HairTexture
        {
            // Because of lazy creation the getter never returns null, and repeated reads give the
            // same instance, so a change made through one reference is seen through all of them.
            get
            {
                if (_HairTexture == null)
                {
                    _HairTexture = new TextureInfo();
                }

                return _HairTexture;
            }
        }

        public TextureInfo HeadTexture
        {
            get
            {
                if (_HeadTexture == null)
                {
                    _HeadTexture = new TextureInfo();
                }

                return _HeadTexture;
            }
        }

        public TextureInfo BodyTexture
        {
            get
            {
                if (_BodyTexture == null)
                {
                    _BodyTexture = new TextureInfo();
                }

                return _BodyTexture;
            }
        }

        public TextureInfo ClothTexture
        {
            get
            {
                if (_ClothTexture == null)
                {
                    _ClothTexture = new TextureInfo();
                }

                return _ClothTexture;
            }
        }

        public TextureInfo FaceImage
        {
            get
            {
                if (_FaceImage == null)
                {
                    _FaceImage = new TextureInfo();
                }

                return _FaceImage;
            }
        }

        public TextureInfo ClothesNormalMap
        {
            get
            {
                if (_ClothesNormalMap == null)
                {
                    _ClothesNormalMap = new TextureInfo();
                }

                return _ClothesNormalMap;
            }
        }

        public TextureInfo ClothesSpecularMap
        {
            get
            {
                if (_ClothesSpecularMap == null)
                {
                    _ClothesSpecularMap = new TextureInfo();
                }

                return _ClothesSpecularMap;
            }
        }
    }
}
