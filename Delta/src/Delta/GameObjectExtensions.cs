/*
 * Gives a GameObject and all its descendants the layer named by layerName, looked up once;
 * GetComponentsInChildren(true) includes inactive children and the object itself.
 */
using UnityEngine;

namespace Delta
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// 自分と子孫すべてのレイヤーを layerName のレイヤーにする
        /// </summary>
        public static void SetLayerRecursively(this GameObject self, string layerName)
        {
            int layer = LayerMask.NameToLayer(layerName);
            foreach (Transform t in self.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.layer = layer;
            }
        }
    }
}
