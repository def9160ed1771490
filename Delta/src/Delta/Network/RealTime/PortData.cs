/*
 * Holds one realtime server port together with the Mrs connection type used on it.
 */
namespace Delta.Network.RealTime
{
    /// <summary>
    /// リアルタイムサーバーに接続するポートと接続方式
    /// </summary>
    public class PortData
    {
        public ushort port;
        public Mrs.MrsConnectionType type;
    }
}
