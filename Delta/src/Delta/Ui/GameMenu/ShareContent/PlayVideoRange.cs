/*
 * Builds a marker object under a parent and scales it so its X and Z span twice a given radius in
 * world units, whatever the parent's scale is.
 */
using UnityEngine;

namespace Delta.Ui.GameMenu.ShareContent
{
    /// <summary>
    /// 動画などが再生される範囲の表示。共有の場所(サムネイル)の下に置き、範囲の半径に合わせて広げる
    /// </summary>
    public class PlayVideoRange : MonoBehaviour
    {
        private const string PREFAB_PATH = "Prefab/ShareContent/PlayVideoRange";

        /// <summary>
        /// 範囲の表示を parent の下に作る(プレハブが無ければ空のオブジェクト)
        /// </summary>
        public static PlayVideoRange CreatePlayVideoRange(Transform parent)
        {
            GameObject prefab = Resources.Load<GameObject>(PREFAB_PATH);
            // Without the prefab, a bare object is made. SetParent with false keeps its local
            // transform at identity, which matches the prefab branch, where the copy is placed in
            // the parent's local space.
            GameObject obj = prefab != null ? Instantiate(prefab, parent) : new GameObject(nameof(PlayVideoRange));
            if (prefab == null)
            {
                obj.transform.SetParent(parent, false);
            }
            var range = obj.GetComponent<PlayVideoRange>();
            return range != null ? range : obj.AddComponent<PlayVideoRange>();
        }

        /// <summary>
        /// 範囲の半径(m)に合わせる。親の拡大を打ち消して、ワールドでの大きさにする
        /// </summary>
        public void Initialize(float range)
        {
            Vector3 parentScale = transform.parent != null ? transform.parent.lossyScale : Vector3.one;
            float diameter = range * 2f;
            transform.localPosition = Vector3.zero;
            // Dividing by the parent's lossy scale cancels it. Radius 3 under a parent of scale
            // (2,1,0.5) gives localScale (3,1,12), which is about 6 by 6 in the world. A zero axis
            // uses the diameter as is, and Y stays 1.
            transform.localScale = new Vector3(
                parentScale.x != 0f ? diameter / parentScale.x : diameter,
                1f,
                parentScale.z != 0f ? diameter / parentScale.z : diameter);
        }

        /// <summary>
        /// 範囲の表示を消す
        /// </summary>
        public void Destroy()
        {
            Destroy(gameObject);
        }
    }
}
