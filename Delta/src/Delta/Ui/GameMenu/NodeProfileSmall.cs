using UnityEngine;

using Delta.Ui.Common;

namespace Delta.Ui.GameMenu {
	/// <summary>
	/// Small profile card: name, uuid, badges and online colour of one user.
	/// </summary>
	public class NodeProfileSmall : NodeBase {

		public class ProfileInfo {
			public string name = "";
			public string uuId = "";
			public bool isOfficial = false;
			public bool isOnline = false;
			public bool isVisibleVoiceChatMode = false;
		}

		[SerializeField]
		private UserBaseInfoDisplayController userBaseInfoDisplayController = null;
		/// <summary>
		/// Voice chat mode mark, shown only when the info asks for it.
		/// </summary>
		[SerializeField]
		private GameObject voiceChatMode = null;

		private ProfileInfo profileInfo_ = null;

		public void SetInfo(ProfileInfo profileInfo)
		{
			this.profileInfo_ = profileInfo;
			if (this.userBaseInfoDisplayController != null) {
				this.userBaseInfoDisplayController.Setup (profileInfo.name, profileInfo.uuId);
				this.userBaseInfoDisplayController.isOnline = profileInfo.isOnline;
				if (profileInfo.isOfficial) {
					this.userBaseInfoDisplayController.SetIcon (UserBaseInfoDisplayController.IconId.Official);
				}
			}
			if (this.voiceChatMode != null) {
				this.voiceChatMode.SetActive (profileInfo.isVisibleVoiceChatMode);
			}
		}
	}
}
