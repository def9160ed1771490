/*
 * Holds one OAuth client, the browser it signs in through and a DefaultApi built on that client.
 * All three are created once in the constructor and shared by every call. Login and Logout act on
 * the client's account. The other methods hand their arguments and callbacks straight to the API,
 * so results and errors arrive only through those callbacks, never as return values.
 */
using System;
using System.Collections.Generic;
using Caldatra.VroidSdk;
using Caldatra.VroidSdk.Api;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Api.Params;
using Caldatra.VroidSdk.Browser;
using Caldatra.VroidSdk.Networking.Drivers;
using Caldatra.VroidSdk.Oauth;
using UnityEngine;

namespace VRoidSDK.Examples.MultiplayExample
{
	/// <summary>
	/// Sign-in and the account's API calls: one OAuth client, its browser and the API over it.
	/// </summary>
	public class ApiController
	{
		private readonly Client _client;
		private readonly IManualCodeRegistrable _browser;
		private readonly DefaultApi _api;

		/// <summary>
		/// The browser and the API are both built from the client, so the client has to be created
		/// first.
		/// </summary>
		public ApiController(ISdkConfig config, IHttpConnectionDriver driver)
		{
			_client = OauthProvider.CreateOauthClient(config, driver);
			_browser = BrowserProvider.Create(_client, config);
			_api = new DefaultApi(_client);
		}

		public Client GetOAuthClient()
		{
			return _client;
		}

		/// <summary>
		/// Returns the same DefaultApi instance, seen through its download-license interface.
		/// </summary>
		public IDownloadLicensePublishable GetDownloadLicensePublishable()
		{
			return _api;
		}

		/// <summary>
		/// Opens the sign-in page; onResponse runs once it has ended, after onLoggedIn on success.
		/// </summary>
		public void Login(Action<IRenderer> onResponse, Action<Account> onLoggedIn = null)
		{
			// GetTokenAsync starts the flow. onResponse is given null whether sign-in succeeds or
			// fails, and onLoggedIn may be left out.
			_client.AuthCode(_browser, account =>
			{
				onLoggedIn?.Invoke(account);
				onResponse?.Invoke(null);
			}, error =>
			{
				// On failure only the error message is logged; the caller learns of the failure
				// only because onLoggedIn is not called.
				Debug.LogError(error.Message);
				onResponse?.Invoke(null);
			}).GetTokenAsync();
		}

		/// <summary>
		/// Forgets the signed-in account.
		/// </summary>
		public void Logout(Action<IRenderer> onResponse)
		{
			_client.ReleaseAuthorizedAccount();
			// Unlike Login, onResponse runs right away, before Logout returns.
			onResponse?.Invoke(null);
		}

		/// <summary>
		/// count and both callbacks are passed through unchanged; nothing is checked or cached
		/// here.
		/// </summary>
		public void GetAccountCharacterModels(int count, Action<List<CharacterModel>, ApiLinksFormat> onSuccess, Action<ApiErrorFormat> onError)
		{
			_api.GetAccountCharacterModels(count, onSuccess, onError);
		}

		public void GetHearts(int count, Action<List<CharacterModel>, ApiLinksFormat> onSuccess, Action<ApiErrorFormat> onError)
		{
			_api.GetHearts(count, onSuccess, onError);
		}

		public void GetCharacterModelsProperty(string characterModelId, Action<CharacterModelProperty> onSuccess, Action<ApiErrorFormat> onError)
		{
			_api.GetCharacterModelsProperty(characterModelId, onSuccess, onError);
		}

		public void GetCharacterModels(string characterModelId, Action<CharacterModelDetail> onSuccess, Action<ApiErrorFormat> onError)
		{
			_api.GetCharacterModels(characterModelId, onSuccess, onError);
		}

		/// <summary>
		/// onProgress receives the upload progress reported by the API for the image upload.
		/// </summary>
		public void PostArtworkMediaImages(PostArtworkMediaImagesParams requestParams, Action<ArtworkMedium> onSuccess, Action<float> onProgress, Action<ApiErrorFormat> onError)
		{
			_api.PostArtworkMediaImages(requestParams, onSuccess, onProgress, onError);
		}

		public void PostArtworks(PostArtworksParams requestParams, Action<ArtworkDetail> onSuccess, Action<ApiErrorFormat> onError)
		{
			_api.PostArtworks(requestParams, onSuccess, onError);
		}
	}
}
