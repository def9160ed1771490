/*
 * Minimal popup whose cancel button closes it; Start only fills in that button's localized label.
 */
using Delta.Core.Language;
using Delta.Network.Container;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class PopupDetailEmail : Common.PopupBase
    {
        
        public Text title;
        public Text body;
        public Text button_no;


        public void Start()
        {
            // Set once on Start from the UI text table.
            button_no.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_popupdetail_email");
        }

        public void OnCancel()
        {
            Close();
        }
    }
}
