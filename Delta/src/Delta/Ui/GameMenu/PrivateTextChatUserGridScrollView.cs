using NORMEREL.ReuseScroll;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// プライベートテキストチャットユーザーグリッドスクロールビュー
	/// </summary>
	public class PrivateTextChatUserGridScrollView : GridScrollView<PrivateTextChatUserGridScrollCell, PrivateTextChatUserGridScrollData>
	{
		/// <summary>
		/// 名前を更新. Every cell of that uuid gets the new name and is redrawn.
		/// </summary>
		public void UpdateName(string character_uuid, string character_name)
		{
			foreach (var cell in this.mCellList)
			{
				if ((null != cell.data) && (null != cell.data.uiInfo) && (character_uuid == cell.data.uiInfo.uuId))
				{
					cell.data.uiInfo.name = character_name;
					cell.UpdateData(cell.index, cell.data);
				}
			}
		}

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
