namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// プライベートボイスチャットに関連する
	/// システム通知のIDを定義したenum
	/// </summary>
	public enum PrivateVoiceChatLogId
	{
		/// <summary>
		/// None is 0. Appending keeps the current numbers stable.
		/// </summary>
		None,
		SendApply,
		RecvApply,
		SendLeave,
		RecvLeave,
	}
}
