using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// チケットコード入力: a two-button popup with the code's input field; the caller reads the
    /// field in its OK action.
    /// </summary>
    public class PopupInputTicketCode : Common2ButtonPopup
    {
        [SerializeField] public InputField input;
    }
}
