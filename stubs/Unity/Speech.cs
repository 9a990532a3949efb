// Stand-in for UnityEngine.Windows.Speech (not Unity's code): the DictationRecognizer hears what the
// stand-in microphone hears (StandIn.Mic, the host's `say` command) while it runs, and raises its
// events on the main thread.
using System;

namespace UnityEngine.Windows.Speech
{
    public enum ConfidenceLevel { High, Medium, Low, Rejected }
    public enum SpeechSystemStatus { Stopped, Running, Failed }

    public enum DictationCompletionCause
    {
        Complete, AudioQualityFailure, Canceled, TimeoutExceeded, PauseLimitExceeded, NetworkFailure, MicrophoneUnavailable, UnknownError
    }

    public sealed class DictationRecognizer : IDisposable
    {
        public delegate void DictationHypothesisDelegate(string text);
        public delegate void DictationResultDelegate(string text, ConfidenceLevel confidence);
        public delegate void DictationCompletedDelegate(DictationCompletionCause cause);
        public delegate void DictationErrorHandler(string error, int hresult);

        public event DictationHypothesisDelegate DictationHypothesis;
        public event DictationResultDelegate DictationResult;
        public event DictationCompletedDelegate DictationComplete;
        public event DictationErrorHandler DictationError;

        public SpeechSystemStatus Status { get; private set; }

        public void Start()
        {
            if (Status == SpeechSystemStatus.Running) return;
            Status = SpeechSystemStatus.Running;
            StandIn.Mic.Heard += OnHeard;
        }

        public void Stop()
        {
            if (Status != SpeechSystemStatus.Running) return;
            StandIn.Mic.Heard -= OnHeard;
            Status = SpeechSystemStatus.Stopped;
            DictationComplete?.Invoke(DictationCompletionCause.Complete);
        }

        public void Dispose() => Stop();

        void OnHeard(string text) => StandIn.Engine.Guard(() =>
        {
            DictationHypothesis?.Invoke(text);
            // Each heard phrase gives one hypothesis equal to the final text, always with High
            // confidence. Unity's recognizer raises hypotheses as speech goes on and rates each
            // result's confidence.
            DictationResult?.Invoke(text, ConfidenceLevel.High);
        });
    }
}
