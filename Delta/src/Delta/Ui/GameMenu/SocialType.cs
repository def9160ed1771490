/*
 * Relationship categories for users. Unkown is spelled as it stands and equals 4.
 */
namespace Delta.Ui.GameMenu
{
	public enum SocialType
	{
		Friend,     // 0
		Favorite,   // 1
		Blocked,    // 2
		Requested,  // 3
		Unkown,     // 4
	}
}
