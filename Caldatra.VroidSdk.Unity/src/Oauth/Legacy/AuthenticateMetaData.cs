/*
 * An obsolete holder pairing the browser session with the SDK config; the legacy
 * Authentication.Init reads them to build its client and browser authorizer.
 */
using System;

namespace Caldatra.VroidSdk.Unity.Oauth.Legacy
{
    [Obsolete("AuthenticateMetaData is deprecated. Please use Credential")]
    public class AuthenticateMetaData
    {
        public IAuthenticateSession AuthenticateSession { get; private set; }
        public ISdkConfig Config { get; private set; }

        public AuthenticateMetaData(IAuthenticateSession authSession, ISdkConfig config)
        {
            AuthenticateSession = authSession;
            Config = config;
        }
    }
}
