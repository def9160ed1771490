/*
 * Describes a server endpoint by address, port and connection type in two forms. ServerConfig is a
 * class that also has an enabled flag, which its constructor sets to true. ServerInfo is a struct
 * with the same three values and no flag.
 */
using UnityEngine;
using System.Timers;
using static Mrs3;

namespace mmvv
{
    public class ServerConfig
    {
        public string serverIp;
        public ushort portNumber;
        public MrsConnectionType connType;
        public bool enabled; //!< 接続時にこのサーバーを使うならtrue

        public ServerConfig(string serverIp, ushort portNumber, MrsConnectionType connType)
        {
            this.serverIp = serverIp;
            this.portNumber = portNumber;
            this.connType = connType;
            this.enabled = true;
        }
    } //ServerConfig class//

    /// <summary>
    /// Being a struct, a ServerInfo is copied on assignment, so changing a copy's fields leaves the
    /// source unchanged.
    /// </summary>
    public struct ServerInfo
    {
        public string serverIp;
        public ushort portNumber;
        public MrsConnectionType connType;

        public ServerInfo(string serverIp, ushort portNumber, MrsConnectionType connType)
        {
            this.serverIp = serverIp;
            this.portNumber = portNumber;
            this.connType = connType;
        }

    } //ServerInfo class//

}//namespace
