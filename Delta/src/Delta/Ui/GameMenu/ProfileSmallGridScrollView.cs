using NORMEREL.ReuseScroll;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// プロフィール(小)グリッドスクロールビュー
	/// </summary>
	public class ProfileSmallGridScrollView : GridScrollView<ProfileSmallGridScrollCell, ProfileSmallGridScrollData>
	{
		/// <summary>
		/// UserBaseInfoDisplay（ユーザー情報）を更新. A null or empty uuid redraws every cell.
		/// </summary>
		public void UpdateUserBaseInfoDisplay(string uuid = null)
		{
			foreach (var cell in this.mCellList)
			{
				if (string.IsNullOrEmpty(uuid) ||
					((null != cell.data) && (null != cell.data.uiInfo) && (uuid == cell.data.uiInfo.uuId)))
				{
					cell.UpdateData(cell.index, cell.data);
				}
			}
		}
	}
}
