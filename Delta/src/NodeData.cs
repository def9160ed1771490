using Delta.Network.Container;
using Delta.Ui.GameMenu;

/// <summary>
/// Data of one request card (name card trade, private text chat, private voice chat). Only the
/// log info of the card's kind is set.
/// </summary>
public class NodeData
{
	public RoomUserinfo RoomUserInfo = null;
	public NameCardTradeLogInfo NameCardTradeLogInfo = null;
	public PrivateTextChatLogInfo PrivateTextChatLogInfo = null;
	public PrivateVoiceChatLogInfo PrivateVoiceChatLogInfo = null;
	public State NodeState = State.None;
}
