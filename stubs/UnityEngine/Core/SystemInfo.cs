// Part of the plain engine stand-in: SystemInfo, read from the running machine.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
    public enum OperatingSystemFamily { Other = 0, MacOSX = 1, Windows = 2, Linux = 3 }
    public enum BatteryStatus { Unknown = 0, Charging = 1, Discharging = 2, NotCharging = 3, Full = 4 }

    public sealed class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";
        static string s_id;

        // a SHA-1 of the machine's id (machine-id file, else host name): stable per machine
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_id != null) return s_id;
                string seed = null;
                foreach (var f in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                    if (File.Exists(f)) { seed = File.ReadAllText(f).Trim(); break; }
                if (string.IsNullOrEmpty(seed)) seed = Environment.MachineName;
                using (var sha = SHA1.Create())
                {
                    var sb = new StringBuilder();
                    foreach (var b in sha.ComputeHash(Encoding.UTF8.GetBytes(seed))) sb.Append(b.ToString("x2"));
                    return s_id = sb.ToString();
                }
            }
        }

        public static string deviceName { get { return Environment.MachineName; } }
        public static string deviceModel { get { return "PC"; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }

        public static OperatingSystemFamily operatingSystemFamily
        {
            get
            {
                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.Win32NT: return OperatingSystemFamily.Windows;
                    case PlatformID.MacOSX: return OperatingSystemFamily.MacOSX;
                    case PlatformID.Unix: return OperatingSystemFamily.Linux;
                    default: return OperatingSystemFamily.Other;
                }
            }
        }

        /// <summary>
        /// A fixed string rather than the CPU's name, which Unity gives. Likewise the frequency
        /// below is always 0 and the memory size always 8192, where Unity reports the machine's
        /// real megahertz and megabytes.
        /// </summary>
        public static string processorType { get { return Environment.Is64BitProcess ? "x86_64 or arm64" : "32-bit"; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int processorFrequency { get { return 0; } }
        public static int systemMemorySize { get { return 8192; } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVendor { get { return "None"; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
        public static int graphicsDeviceID { get { return 0; } }
        public static int graphicsDeviceVendorID { get { return 0; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int graphicsShaderLevel { get { return 50; } }
        public static bool graphicsMultiThreaded { get { return false; } }
        public static int maxTextureSize { get { return 16384; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsAccelerometer { get { return false; } }
        public static bool supportsLocationService { get { return false; } }
        public static bool supportsVibration { get { return false; } }
        public static bool supportsAudio { get { return true; } }
        public static bool supportsInstancing { get { return true; } }
        public static bool supportsComputeShaders { get { return false; } }
        public static float batteryLevel { get { return -1f; } }
        public static BatteryStatus batteryStatus { get { return BatteryStatus.Unknown; } }
    }
}
