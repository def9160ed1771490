using NORMEREL.ReuseScroll;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// Data of one row of the PrivateTextChatUser list.
	/// </summary>
	public class PrivateTextChatUserGridScrollData : GridScrollData
	{
		public NodePrivateTextChatUser.ProfileInfo uiInfo = null;
		/// <summary>
		/// Called with this data when the row is selected.
		/// </summary>
		public System.Action<PrivateTextChatUserGridScrollData> selectFunc = null;
	}
}
