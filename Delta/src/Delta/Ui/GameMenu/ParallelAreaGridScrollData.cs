using Delta.Network.Container;
using NORMEREL.ReuseScroll;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// Data of one parallel sub-room of an area.
	/// </summary>
	public class ParallelAreaGridScrollData : GridScrollData
	{
		/// <summary>
		/// セルのタップのデリゲート
		/// </summary>
		public delegate void SelectCellDlg(int _index, ParallelAreaGridScrollData _data);
		public SelectCellDlg mSelectCellDlg;

		/// <summary>
		/// Index of the sub-room in eventAreaInfo.parallelInfos.
		/// </summary>
		public uint id { get; set; }

		/// <summary>
		/// エリアの情報
		/// </summary>
		public EventAreaInfo eventAreaInfo { get; set; }
	}
}
