using UnityEngine;

namespace Delta.Network.Container
{
    /// <summary>
    /// APIに送るリクエストデータ
    /// A form posted to the game's web API; each container adds its own fields with AddField and
    /// AddBinaryData.
    /// </summary>
    public class BaseRequestData : WWWForm
    {
    }
}
