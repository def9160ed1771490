using NORMEREL.ReuseScroll;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// One row of the ProfileSmall list; the row's node shows the data's info.
	/// </summary>
	public class ProfileSmallGridScrollCell : GridScrollCell<ProfileSmallGridScrollData>
	{
		[SerializeField]
		public NodeProfileSmall node = null;

		public override void UpdateData(int _index, ProfileSmallGridScrollData _data)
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
