/*
 * Returns two hard-coded version strings; changing them means editing these literals.
 */
namespace PelnoTia
{
	/// <summary>
	/// Normerel用DLLバージョン情報
	/// </summary>
	public class MvcDLL
	{
		public static string GetVersion()
		{
			return "1.0.3.0";
		}
		public static string GetInformationalVersion()
		{
			return "1.0.0.0";
		}
	}
}
