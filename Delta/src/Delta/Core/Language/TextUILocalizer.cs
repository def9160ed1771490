/*
 * Puts the text for a type and label on the Text of this object, so a label with no text shows as
 * the label itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Core.Language
{
    /// <summary>
    /// 付いている Text にラベルのテキストを設定する
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class TextUILocalizer : MonoBehaviour
    {
        /// <summary>
        /// 種類とラベルのテキストを設定する
        /// </summary>
        public void SetText(Localizer.Type type, string label)
        {
            GetComponent<Text>().text = ApplicationLanguage.Instance.Localiz.GetText(type, label);
        }
    }
}
