/*
 * Builds the forms for thumbnail upload and delete. Both send category and character_uuid, and the
 * upload also adds the image bytes as a file part named thumbnail.jpg with type image/jpeg. Both
 * replies are parsed only as the shared BaseResponse.
 */
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// サムネイル(顔アイコンなど)のアップロード(thumbnail/upload)
	/// </summary>
	public class ThumbnailUploadContainer
	{
		public static BaseResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<BaseResponse>(json);
		}

		/// <param name="category">サムネイルの種類</param>
		/// <param name="character_uuid">持ち主</param>
		/// <param name="image">JPEG</param>
		public static BaseRequestData GetRequestData(int category, string character_uuid, byte[] image)
		{
			var data = new BaseRequestData();
			data.AddField("category", category);
			data.AddField("character_uuid", character_uuid);
			// The file name and MIME type are fixed, so whatever bytes are passed in are labelled
			// as JPEG.
			data.AddBinaryData("image", image, "thumbnail.jpg", "image/jpeg");
			return data;
		}
	}

	/// <summary>
	/// サムネイルの削除(/thumbnail/delete)
	/// </summary>
	public class ThumbnailDeleteContainer
	{
		public static BaseResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<BaseResponse>(json);
		}

		public static BaseRequestData GetRequestData(int category, string character_uuid)
		{
			var data = new BaseRequestData();
			data.AddField("category", category);
			data.AddField("character_uuid", character_uuid);
			return data;
		}
	}
}
