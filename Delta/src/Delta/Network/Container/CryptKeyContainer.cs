/*
 * Builds the form that asks for a binary's decryption key from its id and category.
 */
namespace Delta.Network.Container
{
	/// <summary>
	/// バイナリの復号鍵の取得
	/// </summary>
	public class CryptKeyContainer
	{
		public static BaseRequestData GetRequestData(string binary_id, int category)
		{
			var data = new BaseRequestData();
			data.AddField("binary_id", binary_id);
			data.AddField("category", category);
			return data;
		}
	}
}
