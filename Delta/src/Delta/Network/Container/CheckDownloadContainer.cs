/*
 * Sends the language to check_download and parses the answer into two version lists, one for
 * master data and one for AssetBundles, each entry naming its item along with a size and a version
 * number.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// ダウンロードが必要なデータのバージョン一覧(check_download)
	/// </summary>
	public class CheckDownloadContainer
	{
		public static CheckDownloadResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<CheckDownloadResponse>(json);
		}

		public static BaseRequestData GetRequestData(string language)
		{
			var data = new BaseRequestData();
			data.AddField("language", language);
			return data;
		}

		/// <summary>
		/// マスターデータのバージョン
		/// </summary>
		[Serializable]
		public class MasterVersionInfo
		{
			public string name;		//!< マスター名
			public int size;		//!< サイズ
			public int modified;	//!< 更新日時(バージョンとして比較する)
		}

		/// <summary>
		/// AssetBundleのバージョン
		/// </summary>
		[Serializable]
		public class AssetBundleVersionInfo
		{
			public string name;		//!< AssetBundle名
			public int version;		//!< バージョン
			public int size;		//!< サイズ
		}
	}

	[Serializable]
	public class CheckDownloadResponse : BaseResponse
	{
		public CheckDownloadData __dat;
	}

	[Serializable]
	public class CheckDownloadData
	{
		/// <summary>
		/// Both lists are plain arrays of the nested types declared in CheckDownloadContainer, so
		/// JsonUtility fills them directly.
		/// </summary>
		public CheckDownloadContainer.MasterVersionInfo[] masterVersionList;
		public CheckDownloadContainer.AssetBundleVersionInfo[] assetBundleVersionList;
	}
}
