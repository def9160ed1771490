using Delta.Network.Container;
using NORMEREL.ReuseScroll;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// One parallel sub-room: its name and occupancy. A tap passes the cell to the data's
	/// mSelectCellDlg.
	/// </summary>
	public class NodeParallelArea : GridScrollCell<ParallelAreaGridScrollData>
	{
		[SerializeField]
		private Text roomName = null;
		[SerializeField]
		private Text roomJoinMember = null;

		public override void UpdateData(int _index, ParallelAreaGridScrollData _data)
		{
			base.UpdateData(_index, _data);

			EventAreaInfo info = _data.eventAreaInfo;
			if (info == null || info.parallelInfos == null || info.parallelInfos.Length <= _data.id)
			{
				return;
			}
			var parallelInfo = info.parallelInfos[_data.id];
			if (roomName != null)
			{
				// Index 0 keeps the bare area name, as AreaDetail shows it.
				roomName.text = EventAreaInfo.GetAreaName(info.name);
				if (_data.id != 0)
				{
					roomName.text += parallelInfo.parallelNum;
				}
			}
			if (roomJoinMember != null)
			{
				roomJoinMember.text = parallelInfo.joinRealNum + "/" + info.joinMax;
			}
		}

		public void OnSelectCell()
		{
			if (mData.mSelectCellDlg != null)
			{
				mData.mSelectCellDlg(mIndex, mData);
			}
		}
	}
}
