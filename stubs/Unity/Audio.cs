// Stand-in for Unity's audio types (not Unity's code): clips hold samples (a streaming clip is filled
// from its PCM reader as it plays), sources play by the game clock and give their output and a
// spectrum from the samples at the current position, the listener mixes what is playing, and the
// microphone is one stand-in device that records silence by the clock.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public static class AudioSettings
    {
        /// <summary>
        /// This stub gives a fixed rate, while Unity reports the output device's rate.
        /// </summary>
        public static int outputSampleRate => 48000;
    }

    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);

        const int ChunkFrames = 4096;
        float[] data;
        int filledFrames;
        PCMReaderCallback reader;
        bool reading;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => samples / (float)frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback = null)
        {
            var clip = new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, reader = pcmreadercallback };
            if (pcmreadercallback == null) { clip.filledFrames = lengthSamples; return clip; }
            clip.data = new float[(stream ? ChunkFrames : lengthSamples) * channels];
            if (!stream) clip.FillTo(lengthSamples);
            return clip;
        }

        /// <summary>Asks the reader for chunks until the frames up to <paramref name="frames"/> are there (main thread).</summary>
        internal void FillTo(int frames)
        {
            if (reader == null || reading) return;
            reading = true;
            try
            {
                while (filledFrames < Math.Min(frames, samples))
                {
                    int n = Math.Min(ChunkFrames, samples - filledFrames);
                    var chunk = new float[n * channels];
                    reader(chunk);
                    if (data.Length < (filledFrames + n) * channels) Array.Resize(ref data, Math.Max(data.Length * 2, (filledFrames + n) * channels));
                    Array.Copy(chunk, 0, data, filledFrames * channels, chunk.Length);
                    filledFrames += n;
                }
            }
            finally { reading = false; }
        }

        internal bool streaming => reader != null && filledFrames < samples;

        internal float Sample(long frame, int channel)
            => frame >= 0 && frame < filledFrames && data != null ? data[frame * channels + Math.Min(channel, channels - 1)] : 0f;

        public bool GetData(float[] buffer, int offsetSamples)
        {
            for (int i = 0; i < buffer.Length; i++) buffer[i] = Sample(offsetSamples + i / channels, i % channels);
            return true;
        }

        public bool SetData(float[] buffer, int offsetSamples)
        {
            data ??= new float[samples * channels];
            Array.Copy(buffer, 0, data, offsetSamples * channels, Math.Min(buffer.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        internal static readonly List<AudioSource> sources = new List<AudioSource>();

        [SerializeField] AudioClip m_Clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        float startedAt;
        bool playing;
        readonly List<(AudioClip clip, float at)> oneShots = new List<(AudioClip, float)>();

        public AudioClip clip { get => m_Clip; set { if (value != m_Clip) playing = false; m_Clip = value; } }

        public bool isPlaying => playing && m_Clip != null && (loop || Elapsed(startedAt, Time.time) < m_Clip.length);

        public float time => isPlaying ? (loop ? Elapsed(startedAt, Time.time) % m_Clip.length : Elapsed(startedAt, Time.time)) : 0f;

        /// <summary>
        /// Play time follows the scaled game clock here, so timeScale and the largest frame step
        /// change it. Unity's audio plays by the audio clock whatever timeScale is.
        /// </summary>
        float Elapsed(float from, double now) => (float)(now - from) * Mathf.Abs(pitch);

        public void Play()
        {
            if (m_Clip == null) return;
            startedAt = Time.time;
            playing = true;
            Listen();
            if (m_Clip.streaming) Coroutine.Run(null, Feed(m_Clip));
        }

        public void Stop() => playing = false;

        public void PlayOneShot(AudioClip oneShot)
        {
            if (oneShot == null) return;
            oneShots.RemoveAll(s => Elapsed(s.at, Time.time) >= s.clip.length);
            oneShots.Add((oneShot, Time.time));
            Listen();
        }

        void Listen() { if (!sources.Contains(this)) sources.Add(this); }

        /// <summary>Keeps a streaming clip's reader a chunk ahead of the play position while it plays.</summary>
        IEnumerator Feed(AudioClip streamed)
        {
            while (this != null && playing && m_Clip == streamed && isPlaying && streamed.streaming)
            {
                streamed.FillTo((int)(Elapsed(startedAt, Time.time) * streamed.frequency) + 4096);
                yield return null;
            }
        }

        static float ClipSample(AudioClip c, float elapsed, float pitch, bool looping, int channel)
        {
            if (elapsed < 0f) return 0f;
            long frame = (long)(elapsed * c.frequency);
            if (looping) frame %= c.samples;
            else if (frame >= c.samples) return 0f;
            return c.Sample(pitch < 0f ? c.samples - 1 - frame : frame, channel);
        }

        /// <summary>What this source sends out at the given time, after volume.</summary>
        internal float Output(double at, int channel)
        {
            float sum = 0f;
            if (playing && m_Clip != null) sum += ClipSample(m_Clip, Elapsed(startedAt, at), pitch, loop, channel);
            foreach (var s in oneShots) sum += ClipSample(s.clip, Elapsed(s.at, at), pitch, false, channel);
            return sum * volume;
        }

        /// <summary>Fills the buffer with the last output samples (at the output rate) up to now.</summary>
        internal static void FillOutput(float[] samples, int channel, Func<double, int, float> output)
        {
            double rate = AudioSettings.outputSampleRate, now = Time.time;
            for (int i = 0; i < samples.Length; i++) samples[i] = output(now - (samples.Length - 1 - i) / rate, channel);
        }

        public void GetOutputData(float[] samples, int channel) => FillOutput(samples, channel, Output);

        /// <summary>A magnitude spectrum of the last 2N output samples through the window.</summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            // This stub does not check the length. Unity requires a power of two from 64 to 8192.
            int n = samples.Length * 2;
            var re = new float[n];
            GetOutputData(re, channel);
            for (int i = 0; i < n; i++)
            {
                double x = 2 * Math.PI * i / (n - 1);
                re[i] *= window switch
                {
                    FFTWindow.Triangle => 1f - Math.Abs(2f * i / (n - 1) - 1f),
                    FFTWindow.Hamming => (float)(0.54 - 0.46 * Math.Cos(x)),
                    FFTWindow.Hanning => (float)(0.5 - 0.5 * Math.Cos(x)),
                    FFTWindow.Blackman => (float)(0.42 - 0.5 * Math.Cos(x) + 0.08 * Math.Cos(2 * x)),
                    FFTWindow.BlackmanHarris => (float)(0.35875 - 0.48829 * Math.Cos(x) + 0.14128 * Math.Cos(2 * x) - 0.01168 * Math.Cos(3 * x)),
                    _ => 1f,
                };
            }
            var im = new float[n];
            Fft(re, im);
            for (int k = 0; k < samples.Length; k++) samples[k] = Mathf.Sqrt(re[k] * re[k] + im[k] * im[k]) / samples.Length;
        }

        /// <summary>In-place radix-2 FFT (length a power of two).</summary>
        static void Fft(float[] re, float[] im)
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
                double a = -2 * Math.PI / len;
                for (int i = 0; i < n; i += len)
                    for (int k = 0; k < len / 2; k++)
                    {
                        float wr = (float)Math.Cos(a * k), wi = (float)Math.Sin(a * k);
                        int p = i + k, q = p + len / 2;
                        float tr = re[q] * wr - im[q] * wi, ti = re[q] * wi + im[q] * wr;
                        re[q] = re[p] - tr; im[q] = im[p] - ti;
                        re[p] += tr; im[p] += ti;
                    }
            }
        }
    }

    public class AudioListener : Behaviour
    {
        /// <summary>The mix of every live source's output up to now.</summary>
        public static void GetOutputData(float[] samples, int channel)
        {
            AudioSource.sources.RemoveAll(s => s == null);
            AudioSource.FillOutput(samples, channel, (at, ch) =>
            {
                float sum = 0f;
                // This stub sums each source at its volume only, with no distance, spatial blend
                // or mixer, unlike Unity's listener.
                foreach (var s in AudioSource.sources) if (s.isActiveAndEnabled) sum += s.Output(at, ch);
                return sum;
            });
        }
    }

    public static class Microphone
    {
        const string Device = "Stand-in Microphone";
        static AudioClip recording;
        static float startedAt;
        static bool looping;

        public static string[] devices => new[] { Device };

        /// <summary>Starts recording into a clip of the given length; the stand-in device hears no sound, so it holds silence.</summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            recording = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            startedAt = Time.time;
            looping = loop;
            return recording;
        }

        public static void End(string deviceName) => recording = null;

        public static bool IsRecording(string deviceName)
            => recording != null && (looping || Time.time - startedAt < recording.length);

        public static int GetPosition(string deviceName)
        {
            if (recording == null) return 0;
            long frame = (long)((Time.time - startedAt) * recording.frequency);
            return (int)(looping ? frame % recording.samples : Math.Min(frame, recording.samples));
        }
    }
}
