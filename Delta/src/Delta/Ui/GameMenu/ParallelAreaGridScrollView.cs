using NORMEREL.ReuseScroll;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// パラレルエリアの選択 スクロール
	/// </summary>
	public class ParallelAreaGridScrollView : GridScrollView<NodeParallelArea, ParallelAreaGridScrollData>
	{
		/// <summary>
		/// スクロールビュー消去
		/// </summary>
		public void Clear()
		{
			ClearListView();
		}
	}
}
