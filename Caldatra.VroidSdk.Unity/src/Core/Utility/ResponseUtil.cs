using System;
using Caldatra.VroidSdk.Api;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Networking;
using Caldatra.VroidSdk.Oauth;

namespace Caldatra.VroidSdk.Utility
{
    public static class ResponseUtil
    {
        /// <summary>
        /// Handler of a failed API request: a 401 from a signed-in OAuth client refreshes the tokens
        /// and calls onRefreshed with the account (the caller retries there); any other failure, or
        /// a failed refresh, goes to onError.
        /// </summary>
        public static Action<HttpRequestFailedException> OnHttpRequestFailed(IApiRequestable client,
            Action<Account> onRefreshed, Action<ApiErrorFormat> onError)
        {
            return error =>
            {
                if (error.Response != null && error.Response.StatusCode == 401 &&
                    client is Client oauthClient && oauthClient.IsAccountFileExist())
                {
                    oauthClient.ForceRefreshCode(onRefreshed,
                        refreshError => onError?.Invoke(new ApiErrorFormat {message = refreshError.Message})).GetTokenAsync();
                    return;
                }

                onError?.Invoke(ConvertErrorResponse(error.Response, error.Message));
            };
        }

        /// <summary>
        /// The error member of the reply's body, or one made from the status when the body has none.
        /// </summary>
        public static ApiErrorFormat ConvertErrorResponse(IHttpResponse response, string fallbackMessage = null)
        {
            if (response == null)
            {
                return new ApiErrorFormat {message = fallbackMessage};
            }

            try
            {
                var body = JsonUtil.Deserialize<ApiResponseTemplate<object>>(response.Text);
                if (body?.error != null)
                {
                    return body.error;
                }
            }
            catch (Exception)
            {
                // Not a JSON envelope (a network error's text, an HTML page ...).
            }

            return new ApiErrorFormat
            {
                code = response.StatusCode.ToString(),
                message = string.IsNullOrEmpty(response.RawErrorMessage) ? response.Text : response.RawErrorMessage
            };
        }
    }
}
