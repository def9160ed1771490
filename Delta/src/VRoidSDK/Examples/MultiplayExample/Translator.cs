using Caldatra.VroidSdk.Localize;

namespace VRoidSDK.Examples.MultiplayExample
{
	/// <summary>
	/// The language of the example's texts.
	/// </summary>
	public static class Translator
	{
		public enum Locales
		{
			JA,
			EN,
		}

		/// <summary>Text table in use</summary>
		public static ILocalize Lang { get; set; }
	}
}
