/*
 * Finds a Transform by exact name with a depth-first, pre-order search that checks the node itself
 * before any of its children.
 */
using UnityEngine;

namespace Delta
{
    public static class TransformExtensions
    {
        /// <summary>
        /// 自分と子孫から名前が name のものを深さ優先で探す(子の順で最初のもの。無ければ null)
        /// </summary>
        public static Transform FindRecursive(this Transform self, string name)
        {
            if (self.name == name)
            {
                return self;
            }
            // Children are visited in index order, and each subtree is searched fully before the
            // next, so a match deep inside an earlier child wins over a direct later child with
            // the same name.
            for (int i = 0; i < self.childCount; i++)
            {
                Transform found = self.GetChild(i).FindRecursive(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
