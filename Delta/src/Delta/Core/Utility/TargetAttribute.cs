using UnityEngine;

namespace Delta.Core.Utility
{
    /// <summary>
    /// Gameオブジェをフィールドに積んで捉えて使う仕組み
    /// 
    /// [Developing Note]
    /// ゲームオブジェ（Transfrom持ってる奴で位置関係認識できる奴
    /// PropertyAttribute 派生フィールドの拡張 そのAttributeに従うドロアを作る
    /// 
    /// </summary>
    public class TargetAttribute : PropertyAttribute { }
}
