namespace Caldatra.VroidSdk.Api.DataModel
{
    /// <summary>
    /// The _links member of a list reply (its paging links).
    /// </summary>
    public class ApiLinksFormat
    {
    }
}
