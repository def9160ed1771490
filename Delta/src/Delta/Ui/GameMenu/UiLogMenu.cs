using System;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// Menu of a held chat log object: shrink, enlarge, release and delete. Its buttons run the
	/// callbacks the holder sets.
	/// </summary>
	public class UiLogMenu : MenuBase
	{
		public Action reduceCallback;
		public Action expandCallback;
		public Action releaseCallback;
		public Action deleteCallback;

		public void OnReduce()
		{
			reduceCallback?.Invoke();
		}

		public void OnExpand()
		{
			expandCallback?.Invoke();
		}

		public void OnRelease()
		{
			releaseCallback?.Invoke();
		}

		public void OnDelete()
		{
			deleteCallback?.Invoke();
		}
	}
}
