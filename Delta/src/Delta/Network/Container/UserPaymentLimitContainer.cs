/*
 * Asks the payment limit endpoint about one currency, and parses the reply into the amount billed
 * so far and the billing limit.
 */
using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
    public class UserPaymentLimitContainer
    {
        public const string URL = "payment/limit";

        /// <summary>
        /// Parses the shared WebRequestManager's current JsonText rather than a passed string, so
        /// call it only once the payment/limit reply has arrived.
        /// </summary>
        public static UserPaymentLimitResponse GetResponse()
        {
            UserPaymentLimitResponse response = UnityEngine.JsonUtility.FromJson<UserPaymentLimitResponse>(WebRequestManager.Instance.JsonText);
            return response;
        }
        public static BaseRequestData GetRequestData(string currencyCode)
        {
            var requestData = new BaseRequestData();

            requestData.AddField("currency", currencyCode);

            return requestData;
        }
    }

    [System.Serializable]
    public class UserPaymentLimitResponse : BaseResponse
    {
        public UserPaymentLimitData __dat;
    }

    [System.Serializable]
    public class UserPaymentLimitData
    {
        public int billingAmount; // 利用額
        public int billingLimit;  // 上限額
    }
}
