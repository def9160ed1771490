using UnityEngine;

namespace PelnoTia
{
	/// <summary>
	/// 接続先サーバーの種類
	/// </summary>
	public enum HostType
	{
		/// <summary>
		/// ログイン時にサービスから渡されたサーバー
		/// </summary>
		LOGINHOST,
		/// <summary>
		/// SelfServerAddress / SelfServerPort で指定したサーバー
		/// </summary>
		SELFHOST,
	}

	/// <summary>
	/// サーバー接続情報（Resources の "ServerSettings" から読む）
	/// </summary>
	public class ServerSettings : ScriptableObject
	{
		public HostType HostType = HostType.LOGINHOST;
		public string SelfServerAddress = "127.0.0.1";
		public ushort SelfServerPort;
		/// <summary>
		/// リアルタイムサーバーへの接続方式
		/// </summary>
		public Mrs.MrsConnectionType HostProtocol = Mrs.MrsConnectionType.MRS_CONNECTION_TYPE_TCP_AND_UDP;
		/// <summary>
		/// 接続タイムアウト(ミリ秒)
		/// </summary>
		public uint TimeOutTime = 20000;
	}
}
