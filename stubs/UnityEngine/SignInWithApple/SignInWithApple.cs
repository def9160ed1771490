// Part of the plain engine stand-in: the sign-in-with-Apple package's result types (no sign-in service here).
namespace UnityEngine.SignInWithApple
{
    public enum UserCredentialState { Revoked = 0, Authorized = 1, NotFound = 2 }

    public struct UserInfo
    {
        public string userId;
        public string email;
        public string displayName;
        public string idToken;
        public string error;
        public UserDetectionStatus userDetectionStatus;
    }

    public enum UserDetectionStatus { LikelyReal = 0, Unknown = 1, Unsupported = 2 }
}
