/*
 * Drives a side panel of tabs where each Tab pairs a button with a panel. Choosing a tab shows
 * only its panel, masks the other buttons, copies its icon to the pulldown and refreshes the user
 * or social list it holds. Initialize must run first because it wires the button actions.
 * currentTab starts at the enum's default value.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	public class SideTabMenu : MenuBase
	{
		[System.Serializable]
		public struct Tab
		{
			public MenuBase obj;				// 実態はいろいろ
			public UiColliderSideTabButton btn;	// タブのアイコン
		}

		[SerializeField] private UiColliderCallbacker triggerPulldown;
		[SerializeField] private Image iconPulldown;
		[SerializeField] private GameObject objPulldown;		// 実態はいろいろ
		[SerializeField] private Tab[] tabs;

		private UiColliderSideTabButton.Type currentTab;


		public override void Initialize( string option = null )
		{
			for( int ii=0; ii<tabs.Length; ii++ )
			{
				tabs[ii].btn?.Initialize();
				// Every tab button routes to OnClickTab, which reads the clicked button's own
				// type.
				tabs[ii].btn.ButtonAction = OnClickTab;
			}

			triggerPulldown.ButtonAction = OnSelectPulldown;

			ChangeStyleTabs( currentTab );
		}

		void OnSelectPulldown( UiColliderBase ui )
		{
			// The pulldown is toggled, so each press flips its visibility.
			objPulldown?.SetActive( ! objPulldown.activeSelf );
		}

		public void OnClickTab( UiColliderBase ui )
		{
			var btn = ui as UiColliderSideTabButton;
			objPulldown.SetActive( false );
			// The pulldown icon mirrors the chosen tab's sprite and color.
			iconPulldown.sprite = btn.imgIcon.sprite;
			iconPulldown.color = btn.imgIcon.color;
			ChangeStyleTabs( btn.type );
		}

		public void ChangeStyleTabs( UiColliderSideTabButton.Type selectedType )
		{
			for( int ii=0; ii<tabs.Length; ii++ )
			{
				bool isMask = false;
				bool isActive = true;
				if( selectedType != tabs[ii].btn.type )
				{
					isMask = true;
					isActive = false;
				}

				tabs[ii].btn.Mask( isMask );
				if( tabs[ii].obj != null )
				{
					tabs[ii].obj.gameObject.SetActive( isActive );
				}
			}

			currentTab = selectedType;
			switch( currentTab )
			{
			// Panels are found by casting the tab type to an index, so the tabs array order must
			// match these enum values.
			case UiColliderSideTabButton.Type.User:
				(tabs[(int)currentTab].obj as RoomUserList).UpdateList();
				break;
			case UiColliderSideTabButton.Type.Friend:
			case UiColliderSideTabButton.Type.Favorite:
			case UiColliderSideTabButton.Type.Block:
				(tabs[(int)currentTab].obj as SocialUserList).UpdateList(currentTab);
				break;
			case UiColliderSideTabButton.Type.Guild:
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// On disable, the pulldown is hidden and every tab panel is closed.
		/// </summary>
		public void OnDisable()
		{
			objPulldown?.SetActive( false );

			for( int ii=0; ii<tabs.Length; ii++ )
			{
				tabs[ii].obj?.Close();
			}
		}

		public MenuBase GetSideTab( UiColliderSideTabButton.Type type )
		{
			for( int ii=0; ii<tabs.Length; ii++ )
			{
				if( tabs[ii].btn.type == type )
				{
					return tabs[ii].obj;
				}
			}
			// A type with no matching button returns null.
			return null;		// 何もないとき
		}
	}
}
