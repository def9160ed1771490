using UnityEngine;

namespace Delta.Core.Utility
{
    /// <summary>
    /// インスペクター上での配列に名前を割り当てる
    /// index0の場合は、Array.element0,index1の場合は、Array.element1と表示される
    /// しかし、名前を指定することで,index0の場合は、init,Array.element0,index2の場合は、END,Array.element1と可視化され使いやすくなる
    /// 全角文字を入れると末尾が崩れるので半角しか使われない事
    /// [Developing Note] 
    /// なぜ全角文字を入れると崩れるのかはあまりわからん。インスペクタ以降の描画プログラム側の都合な気がする（しらん
    /// ChatGPT談
    /// >参照の理由:
    ///   MonoBehaviour 側(enumarr[0],[1])から PropertyDrawer 側(NamedArrayAttribute)へのフィードバック
    ///   Unityエディタの描画エンジンはgetHeight,OnGUIを呼ばないとドロアは反応しない
    ///   内部で[0],[1]で通知ベースでUnityのエディタ部分との状態を反映
    ///  NamedArrayAttribute は 全角文字を扱う際に最適化されていない
    ///  全角文字を入れると、描画やレイアウトで崩れる
    ///  厳密に描画エンジンデフォルトで適切に全角文字を扱うには、カスタムエディタ側で多言語対応を行う必要がある
    /// </summary>
    public class NamedArrayAttribute : PropertyAttribute
    {
        /// <summary>
        /// One display name per array element, in element order.
        /// </summary>
        public readonly string[] names;

        /// <summary>
        /// 配列要素に名前を指定する _nmaesは必ずインスペクター上の名前の配列と同じ要素数を指定する
        /// </summary>
        public NamedArrayAttribute(string[] _names)
        {
            // The array is kept as given and not copied, and the count is not checked against the
            // field's length.
            names = _names;
        }
    }
}
