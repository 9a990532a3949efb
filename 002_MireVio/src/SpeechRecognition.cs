using System;
using System.Threading;
using System.Threading.Tasks;
using MireVio;
using MireVio.Blocks;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using UnityEngine;

/// <summary>
/// Streams microphone speech to the speech service, reports final or timed-out text and meters
/// usage per second.
/// </summary>
public class SpeechRecognition : MonoBehaviour
{
    public float silenceTimeoutMs = 1500f;

    /// <summary>
    /// Triggered for each response from speech reco service
    /// </summary>
    public event Action<string> OnReceivedUserMessage;

    public event Action OnRecognizingTimeOut;
    public float MaxListeningTimeOutSec => maxListeningTimeOutSec;
    private float maxListeningTimeOutSec = 60f;

    
    private SpeechRecognizer recognizer;
    private string currentToken;
    readonly object threadLocker = new object();
    
    public int chunksRecognized = 0;
    // Set once an utterance past the listening limit has been delivered from a partial result.
    bool deliveredAtTimeOut;
    
    
    /// <summary>
    /// Create the speech recognizer. If one exists, it will be stopped first.
    /// </summary>
    /// <param name="languageTag"></param>
    /// <returns></returns>
    private async Task CreateSpeechRecognizer(string languageTag)
    {
        // while listening it is possbile the token will expire. If that happens we need to re-create the recognizer
        var resp = await RentadexUser.GetRentadexSpeechToken();

        if (recognizer == null || resp.Token != currentToken)
        {
            if (recognizer != null)
            {
                Debug.Log("Token has changed, restarting SpeechRecognizer...");
                await DisposeRecognizer();
            }

            Debug.Log("Creating Speech Recognizer.");
            SpeechConfig speechConfig = SpeechConfig.FromAuthorizationToken(resp.Token, resp.Region);
            
            currentToken = resp.Token;
            
            if (string.IsNullOrEmpty(languageTag))
            {
                languageTag = "en-US";
                Debug.Log("using default language tag");
            }
        
            speechConfig.SpeechRecognitionLanguage = languageTag;
            // Silence length that ends a segment, passed as milliseconds text, e.g. "1500".
            speechConfig.SetProperty(PropertyId.Speech_SegmentationSilenceTimeoutMs, silenceTimeoutMs.ToString());

            string deviceUID = MicrophoneSettings.DefaultMicrophoneUID;
            var audioConfig = AudioConfig.FromMicrophoneInput(deviceUID);
            if (audioConfig is not null)
                Debug.Log($"Using microphone: {deviceUID}");
            else
                Debug.Log($"Using default microphone");

            try
            {
                recognizer = new SpeechRecognizer(speechConfig, audioConfig);
                if (recognizer != null)
                {
                    recognizer.Recognizing += RecognizingHandler;
                    recognizer.Recognized += RecognizedHandler;
                    recognizer.SpeechStartDetected += SpeechStartDetectedHandler;
                    recognizer.SpeechEndDetected += SpeechEndDetectedHandler;
                    recognizer.Canceled += CanceledHandler;
                    recognizer.SessionStarted += SessionStartedHandler;
                    recognizer.SessionStopped += SessionStoppedHandler;
                }
            }
            // For cases where there is no microphone attached.
            catch (ApplicationException e)
            {
                Debug.LogException(e);
                RentadexDMAIPC.instance?.IpcSendMessage(IpcMessage.PauseConversation);
                ToastManager.ShowToastEvent(ToastManager.ToastType.SetupMic);
            }
        }
    }

    /// <summary>
    ///  starts the speech reco service listening
    /// </summary>
    public async Task StartContinuousRecognition(string languageTag)
    {
        if (recognizer == null)
        {
            await CreateSpeechRecognizer(languageTag);
        }

        // Recognizer can still be null here if creation failed, in which case nothing starts.
        if (recognizer != null)
        {
            // Test to see if token has been updated.
            var resp = await RentadexUser.GetRentadexSpeechToken();

            if (resp.Token != currentToken)
            {
                await CreateSpeechRecognizer(languageTag);
            }
            
            // Not awaited, so the usage counter starts without waiting for the session to open.
            recognizer.StartContinuousRecognitionAsync().ConfigureAwait(false);
            totalElapsedSeconds = 0;
            deliveredAtTimeOut = false;
            // A fresh token source per start; the previous counter must be cancelled by
            // StopRecognition or DisposeRecognizer or it keeps counting.
            elapsedTimeCancellationTokenSource = new CancellationTokenSource();
            StartElapsedTimeCounter(elapsedTimeCancellationTokenSource.Token);
        }
    }
    
