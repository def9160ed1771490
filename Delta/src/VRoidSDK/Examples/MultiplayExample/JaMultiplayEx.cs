using System.Collections.Generic;
using Caldatra.VroidSdk.Localize;

namespace VRoidSDK.Examples.MultiplayExample
{
	/// <summary>
	/// Japanese texts of the multiplay example. A key not in the table is given back as is.
	/// </summary>
	public class JaMultiplayEx : ILocalize
	{
		private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

		public string Get(string key)
		{
			return _texts.TryGetValue(key, out var text) ? text : key;
		}
	}
}
