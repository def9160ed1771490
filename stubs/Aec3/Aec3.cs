// Stand-in for the native acoustic echo canceller binding "Aec3" used by mmvv.MMVVEngine. Frames
// come as interleaved stereo 16-bit samples of 10 ms each; the left channel is processed. The
// reference (what was played) is searched for the echo delay by matching the energy envelopes
// of near and reference frames, then an NLMS adaptive filter on the delayed reference removes the
// echo, and an optional suppressor lowers the gain of frames near the tracked noise floor.
// There is no desktop-audio loopback device here: its level and buffer read 0.
using System;

public static class Aec3
{
    public enum NoiseSuppressionLevel
    {
        LOW,
        MODERATE,
        HIGH,
        VERY_HIGH,
    }

    public struct Metrics
    {
        public double echo_return_loss;
        public double echo_return_loss_enhancement;
        public int delay_ms;
    }

    const int FrameMs = 10;
    const int Taps = 64;
    const int MaxLagFrames = 50;
    const int EnvelopeFrames = 16;
    const float Mu = 0.3f;

    static readonly object gate = new object();
    static NoiseSuppressionLevel level = NoiseSuppressionLevel.HIGH;
    static int frameLen;
    static float[] near = new float[0];
    static float[] history = new float[0];
    static readonly double[] nearEnv = new double[MaxLagFrames + EnvelopeFrames];
    static readonly double[] refEnv = new double[MaxLagFrames + EnvelopeFrames];
    static float[] weights = new float[Taps];
    static int lag;
    static double noiseFloor = -1;
    static float noiseSuppressorDiff;
    static Metrics metrics;

    /// <summary>Resets the canceller. There is no loopback device, so desktop capture adds nothing.</summary>
    public static void Init(NoiseSuppressionLevel noiseSuppressionLevel, bool desktopCapture)
    {
        lock (gate)
        {
            level = noiseSuppressionLevel;
            frameLen = 0;
            near = new float[0];
            history = new float[0];
            Array.Clear(nearEnv, 0, nearEnv.Length);
            Array.Clear(refEnv, 0, refEnv.Length);
            weights = new float[Taps];
            lag = 0;
            noiseFloor = -1;
            noiseSuppressorDiff = 0;
            metrics = new Metrics();
        }
    }

    /// <summary>The microphone frame (near end) to clean.</summary>
    public static void UpdateRecFrame(short[] frame, int len)
    {
        lock (gate)
        {
            Resize(len / 2);
            for (int i = 0; i < frameLen; i++) near[i] = frame[i * 2] / 32768f;
            Shift(nearEnv, Energy(near, 0, frameLen));
        }
    }

    /// <summary>The frame that was played (far end) in the same 10 ms.</summary>
    public static void UpdateRefFrame(short[] frame, int len)
    {
        lock (gate)
        {
            Resize(len / 2);
            Array.Copy(history, frameLen, history, 0, history.Length - frameLen);
            int at = history.Length - frameLen;
            for (int i = 0; i < frameLen; i++) history[at + i] = frame[i * 2] / 32768f;
            Shift(refEnv, Energy(history, at, frameLen));
        }
    }

