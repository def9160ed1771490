// Stand-in for the user's microphone, webcam and speaker at the player's machine. --mic-tone HZ: the microphone hears
// the user talk as a tone of that pitch, 0.7 s on and 0.3 s off (Microphone.StandInFeed, in real time at the rate the
// client records at). --webcam-color R,G,B: the webcam sees a plain 320x240 frame of that colour
// (WebCamTexture.StandInFeed). --speaker: the sound card pulls the output of each playing AudioSource through its
// object's OnAudioFilterRead, in real time at AudioSettings.outputSampleRate (stereo, 1024 frames a call), and the player logs every 2 s
// what the speaker played: how much of it was sound (above 0.01) and its peak.
using System;
using System.Linq;
using UnityEngine;

namespace Player
{
    public sealed class Devices : MonoBehaviour
    {
        public float ToneHz;
        public bool Speaker;
        double fed = -1, played = -1, heardSince;
        float peak;
        int heard, voiced;

        public static void Feed(string toneHz, string webcamColor, bool speaker)
        {
            if (webcamColor != null)
            {
                var c = Array.ConvertAll(webcamColor.Split(','), byte.Parse);
                var frame = new Color32[320 * 240];
                for (int i = 0; i < frame.Length; i++) frame[i] = new Color32(c[0], c[1], c[2], 255);
                WebCamTexture.StandInFeed(null, 320, 240, frame);
            }
            if (toneHz == null && !speaker) return;
            var go = new GameObject("Devices");
            DontDestroyOnLoad(go);
            var devices = go.AddComponent<Devices>();
            devices.ToneHz = toneHz == null ? 0 : float.Parse(toneHz, System.Globalization.CultureInfo.InvariantCulture);
            devices.Speaker = speaker;
        }

        void Update()
        {
            double now = Time.realtimeSinceStartupAsDouble;
            if (ToneHz > 0)
            {
                int rate = mmvv.MMVVEngine.micFrequency;
                if (fed < 0) fed = now * rate;
                var samples = new float[(int)Math.Min(now * rate - fed, rate / 2)];
                for (int i = 0; i < samples.Length; i++, fed++)
                    samples[i] = fed / rate % 1 < 0.7 ? 0.5f * (float)Math.Sin(2 * Math.PI * ToneHz * fed / rate) : 0f;
                fed = Math.Max(fed, now * rate - 1);
                Microphone.StandInFeed(null, samples);
            }
            if (Speaker) Play(now);
        }

        void Play(double now)
        {
            int rate = AudioSettings.outputSampleRate;
            if (played < 0) { played = now * rate; heardSince = now; }
            played = Math.Max(played, now * rate - rate / 2);
            // the playing sources' filters, found once for the blocks this frame pulls
            var filters = FindObjectsOfType<AudioSource>().Where(s => s.isPlaying).SelectMany(s => s.GetComponents<MonoBehaviour>())
                .Select(f => (filter: f, read: f.GetType().GetMethod("OnAudioFilterRead", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)))
                .Where(f => f.read != null).ToList();
            for (; played + 1024 <= now * rate; played += 1024, heard += 1024)
                foreach (var (filter, read) in filters)
                {
                    var buffer = new float[2 * 1024];
                    read.Invoke(filter, new object[] { buffer, 2 });
                    for (int i = 0; i < buffer.Length; i += 2)
                    {
                        if (Math.Abs(buffer[i]) < 0.01f) continue;
                        voiced++;
                        peak = Math.Max(peak, Math.Abs(buffer[i]));
                    }
                }
            if (now < heardSince + 2) return;
            Debug.Log("Player: the speaker played " + (heard / (float)rate).ToString("0.0") + " s, " + (voiced / (float)rate).ToString("0.00")
                + " s of it sound, peak " + peak.ToString("0.000"));
            heardSince = now;
            peak = 0;
            heard = voiced = 0;
        }
    }
}