    private CancellationTokenSource elapsedTimeCancellationTokenSource;
    private int totalElapsedSeconds;
    /// <summary>
    /// Counts one usage second per loop and flushes once 5 or more are buffered locally; the check
    /// runs after the delay, so one extra second can be counted after cancel.
    /// </summary>
    private async void StartElapsedTimeCounter(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            await Task.Delay(TimeSpan.FromSeconds(1));
            totalElapsedSeconds++;

            RentadexUser.IncrementSTTUsageLocal();
            if (RentadexUser.sttUsageSeconds >= 5)
                await RentadexUser.RentadexFlushSTTUsage();
        }
    }
    
    /// <summary>
    /// Used to debug lost connections.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void SessionStartedHandler(object sender, SessionEventArgs e)
    {
        Debug.Log($"Session started event. Event: {e.ToString()}.");
    }
    
    /// <summary>
    /// Used to debug lost connections.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void SessionStoppedHandler(object sender, SessionEventArgs e)
    {
        Debug.Log($"Session Stop detected. Stop the recognition. Event: {e.ToString()}");
    }

    
    void SpeechStartDetectedHandler(object sender, RecognitionEventArgs e)
    {
    }

    void SpeechEndDetectedHandler(object sender, RecognitionEventArgs e)
    {
        Debug.Log(string.Format("SpeechEndDetected received: offset: {0}.", e.Offset));
    }
    
    private void RecognizingHandler(object sender, SpeechRecognitionEventArgs e)
    {
        // Sometimes the sentence.end wont be triggered so we can hook in listeningTime out event
        
        
        if (e.Result.Reason == ResultReason.RecognizingSpeech)
        {
          

            chunksRecognized++;
            
            // Long utterances past the listening limit are delivered from a partial result since a
            // final result may not arrive; only once, and the final result is then not sent again.
            if(e.Result.Duration.TotalSeconds > maxListeningTimeOutSec && !deliveredAtTimeOut)
            {
                Debug.Log("stop earilier at time out");
                if (string.IsNullOrEmpty(e.Result.Text))
                {
                    OnRecognizingTimeOut?.Invoke();
                }
                else
                {

                    deliveredAtTimeOut = true;
                    OnReceivedUserMessage?.Invoke(e.Result.Text);
                   
                }
              

            }
            
        }
    }
    

    private void RecognizedHandler(object sender, SpeechRecognitionEventArgs e)
    {
        // This event is triggered for each SentenceEnd
        if (e.Result.Reason == ResultReason.RecognizedSpeech)
        {
            // Resets the partial count at each completed sentence.
            chunksRecognized = 0;

            //There's a chance that this may run on a different thread so we need to lock it
            Debug.Log($"RECOGNIZED: Text={e.Result.Text}");


            lock (threadLocker)
            {
                if (!deliveredAtTimeOut)
                    OnReceivedUserMessage?.Invoke(e.Result.Text);
            }
        }
        else if (e.Result.Reason == ResultReason.NoMatch)
        {
            Debug.Log("NOMATCH: Speech could not be recognized.");
        }
        deliveredAtTimeOut = false;
    }

    public bool canceledError;
    /// <summary>
    /// Only sets a flag on error; recreation is left to whoever reads canceledError.
    /// </summary>
    private void CanceledHandler(object sender, SpeechRecognitionCanceledEventArgs e)
    {
        Debug.Log($"CANCELED: Reason={e.Reason}");

        e.ToString();

        if (e.Reason == CancellationReason.Error)
        {
            Debug.LogError($"CANCELED: ErrorDetails={e.ErrorDetails}");
            Debug.LogError($"CANCELED: Did you update the subscription info?");
            
            Debug.Log("attempting to recreate speech recognizer due to expired token");

            canceledError = true;
        }
    }

    private async void OnDisable()
    {
        await DisposeRecognizer();
    }

    /// <summary>
    /// Flushes buffered usage before stopping so seconds are not lost; the recognizer and its
    /// handlers are kept for reuse.
    /// </summary>
    public async Task StopRecognition()
    {
        // Stop recognizing speech if session is stopped.
        if (recognizer != null)
        {
            elapsedTimeCancellationTokenSource?.Cancel();
            await RentadexUser.RentadexFlushSTTUsage();
            await recognizer.StopContinuousRecognitionAsync().ConfigureAwait(false);
            Debug.Log($"Speech Recognizer is now stopped.");
        }
    }

    /// <summary>
    /// Same as stopping but also detaches handlers and releases the recognizer, so the next start
    /// creates a new one.
    /// </summary>
    public async Task DisposeRecognizer()
    {
        // Stop recognizing speech if session is stopped.
        if (recognizer != null)
        {
            elapsedTimeCancellationTokenSource?.Cancel();
            await RentadexUser.RentadexFlushSTTUsage();
            await recognizer.StopContinuousRecognitionAsync().ConfigureAwait(false);

            recognizer.Recognizing -= RecognizingHandler;
            recognizer.Recognized -= RecognizedHandler;
            recognizer.SpeechStartDetected -= SpeechStartDetectedHandler;
            recognizer.SpeechEndDetected -= SpeechEndDetectedHandler;
            recognizer.Canceled -= CanceledHandler;
            recognizer.SessionStarted -= SessionStartedHandler;
            recognizer.SessionStopped -= SessionStoppedHandler;
            recognizer.Dispose();
            recognizer = null;

            Debug.Log($"Speech Recognizer is now stopped.");
        }
    }
}
