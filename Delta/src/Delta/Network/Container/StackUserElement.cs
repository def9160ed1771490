/*
 * Holds a user's name and UUID, each starting as an empty string rather than null.
 */
namespace Delta.Network.Container
{
	public class StackUserElement
	{
		[UnityEngine.Header("ユーザー名")]
		public string username = "";

		[UnityEngine.Header("ユーザーUUID")]
		public string useruuid = "";
	}
}
