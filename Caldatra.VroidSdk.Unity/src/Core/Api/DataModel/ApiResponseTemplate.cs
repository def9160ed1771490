namespace Caldatra.VroidSdk.Api.DataModel
{
    /// <summary>
    /// The envelope of every API reply: data on success, error on failure, and paging links.
    /// </summary>
    public class ApiResponseTemplate<T>
    {
        public T data;
        public ApiErrorFormat error;
        public ApiLinksFormat _links;
    }
}
