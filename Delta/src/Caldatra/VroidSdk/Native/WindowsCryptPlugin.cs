/*
 * Registers the native encryption and decryption entry points from the VroidSdkCrypt library with
 * NativeCryptFunctions once per run, and releases them through Dispose.
 */
using System;
using System.Runtime.InteropServices;
using Caldatra.VroidSdk.Crypt;
using UnityEngine;

namespace Caldatra.VroidSdk.Native
{
    public static class WindowsCryptPlugin
    {
        /// <summary>
        /// Unity calls this at startup; the Initialized flag makes any later call do nothing.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        public static void Initialize()
        {
            if (Initialized) return;
            Initialized = true;

            NativeCryptFunctions.Initialize(new NativeCryptFunctions.Delegates
            {
                Encrypt = NativeMethods.Encrypt,
                Decrypt = NativeMethods.Decrypt
            });
        }

        public static void Dispose()
        {
            NativeCryptFunctions.Dispose();
        }

        private static bool Initialized = false;

        /// <summary>
        /// P/Invoke bindings that take raw buffer pointers with byte sizes; Decrypt also reports
        /// how many bytes it wrote through its out parameter.
        /// </summary>
        private static class NativeMethods
        {
            private const string DllName = "VroidSdkCrypt";

            [DllImport(DllName, EntryPoint = "Encrypt")]
            internal static extern int Encrypt(IntPtr dst, int dstSizeInBytes, IntPtr src, int srcSizeInBytes,
                IntPtr key, int keySizeInBytes, IntPtr iv, int ivSizeInBytes);

            [DllImport(DllName, EntryPoint = "Decrypt")]
            internal static extern int Decrypt(IntPtr dst, int dstSizeInBytes, out int pDstWrittenSizeInBytes,
                IntPtr src, int srcSizeInBytes, IntPtr key, int keySizeInBytes, IntPtr iv, int ivSizeInBytes);
        }
    }
}
