using UnityEngine;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// One tab of a PileupTabMenu: its flag and the content it shows. The tab joins the menu above
	/// it when it wakes, and a press of its button asks that menu to switch to it.
	/// </summary>
	public class UiPileupTab : MonoBehaviour
	{
		[SerializeField] private PileupTabFlag pileupTabFlag_ = PileupTabFlag.RTLog;
		[SerializeField] private GameObject content_ = null;

		public PileupTabFlag pileupTabFlag { get { return pileupTabFlag_; } }
		public GameObject content { get { return content_; } }

		private PileupTabMenu menu_ = null;

		private void Awake()
		{
			menu_ = GetComponentInParent<PileupTabMenu>();
			if (menu_ != null && !menu_.pileupTabs.Contains(this))
			{
				menu_.pileupTabs.Add(this);
			}
		}

		private void OnDestroy()
		{
			if (menu_ != null)
			{
				menu_.pileupTabs.Remove(this);
			}
		}

		/// <summary>
		/// タブのボタンが押された時の処理
		/// </summary>
		public void OnClick()
		{
			if (menu_ != null)
			{
				menu_.OnPressTab(this);
			}
		}
	}
}
