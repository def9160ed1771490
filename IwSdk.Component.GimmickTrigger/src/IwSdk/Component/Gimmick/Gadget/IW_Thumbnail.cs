/*
 * Holds an image board's settings and what it showed at load. The serialized values are read-only
 * except the image URL and file name, which can be replaced. StoreInitialize records the mesh
 * texture, world scale and sprite as they are when called, so it must run before any new image is
 * swapped in.
 */
using IwSdk.Component.Area;
using UnityEngine;
using UnityEngine.UI;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A picture board of the world: shows a thumbnail image (ThumbnailURL / ThumbnailFileName) on
    /// a mesh (DisplayMesh) or a sprite (DisplaySprite). The client loads the image and swaps it in;
    /// StoreInitialize keeps what the board showed at load so it can be put back.
    /// </summary>
    public class IW_Thumbnail : IW_GimmickBase
    {
        //--------------------------------------------------------------
        public enum AttributeFlags
        {
            None,
            boothPoster,        //ブースのポスター
        }

        //--------------------------------------------------------------
        [SerializeField] string gimmickName_ = "";
        [SerializeField] string thumbnailURL_ = "";
        [SerializeField] string thumbnailFileName_ = "";
        [SerializeField] uint thumbnailUnixTime_ = 0;
        [SerializeField] MeshRenderer displayMesh_ = null;
        /// <summary>
        /// Material property that holds the image; empty means the main texture, as StoreInitialize
        /// reads it.
        /// </summary>
        [SerializeField] string displayMeshTextureName_ = "";
        [SerializeField] Image displaySprite_ = null;
        [SerializeField] MeshRenderer spriteSizeReferenceMesh_ = null;     //スプライトの大きさを合わせるメッシュ
        [SerializeField] Vector2 displaySpriteSizeDirect_ = Vector2.zero;  //スプライトの大きさ直接指定
        [SerializeField] IW_WebVideoPlayerArea videoPlayerArea_ = null;
        [SerializeField] AttributeFlags attributeFlag_ = AttributeFlags.None;

        //--------------------------------------------------------------
        public string GimmickName => gimmickName_;
        /// <summary>
        /// Settable, unlike the other serialized values, so the image to load can change after
        /// setup.
        /// </summary>
        public string ThumbnailURL { get => thumbnailURL_; set => thumbnailURL_ = value; }
        public string ThumbnailFileName { get => thumbnailFileName_; set => thumbnailFileName_ = value; }
        public uint ThumbnailUnixTime => thumbnailUnixTime_;
        public MeshRenderer DisplayMesh => displayMesh_;
        public string DisplayMeshTextureName => displayMeshTextureName_;
        public Image DisplaySprite => displaySprite_;
        public MeshRenderer SpriteSizeReferenceMesh => spriteSizeReferenceMesh_;
        public Vector2 DisplaySpriteSizeDirect => displaySpriteSizeDirect_;
        public IW_WebVideoPlayerArea VideoPlayerArea => videoPlayerArea_;
        public AttributeFlags AttributeFlag => attributeFlag_;

        public bool IsOn { get; set; } = false;             //画像を表示中
        public bool IsUnmanage { get; set; } = false;       //距離による表示管理をしない
        public float OperatingDistance { get; set; } = 0f;  //表示する距離

        // 読み込み時の表示
        public Texture InitTexture { get; private set; } = null;
        public Sprite InitSprite { get; private set; } = null;
        /// <summary>
        /// Stays Vector3.one when there is no display mesh.
        /// </summary>
        public Vector3 InitLossyScale { get; private set; } = Vector3.one;

        //--------------------------------------------------------------
        // 読み込み時の表示を覚えておく
        public void StoreInitialize()
        {
            if (displayMesh_ != null)
            {
                // Renderer.material gives this renderer its own material instance rather than the
                // shared one.
                var mat = displayMesh_.material;
                // The named property is used only when the name is non-empty and the material has
                // it; a misspelt name stores mainTexture instead.
                InitTexture = (displayMeshTextureName_ != "" && mat.HasProperty(displayMeshTextureName_)) ? mat.GetTexture(displayMeshTextureName_) : mat.mainTexture;
                // lossyScale is the world scale, so every parent's scale is included.
                InitLossyScale = displayMesh_.transform.lossyScale;
            }
            if (displaySprite_ != null)
            {
                // Independent of the mesh branch: a board with both stores both, one with neither
                // keeps the defaults.
                InitSprite = displaySprite_.sprite;
            }
        }
    }
}
