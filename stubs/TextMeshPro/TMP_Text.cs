// Stand-in for TextMesh Pro's text components (TMPro.TMP_Text, TextMeshProUGUI): UI graphics holding the
// text they were given; nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        protected string m_text = string.Empty;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
