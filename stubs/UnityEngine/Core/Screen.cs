// Part of the plain engine stand-in: Screen (a window size kept as plain state; no display).
using System;

namespace UnityEngine
{
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5 }
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public sealed class Screen
    {
        static int s_width = 1920, s_height = 1080;

        public static int width { get { return s_width; } }
        public static int height { get { return s_height; } }
        /// <summary>
        /// Fixed at 96, whereas Unity reports the display's actual dpi.
        /// </summary>
        public static float dpi { get { return 96f; } }
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static Rect safeArea { get { return new Rect(0f, 0f, s_width, s_height); } }
        public static Resolution currentResolution { get { return new Resolution { width = s_width, height = s_height, refreshRate = 60 }; } }
        public static Resolution[] resolutions { get { return new[] { currentResolution }; } }
        public static Rect[] cutouts { get { return new Rect[0]; } }

        public static void SetResolution(int width, int height, bool fullscreen) { s_width = width; s_height = height; fullScreen = fullscreen; }
        /// <summary>
        /// The preferred refresh rate is ignored, whereas Unity tries to use it.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) { SetResolution(width, height, fullscreen); }
        public static void SetResolution(int width, int height, FullScreenMode mode) { s_width = width; s_height = height; fullScreenMode = mode; }
    }
}
