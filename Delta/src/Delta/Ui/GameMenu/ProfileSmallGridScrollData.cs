using NORMEREL.ReuseScroll;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// Data of one row of the ProfileSmall list.
	/// </summary>
	public class ProfileSmallGridScrollData : GridScrollData
	{
		public NodeProfileSmall.ProfileInfo uiInfo = null;
		/// <summary>
		/// Called with this data when the row is selected.
		/// </summary>
		public System.Action<ProfileSmallGridScrollData> selectFunc = null;
	}
}
