/*
 * Builds the binary/download form from category, platform, binary id and version; the answer is
 * raw bytes, which GetResponse hands back as the same array.
 */
namespace Delta.Network.Container
{
	/// <summary>
	/// バイナリのダウンロード(binary/download)。レスポンスはバイナリそのもの
	/// </summary>
	public class BinaryDownloadContainer
	{
		/// <summary>
		/// 受信したバイナリ(変換はしない)
		/// </summary>
		public static byte[] GetResponse(byte[] data)
		{
			return data;
		}

		public static BaseRequestData GetRequestData(int category, int device_platform, string binary_id, int version)
		{
			var data = new BaseRequestData();
			data.AddField("category", category);
			data.AddField("device_platform", device_platform);
			data.AddField("binary_id", binary_id);
			data.AddField("version", version);
			return data;
		}
	}
}
