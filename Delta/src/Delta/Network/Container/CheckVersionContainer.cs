/*
 * Sends the app version to check_version and parses the answer: the server's app version, a flag
 * marking a build under review, and the server URLs the client works with.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// バージョンチェック(check_version)
	/// </summary>
	public class CheckVersionContainer
	{
		public static CheckVersionResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<CheckVersionResponse>(json);
		}

		public static BaseRequestData GetRequestData(string app_version)
		{
			var data = new BaseRequestData();
			// The only field sent is the client's version string, passed as given.
			data.AddField("app_version", app_version);
			return data;
		}
	}

	[Serializable]
	public class CheckVersionResponse : BaseResponse
	{
		public CheckVersionData __dat;
	}

	[Serializable]
	public class CheckVersionData
	{
		public string appVersion;				//!< サーバーのアプリバージョン
		public string appStoreUrl;				//!< ストアのURL
		public string assetBundleServerUrl;		//!< AssetBundleサーバーのURL
		public string webViewServerUrl;			//!< WebViewサーバーのURL
		public int isReviewVersion;				//!< 0以外で審査中のバージョン
		public string reviewServerUrl;			//!< レビューサーバーのURL
		public string resWebServerUrl;			//!< 公開リソースサーバーのURL
	}
}
