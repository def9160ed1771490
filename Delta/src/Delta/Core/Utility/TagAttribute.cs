using UnityEngine;

namespace Delta.Core.Utility
{
    /// <summary>
    /// フィールドにtagを設定させる
    /// 
    /// [Developing Note]
    /// PropertyAttribute 派生フィールドの拡張 そのAttributeに従うドロアを作る
    /// 
    /// </summary>
    public class TagAttribute : PropertyAttribute { }
}
