using UnityEngine;

namespace Delta.VtClient.Gimmick
{
    /// <summary>
    /// アウトライン規制エリアのオン、オフ処理をするスクリプト
    /// </summary>
    public class IW_OutlineSuppression : MonoBehaviour
    {
    }
}
