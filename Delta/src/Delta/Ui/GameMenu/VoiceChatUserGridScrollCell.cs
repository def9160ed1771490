using NORMEREL.ReuseScroll;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// One row of the VoiceChatUser list; the row's node shows the data's info.
	/// </summary>
	public class VoiceChatUserGridScrollCell : GridScrollCell<VoiceChatUserGridScrollData>
	{
		[SerializeField]
		public NodeVoiceChatUser node = null;

		public override void UpdateData(int _index, VoiceChatUserGridScrollData _data)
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
