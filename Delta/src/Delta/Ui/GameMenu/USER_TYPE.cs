/*
 * Two user kinds, Guest as 0 and Staff as 1.
 */
namespace Delta.Ui.GameMenu
{
	public enum USER_TYPE
	{
		Guest,
		Staff
	}
}
