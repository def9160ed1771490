// Part of the plain engine stand-in: sprite atlases (a named set of sprites; the manager's request event is raised by
// whoever asks for an atlas by tag).
using System;
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        internal readonly List<Sprite> m_Sprites = new List<Sprite>();

        public string tag { get { return name; } }
        /// <summary>
        /// Fixed at false in this stub, while Unity reports whether the atlas is a variant.
        /// </summary>
        public bool isVariant { get { return false; } }
        public int spriteCount { get { return m_Sprites.Count; } }
        public bool CanBindTo(Sprite sprite) { return m_Sprites.Contains(sprite); }

        /// <summary>
        /// This and both GetSprites overloads hand out the stored sprites themselves, whereas Unity
        /// returns clones.
        /// </summary>
        public Sprite GetSprite(string name)
        {
            foreach (var s in m_Sprites)
                if (s != null && (s.name == name || s.name == name + "(Clone)")) return s;
            return null;
        }

        public int GetSprites(Sprite[] sprites)
        {
            int n = Math.Min(sprites.Length, m_Sprites.Count);
            m_Sprites.CopyTo(0, sprites, 0, n);
            return n;
        }

        public int GetSprites(Sprite[] sprites, string name)
        {
            int n = 0;
            foreach (var s in m_Sprites) if (s != null && s.name == name && n < sprites.Length) sprites[n++] = s;
            return n;
        }
    }

    public class SpriteAtlasManager
    {
        public static event Action<string, Action<SpriteAtlas>> atlasRequested;
        public static event Action<SpriteAtlas> atlasRegistered;

        internal static bool RequestAtlas(string tag)
        {
            var h = atlasRequested;
            if (h == null) return false;
            h(tag, a => atlasRegistered?.Invoke(a));
            return true;
        }
    }
}
