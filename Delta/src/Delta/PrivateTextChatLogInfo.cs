/*
 * Serializable record of one private text chat message: log id, sender and receiver uuids, message
 * text and name.
 */
namespace Delta
{
	namespace Ui
	{
		namespace GameMenu
		{
			[System.Serializable]
			public class PrivateTextChatLogInfo
			{
				public PrivateTextChatLogId id;

				public string from_uuid = "";
				public string to_uuid = "";

				public string msg = "";
				public string name = "";
			}
		}
	}
}
