using System;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Networking;
using Caldatra.VroidSdk.Utility;

namespace Caldatra.VroidSdk.Api
{
    /// <summary>
    /// Base of the API classes: the client they send through, and the reading of replies and
    /// failures.
    /// </summary>
    public abstract class ApiBase
    {
        protected readonly IApiRequestable _client;

        protected ApiBase(IApiRequestable client)
        {
            _client = client;
        }

        /// <summary>
        /// Hands the reply's data to onSuccess; a body that cannot be read goes to onError.
        /// </summary>
        protected static void OnSuccessCallback<T>(IHttpResponse response, Action<T> onSuccess, Action<ApiErrorFormat> onError)
        {
            OnSuccessCallback<T>(response, (data, links) => onSuccess?.Invoke(data), onError);
        }

        /// <summary>
        /// Hands the reply's data and paging links to onSuccess.
        /// </summary>
        protected static void OnSuccessCallback<T>(IHttpResponse response, Action<T, ApiLinksFormat> onSuccess,
            Action<ApiErrorFormat> onError)
        {
            ApiResponseTemplate<T> body;
            try
            {
                body = ConvertApiResponse<T>(response);
            }
            catch (Exception e)
            {
                onError?.Invoke(new ApiErrorFormat {message = e.Message});
                return;
            }

            onSuccess?.Invoke(body.data, body._links);
        }

        protected static ApiResponseTemplate<T> ConvertApiResponse<T>(IHttpResponse response)
        {
            return JsonUtil.Deserialize<ApiResponseTemplate<T>>(response.Text);
        }

        protected static ApiErrorFormat ConvertErrorResponse(IHttpResponse response)
        {
            return ResponseUtil.ConvertErrorResponse(response);
        }

        /// <summary>
        /// See ResponseUtil.OnHttpRequestFailed: retry runs after the tokens were refreshed.
        /// </summary>
        protected Action<HttpRequestFailedException> OnHttpRequestFailed(Action<Account> retry, Action<ApiErrorFormat> onError)
        {
            return ResponseUtil.OnHttpRequestFailed(_client, retry, onError);
        }
    }
}
