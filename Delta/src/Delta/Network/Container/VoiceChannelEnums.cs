namespace Delta.Network.Container
{
	/// <summary>
	/// ボイスチャンネルの種類(数値でサーバーに送る)
	/// </summary>
	public enum VoiceChannelType
	{
		/// <summary>
		/// Members are sent to the server as their numeric values, so inserting or reordering
		/// members changes what is sent.
		/// </summary>
		Private,	//!< プライベートボイスチャット
	}

	/// <summary>
	/// ボイスチャンネルへの参加のしかた(数値でサーバーに送る)
	/// </summary>
	public enum JoinVoiceChannelMode
	{
		Check,		//!< 上限を確かめて参加する
		Force,		//!< 上限を超えても参加する
	}

	/// <summary>
	/// ボイスチャンネルへの参加の結果(VoiceChannelJoinData.status)
	/// </summary>
	public enum VoiceChannelJoinStatus
	{
		Join,		//!< 参加した
		Joined,		//!< すでに参加している
		Check,		//!< 上限に達していて参加できない
	}
}
