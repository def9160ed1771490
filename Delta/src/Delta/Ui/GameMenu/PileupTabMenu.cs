/*
 * Switches between the tabs of a pile-up chat panel and adjusts the shared panel layout for each
 * tab. Initialize selects secondaryStartTab when the message level is -1 and startTab otherwise.
 * OnPressTab records the current tab and shows only the content whose flag matches, through
 * wakeupContent. For tabs other than RTLog, it also sets the input field, the two to-latest
 * objects and the frame offsets on MainMenu.Instance.PileUp from the tab flag and the level.
 * Opening the Private tab marks the direct chat log as read. wakeupContent only touches tabs in
 * pileupTabs, which this class never adds to, so they must be registered from outside.
 */
using Delta;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	public class PileupTabMenu : MenuBase
	{
		[SerializeField] private UiPileupTab startTab;
		[SerializeField] private UiPileupTab secondaryStartTab;
		/// <summary>
		/// 現在のタブ
		/// </summary>
		private UiPileupTab currentTab_ = null;
		/// <summary>
		/// 現在のタブ
		/// </summary>
		public UiPileupTab currentTab { get { return currentTab_; } private set { currentTab_ = value; } }
		/// <summary>
		/// タブのリスト
		/// </summary>
		private List<UiPileupTab> pileupTabs_ = new List<UiPileupTab>();
		/// <summary>
		/// タブのリスト
		/// </summary>
		public List<UiPileupTab> pileupTabs { get { return pileupTabs_; } }

		/// <summary>
		/// With level -1 a null secondaryStartTab leaves no tab selected. Every other level uses
		/// startTab, which may also be null.
		/// </summary>
		public override void Initialize(string option = null)
		{
			// 退室のメッセージ送信可能レベルを取得
			var level = MainMenu.Instance.PileUp.GetOpenMessageUsageEnabledLevel();
			if (level == -1)
			{
				if(secondaryStartTab != null)
				{
					OnPressTab(secondaryStartTab);
				}
			}
			else if(startTab != null)
			{
				OnPressTab(startTab);
			}
		}


		/// <summary>
		/// タブが押された時の処理
		/// </summary>
		/// <param name="contentTab">タブ(表示していた側)</param>
		/// <param name="buttonTab">タブ(ボタン側)</param>
		public void OnPressTab(UiPileupTab contentTab, UiPileupTab buttonTab)
		{
			// A null tab is ignored entirely, leaving currentTab and the layout unchanged.
			if (contentTab != null)
			{
				currentTab = contentTab;
				wakeupContent(contentTab, buttonTab);

				// サイズ
				if (contentTab.pileupTabFlag == PileupTabFlag.RTLog)
				{
					// 何もしない
				}
				else
				{
					// These are the stored default offsets. Only the Area tab gets them back here,
					// and level 0 then overrides its bottom offset.
					var offsetMax = MainMenu.Instance.PileUp.frameAreaPileupContentsOffsetMax;
					var offsetMin = MainMenu.Instance.PileUp.frameAreaPileupContentsOffsetMin;
					// サイズ

					if (contentTab.pileupTabFlag == PileupTabFlag.Area)
					{
						MainMenu.Instance.PileUp.frameAreaPileupContents.offsetMax = offsetMax;
						MainMenu.Instance.PileUp.frameAreaPileupContents.offsetMin = offsetMin;
					}

					// User-list tabs never show the input field, and every other tab starts with
					// input enabled.
					var enableInput = !(contentTab.pileupTabFlag == PileupTabFlag.AreaUserList || contentTab.pileupTabFlag == PileupTabFlag.PrivateUserList);// 入力欄フラグ
					// 退室のメッセージ送信可能レベルを取得
					var level = MainMenu.Instance.PileUp.GetOpenMessageUsageEnabledLevel();
					// Level -1 also hides input on the Area tab. Levels other than -1, 0 and 1
					// leave the input field and the to-latest objects as they were.
					if (level == -1)
					{
						if (contentTab.pileupTabFlag == PileupTabFlag.Area)
						{
							enableInput = false;
						}
						MainMenu.Instance.PileUp.inputField.SetActive(enableInput);
						MainMenu.Instance.PileUp.toLastest1.SetActive(false);
						MainMenu.Instance.PileUp.toLastest2.SetActive(false);
						// Both to-latest objects are hidden, and toLastest chooses which one is
						// referenced later: toLastest1 in every branch except Area at level 0.
						MainMenu.Instance.PileUp.toLastest = MainMenu.Instance.PileUp.toLastest1;
					}
					else if (level == 0)
					{
						// At level 0 the Area tab hides input and keeps the stored offsetMax, but
						// sets the bottom offset to 20, so for stored offsetMin (x, y) the frame
						// gets (x, 20).
						if (contentTab.pileupTabFlag == PileupTabFlag.Area)
						{
							MainMenu.Instance.PileUp.inputField.SetActive(false);
							MainMenu.Instance.PileUp.toLastest1.SetActive(false);
							MainMenu.Instance.PileUp.toLastest2.SetActive(false);
							MainMenu.Instance.PileUp.toLastest = MainMenu.Instance.PileUp.toLastest2;
							MainMenu.Instance.PileUp.frameAreaPileupContents.offsetMax = new Vector2(offsetMax.x, offsetMax.y);
							MainMenu.Instance.PileUp.frameAreaPileupContents.offsetMin = new Vector2(offsetMin.x, 20);
						}
						else
						{
							MainMenu.Instance.PileUp.inputField.SetActive(enableInput);
							MainMenu.Instance.PileUp.toLastest1.SetActive(false);
							MainMenu.Instance.PileUp.toLastest2.SetActive(false);
							MainMenu.Instance.PileUp.toLastest = MainMenu.Instance.PileUp.toLastest1;
						}
					}
					else if (level == 1)
					{
						MainMenu.Instance.PileUp.inputField.SetActive(enableInput);
						MainMenu.Instance.PileUp.toLastest1.SetActive(false);
						MainMenu.Instance.PileUp.toLastest2.SetActive(false);
						MainMenu.Instance.PileUp.toLastest = MainMenu.Instance.PileUp.toLastest1;

					}
				}

				// 既読
				switch (contentTab.pileupTabFlag)
				{
					case PileupTabFlag.RTLog:
						break;
					case PileupTabFlag.RoomUserList:
						break;
					case PileupTabFlag.Private:
						// Only the Private tab marks messages read. RTLog, RoomUserList and any
						// other flag do nothing in this switch.
						Core.Utility.SingletonMonoBehaviour<UiRTDirectTextChatLog>.Instance.AllRead();
						break;
				}
			}
		}

		/// <summary>
		/// タブが押された時の処理
		/// </summary>
		/// <param name="tab">タブ</param>
		/// <param name="enabledChangeTab">タブの変更を有効にするかどうか</param>
		public void OnPressTab(UiPileupTab tab, bool enabledChangeTab = true)
		{
			// Passing false sends a null button tab, so the content switches but every button
			// keeps its current state.
			if (enabledChangeTab)
			{
				OnPressTab(tab, tab);
			}
			else
			{
				OnPressTab(tab, null);
			}
		}


		/// <summary>
		/// コンテンツ表示処理
		/// </summary>
		/// <param name="contentTab"></param>
		/// <param name="buttonTab"></param>
		private void wakeupContent(UiPileupTab contentTab, UiPileupTab buttonTab)
		{
			if (contentTab != null)
			{
				// Tabs are matched by flag, not by reference, so every registered tab that shares
				// the pressed tab's flag shows its content.
				foreach (var tab in pileupTabs)
				{
					// コンテンツ部の切替え処理
					var isTargetContent = tab.pileupTabFlag == contentTab.pileupTabFlag;
					tab.content.SetActive(isTargetContent);

					// ボタン側
					if (buttonTab != null)
					{
						// ボタン部の切替え処理
						var isTargetButton = tab.pileupTabFlag == buttonTab.pileupTabFlag;
						var button = tab.gameObject.GetComponent<Button>();
						if (button != null)
						{
							// ボタンを押せなくして、表示を強調状態にするかどうか
							if (isTargetButton)
							{
								// ボタンを押せなくして、表示を強調状態にする
								button.animationTriggers.disabledTrigger = "Highlighted";
								button.interactable = false;
							}
							else
							{
								// ボタンを押せる状態にする
								button.animationTriggers.disabledTrigger = "Disabled";
								button.interactable = true;
							}
						}
					}
				}
			}
		}
	}
}
