/*
 * Keeps one loaded AssetBundle per bundle name in a process-wide static dictionary, with a
 * reference count beside it. Add registers a bundle at count 0 and AddReferencedCount raises it.
 * UnloadIfUnreferenced and AllUnload unload the bundle and drop its entry, so a later Get returns
 * null and the bundle has to be loaded again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Core.Asset_Bundle
{
    /// <summary>
    /// 読み込んだアセットバンドルを名前ごとに持ち、使う側の参照数を数える
    /// </summary>
    public static class AssetBundleCache
    {
        private class Entry
        {
            public AssetBundle assetBundle;
            public int referencedCount;
        }

        private static readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

        /// <summary>読み込み済みならそのアセットバンドル、なければ null</summary>
        public static AssetBundle Get(string name)
        {
            return entries.TryGetValue(name, out var entry) ? entry.assetBundle : null;
        }

        /// <summary>読み込んだアセットバンドルを持つ(参照数は 0 から)</summary>
        public static void Add(string name, AssetBundle assetBundle)
        {
            // A second Add under an existing name keeps the first bundle and ignores the new one.
            if (!entries.ContainsKey(name))
            {
                entries[name] = new Entry { assetBundle = assetBundle };
            }
        }

        public static void AddReferencedCount(string name)
        {
            if (entries.TryGetValue(name, out var entry))
            {
                entry.referencedCount++;
            }
        }

        /// <summary>
        /// 誰も参照していなければアンロードして外す
        /// </summary>
        public static void UnloadIfUnreferenced(string name, bool unloadAllLoadedObjects)
        {
            // Unknown names and counts above zero leave the entry untouched.
            if (entries.TryGetValue(name, out var entry) && entry.referencedCount <= 0)
            {
                // The null check covers entries that were added with a null bundle.
                entry.assetBundle?.Unload(unloadAllLoadedObjects);
                entries.Remove(name);
            }
        }

        /// <summary>
        /// すべてアンロードする
        /// </summary>
        public static void AllUnload(bool unloadAllLoadedObjects)
        {
            foreach (var entry in entries.Values)
            {
                entry.assetBundle?.Unload(unloadAllLoadedObjects);
            }
            entries.Clear();
        }
    }
}
