using UnityEngine;

namespace Delta.Ui.Common
{
    /// <summary>
    /// The area of a menu where the preview avatar is shown. The menu only holds it; nothing of
    /// it is called yet.
    /// </summary>
    public class UiPreviewAvatar : MonoBehaviour
    {
    }
}
