/*
 * An obsolete platform hook that opens a login URL for a given URL scheme and later cleans up.
 */
using System;

namespace Caldatra.VroidSdk.Unity.Oauth.Legacy
{
    [Obsolete("IAuthenticateSession is deprecated. Please use IBrowserControllable")]
    public interface IAuthenticateSession
    {
        void OpenURL(string url, string urlScheme);
        void CleanUp();
    }
}
