// Stand-in for the Azure Speech SDK's configuration types (not its code): a config holds the token,
// region, language, properties and output format that the recognizer and synthesizer read.
using System.Collections.Generic;

namespace Microsoft.CognitiveServices.Speech
{
    public enum PropertyId { Speech_SegmentationSilenceTimeoutMs }

    public enum SpeechSynthesisOutputFormat { Riff16Khz16BitMonoPcm, Raw24Khz16BitMonoPcm }

    public enum ResultReason { NoMatch, Canceled, RecognizingSpeech, RecognizedSpeech, SynthesizingAudioCompleted }

    public enum CancellationReason { Error = 1, EndOfStream = 2 }

    public class SpeechConfig
    {
        internal readonly Dictionary<PropertyId, string> properties = new Dictionary<PropertyId, string>();
        internal SpeechSynthesisOutputFormat outputFormat = SpeechSynthesisOutputFormat.Riff16Khz16BitMonoPcm;
        internal string token, region;

        public string SpeechRecognitionLanguage { get; set; } = "en-US";

        public static SpeechConfig FromAuthorizationToken(string authorizationToken, string region)
            => new SpeechConfig { token = authorizationToken, region = region };

        public void SetProperty(PropertyId id, string value) => properties[id] = value;
        public void SetSpeechSynthesisOutputFormat(SpeechSynthesisOutputFormat format) => outputFormat = format;

        /// <summary>The service turns away a connection without a token (401), as it does an expired one.</summary>
        internal bool Authorized => !string.IsNullOrEmpty(token);
        internal const string AuthError = "WebSocket upgrade failed: Authentication error (401). Please check subscription information and region name.";
    }
}

namespace Microsoft.CognitiveServices.Speech.Audio
{
    /// <summary>Where audio comes from or goes to; every microphone here is the stand-in microphone (StandIn.Mic).</summary>
    public class AudioConfig
    {
        public static AudioConfig FromMicrophoneInput(string deviceName) => new AudioConfig();
    }
}
