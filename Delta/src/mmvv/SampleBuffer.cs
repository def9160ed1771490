using System;
using System.Collections.Generic;
using UnityEngine;

namespace mmvv
{
    /// <summary>
    /// A ring of mono float samples (-1..1): pushed at the tail, read and shifted from the head.
    /// A receive buffer also remembers which packet (seqnum) the samples at its head came from,
    /// who is speaking into it and at what volume.
    /// </summary>
    public class SampleBuffer
    {
        /// <summary>
        /// The samples of one pushed packet still in the buffer.
        /// </summary>
        public class SyncData
        {
            public ushort seqnum;
            public int remaining;
        }

        readonly float[] buf;
        readonly int frequency;
        int head;
        int used;
        float windowMax;
        readonly float[] spectrum_ = new float[16];
        readonly Queue<float> jitterHistory = new Queue<float>();
        const int JitterHistoryMax = 64;

        public List<SyncData> syncDatas = new List<SyncData>();
        /// <summary>
        /// Samples that always stay buffered to absorb late packets (ShiftSamplesWithJitter).
        /// </summary>
        public int jitterLen;
        public ulong speakerUserId;
        public uint speakerAppIntId;
        public float monauralVolume = 1f;
        public float[] stereoVolumes = new float[] { 1f, 1f };
        /// <summary>
        /// How long the buffer stays reserved for its speaker after a loud packet, in seconds.
        /// </summary>
        public float persistenceTime = 1f;
        public float persistenceTimer;
        /// <summary>
        /// Samples pushed since the buffer was made.
        /// </summary>
        public uint totalPushed;
        public float lastPushPeak;
        /// <summary>
        /// Largest sample pushed since the last clear.
        /// </summary>
        public float overallPeak;
        /// <summary>
        /// Largest sample pushed between the last two UpdateTimed calls.
        /// </summary>
        public float timedMax;

        public SampleBuffer(int size, int frequency, int jitterLen = 0)
        {
            buf = new float[size];
            this.frequency = frequency;
            this.jitterLen = jitterLen;
        }

        public bool isPersistence
        {
            get { return persistenceTimer > 0; }
        }

        public int GetUsed()
        {
            return used;
        }

        public int GetSpace()
        {
            return buf.Length - used;
        }

        public void clear()
        {
            head = 0;
            used = 0;
            syncDatas.Clear();
            overallPeak = 0;
            windowMax = 0;
        }

        public void PushSamples(float[] samples, int start, int len)
        {
            PushSamples(samples, start, len, 1f, 0);
        }

        /// <summary>
        /// Appends len samples from start, each times mul. When the buffer is full the oldest
        /// samples make room.
        /// </summary>
        public void PushSamples(float[] samples, int start, int len, float mul, ushort seqnum)
        {
            if (samples == null || len <= 0) return;
            if (len > buf.Length)
            {
                start += len - buf.Length;
                len = buf.Length;
            }
            if (len > GetSpace()) Drop(len - GetSpace());
            float peak = 0;
            for (int i = 0; i < len; i++)
            {
                float v = samples[start + i] * mul;
                buf[(head + used + i) % buf.Length] = v;
                float a = Mathf.Abs(v);
                if (a > peak) peak = a;
            }
            used += len;
            totalPushed += (uint)len;
            syncDatas.Add(new SyncData { seqnum = seqnum, remaining = len });
            lastPushPeak = peak;
            if (peak > overallPeak) overallPeak = peak;
            if (peak > windowMax) windowMax = peak;
        }

        void Drop(int len)
        {
            head = (head + len) % buf.Length;
            used -= len;
            while (len > 0 && syncDatas.Count > 0)
            {
                var s = syncDatas[0];
                int n = Math.Min(len, s.remaining);
                s.remaining -= n;
                len -= n;
                if (s.remaining == 0) syncDatas.RemoveAt(0);
            }
        }

        /// <summary>
        /// A copy of len samples from start past the head, or null when fewer are buffered.
        /// </summary>
        public float[] GetSamples(int start, int len)
        {
            if (start < 0 || len < 0 || start + len > used) return null;
            var r = new float[len];
            for (int i = 0; i < len; i++) r[i] = buf[(head + start + i) % buf.Length];
            return r;
        }

