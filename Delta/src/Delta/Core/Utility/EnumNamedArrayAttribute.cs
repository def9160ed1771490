using System;
using UnityEngine;

namespace Delta.Core.Utility
{
    /// <summary>
    /// インスペクター上での配列に名前を割り当てる(enum指定)
    /// index0の場合は、Array.element0,index1の場合は、Array.element1と表示される
    /// 
    /// [ 例 ]
    /// [EnumNamedArray(typeof(Mode))] public bool[] modeArr = new bool[Enum.GetNames(typeof(Mode)).Length];
    /// 
    /// public enum Mode
    /// {
    ///     mode1=0,
    ///     mode2=1,
    ///     END
    /// }
    /// 
    /// こうすることでインスペクター上の表示名をつけて
    /// modeArr[0]であればmode1
    /// modeArr[1]であればmode2
    /// に割り当てられ明確な意味を持ってくれるようにできる
    /// </summary>

    public class EnumNamedArrayAttribute : PropertyAttribute
    {
        /// <summary>
        /// Stays null when the given type is not an enum, so a drawer reading it must check for
        /// null.
        /// </summary>
        public readonly string[] names;
        /// <summary>
        /// Enum を指定して配列要素の名前をつける
        /// </summary>
        public EnumNamedArrayAttribute(Type type)
        {
            if (type.IsEnum == false)
            {
                return;
            }
            // Names follow the enum declaration order, so element i is labelled with the i-th
            // declared name, including a trailing END entry if the enum has one.
            names = Enum.GetNames(type);
        }
    }
}
