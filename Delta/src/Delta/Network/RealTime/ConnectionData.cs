using System.Collections.Generic;

namespace Delta.Network.RealTime
{
    /// <summary>
    /// 通常の接続が通らないときに順に試す接続先ポート (FrontierNetworkManager.OnConnectionNotFound)。
    /// Normal uses the port the login gives; the later steps go over WebSocket to the login's
    /// WebSocket host on the usual web ports.
    /// </summary>
    public class ConnectionData
    {
        public static readonly Dictionary<RealtimeConst.CONNECTION_TYPE, PortData[]> connectionPorts =
            new Dictionary<RealtimeConst.CONNECTION_TYPE, PortData[]>
            {
                {
                    RealtimeConst.CONNECTION_TYPE.Step1, new[]
                    {
                        new PortData { port = 443, type = Mrs.MrsConnectionType.MRS_CONNECTION_TYPE_WS },
                    }
                },
                {
                    RealtimeConst.CONNECTION_TYPE.Step2, new[]
                    {
                        new PortData { port = 80, type = Mrs.MrsConnectionType.MRS_CONNECTION_TYPE_WS },
                    }
                },
            };
    }
}
