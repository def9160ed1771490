using System;
using Caldatra.VroidSdk.Api.DataModel;
using UnityEngine;

namespace VRoidSDK.Examples.MultiplayExample
{
	/// <summary>
	/// Makes sure an account is signed in before going on.
	/// </summary>
	public class BaseController
	{
		/// <summary>
		/// With a stored account, its tokens are refreshed when expired and onLoggedIn runs; without
		/// one (or when the refresh fails) the sign-in page opens, and onResponse runs when it ends.
		/// </summary>
		public void CheckLogin(ApiController apiController, Action<IRenderer> onResponse, Action<Account> onLoggedIn)
		{
			var client = apiController.GetOAuthClient();
			if (!client.IsAccountAccessTokenExist())
			{
				apiController.Login(onResponse, onLoggedIn);
				return;
			}

			client.RefreshCode(onLoggedIn, error =>
			{
				Debug.LogWarning(error.Message);
				apiController.Login(onResponse, onLoggedIn);
			}).GetTokenAsync();
		}
	}
}
