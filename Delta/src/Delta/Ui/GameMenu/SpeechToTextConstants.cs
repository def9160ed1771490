/*
 * Declares a playback-state enum with None at -1, plus UInt32 tab-flag enums whose power-of-two
 * values can be combined with bitwise OR.
 */
using System;

namespace Delta.Ui.GameMenu
{

	public enum State
	{
		None = -1,
		Wait,
		Play
	}

	[Serializable]
	public enum LogTabFlag : UInt32
	{
		All = 1,
		Chat = 2,
		Tip = 4,
		Log = 8
	}

	[Serializable]
	public enum PileupTabFlag : UInt32
	{
		RTLog = 1,
		RoomUserList = 2,
		PrivateVoiceChatUserList = 4,
		Area = 8,
		Private = 16,
		AreaUserList = 32,
		PrivateUserList = 64,
	}
}
