// Stand-in for the QuickOutline library's Outline component (global namespace): an object-outline effect.
// The stand-in engine draws nothing, so the component only keeps its mode, colour and width.
using UnityEngine;

public class Outline : MonoBehaviour
{
    public enum Mode
    {
        OutlineAll,
    }

    public Mode OutlineMode { get; set; }

    public Color OutlineColor { get; set; } = Color.white;

    public float OutlineWidth { get; set; } = 2f;
}
