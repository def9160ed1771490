// Stand-in for the SL screen-capture library (a screen-capture device). There is no desktop to read here:
// the stand-in keeps one or more monitors with a pixel buffer each (BGRA, four bytes a pixel), which stays
// black until something writes into it through StandInDesktop. A capture manager started for some monitors
// runs on a worker thread and, at its frame interval, hands each monitor's current frame to the new-frame
// callbacks and the cursor's position and image to the mouse callbacks.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace SL
{
    // Every type is nested in Screen_Capture, as the callers import them with `using static SL.Screen_Capture`.
    public static class Screen_Capture
    {
        public struct Point
        {
            public int x;
            public int y;

            public Point(int x, int y)
            {
                this.x = x;
                this.y = y;
            }

            public static bool operator ==(Point a, Point b) { return a.x == b.x && a.y == b.y; }
            public static bool operator !=(Point a, Point b) { return !(a == b); }
            public override bool Equals(object obj) { return obj is Point p && p == this; }
            public override int GetHashCode() { return (x * 397) ^ y; }
            public override string ToString() { return $"({x}, {y})"; }
        }

        public struct CaptureRect
        {
            public int left;
            public int top;
            public int width;
            public int height;

            public CaptureRect(int left, int top, int width, int height)
            {
                this.left = left;
                this.top = top;
                this.width = width;
                this.height = height;
            }
        }

        /// <summary>A frame handed to a callback: its size and a pointer to its BGRA pixels.</summary>
        public class Image
        {
            public CaptureRect Bounds { get; private set; }
            public IntPtr Data { get; private set; }

            internal Image(CaptureRect bounds, IntPtr data)
            {
                Bounds = bounds;
                Data = data;
            }
        }

        public class Monitor
        {
            public int Id { get; private set; }
            public string Name { get; private set; }
            public CaptureRect Bounds { get; private set; }
            internal byte[] Pixels;

            internal Monitor(int id, string name, CaptureRect bounds)
            {
                Id = id;
                Name = name;
                Bounds = bounds;
                Pixels = new byte[bounds.width * bounds.height * 4];
            }

            public override string ToString() { return $"Monitor {Id} \"{Name}\" {Bounds.width}x{Bounds.height} at ({Bounds.left}, {Bounds.top})"; }
        }

        public class MousePoint
        {
            public Point Position { get; private set; }

            internal MousePoint(Point position)
            {
                Position = position;
            }
        }

        public class MonitorType
        {
        }

        /// <summary>What to capture (the monitors, asked for again at each start) and who to tell.</summary>
        public class CaptureConfigurationData<T>
        {
            internal Func<Monitor[]> monitors;
            internal readonly List<Action<Image, Monitor>> frameCallbacks = new List<Action<Image, Monitor>>();
            internal readonly List<Action<Image, MousePoint>> mouseCallbacks = new List<Action<Image, MousePoint>>();
        }

        public static class CaptureConfiguration
        {
            public static CaptureConfigurationData<MonitorType> CreateCaptureConfiguration(Func<Monitor[]> monitors)
            {
                return new CaptureConfigurationData<MonitorType> { monitors = monitors };
            }
        }

        /// <summary>The stand-in's desktop: its monitors, their pixels and the cursor.</summary>
        public static class StandInDesktop
        {
            internal static readonly object locker = new object();
            /// <summary>
            /// Until SetMonitors runs there is one fixed 1920x1080 monitor at the origin, where the
            /// library would list the system's own displays.
            /// </summary>
            internal static readonly List<Monitor> monitors = new List<Monitor> { new Monitor(0, "Monitor0", new CaptureRect(0, 0, 1920, 1080)) };
            internal static Point cursor = new Point(0, 0);
            internal static CaptureRect cursorBounds = new CaptureRect(0, 0, 32, 32);
            /// <summary>
            /// The cursor image is a fixed 32x32 buffer of zero bytes that nothing here rewrites,
            /// where the library hands over the system cursor's shape.
            /// </summary>
            internal static byte[] cursorPixels = new byte[32 * 32 * 4];

            /// <summary>Replaces the monitors with ones of the given sizes (all black).</summary>
            public static void SetMonitors(params CaptureRect[] bounds)
            {
                lock (locker)
                {
                    monitors.Clear();
                    for (int i = 0; i < bounds.Length; i++)
                    {
                        monitors.Add(new Monitor(i, "Monitor" + i, bounds[i]));
                    }
                }
            }

            /// <summary>Writes BGRA pixels into a monitor's frame (as much as fits).</summary>
            public static void WritePixels(int monitorIndex, byte[] bgra)
            {
                lock (locker)
                {
                    byte[] dst = monitors[monitorIndex].Pixels;
                    Buffer.BlockCopy(bgra, 0, dst, 0, Math.Min(bgra.Length, dst.Length));
                }
            }

            public static void MoveCursor(int x, int y)
            {
                lock (locker)
                {
                    cursor = new Point(x, y);
                }
            }
        }

        public class ScreenCaptureManager : IDisposable
        {
            private readonly CaptureConfigurationData<MonitorType> config_;
            private readonly Thread thread_;
            private volatile bool running_ = true;
            private int frameIntervalMs_ = 100;
            private int mouseIntervalMs_ = 100;

            internal ScreenCaptureManager(CaptureConfigurationData<MonitorType> config)
            {
                config_ = config;
                thread_ = new Thread(Run) { IsBackground = true, Name = "SL.ScreenCapture" };
                thread_.Start();
            }

            public void setFrameChangeInterval(int milliseconds) { frameIntervalMs_ = Math.Max(1, milliseconds); }
            public void setMouseChangeInterval(int milliseconds) { mouseIntervalMs_ = Math.Max(1, milliseconds); }

            private void Run()
            {
                DateTime nextFrame = DateTime.UtcNow;
                DateTime nextMouse = DateTime.UtcNow;
                while (running_)
                {
                    DateTime now = DateTime.UtcNow;
                    if (now >= nextFrame)
                    {
                        nextFrame = now.AddMilliseconds(frameIntervalMs_);
                        Monitor[] monitors = config_.monitors != null ? config_.monitors() : new Monitor[0];
                        foreach (Monitor monitor in monitors)
                        {
                            byte[] copy;
                            lock (StandInDesktop.locker) { copy = (byte[])monitor.Pixels.Clone(); }
                            Deliver(copy, monitor.Bounds, img => { foreach (var cb in config_.frameCallbacks) { cb(img, monitor); } });
                        }
                    }
                    // The mouse callbacks fire at every interval even when the cursor has not
                    // moved, unlike the library, which calls them only when the cursor's position
                    // or image changes.
                    if (now >= nextMouse)
                    {
                        nextMouse = now.AddMilliseconds(mouseIntervalMs_);
                        byte[] copy;
                        CaptureRect bounds;
                        MousePoint point;
                        lock (StandInDesktop.locker)
                        {
                            copy = (byte[])StandInDesktop.cursorPixels.Clone();
                            bounds = StandInDesktop.cursorBounds;
                            point = new MousePoint(StandInDesktop.cursor);
                        }
                        Deliver(copy, bounds, img => { foreach (var cb in config_.mouseCallbacks) { cb(img, point); } });
                    }
                    Thread.Sleep(1);
                }
            }

            private void Deliver(byte[] pixels, CaptureRect bounds, Action<Image> call)
            {
                GCHandle handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
                try
                {
                    call(new Image(bounds, handle.AddrOfPinnedObject()));
                }
                finally
                {
                    handle.Free();
                }
            }

            public void Dispose()
            {
                running_ = false;
                if (thread_ != Thread.CurrentThread)
                {
                    thread_.Join();
                }
            }
        }

        public static Monitor[] GetMonitors()
        {
            lock (StandInDesktop.locker)
            {
                return StandInDesktop.monitors.ToArray();
            }
        }

        public static void onNewFrame(CaptureConfigurationData<MonitorType> config, Action<Image, Monitor> callback)
        {
            config.frameCallbacks.Add(callback);
        }

        public static void onMouseChanged(CaptureConfigurationData<MonitorType> config, Action<Image, MousePoint> callback)
        {
            config.mouseCallbacks.Add(callback);
        }

        public static ScreenCaptureManager start_capturing(CaptureConfigurationData<MonitorType> config)
        {
            return new ScreenCaptureManager(config);
        }
    }
}
