using System;

namespace Delta.Network.Container
{
	/// <summary>
	/// エモートのショートカット3枠に登録したエモートID(空きは0)。エモート一覧APIの応答に入る
	/// </summary>
	[Serializable]
	public class EmoteShortcutInfo
	{
		public int shortcut1Id;
		public int shortcut2Id;
		public int shortcut3Id;
	}
}
