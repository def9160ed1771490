/*
 * Serializable record of one private voice chat entry: log id, channel id, sender and receiver
 * uuids, message text and name.
 */
namespace Delta
{
	namespace Ui
	{
		namespace GameMenu
		{
			[System.Serializable]
			public class PrivateVoiceChatLogInfo
			{
				public PrivateVoiceChatLogId id;

				public string channelId = "";
				public string from_uuid = "";
				public string to_uuid = "";

				public string msg = "";
				public string name = "";
			}
		}
	}
}
