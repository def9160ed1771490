/*
 * Four connection phases, with Connecting and Disconnecting as the transitional states.
 */
namespace Delta.Ui.GameMenu
{
	public enum ConnectionState
	{
		Disconnected,
		Connecting,
		Connected,
		Disconnecting
	}
}
