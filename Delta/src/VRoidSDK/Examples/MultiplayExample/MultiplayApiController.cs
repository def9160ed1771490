/*
 * Wraps a MultiplayApi built over the given OAuth client and forwards its download-license request
 * for a character model.
 */
using System;
using Caldatra.VroidSdk.Api;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Oauth;

namespace VRoidSDK.Examples.MultiplayExample
{
	/// <summary>
	/// The multiplay API over the signed-in client.
	/// </summary>
	public class MultiplayApiController
	{
		private readonly MultiplayApi _api;

		public MultiplayApiController(Client client)
		{
			_api = new MultiplayApi(client);
		}

		public void PostDownloadLicenses(string characterModelId, Action<DownloadLicense> onSuccess, Action<ApiErrorFormat> onError)
		{
			// onSuccess and onError go to the API unchanged, so the API decides which one runs.
			_api.PostDownloadLicenses(characterModelId, onSuccess, onError);
		}
	}
}
