using NORMEREL.ReuseScroll;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// One row of the PrivateTextChatUser list; the row's node shows the data's info.
	/// </summary>
	public class PrivateTextChatUserGridScrollCell : GridScrollCell<PrivateTextChatUserGridScrollData>
	{
		[SerializeField]
		public NodePrivateTextChatUser node = null;

		public override void UpdateData(int _index, PrivateTextChatUserGridScrollData _data)
		{
			base.UpdateData(_index, _data);

			if (node != null && _data.uiInfo != null)
			{
				node.SetInfo(_data.uiInfo);
			}
		}

		/// <summary>
		/// Passes the row's current data to its select function. Reused rows change data, so
		/// the data is read at click time.
		/// </summary>
		public void OnSelect()
		{
			mData?.selectFunc?.Invoke(mData);
		}
	}
}
