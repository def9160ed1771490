/*
 * Builds the form that sets the three emote shortcuts, each an emote master id, with 0 for an
 * empty slot as in EmoteShortcutInfo.
 */
namespace Delta.Network.Container
{
	/// <summary>
	/// エモートのショートカットの更新(/emote/shortcut/update)
	/// </summary>
	public class EmoteShortcutUpdateContainer
	{
		public static BaseRequestData GetRequestData(int shortcut1_id, int shortcut2_id, int shortcut3_id)
		{
			var data = new BaseRequestData();
			data.AddField("shortcut1_id", shortcut1_id);
			data.AddField("shortcut2_id", shortcut2_id);
			data.AddField("shortcut3_id", shortcut3_id);
			return data;
		}
	}
}