        /// <summary>
        /// Takes len samples from the head. When fewer are buffered: null if exact, else what there
        /// is followed by zeros (null when empty).
        /// </summary>
        public float[] ShiftSamples(int len, bool exact)
        {
            return Shift(len, used, exact);
        }

        /// <summary>
        /// Like ShiftSamples, but only from the samples above the jitterLen reserve.
        /// </summary>
        public float[] ShiftSamplesWithJitter(int len, bool exact)
        {
            return Shift(len, used - jitterLen, exact);
        }

        float[] Shift(int len, int available, bool exact)
        {
            if (len <= 0 || available <= 0 || (exact && available < len)) return null;
            int n = Math.Min(len, available);
            var r = new float[len];
            for (int i = 0; i < n; i++) r[i] = buf[(head + i) % buf.Length];
            Drop(n);
            return r;
        }

        /// <summary>
        /// Ramps len samples from start past the head up from silence.
        /// </summary>
        public void FadeIn(int start, int len)
        {
            for (int i = 0; i < len && start + i < used; i++)
            {
                buf[(head + start + i) % buf.Length] *= (float)i / len;
            }
        }

        /// <summary>
        /// Copies len samples from start past the head into dst as 16-bit samples, each times mul,
        /// without taking them.
        /// </summary>
        public void GetS16Array(short[] dst, int start, int len, float mul)
        {
            for (int i = 0; i < len && start + i < used; i++)
            {
                dst[i] = Util.FloatToS16(buf[(head + start + i) % buf.Length] * mul);
            }
        }

        /// <summary>
        /// Like GetS16Array, written little endian into dst (2 bytes a sample).
        /// </summary>
        public void GetBytes(byte[] dst, int start, int len, float mul)
        {
            for (int i = 0; i < len && start + i < used; i++)
            {
                MrsGen.set_i16(dst, (uint)(i * 2), Util.FloatToS16(buf[(head + start + i) % buf.Length] * mul));
            }
        }

        /// <summary>
        /// Closes the window timedMax is measured over.
        /// </summary>
        public void UpdateTimed()
        {
            timedMax = windowMax;
            windowMax = 0;
        }

        /// <summary>
        /// Energies of 16 frequency bands up to half the sampling rate, over the newest 256
        /// samples.
        /// </summary>
        public void UpdateSpectrum()
        {
            const int n = 256;
            if (used < n) return;
            int from = used - n;
            for (int band = 0; band < spectrum_.Length; band++)
            {
                // One DFT bin at the band's centre.
                double k = (band + 0.5) * (n / 2.0) / spectrum_.Length;
                double re = 0, im = 0;
                for (int i = 0; i < n; i++)
                {
                    double v = buf[(head + from + i) % buf.Length];
                    double w = 2 * Math.PI * k * i / n;
                    re += v * Math.Cos(w);
                    im -= v * Math.Sin(w);
                }
                spectrum_[band] = (float)(Math.Sqrt(re * re + im * im) / n);
            }
        }

        /// <summary>
        /// Records when a packet arrived (seconds), keeping the newest 64.
        /// </summary>
        public void PushJitterHistory(float time)
        {
            jitterHistory.Enqueue(time);
            while (jitterHistory.Count > JitterHistoryMax) jitterHistory.Dequeue();
        }

        /// <summary>
        /// Level of the newest samples (up to a tenth of a second) in dB, -100 when silent.
        /// </summary>
        public double CalcDecibel()
        {
            int n = Math.Min(used, Math.Max(1, frequency / 10));
            var s = GetSamples(used - n, n);
            return CalcDecibel(s);
        }

        /// <summary>
        /// Root mean square level in dB (1.0 is 0 dB), -100 for silence or nothing.
        /// </summary>
        public static double CalcDecibel(float[] samples)
        {
            if (samples == null || samples.Length == 0) return -100;
            double sum = 0;
            foreach (var v in samples) sum += v * v;
            double rms = Math.Sqrt(sum / samples.Length);
            if (rms <= 0) return -100;
            return Math.Max(-100, 20 * Math.Log10(rms));
        }
    }
}//namespace mmvv
