/*
 * Fills one private chat user row from a ProfileInfo: name and uuid go to the display controller,
 * which also takes the online state and, for official users only, the official icon.
 */
using UnityEngine;

using Delta.Ui.Common;

namespace Delta.Ui.GameMenu {
	/// <summary>
	/// Row of one private text chat user: name, uuid, badges and online colour.
	/// </summary>
	public class NodePrivateTextChatUser : NodeBase {

		public class ProfileInfo {
			public string name = "";
			public string uuId = "";
			public bool isOfficial = false;
			public bool isOnline = false;
		}

		[SerializeField]
		private UserBaseInfoDisplayController userBaseInfoDisplayController = null;
		private ProfileInfo profileInfo_ = null;

		public void SetInfo(ProfileInfo profileInfo)
		{
			this.profileInfo_ = profileInfo;
			// Without a display controller the info is only stored and nothing is shown.
			if (this.userBaseInfoDisplayController != null) {
				this.userBaseInfoDisplayController.Setup (profileInfo.name, profileInfo.uuId);
				this.userBaseInfoDisplayController.isOnline = profileInfo.isOnline;
				// A non-official profile sets no icon here, so the controller's icon is left as it
				// was.
				if (profileInfo.isOfficial) {
					this.userBaseInfoDisplayController.SetIcon (UserBaseInfoDisplayController.IconId.Official);
				}
			}
		}
	}
}