    /// <summary>
    /// Removes the echo of the reference, searched up to maxDelayMs back, from the last near frame
    /// and writes the result to both channels of frame.
    /// </summary>
    public static void Process(int maxDelayMs, short[] frame, int len, bool noiseSuppression)
    {
        lock (gate)
        {
            int n = Math.Min(len / 2, frameLen);
            if (n == 0) return;
            lag = FindLag(Math.Max(0, Math.Min(MaxLagFrames, maxDelayMs / FrameMs)));
            int baseAt = history.Length - frameLen * (lag + 1);
            var output = new float[n];
            for (int i = 0; i < n; i++)
            {
                int x0 = baseAt + i;
                double estimate = 0, power = 1e-6;
                for (int k = 0; k < Taps; k++)
                {
                    float x = history[x0 - k];
                    estimate += weights[k] * x;
                    power += x * x;
                }
                float e = near[i] - (float)estimate;
                float step = (float)(Mu * e / power);
                for (int k = 0; k < Taps; k++) weights[k] += step * history[x0 - k];
                output[i] = e;
            }
            double nearPower = Energy(near, 0, n), refPower = Energy(history, baseAt, n), outPower = Energy(output, 0, n);
            metrics.echo_return_loss = Db(refPower, nearPower);
            metrics.echo_return_loss_enhancement = Db(nearPower, outPower);
            metrics.delay_ms = lag * FrameMs;
            noiseSuppressorDiff = 0;
            if (noiseSuppression) Suppress(output, outPower);
            for (int i = 0; i < n; i++)
            {
                float v = Math.Max(-1f, Math.Min(1f, output[i]));
                frame[i * 2] = frame[i * 2 + 1] = (short)(v * 32767f);
            }
        }
    }

    public static Metrics GetMetrics()
    {
        lock (gate) return metrics;
    }

    /// <summary>Level taken off the last frame by the noise suppressor, in dB.</summary>
    public static float GetNoiseSuppressorDiff()
    {
        lock (gate) return noiseSuppressorDiff;
    }

    public static float GetLoopbackDeviceLevel()
    {
        return 0f;
    }

    public static int GetLoopbackBufferUsed()
    {
        return 0;
    }

    static void Suppress(float[] output, double power)
    {
        // The floor follows quiet frames at once and rises slowly, so speech does not raise it.
        noiseFloor = noiseFloor < 0 || power < noiseFloor ? power : noiseFloor * 1.01;
        float minGain = level == NoiseSuppressionLevel.LOW ? 0.5f : level == NoiseSuppressionLevel.MODERATE ? 0.3f : level == NoiseSuppressionLevel.HIGH ? 0.15f : 0.07f;
        float gain = power <= 0 ? minGain : Math.Max(minGain, (float)(1 - 2 * noiseFloor / power));
        for (int i = 0; i < output.Length; i++) output[i] *= gain;
        noiseSuppressorDiff = (float)(-20 * Math.Log10(gain));
    }

    /// <summary>The delay, in frames, whose reference envelope best matches the recent near envelope.</summary>
    static int FindLag(int maxLag)
    {
        int end = nearEnv.Length;
        double best = 0;
        int bestLag = Math.Min(lag, maxLag);
        for (int l = 0; l <= maxLag; l++)
        {
            double sn = 0, sr = 0, snr = 0, snn = 0, srr = 0;
            for (int t = end - EnvelopeFrames; t < end; t++)
            {
                double a = nearEnv[t], b = refEnv[t - l];
                sn += a;
                sr += b;
                snr += a * b;
                snn += a * a;
                srr += b * b;
            }
            double cov = snr - sn * sr / EnvelopeFrames;
            double den = Math.Sqrt(Math.Max(0, snn - sn * sn / EnvelopeFrames) * Math.Max(0, srr - sr * sr / EnvelopeFrames));
            if (den > 1e-12 && cov / den > best)
            {
                best = cov / den;
                bestLag = l;
            }
        }
        return bestLag;
    }

    static void Resize(int n)
    {
        if (n == frameLen) return;
        frameLen = n;
        near = new float[n];
        history = new float[n * (MaxLagFrames + 1) + Taps];
        weights = new float[Taps];
    }

    static void Shift(double[] env, double value)
    {
        Array.Copy(env, 1, env, 0, env.Length - 1);
        env[env.Length - 1] = value;
    }

    static double Energy(float[] s, int at, int n)
    {
        double sum = 0;
        for (int i = 0; i < n; i++) sum += s[at + i] * s[at + i];
        return n > 0 ? sum / n : 0;
    }

    static double Db(double a, double b)
    {
        return 10 * Math.Log10((a + 1e-10) / (b + 1e-10));
    }
}
