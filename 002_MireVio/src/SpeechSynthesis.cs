/*
 * Turns text into speech with the Microsoft Cognitive Services Speech SDK and plays it through a
 * Unity AudioSource, driving lip-sync visemes and timed subtitles from the same synthesis.
 * SynthesizeAndPlayVoice applies word and phoneme replacements and builds SSML. It then ensures a
 * synthesizer for the current token through Initialize and waits on SpeakSsmlAsync, while
 * OnVisemeReceived and the WordBoundary handler fill visemeData and wordBoundaryData. The
 * resulting PCM stream feeds a streaming AudioClip: its first non-empty read schedules viseme
 * coroutines, and any empty read queues StopAudio. audioFinished is the shared end-of-playback
 * flag; StopAudio and StopNow set it, while each new playback and Resume clear it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MireVio;
using MireVio.Blocks;
using PimDeWitte.UnityMainThreadDispatcher;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using UnityEngine;
using EventHandler = System.EventHandler;

public class SpeechSynthesis : MonoBehaviour
{
    public AudioSource audioSource;

    [Tooltip("Optional, leave None if not using LipSync")]
    public VisemeReceiver visemeReceiver;

    /// <summary>
    /// 24,000 samples per second, matching the Raw24Khz16BitMonoPcm format set in Initialize; it
    /// also sizes the clip.
    /// </summary>
    public const int SampleRate = 24000;

    public ResponseSubtitles responseSubtitles;

    [Header("Pronunciation")]
    [Tooltip("key: word to replace, value: word to use in its stead. replaces key word with value word. does not modify the text in chat history")]
    public StringStringDictionary wordReplacement;
    [Tooltip("key: word to match against, value: phenome to force microsoft to pronounce it using. does not modify the text in chat history")]
    public StringStringDictionary phenomeReplacement;

    // Synthesizer
    private bool initialized = false;
    /// <summary>
    /// Polled by the final wait in SynthesizeAndPlayVoice. StopAudio and StopNow set it; each new
    /// clip and Resume clear it.
    /// </summary>
    private bool audioFinished = false;
    private SpeechSynthesizer synthesizer;

    //tts api caching
    private string currentToken;
    /// <summary>
    /// Audio offset of the last viseme in 100-nanosecond ticks; zero means no viseme has arrived
    /// yet in this synthesis.
    /// </summary>
    private ulong visemePrevOffset = 0;
    /// <summary>
    /// Gap in seconds between the last two visemes, stored with the newest VisemeData entry.
    /// </summary>
    private double visemePrevDuration = 0;

    // Synthesized clip data
    private List<VisemeData> visemeData = new List<VisemeData>();
    /// <summary>
    /// Filled by the WordBoundary handler during synthesis and read afterwards to build subtitles.
    /// </summary>
    private List<SpeechSynthesisWordBoundaryEventArgs> wordBoundaryData = new List<SpeechSynthesisWordBoundaryEventArgs>();

    /// <summary>
    /// Seconds of speech gathered before a subtitle may be cut off and shown.
    /// </summary>
    public float shortestSubtitleDur = 3;
    private float subtitleTotalDur = 0;
    private string subtitleNext = "";
    private float subtitleStart = 0;

    /// <summary>
    /// Pending viseme coroutines, kept so that a new clip or StopNow can cancel them.
    /// </summary>
    private List<Coroutine> visemeCoroutines = new List<Coroutine>();

    /// <summary>
    /// Requests a speech token on every call, but rebuilds the synthesizer only when none exists or
    /// the token has changed; the old synthesizer is unhooked and disposed first. With a null audio
    /// config the audio is not sent to a device and comes back only in the result, which
    /// SynthesizeAndPlayVoice streams itself.
    /// </summary>
    public async Task Initialize()
    {
        RentadexSpeechTokenResponse response = await RentadexUser.GetRentadexSpeechToken();
        if (synthesizer == null || response.Token != currentToken)
        {
            if (synthesizer != null)
            {
                Debug.Log("Token has changed, restarting SpeechSynthesizer...");
                synthesizer.SynthesisCanceled -= SynthesisCanceled;
                synthesizer.Dispose();
            }
            var config = SpeechConfig.FromAuthorizationToken(response.Token, response.Region);
            currentToken = response.Token;
            config.SetSpeechSynthesisOutputFormat(SpeechSynthesisOutputFormat.Raw24Khz16BitMonoPcm);
            synthesizer = new SpeechSynthesizer(config, null);
            synthesizer.SynthesisCanceled += SynthesisCanceled;
            // The lambda adds to whatever list the field holds when the event fires, so the list
            // replaced before each synthesis receives that run's boundaries.
            synthesizer.WordBoundary += (sender, e) => { wordBoundaryData.Add(e); };
        }
    }

    /// <summary>
    /// Ends at once if audioFinished was true when this was scheduled; otherwise it shows the text
    /// after delay seconds, for duration seconds.
    /// </summary>
    private IEnumerator SendSubtitleDelayed(string text, float delay, float duration, bool audioFinished)
    {
        if (audioFinished)
        {
            yield break;
        }
        yield return new WaitForSeconds(delay);
        responseSubtitles?.ShowSubtitle(text, duration);
    }

    private void SynthesisCanceled(object sender, SpeechSynthesisEventArgs e)
    {
        var cancellation = SpeechSynthesisCancellationDetails.FromResult(e.Result);

        Debug.LogError(
            $"CANCELED:\nReason=[{cancellation.Reason}]\nErrorDetails=[{cancellation.ErrorDetails}]\nDid you update the subscription info?");
    }

    /// <summary>
    /// Each entry stores the gap since the previous viseme, and the first entry stores 0. The
    /// offset passed is in whole seconds, from integer division of ticks: 25,000,000 ticks gives 2.
    /// </summary>
    private void OnVisemeReceived(object sender, SpeechSynthesisVisemeEventArgs e)
    {
        if (visemePrevOffset != 0)
        {
            var prevTimeSpan = System.TimeSpan.FromTicks((long)visemePrevOffset);
            var currTimeSpan = System.TimeSpan.FromTicks((long)e.AudioOffset);
            visemePrevDuration = (currTimeSpan - prevTimeSpan).TotalSeconds;
        }
        visemeData.Add(new VisemeData(e.AudioOffset / 10_000_000, e.VisemeId, visemePrevDuration));
        visemePrevOffset = e.AudioOffset;
    }

    public IEnumerator SynthesizeAndPlayVoice(
        string text,
        string languageTag,
        string voiceName,
        string speakingStyle,
        bool waitForAudioFinish = true,
        string pitch = "",
        string rate = ""
    )
    {
        // Whole-word, case-insensitive replacement, applied only to the spoken text.
        foreach (var item in wordReplacement)
        {
            var regex = @"\b" + item.Key + @"\b";
            text = Regex.Replace(text, regex, item.Value, RegexOptions.IgnoreCase);
        }

        // The text goes into SSML, so its markup characters are escaped before the phoneme tags
        // are put in.
        text = System.Security.SecurityElement.Escape(text);

        // Runs after escaping so that the inserted tags stay markup. The key, not the matched
        // text, is written inside the tag.
        foreach (var item in phenomeReplacement)
        {
            var regex = @"\b" + item.Key + @"\b";
            var repl = "<phoneme alphabet=\"ipa\" ph=\"" + item.Value + "\"> " + item.Key + " </phoneme>";
            text = Regex.Replace(text, regex, repl, RegexOptions.IgnoreCase);
        }

        //wait for init
        Task initTask = Initialize();
        yield return new WaitUntil(() => initTask.IsCompleted);

        System.DateTime startTime = System.DateTime.Now;

        string prosodyInit = "";
        string prosodyFinish = "";
        // For example, pitch "+10%" and an empty rate give <prosody pitch="+10%" >; when both are
        // empty, no prosody element is written.
        if (pitch != "" || rate != "")
        {
            string pitchString = (pitch == "" ? "" : "pitch=\"" + pitch + "\"");
            string rateString = (rate == "" ? "" : "rate=\"" + rate + "\"");
            prosodyInit = "<prosody " + pitchString + " " + rateString + ">";
            prosodyFinish = "</prosody>";
        }

        if (string.IsNullOrEmpty(languageTag))
        {
            languageTag = "en-US";
            Debug.Log("using default language tag");
        }

        // A name that is only the "-Neural" suffix is treated as empty.
        if (string.IsNullOrEmpty(voiceName) || voiceName == "-Neural")
        {
            voiceName = "en-US-JaneNeural";
            Debug.Log("using default voiceName");
        }

        if (string.IsNullOrEmpty(speakingStyle))
        {
            speakingStyle = "chat";
            Debug.Log("using default speakingStyle");
        }
        
        var ssml =
            $"<speak version=\"1.0\" xmlns=\"http://www.w3.org/2001/10/synthesis\" xmlns:mstts=\"https://www.w3.org/2001/mstts\" xml:lang=\"{languageTag}\"><voice name=\"{voiceName}\"><mstts:express-as style=\"{speakingStyle}\" styledegree=\"2\">{prosodyInit}{text}{prosodyFinish}</mstts:express-as></voice></speak>";

        // Clear previous synthesized data
        visemeData = new List<VisemeData>();

        // Reset so that offsets and gaps from the previous clip do not carry into this one.
        visemePrevOffset = 0;
        visemePrevDuration = 0;

        // Removing the handler before adding it keeps a single subscription, even though this runs
        // for every utterance on the same synthesizer.
        synthesizer.VisemeReceived -= OnVisemeReceived;
        synthesizer.VisemeReceived += OnVisemeReceived;

        wordBoundaryData = new List<SpeechSynthesisWordBoundaryEventArgs>();

        Task<SpeechSynthesisResult> synthesisTask = synthesizer.SpeakSsmlAsync(ssml);
        // The task finishes only after synthesis completes, so the viseme and word-boundary lists
        // are full before they are read below.
        yield return new WaitUntil(() => synthesisTask.IsCompleted);

        var synthesisResult = synthesisTask.Result;
        var audioDataStream = AudioDataStream.FromResult(synthesisResult);

        bool isFirstAudioChunk = true;
        
        
        
        
        // Streaming clip with room for 600 seconds (24,000 × 600 = 14,400,000 samples). Unity
        // calls the reader whenever it needs samples, and StopAudio ends playback well before the
        // clip length.
        var audioClip = AudioClip.Create("Speech", SampleRate * 600, 1, SampleRate, true, (float[] audioChunk) =>
        {
            var chunkSize = audioChunk.Length;

            // Two bytes per 16-bit sample, so 4,096 requested floats read up to 8,192 bytes.
            var audioBuffer = new byte[chunkSize * 2];

            // Read binary audio data into buffer
            var readBytes = audioDataStream.ReadData(audioBuffer);

            // Only the first read that returns audio schedules visemes, so lip-sync timing starts
            // with real playback.
            if (isFirstAudioChunk && readBytes > 0)
            {
                System.DateTime endTime = System.DateTime.Now;
                var latency = endTime.Subtract(startTime).TotalMilliseconds;
                isFirstAudioChunk = false;

                float[] nullDataToRemoveAudioClickNoise = new float[chunkSize];
                AudioListener.GetOutputData(nullDataToRemoveAudioClickNoise, 0);
                int sampleRate = AudioSettings.outputSampleRate;



                float time = 0;

                //track delay so audio ques match viseme ques
                StopAndClearVisemeCoroutines();
                
                // Each viseme fires at the running sum of gaps up to and including its own, which
                // makes times relative to the first viseme. Offsets of 0.5, 0.6 and 0.9 s give
                // gaps of 0, 0.1 and 0.3 and fire times of 0, 0.1 and 0.4 s; the multiply and
                // divide by sampleRate cancel out.
                for (int i = 0; i < visemeData.Count; i++)
                {
                    uint currViseme = visemeData[i].Viseme;
                    float currDur = (float)(visemeData[i].Duration * sampleRate);
                    float currTime = time + (float)currDur / sampleRate;
                    visemeCoroutines.Add(StartCoroutine(SendVisemeDelayed(currViseme, currTime)));
                    time += (float)currDur / sampleRate;
                }
            }

            for (var i = 0; i < chunkSize; i++)
            {
                // A short read leaves the rest of the chunk silent.
                if (i < readBytes / 2)
                {
                    // Little-endian signed 16-bit sample to a float in [-1, 1): bytes 0x00 and
                    // 0x40 give 0x4000 = 16384, which becomes 0.5.
                    audioChunk[i] = (short)(audioBuffer[i * 2 + 1] << 8 | audioBuffer[i * 2]) / 32768.0f;
                }
                else
                {
                    // init value is already zero in c#.
                    audioChunk[i] = 0.0f;
                }
            }

            // Zero bytes means the stream is drained, so StopAudio is queued on the main-thread
            // dispatcher to end playback once the output goes quiet.
            if (readBytes == 0)
            {
                UnityMainThreadDispatcher.Instance().Enqueue(StopAudio());
            }
        });
        audioFinished = false;
        audioSource.clip = audioClip;
        audioSource.Play();

        //put together partial phrases into subtitles
        subtitleTotalDur = 0;
        subtitleStart = 0;
        subtitleNext = "";
        // Words are joined with a space when the next boundary is a word. A non-word next
        // boundary, such as punctuation, sets pause, which blocks a cut there so the punctuation
        // stays with its phrase. With 0.5 s words and the 3 s minimum, a cut comes after the
        // seventh word (3.5 s), unless punctuation follows it.
        for (int i = 0; i < wordBoundaryData.Count; i++)
        {
            var data = wordBoundaryData[i];
            subtitleNext += data.Text;
            var nextIndex = i + 1;
            bool pause = false;

            //add to subtitle
            if(nextIndex < wordBoundaryData.Count)
            {
                if (wordBoundaryData[nextIndex].BoundaryType == SpeechSynthesisBoundaryType.Word)
                {
                    subtitleNext += " ";
                }
                else
                {
                    pause = true;
                }

            }

            //update total duration
            subtitleTotalDur += (float)data.Duration.TotalSeconds;
            if(subtitleStart == 0)
            {
                // The subtitle starts at the offset of its first boundary, in seconds.
                subtitleStart =  (float)data.AudioOffset/10_000_000;
            }

            //subtitles only last so long
            //      accomodates ending audio being cut short
            //      accomodates audio for longer than subs can display
            if ((subtitleTotalDur > shortestSubtitleDur && !pause) || i == wordBoundaryData.Count-1)
            {
                subtitleNext = subtitleNext.Trim();
                // Replacements are reversed for display: with key "SQL" and value "sequel", the
                // speech says sequel and the subtitle reads SQL.
                foreach (var item in wordReplacement)
                {
                    var regex = @"\b" + item.Value + @"\b";
                    subtitleNext = Regex.Replace(subtitleNext, regex, item.Key, RegexOptions.IgnoreCase);
                }
                IEnumerator func = SendSubtitleDelayed(subtitleNext, subtitleStart, subtitleTotalDur, audioFinished);
                UnityMainThreadDispatcher.Instance().Enqueue(func);
                subtitleTotalDur = 0;
                subtitleNext = "";
                subtitleStart = 0;
            }
        }

        // Usage reports the audio length and the length of the text as sent, after escaping and
        // phoneme tags.
        RentadexUser.UpdateRentadexTTSUsage(new RentadexAddTTSUsageBody()
        {
            Seconds = synthesisResult.AudioDuration.TotalSeconds,
            Characters = text.Length
        });

        // Callers that do not wait get control back while the audio is still playing.
        if (!waitForAudioFinish)
        {
            yield break;
        }

        // StopAudio or StopNow sets this flag once playback ends; it was cleared before the clip
        // started playing.
        while (!audioFinished)
        {
            yield return null;
        }
    }

    private IEnumerator SendVisemeDelayed(uint visemeId, float delay)
    {
        // Waits for the absolute delay, but sends the viseme only when the delay is positive.
        yield return new WaitForSeconds(System.Math.Abs(delay));
        if (delay > 0)
        {
            visemeReceiver?.SetViseme((Viseme)visemeId);
        }
    }

    /// <summary>
    /// Waits 0.1 s, then every 0.06 s samples 1,024 output values and stops once their absolute sum
    /// is exactly zero, then sets audioFinished. Realtime waits keep running when Time.timeScale is
    /// 0.
    /// </summary>
    private IEnumerator StopAudio()
    {
        if (!audioSource.isPlaying)
        {
            yield break;

        }

        //wait briefly first, cause clip may stop early if streaming is not fast enough
        yield return new WaitForSecondsRealtime(.1f);

        bool hasVolume = true;
        while(hasVolume)
        {
            yield return new WaitForSecondsRealtime(.06f);

            int sampleSize = 1024;
            float[] samples = new float[sampleSize];
            audioSource.GetOutputData(samples, 0);
            float sum = 0;
            foreach(var sample in samples){
                sum += Mathf.Abs(sample);
            }
            if(sum*1000 == 0){
                hasVolume = false;
            }

        }

        audioSource.Stop();
        audioFinished = true;
    }

    /// <summary>
    /// Stops at once, cancels pending visemes and sets Silence, so no viseme from the stopped clip
    /// stays showing.
    /// </summary>
    public void StopNow()
    {
        Debug.Log("stop audio now");
        audioSource.Stop();
        audioFinished = true;
        StopAndClearVisemeCoroutines();
        visemeReceiver?.SetViseme(Viseme.Silence);
    }

    private void StopAndClearVisemeCoroutines()
    {
        StopAndClearCoroutines(visemeCoroutines);
    }
    private void StopAndClearCoroutines(List<Coroutine> coroutines)
    {
        foreach(Coroutine c in coroutines){
            StopCoroutine(c);
        }
        coroutines.Clear();
    }
    /// <summary>
    /// Clears audioFinished, so a pending final wait in SynthesizeAndPlayVoice continues until the
    /// next StopAudio or StopNow.
    /// </summary>
    public void Resume()
    {
        audioFinished = false;
    }

    /// <summary>
    /// Unity does not await this, so the synthesizer may be disposed after the component is gone.
    /// </summary>
    private async void OnDestroy()
    {
        StopAllCoroutines();

        if (synthesizer != null)
        {
            await synthesizer.StopSpeakingAsync();
            synthesizer.Dispose();
        }
    }
}
