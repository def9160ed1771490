// Part of the plain engine stand-in (assembly UnityEngine): the engine's Microphone, a recording
// device. The stand-in records nothing by itself: samples given to StandInFeed are written into the
// recording clip at the record head, which then moves on, as a real device would write them.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Microphone
    {
        private sealed class Recording
        {
            public AudioClip clip;
            public bool loop;
            public int position;
        }

        private static readonly List<string> s_Devices = new List<string> { "Stand-in Microphone" };
        private static readonly Dictionary<string, Recording> s_Recordings = new Dictionary<string, Recording>();

        public static string[] devices { get { return s_Devices.ToArray(); } }

        /// <summary>Starts recording into a new mono clip of lengthSec seconds; null when there is no such device.</summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            string device = Resolve(deviceName);
            if (device == null)
            {
                Debug.LogError("Starting Microphone failed. No such device: " + deviceName);
                return null;
            }
            if (lengthSec <= 0 || frequency <= 0)
            {
                Debug.LogError("Microphone.Start: length and frequency must be larger than 0");
                return null;
            }
            Recording rec = new Recording();
            rec.clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            rec.loop = loop;
            s_Recordings[device] = rec;
            return rec.clip;
        }

        public static void End(string deviceName)
        {
            string device = Resolve(deviceName);
            if (device != null) s_Recordings.Remove(device);
        }

        public static bool IsRecording(string deviceName)
        {
            string device = Resolve(deviceName);
            return device != null && s_Recordings.ContainsKey(device);
        }

        /// <summary>Record head in samples, 0 when not recording.</summary>
        public static int GetPosition(string deviceName)
        {
            string device = Resolve(deviceName);
            Recording rec;
            return device != null && s_Recordings.TryGetValue(device, out rec) ? rec.position : 0;
        }

        /// <summary>Stand-in only: the device hears these mono samples. A clip without loop stops when full.</summary>
        public static void StandInFeed(string deviceName, float[] samples)
        {
            string device = Resolve(deviceName);
            Recording rec;
            if (device == null || !s_Recordings.TryGetValue(device, out rec)) return;
            int length = rec.clip.samples;
            int count = samples.Length;
            if (!rec.loop && rec.position + count >= length)
            {
                count = length - rec.position;
                s_Recordings.Remove(device);
            }
            float[] part = new float[count];
            System.Array.Copy(samples, part, count);
            rec.clip.SetData(part, rec.position);
            rec.position = (rec.position + count) % length;
        }

        /// <summary>Stand-in only: the devices present from now on; recording on a device that is gone ends.</summary>
        public static void StandInSetDevices(params string[] names)
        {
            s_Devices.Clear();
            s_Devices.AddRange(names);
            foreach (string device in new List<string>(s_Recordings.Keys))
            {
                if (!s_Devices.Contains(device)) s_Recordings.Remove(device);
            }
        }

        // null or "" is the default device, the first one present
        private static string Resolve(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName)) return s_Devices.Count > 0 ? s_Devices[0] : null;
            return s_Devices.Contains(deviceName) ? deviceName : null;
        }
    }
}
