// Stand-in for the Azure Speech SDK's SpeechSynthesizer (not its code): it turns the text of the SSML
// into 16-bit mono PCM whose length follows the text (a quiet tone while a word or mark is spoken,
// silence between them), in the config's output format, and raises word-boundary and viseme events
// computed from the text, on a thread-pool thread, before the result completes.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech.Audio;

namespace Microsoft.CognitiveServices.Speech
{
    public enum SpeechSynthesisBoundaryType { Word, Punctuation, Sentence }

    public class SpeechSynthesisResult
    {
        public string ResultId { get; } = Guid.NewGuid().ToString("N");
        public ResultReason Reason { get; internal set; }
        public byte[] AudioData { get; internal set; } = new byte[0];
        public TimeSpan AudioDuration { get; internal set; }
        internal string errorDetails;
    }

    public class SpeechSynthesisEventArgs : EventArgs
    {
        public SpeechSynthesisResult Result { get; internal set; }
    }

    public class SpeechSynthesisWordBoundaryEventArgs : EventArgs
    {
        public string Text { get; internal set; }
        /// <summary>Start of the word in the audio, in ticks (100 ns).</summary>
        public ulong AudioOffset { get; internal set; }
        public TimeSpan Duration { get; internal set; }
        public SpeechSynthesisBoundaryType BoundaryType { get; internal set; }
    }

    public class SpeechSynthesisVisemeEventArgs : EventArgs
    {
        public ulong AudioOffset { get; internal set; }
        public uint VisemeId { get; internal set; }
    }

    public class SpeechSynthesisCancellationDetails
    {
        public CancellationReason Reason { get; private set; }
        public string ErrorDetails { get; private set; }

        public static SpeechSynthesisCancellationDetails FromResult(SpeechSynthesisResult result)
            => new SpeechSynthesisCancellationDetails { Reason = CancellationReason.Error, ErrorDetails = result.errorDetails };
    }

    /// <summary>Reads a result's audio from the start.</summary>
    public class AudioDataStream : IDisposable
    {
        readonly byte[] data;
        int position;

        AudioDataStream(byte[] data) { this.data = data; }

        public static AudioDataStream FromResult(SpeechSynthesisResult result) => new AudioDataStream(result.AudioData);

        public uint ReadData(byte[] buffer)
        {
            lock (data)
            {
                int n = Math.Min(buffer.Length, data.Length - position);
                Array.Copy(data, position, buffer, 0, n);
                position += n;
                return (uint)n;
            }
        }

        public void Dispose() { }
    }

    public class SpeechSynthesizer : IDisposable
    {
        /// <summary>Speaking time of one character of text.</summary>
        static readonly TimeSpan PerCharacter = TimeSpan.FromMilliseconds(70);

        readonly SpeechConfig config;

        public event EventHandler<SpeechSynthesisEventArgs> SynthesisCanceled;
        public event EventHandler<SpeechSynthesisWordBoundaryEventArgs> WordBoundary;
        public event EventHandler<SpeechSynthesisVisemeEventArgs> VisemeReceived;

        /// <summary>A null audio config keeps the audio in the result only, as the SDK does.</summary>
        public SpeechSynthesizer(SpeechConfig speechConfig, AudioConfig audioConfig)
        {
            // The audio config is ignored, so nothing ever plays. Given a speaker or file config,
            // the SDK would also send the audio there.
            config = speechConfig ?? throw new ArgumentNullException(nameof(speechConfig));
        }

        public Task<SpeechSynthesisResult> SpeakSsmlAsync(string ssml) => Task.Run(() => Speak(ssml));

        /// <summary>
        /// Does nothing here, while the SDK stops the synthesis in progress.
        /// </summary>
        public Task StopSpeakingAsync() => Task.CompletedTask;

