namespace Caldatra.VroidSdk.Oauth
{
    /// <summary>
    /// Something that obtains the authorization code of the browser sign-in flow.
    /// </summary>
    public interface IAuthCodeObtainable
    {
    }
}
