using System.Collections.Generic;

namespace Delta.Core.Language
{
    /// <summary>
    /// Looks texts up by label in the text tables of the current language. A label with no text
    /// comes back as the label itself, so a missing row shows on screen instead of an empty text.
    /// </summary>
    public class Localizer
    {
        /// <summary>
        /// テキストの種類。それぞれ別のマスターから設定される
        /// </summary>
        public enum Type
        {
            /// <summary>システムテキスト(起動時から使える)</summary>
            System,
            /// <summary>UIテキスト</summary>
            UI,
            /// <summary>マスターデータ内の名称</summary>
            Master,
        }

        private readonly Dictionary<Type, Dictionary<string, string>> texts = new Dictionary<Type, Dictionary<string, string>>();

        /// <summary>
        /// 種類のテキストを差し替える
        /// </summary>
        public void SetTexts(Type type, IDictionary<string, string> labelTexts)
        {
            texts[type] = new Dictionary<string, string>(labelTexts);
        }

        /// <summary>
        /// 種類とラベルからテキストを取得する
        /// </summary>
        public string GetText(Type type, string label)
        {
            Dictionary<string, string> table;
            string text;
            if (label != null && texts.TryGetValue(type, out table) && table.TryGetValue(label, out text))
            {
                return text;
            }
            return label;
        }

        /// <summary>
        /// UIテキストを取得する。args があれば {0} などに埋め込む
        /// </summary>
        public string GetUIText(string label, params object[] args)
        {
            string text = GetText(Type.UI, label);
            if (args == null || args.Length == 0 || text == null)
            {
                return text;
            }
            return string.Format(text, args);
        }

        /// <summary>
        /// システムテキストを取得する
        /// </summary>
        public string GetSystemText(string label)
        {
            return GetText(Type.System, label);
        }

        /// <summary>
        /// マスターデータ内の名称テキストを取得する
        /// </summary>
        public string GetMasterText(string label)
        {
            return GetText(Type.Master, label);
        }
    }
}
