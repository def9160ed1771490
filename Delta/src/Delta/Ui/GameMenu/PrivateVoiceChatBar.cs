/*
 * Private voice chat info bar whose button leaves the voice chat through the manager.
 */
using Delta.Core.Utility;


namespace Delta.Ui.GameMenu
{
	public class PrivateVoiceChatBar : PrivateInfoMenuBase
	{
		public override void ButtonAction()
		{
			PrivateVoiceChatManager.Instance.SendLeave();
		}
	}
}
