using NORMEREL.ReuseScroll;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// Data of one row of the VoiceChatUser list.
	/// </summary>
	public class VoiceChatUserGridScrollData : GridScrollData
	{
		public NodeVoiceChatUser.ProfileInfo uiInfo = null;
		/// <summary>
		/// Called with this data when the row is selected.
		/// </summary>
		public System.Action<VoiceChatUserGridScrollData> selectFunc = null;
	}
}
