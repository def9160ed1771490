using UnityEngine;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// Chat selection popup of a pickable chat object. The gimmick bridge only holds and clears
    /// it; nothing of it is called yet.
    /// </summary>
    public class UiLogPopup : MonoBehaviour
    {
    }
}
