/*
 * Internal picker contract whose Show takes a title, an output file name and a size limit.
 */
using UnityEngine;

namespace Kakera
{
    /// <summary>
    /// ファイルパス取得インタフェース
    /// </summary>
    internal interface IPicker
    {
        void Show(string title, string outputFileName, int maxSize);
    }
}