        SpeechSynthesisResult Speak(string ssml)
        {
            if (!config.Authorized)
            {
                var failed = new SpeechSynthesisResult { Reason = ResultReason.Canceled, errorDetails = SpeechConfig.AuthError };
                SynthesisCanceled?.Invoke(this, new SpeechSynthesisEventArgs { Result = failed });
                return failed;
            }
            // Every tag is dropped and only its text is kept, so voice, rate, breaks and phonemes
            // in the SSML change nothing. The service applies them.
            string text = WebUtility.HtmlDecode(Regex.Replace(ssml ?? "", "<[^>]*>", " "));
            text = Regex.Replace(text, @"\s+", " ").Trim();

            bool raw = config.outputFormat == SpeechSynthesisOutputFormat.Raw24Khz16BitMonoPcm;
            int rate = raw ? 24000 : 16000;
            long samplesPerChar = (long)(PerCharacter.TotalSeconds * rate);
            var pcm = new short[samplesPerChar * text.Length];

            VisemeReceived?.Invoke(this, new SpeechSynthesisVisemeEventArgs { AudioOffset = 0, VisemeId = 0 });
            foreach (Match token in Regex.Matches(text, @"[\p{L}\p{N}'’-]+|[^\s\p{L}\p{N}]"))
            {
                bool word = char.IsLetterOrDigit(token.Value[0]);
                WordBoundary?.Invoke(this, new SpeechSynthesisWordBoundaryEventArgs
                {
                    Text = token.Value,
                    AudioOffset = (ulong)(PerCharacter.Ticks * token.Index),
                    Duration = TimeSpan.FromTicks(PerCharacter.Ticks * token.Length),
                    BoundaryType = word ? SpeechSynthesisBoundaryType.Word : SpeechSynthesisBoundaryType.Punctuation
                });
                for (int i = 0; i < token.Length; i++)
                {
                    int at = token.Index + i;
                    if (word && char.IsLetterOrDigit(text[at]) && !SecondOfPair(text, at))
                        VisemeReceived?.Invoke(this, new SpeechSynthesisVisemeEventArgs
                        {
                            AudioOffset = (ulong)(PerCharacter.Ticks * at), VisemeId = Viseme(text, at)
                        });
                    for (long s = samplesPerChar * at; s < samplesPerChar * (at + 1); s++)
                        pcm[s] = (short)(1200 * Math.Sin(2 * Math.PI * 220 * s / rate));
                }
            }
            VisemeReceived?.Invoke(this, new SpeechSynthesisVisemeEventArgs { AudioOffset = (ulong)(PerCharacter.Ticks * text.Length), VisemeId = 0 });

            var bytes = new byte[pcm.Length * 2];
            Buffer.BlockCopy(pcm, 0, bytes, 0, bytes.Length);
            return new SpeechSynthesisResult
            {
                Reason = ResultReason.SynthesizingAudioCompleted,
                AudioData = raw ? bytes : Riff(bytes, rate),
                AudioDuration = TimeSpan.FromSeconds((double)pcm.Length / rate)
            };
        }

        /// <summary>The en-US viseme id (0-21) of the sound that a letter stands for; "th", "sh" and "ch" read as one sound.</summary>
        static uint Viseme(string text, int at)
        {
            char c = char.ToLowerInvariant(text[at]);
            char next = at + 1 < text.Length ? char.ToLowerInvariant(text[at + 1]) : ' ';
            if (next == 'h' && c == 't') return 17;
            if (next == 'h' && (c == 's' || c == 'c')) return 16;
            const string letters = "abcdefghijklmnopqrstuvwxyz";
            uint[] ids = { 1, 21, 20, 19, 4, 18, 20, 12, 6, 16, 20, 14, 21, 19, 8, 21, 20, 13, 15, 19, 7, 18, 7, 15, 6, 15 };
            int i = letters.IndexOf(c);
            return i >= 0 ? ids[i] : 19;
        }

        static bool SecondOfPair(string text, int at)
            => at > 0 && char.ToLowerInvariant(text[at]) == 'h' && "tsc".IndexOf(char.ToLowerInvariant(text[at - 1])) >= 0;

        static byte[] Riff(byte[] pcm, int rate)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + pcm.Length); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(pcm.Length); w.Write(pcm);
            return ms.ToArray();
        }

        public void Dispose() { }
    }
}
