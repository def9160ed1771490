namespace Caldatra.VroidSdk.Api.DataModel
{
    /// <summary>
    /// The error member of an API reply, or one made from a failed request.
    /// </summary>
    public class ApiErrorFormat
    {
        public string code;
        public string message;
    }
}
