using System.Security.Cryptography;
using System.Text;

namespace Caldatra.VroidSdk.Crypt
{
    /// <summary>
    /// Joins the application's password with an identifier (usually the device's), so a key made
    /// from it differs per application and per device.
    /// </summary>
    public sealed class PasswordGenerator
    {
        private readonly string _appPassword;
        private readonly string _uniqueIdentifier;

        public PasswordGenerator(string appPassword, string uniqueIdentifier)
        {
            _appPassword = appPassword;
            _uniqueIdentifier = uniqueIdentifier;
        }

        /// <summary>
        /// The same two inputs always give the same password bytes.
        /// </summary>
        public byte[] Generate()
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(_appPassword + "\n" + _uniqueIdentifier));
            }
        }
    }
}
