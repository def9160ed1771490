/*
 * Shows each BoxCollider on this GameObject as a tinted child object. Initialize makes one child
 * per collider, sized and placed in the collider's own local space with an unlit material at alpha
 * 0.4, and records it in a list. DestroyColliderVisualizer walks that list to destroy every
 * recorded child, then removes the component itself.
 */
using UnityEngine;

namespace Delta.EditMode
{
    /// <summary>
    /// 編集モードで当たり判定(BoxCollider)の範囲を半透明の色の箱で見せる。
    /// DestroyColliderVisualizer で箱とこのコンポーネントを消す
    /// </summary>
    public class ColliderVisualizer : MonoBehaviour
    {
        public enum VisualizerColorType
        {
            Red,
        }

        private const float Alpha = 0.4f;

        private readonly System.Collections.Generic.List<GameObject> visualizers = new System.Collections.Generic.List<GameObject>();

        /// <summary>
        /// この GameObject の BoxCollider ごとに、その範囲の箱を子に作る
        /// </summary>
        public void Initialize(VisualizerColorType colorType)
        {
            Color color = ToColor(colorType);
            foreach (var box in GetComponents<BoxCollider>())
            {
                var obj = new GameObject("ColliderVisualizer");
                // worldPositionStays is false, so the center and size written next are read in
                // this object's local space, the same space that BoxCollider.center and
                // BoxCollider.size use.
                obj.transform.SetParent(transform, false);
                obj.transform.localPosition = box.center;
                obj.transform.localScale = box.size;
                obj.AddComponent<MeshFilter>();
                var material = new Material(Shader.Find("Unlit/Color"));
                material.color = new Color(color.r, color.g, color.b, Alpha);
                obj.AddComponent<MeshRenderer>().material = material;
                visualizers.Add(obj);
            }
        }

        /// <summary>
        /// 箱とこのコンポーネントを消す
        /// </summary>
        public void DestroyColliderVisualizer()
        {
            foreach (var obj in visualizers)
            {
                Destroy(obj);
            }
            visualizers.Clear();
            Destroy(this);
        }

        private static Color ToColor(VisualizerColorType colorType)
        {
            switch (colorType)
            {
                default:
                    return Color.red;
            }
        }
    }
}
