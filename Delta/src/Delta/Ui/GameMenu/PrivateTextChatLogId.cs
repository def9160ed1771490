namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// プライベートチャットに関連する
	/// システム通知のIDを定義したenum
	/// </summary>
	public enum PrivateTextChatLogId
	{
		/// <summary>
		/// The IDs are implicit, 0 to 4. New IDs belong at the end so existing numbers keep their
		/// meaning.
		/// </summary>
		None,
		SendRequest,
		RecvRequest,
		SendApply,
		RecvApply
	}
}
