/*
 * A legacy multiplayer local-storage cryptor whose password combines the app password with either
 * this device's Unity identifier or a caller-given one.
 */
using Caldatra.VroidSdk.Crypt;
using UnityEngine;

namespace Caldatra.VroidSdk.Unity.Crypt
{
    public class UnityLegacyMultiplayLocalStorageCryptor : LegacyMultiplayLocalStorageCryptor
    {
        public UnityLegacyMultiplayLocalStorageCryptor(string appPassword) : base(new PasswordGenerator(appPassword, UnityEngine.SystemInfo.deviceUniqueIdentifier)) {}
        /// <summary>
        /// Lets a caller give the identifier instead of reading this device's, so data encrypted on
        /// another device can still be read.
        /// </summary>
        public UnityLegacyMultiplayLocalStorageCryptor(string appPassword, string uniqueIdentifier) : base(new PasswordGenerator(appPassword, uniqueIdentifier)) {}
    }
}
