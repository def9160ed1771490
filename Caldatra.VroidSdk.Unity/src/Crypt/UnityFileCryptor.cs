/*
 * Ties file encryption to this device by building the password generator from the app password and
 * Unity's device unique identifier.
 */
using Caldatra.VroidSdk.Crypt;
using UnityEngine;

namespace Caldatra.VroidSdk.Unity.Crypt
{
    public sealed class UnityFileCryptor : FileCryptor
    {
        private static readonly string s_deviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;

        public UnityFileCryptor(string appPassword): base(new PasswordGenerator(appPassword, s_deviceUniqueIdentifier)) {}
    }
}
