// Stand-in for the Azure Speech SDK's SpeechRecognizer (not its code): during continuous recognition
// it recognizes what the stand-in microphone hears (StandIn.Mic, the host's `say`), and raises its
// events in the SDK's order on a thread-pool thread, as the SDK raises them on its own threads.
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech.Audio;

namespace Microsoft.CognitiveServices.Speech
{
    public class SessionEventArgs : EventArgs
    {
        public string SessionId { get; internal set; }
        public override string ToString() => "SessionId: " + SessionId;
    }

    public class RecognitionEventArgs : SessionEventArgs
    {
        /// <summary>Audio position of the event in ticks (100 ns) since the session started.</summary>
        public ulong Offset { get; internal set; }
    }

    public class SpeechRecognitionResult
    {
        public string ResultId { get; } = Guid.NewGuid().ToString("N");
        public ResultReason Reason { get; internal set; }
        public string Text { get; internal set; }
        public TimeSpan Duration { get; internal set; }
        public long OffsetInTicks { get; internal set; }
    }

    public class SpeechRecognitionEventArgs : RecognitionEventArgs
    {
        public SpeechRecognitionResult Result { get; internal set; }
    }

    public class SpeechRecognitionCanceledEventArgs : SpeechRecognitionEventArgs
    {
        public CancellationReason Reason { get; internal set; }
        public string ErrorDetails { get; internal set; }
        public override string ToString() => base.ToString() + " Reason: " + Reason + " ErrorDetails: " + ErrorDetails;
    }

    public class SpeechRecognizer : IDisposable
    {
        /// <summary>Speaking time given to each heard character, which sets offsets and durations.</summary>
        static readonly TimeSpan PerCharacter = TimeSpan.FromMilliseconds(60);

        readonly SpeechConfig config;
        readonly object gate = new object();
        Task events = Task.CompletedTask;
        string sessionId;
        long audioTicks;
        bool running;

        public event EventHandler<SpeechRecognitionEventArgs> Recognizing, Recognized;
        public event EventHandler<RecognitionEventArgs> SpeechStartDetected, SpeechEndDetected;
        public event EventHandler<SpeechRecognitionCanceledEventArgs> Canceled;
        public event EventHandler<SessionEventArgs> SessionStarted, SessionStopped;

        public SpeechRecognizer(SpeechConfig speechConfig, AudioConfig audioConfig)
        {
            config = speechConfig ?? throw new ArgumentNullException(nameof(speechConfig));
        }

        /// <summary>Queues work behind the events already raised, on the thread pool.</summary>
        Task Raise(Action action)
        {
            lock (gate) return events = events.ContinueWith(_ => action(), TaskScheduler.Default);
        }

        public Task StartContinuousRecognitionAsync()
        {
            lock (gate)
            {
                if (running) return Task.CompletedTask;
                running = true;
                sessionId = Guid.NewGuid().ToString("N");
                audioTicks = 0;
            }
            string id = sessionId;
            Raise(() => SessionStarted?.Invoke(this, new SessionEventArgs { SessionId = id }));
            // Only an empty token is turned away here, so an expired token still works. The
            // service also cancels a session for other causes, such as a wrong region or a lost
            // connection, and this stub never reports those.
            if (!config.Authorized)
            {
                lock (gate) running = false;
                return Raise(() =>
                {
                    Canceled?.Invoke(this, new SpeechRecognitionCanceledEventArgs
                    {
                        SessionId = id, Reason = CancellationReason.Error, ErrorDetails = SpeechConfig.AuthError,
                        Result = new SpeechRecognitionResult { Reason = ResultReason.Canceled, Text = "" }
                    });
                    SessionStopped?.Invoke(this, new SessionEventArgs { SessionId = id });
                });
            }
            StandIn.Mic.Heard += OnHeard;
            return Task.CompletedTask;
        }

        public Task StopContinuousRecognitionAsync()
        {
            lock (gate)
            {
                if (!running) return Task.CompletedTask;
                running = false;
            }
            StandIn.Mic.Heard -= OnHeard;
            string id = sessionId;
            return Raise(() => SessionStopped?.Invoke(this, new SessionEventArgs { SessionId = id }));
        }

        /// <summary>One utterance: speech start, a partial result per word, the final result, speech end.</summary>
        void OnHeard(string heard)
        {
            string text = heard?.Trim() ?? "";
            string id = sessionId;
            // Timing comes from the text, not from measured audio as in the SDK. "turn left" has 9
            // characters, so it lasts 540 ms, its partial "turn" lasts 240 ms, and the next
            // utterance starts 540 ms later. An empty utterance still takes 60 ms.
            long start, length = PerCharacter.Ticks * Math.Max(text.Length, 1);
            lock (gate) { start = audioTicks; audioTicks += length; }
            Raise(() =>
            {
                SpeechStartDetected?.Invoke(this, new RecognitionEventArgs { SessionId = id, Offset = (ulong)start });
                foreach (Match word in Regex.Matches(text, @"\S+"))
                {
                    string partial = text.Substring(0, word.Index + word.Length);
                    Recognizing?.Invoke(this, Args(id, start, ResultReason.RecognizingSpeech, partial, PerCharacter.Ticks * partial.Length));
                }
                var reason = text.Length > 0 ? ResultReason.RecognizedSpeech : ResultReason.NoMatch;
                Recognized?.Invoke(this, Args(id, start, reason, text, length));
                SpeechEndDetected?.Invoke(this, new RecognitionEventArgs { SessionId = id, Offset = (ulong)(start + length) });
            });
        }

        static SpeechRecognitionEventArgs Args(string id, long offset, ResultReason reason, string text, long duration)
            => new SpeechRecognitionEventArgs
            {
                SessionId = id, Offset = (ulong)offset,
                Result = new SpeechRecognitionResult { Reason = reason, Text = text, Duration = TimeSpan.FromTicks(duration), OffsetInTicks = offset }
            };

        public void Dispose()
        {
            StandIn.Mic.Heard -= OnHeard;
            lock (gate) running = false;
        }
    }
}
