// Part of the plain engine stand-in: TextMesh, the 3D text component (plain state; nothing is drawn).
namespace UnityEngine
{
    public enum TextAlignment { Left = 0, Center = 1, Right = 2 }

    [RequireComponent(typeof(Transform), typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        /// <summary>
        /// Unity's TextMesh renders text; this stub renders nothing.
        /// </summary>
        public string text { get; set; } = "Hello World";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public float offsetZ { get; set; }
        public TextAlignment alignment { get; set; }
        public TextAnchor anchor { get; set; }
        public float characterSize { get; set; } = 1f;
        public float lineSpacing { get; set; } = 1f;
        public float tabSize { get; set; } = 4f;
        public bool richText { get; set; } = true;
        public Color color { get; set; } = Color.white;
    }
}
