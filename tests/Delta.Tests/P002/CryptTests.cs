/*
 * Round-trips a small JSON payload through the two file cryptors, inside a temporary folder that
 * is removed on dispose. Each test saves with one key and loads with the same key and with
 * different ones. The file cryptor must throw on a wrong password, while the legacy one also binds
 * a device id and, with a wrong key, can only fail or return other bytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Caldatra.VroidSdk.Unity.Crypt;
using UnityEngine;
using Xunit;

namespace Delta.Tests.P002
{
    public class CryptTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "p002-crypt-" + Guid.NewGuid().ToString("N"));
        readonly byte[] _data = Encoding.UTF8.GetBytes("{\"character_model_id\":\"42\",\"version\":3}");

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        [Fact]
        public void FileCryptor_ReadsBackWithSamePassword_NotWithAnother()
        {
            var path = Path.Combine(_dir, "cache", "version_cache");
            // The folders above the file don't exist yet, so Save has to create them for the read
            // below to succeed.
            new UnityFileCryptor("app-password").Save(path, _data);

            // The stored bytes must differ from the plaintext.
            Assert.NotEqual(_data, File.ReadAllBytes(path));
            Assert.Equal(_data, new UnityFileCryptor("app-password").Load(path));
            Assert.Throws<CryptographicException>(() => new UnityFileCryptor("other-password").Load(path));
        }

        [Fact]
        public void LegacyCryptor_ReadsBackWithSamePasswordAndDevice_NotWithAnotherOfEither()
        {
            var path = Path.Combine(_dir, "local_storage");
            // This save passes no device id. The load below succeeds with
            // SystemInfo.deviceUniqueIdentifier, which shows that is the default.
            new UnityLegacyMultiplayLocalStorageCryptor("app-password").Save(path, _data);

            var sameDevice = new UnityLegacyMultiplayLocalStorageCryptor("app-password", SystemInfo.deviceUniqueIdentifier);
            Assert.Equal(_data, sameDevice.Load(path));
            // The legacy format has no check value: a wrong key fails on padding or yields other bytes.
            Assert.NotEqual(_data, LoadOrNull(new UnityLegacyMultiplayLocalStorageCryptor("other-password", SystemInfo.deviceUniqueIdentifier), path));
            Assert.NotEqual(_data, LoadOrNull(new UnityLegacyMultiplayLocalStorageCryptor("app-password", "another-device"), path));
        }

        /// <summary>
        /// Turns a padding failure into null, so both wrong-key outcomes count as a mismatch.
        /// </summary>
        static byte[] LoadOrNull(UnityLegacyMultiplayLocalStorageCryptor cryptor, string path)
        {
            try { return cryptor.Load(path); }
            catch (CryptographicException) { return null; }
        }
    }
}
