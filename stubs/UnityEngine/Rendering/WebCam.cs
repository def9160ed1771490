// Part of the plain engine stand-in: the engine's WebCamTexture, a camera device. Like the Microphone stand-in, the
// devices are a list of names (one "Stand-in Camera" unless StandInSetDevices changes it) and a device sees nothing
// by itself: the frame given to StandInFeed is what its playing textures show, at the frame's size, until the next
// one; a device never fed shows black frames of the requested size (640x480 when none is asked for).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
        public WebCamKind kind { get; internal set; }
        public string depthCameraName { get; internal set; }
        public bool isAutoFocusPointSupported { get { return false; } }
        public Resolution[] availableResolutions { get { return null; } }
    }

    public enum WebCamKind { WideAngle = 1, Telephoto = 2, ColorAndDepth = 3, UltraWideAngle = 4 }

    public sealed class WebCamTexture : Texture
    {
        sealed class Frame
        {
            public int width, height;
            public Color32[] pixels;
        }

        static readonly List<string> s_Devices = new List<string> { "Stand-in Camera" };
        static readonly Dictionary<string, Frame> s_Frames = new Dictionary<string, Frame>();

        bool m_Playing;
        string m_Device;
        Color32[] m_Blank;

        public WebCamTexture() : this("", 0, 0, 0) { }
        public WebCamTexture(string deviceName) : this(deviceName, 0, 0, 0) { }
        public WebCamTexture(int requestedWidth, int requestedHeight) : this("", requestedWidth, requestedHeight, 0) { }
        public WebCamTexture(int requestedWidth, int requestedHeight, int requestedFPS) : this("", requestedWidth, requestedHeight, requestedFPS) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) : this(deviceName, requestedWidth, requestedHeight, 0) { }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = deviceName;
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
            this.requestedFPS = requestedFPS;
            // a texture that has not started reports the engine's placeholder size
            m_Width = m_Height = 16;
        }

        public static WebCamDevice[] devices
        {
            get
            {
                lock (s_Frames)
                {
                    var list = new WebCamDevice[s_Devices.Count];
                    for (int i = 0; i < list.Length; i++) list[i] = new WebCamDevice { name = s_Devices[i], isFrontFacing = true, kind = WebCamKind.WideAngle };
                    return list;
                }
            }
        }

        public string deviceName { get; set; }
        public float requestedFPS { get; set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public bool isPlaying { get { return m_Playing; } }
        public bool didUpdateThisFrame { get { return m_Playing; } }
        public int videoRotationAngle { get { return 0; } }
        public bool videoVerticallyMirrored { get { return false; } }
        public Vector2? autoFocusPoint { get; set; }

        public override int width { get { Look(); return m_Width; } set { } }
        public override int height { get { Look(); return m_Height; } set { } }

        /// <summary>Starts the device named by deviceName (the first one when empty); a device that is not present stays dark.</summary>
        public void Play()
        {
            lock (s_Frames)
            {
                string device = string.IsNullOrEmpty(deviceName) ? (s_Devices.Count > 0 ? s_Devices[0] : null) : deviceName;
                if (device == null || !s_Devices.Contains(device))
                {
                    Debug.LogError("Could not start graph: no such camera device " + deviceName);
                    return;
                }
                m_Device = device;
                m_Playing = true;
            }
        }

        public void Pause() { m_Playing = false; }
        public void Stop() { m_Playing = false; }

        public Color32[] GetPixels32() { return GetPixels32(null); }

        public Color32[] GetPixels32(Color32[] colors)
        {
            Color32[] frame = Look();
            if (colors == null || colors.Length != frame.Length) colors = new Color32[frame.Length];
            System.Array.Copy(frame, colors, frame.Length);
            return colors;
        }

        public Color GetPixel(int x, int y)
        {
            Color32[] frame = Look();
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return Color.clear;
            return frame[y * m_Width + x];
        }

        public Color[] GetPixels() { return GetPixels(0, 0, width, height); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var colors = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) colors[j * blockWidth + i] = GetPixel(x + i, y + j);
            return colors;
        }

        // The frame the texture shows now, and its size: the device's last fed frame while playing.
        Color32[] Look()
        {
            lock (s_Frames)
            {
                if (m_Playing && m_Device != null && s_Frames.TryGetValue(m_Device, out var fed))
                {
                    m_Width = fed.width;
                    m_Height = fed.height;
                    return fed.pixels;
                }
                if (m_Playing)
                {
                    m_Width = requestedWidth > 0 ? requestedWidth : 640;
                    m_Height = requestedHeight > 0 ? requestedHeight : 480;
                }
                if (m_Blank == null || m_Blank.Length != m_Width * m_Height)
                {
                    m_Blank = new Color32[m_Width * m_Height];
                    for (int i = 0; i < m_Blank.Length; i++) m_Blank[i] = new Color32(0, 0, 0, 255);
                }
                return m_Blank;
            }
        }

        /// <summary>Stand-in only: the device sees this frame (width x height, rows from the bottom) from now on.</summary>
        public static void StandInFeed(string deviceName, int width, int height, Color32[] pixels)
        {
            lock (s_Frames)
            {
                string device = string.IsNullOrEmpty(deviceName) ? (s_Devices.Count > 0 ? s_Devices[0] : null) : deviceName;
                if (device == null || !s_Devices.Contains(device)) return;
                s_Frames[device] = new Frame { width = width, height = height, pixels = (Color32[])pixels.Clone() };
            }
        }

        /// <summary>Stand-in only: the camera devices present from now on; a device that is gone forgets its frame.</summary>
        public static void StandInSetDevices(params string[] names)
        {
            lock (s_Frames)
            {
                s_Devices.Clear();
                s_Devices.AddRange(names);
                foreach (string device in new List<string>(s_Frames.Keys))
                {
                    if (!s_Devices.Contains(device)) s_Frames.Remove(device);
                }
            }
        }
    }
}
