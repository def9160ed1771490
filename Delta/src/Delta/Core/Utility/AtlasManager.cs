/*
 * Keeps the sprite atlases loaded from asset bundles in a dictionary keyed by name, and gives them
 * to Unity when the engine asks for an atlas by tag. Atlases are loaded one at a time or in
 * batches from bundles under the "spriteatlas/" folder. GetSprite looks up sprites in these
 * atlases and caches each one it finds under "atlas/sprite". An atlas has to be loaded before
 * GetSprite or the engine callback can find it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;

namespace Delta.Core.Utility
{
    /// <summary>
    /// DynamicSpriteAtlas用側で読み込んだスプライトを一元またはグループでスプライト管理するクラス
    /// </summary>
    public class AtlasManager : SingletonMonoBehaviour<AtlasManager>
    {
        //アセットパス
        private const string SpriteAtlasFolder_AB = "spriteatlas/";

        /// <summary>
        /// Maps an atlas name to its loaded atlas. Batch loads use the last path segment of the
        /// bundle path as the key.
        /// </summary>
        private Dictionary<string, SpriteAtlas> spriteAtlasDic = new Dictionary<string, SpriteAtlas>();

        /// <summary>
        /// Caches found sprites under "atlasName/spriteName"; only non-null sprites are stored.
        /// </summary>
        private Dictionary<string, Sprite> spriteDic = new Dictionary<string, Sprite>();

        protected override void Awake()
        {
            base.Awake();
            Initialize();
        }

        public void Initialize()
        {
            // Each call adds one more handler. The tag is lowercased before the lookup, so only
            // atlases stored under all-lowercase names are handed back here, and a null entry is
            // ignored.
            SpriteAtlasManager.atlasRequested += (tag, cal) =>
            {
                string lower = tag.ToLower();
                if (spriteAtlasDic.ContainsKey(lower))
                {
                    SpriteAtlas atlas = spriteAtlasDic[lower];
                    if (atlas != null)
                    {
                        cal(atlas);
                    }
                }
            };
        }

        /// <summary>
        /// An atlas is only stored when its load completes, so two calls for the same name made
        /// before that both start a load.
        /// </summary>
        public void LoadSpriteAtlasFromAssetBundle(string atlasName, System.Action complete)
        {
            if (spriteAtlasDic.ContainsKey(atlasName))
            {
                complete?.Invoke();
                return;
            }

            Asset_Bundle.AssetBundleManager.AsyncAssetLoaded<SpriteAtlas> assetLoaded = (atlas) =>
            {
                spriteAtlasDic[atlasName] = atlas;
                complete?.Invoke();
            };

            SingletonMonoBehaviour<Asset_Bundle.AssetBundleManager>.Instance.StartLoadAssetBundle(SpriteAtlasFolder_AB + atlasName, assetLoaded, true, false);
        }

        /// <summary>
        /// Names already loaded are dropped; if none are left, complete runs at once and nothing is
        /// loaded.
        /// </summary>
        public void LoadSpriteAtlasFromAssetBundle(string[] atlasName, System.Action complete)
        {
            List<string> scenes = new List<string>();
            for (int i = 0; i < atlasName.Length; i++)
            {
                if (spriteAtlasDic.ContainsKey(atlasName[i]))
                {
                    continue;
                }

                var scenePath = SpriteAtlasFolder_AB + atlasName[i];
                scenes.Add(scenePath);
            }
            if (scenes.Count == 0)
            {
                complete?.Invoke();
                return;
            }

            Asset_Bundle.AssetBundleManager.AssetBundleLoaded assetBundleLoaded = (atlasDic) =>
             {
                 foreach (var keyVal in atlasDic)
                 {
                     // The bundle path is cut back to its last segment, so "spriteatlas/icons" is
                     // stored as "icons".
                     string[] str = keyVal.Key.Split('/');
                     if (0 < str.Length)
                     {
                         string key = str[str.Length - 1];
                         // The same name given twice in one call, or loaded by another call in
                         // the meantime, replaces the entry already stored under that name.
                         spriteAtlasDic[key] = (SpriteAtlas)keyVal.Value;
                     }
                 }
                 complete?.Invoke();
             };

            SingletonMonoBehaviour<Asset_Bundle.AssetBundleManager>.Instance.StartLoadAssetBundle(scenes.ToArray(), assetBundleLoaded, true, false);

        }




        /// <summary>
        /// Returns the cached sprite if there is one, and otherwise asks the loaded atlas. A sprite
        /// that is not found is not cached, so it is looked up again next time, and an atlas that
        /// is not loaded gives null.
        /// </summary>
        public Sprite GetSprite(string atlasName, string spriteName)
        {
            string key = atlasName + "/" + spriteName;
            if (spriteDic.ContainsKey(key))
            {
                return spriteDic[key];
            }
            if (spriteAtlasDic.ContainsKey(atlasName))
            {
                var sprite = spriteAtlasDic[atlasName].GetSprite(spriteName);
                if (sprite != null)
                {
                    spriteDic.Add(key, sprite);
                }
                return sprite;
            }
            return null;
        }
    }
}
