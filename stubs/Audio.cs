// Stand-in for the Unity engine API (not Unity's code): AudioClip, AudioSource (time and spectrum, no sound output), AudioMixer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's FFTWindow also has Triangle, Hamming, Hanning and BlackmanHarris. This stub has only
    /// these two, and anything other than Blackman is treated as rectangular.
    /// </summary>
    public enum FFTWindow { Rectangular, Blackman }

    /// <summary>
    /// Unity builds clips from assets or AudioClip.Create and has no public constructor. This stub
    /// takes its samples through a constructor instead.
    /// </summary>
    public sealed class AudioClip : Object
    {
        internal readonly float[] data;   // interleaved samples

        public int channels { get; }
        public int frequency { get; }
        public int samples => channels > 0 ? data.Length / channels : 0;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        // Host API: data holds interleaved samples in [-1, 1].
        public AudioClip(string name, float[] data, int channels, int frequency)
        {
            _name = name;
            this.data = data ?? new float[0];
            this.channels = channels;
            this.frequency = frequency;
        }
    }

    public class AudioSource : Behaviour
    {
        float _volume = 1f;
        [NonSerialized] bool _playing, _paused;
        [NonSerialized] float _time;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public bool isPlaying => _playing && !_paused;
        public float time { get => _time; set => _time = value; }

        public void Play()
        {
            _time = 0f;
            _paused = false;
            _playing = clip != null;
        }

        public void Stop() { _playing = false; _paused = false; _time = 0f; }
        public void Pause() { if (_playing) _paused = true; }
        public void UnPause() => _paused = false;

        // Called by the frame loop: playback time runs with the frames; at the clip's end it stops, or starts over when looping.
        internal void Advance(float deltaTime)
        {
            if (!isPlaying) return;
            if (clip == null) { Stop(); return; }
            _time += deltaTime;
            if (_time >= clip.length)
            {
                if (loop) _time -= clip.length;
                else Stop();
            }
        }

        // Spectrum of 2 * samples.Length frames of the clip from the current position.
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            Array.Clear(samples, 0, samples.Length);
            if (!isPlaying || clip == null || clip.samples == 0) return;
            int n = samples.Length * 2, ch = clip.channels > 1 ? Math.Min(Math.Max(channel, 0), clip.channels - 1) : 0;
            int start = (int)(_time * clip.frequency);
            double[] re = new double[n], im = new double[n];
            for (int i = 0; i < n; i++)
            {
                int frame = start + i;
                double x = frame < clip.samples ? clip.data[frame * clip.channels + ch] : 0.0;
                re[i] = x * Window(window, i, n);
            }
            Fft(re, im);
            for (int i = 0; i < samples.Length; i++)
                samples[i] = (float)(Math.Sqrt(re[i] * re[i] + im[i] * im[i]) / n * _volume);
        }

        static double Window(FFTWindow window, int i, int n)
        {
            double p = 2.0 * Math.PI * i / (n - 1);
            return window == FFTWindow.Blackman ? 0.42 - 0.5 * Math.Cos(p) + 0.08 * Math.Cos(2 * p) : 1.0;
        }

        // In-place iterative radix-2 FFT; the length must be a power of two.
        static void Fft(double[] re, double[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1) j ^= bit;
                j ^= bit;
                if (i < j) { (re[i], re[j]) = (re[j], re[i]); (im[i], im[j]) = (im[j], im[i]); }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double angle = -2.0 * Math.PI / len, wr = Math.Cos(angle), wi = Math.Sin(angle);
                for (int i = 0; i < n; i += len)
                {
                    double cr = 1.0, ci = 0.0;
                    for (int k = 0; k < len / 2; k++)
                    {
                        int a = i + k, b = a + len / 2;
                        double tr = re[b] * cr - im[b] * ci, ti = re[b] * ci + im[b] * cr;
                        re[b] = re[a] - tr; im[b] = im[a] - ti;
                        re[a] += tr; im[a] += ti;
                        double next = cr * wr - ci * wi;
                        ci = cr * wi + ci * wr;
                        cr = next;
                    }
                }
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public AudioMixer() { }

        /// <summary>
        /// Unity returns false when no exposed parameter has that name. This stub stores any name
        /// and always returns true.
        /// </summary>
        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}
