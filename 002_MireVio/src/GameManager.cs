/*
 * Runs a voice conversation as one endless coroutine: it listens through SpeechRecognition, sends
 * the recognized text to ChatHandler as a streaming prompt, and speaks the reply sentence by
 * sentence while the stream is still arriving. Recognizer callbacks and IPC messages only set
 * fields (receivedMessage, receivedMessageTriggered, inactivityPause, interruptSpeak,
 * alwaysListening) that the loop polls each frame, so turn handling stays inside the coroutine.
 * Before the prompt is sent, action events found in the user's text run, queued coroutines are
 * drained, and optional document search results are handed to the chat history as knowledge. The
 * static loopState exposes which phase the loop is in.
 */
using Microsoft.CognitiveServices.Speech;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// When these three are left empty in the Inspector, Start looks them up with FindObjectOfType
    /// before anything uses them.
    /// </summary>
    [SerializeField]
    SpeechRecognition speechRecognition;
    [SerializeField]
    ChatHandler chatHandler;
    [SerializeField]
    BaseCharacterBehavior characterBehavior;

    /// <summary>
    /// Set by ReceivedUserMessage; the listening loop copies it once it sees
    /// receivedMessageTriggered, then clears the flag.
    /// </summary>
    string receivedMessage;
    bool receivedMessageTriggered;
    /// <summary>
    /// On from the moment a non-empty message is accepted until recognition has stopped, so results
    /// the recognizer delivers while stopping are dropped instead of starting another turn.
    /// </summary>
    bool receiverLock = false;

    /// <summary>
    /// Raised only from OnMessageEvent when an OnInactivityTimeOut IPC message is received;
    /// TriggerOnInactivityTimeOut sends that message rather than invoking this directly.
    /// </summary>
    public static UnityAction OnInactivityTimeOut;

    static System.Threading.Thread mainThread;

    /// <summary>
    /// While true, the main loop idles before listening and every waiting loop exits; set by
    /// timeouts and PauseConversation, cleared only by ToggleConversation(true).
    /// </summary>
    bool inactivityPause;

    /// <summary>
    /// Set by InterruptSpeak to end the speaking coroutine after its current sentence; reset at the
    /// start of each listening pass.
    /// </summary>
    bool interruptSpeak = false;
    /// <summary>
    /// When true, both the listening time limit and TriggerOnInactivityTimeOut are skipped; seeded
    /// from the toggle in Start, then changed by IPC messages.
    /// </summary>
    bool alwaysListening = false;

    public BaseCharacterBehavior CharacterBehavior
    {
        get => characterBehavior;
        // Swapping the behavior reinitializes the chat history only when the new system
        // instruction is not the empty string; otherwise the existing history is kept.
        set
        {
            characterBehavior = value;
            if (characterBehavior.systemInstruction != "")
            {
                chatHandler.history.Init(characterBehavior.systemInstruction);
            }
        }
    }

    /// <summary>
    /// Static so other code can read the phase: Setup once, then Listening and Thinking each turn,
    /// and Speaking only once a first sentence is queued; it stays Speaking after the reply until
    /// the next listening pass.
    /// </summary>
    public static LoopState loopState { get; private set; }

    /// <summary>
    /// Compares against the thread that ran Start; before Start runs, mainThread is still null and
    /// this call throws.
    /// </summary>
    public static bool IsMainThread()
    {
        return mainThread.Equals(System.Threading.Thread.CurrentThread);
    }

    /// <summary>
    /// Accepted only while loopState is Speaking, when recognition has already been stopped; in any
    /// other state the request is logged and dropped.
    /// </summary>
    void SetCharacterLanguage(Language language)
    {
        if (loopState != LoopState.Speaking)
        {
            Debug.Log("cannot switch language while speech recognizer is on (wait till character is speaking)");
            return;
        }

        Debug.Log($"setting character language to {language}");

        characterBehavior.persona.language = language;
    }

    IEnumerator Start()
    {
        loopState = LoopState.Setup;
        // Recorded here so IsMainThread can compare other threads against the one running this
        // coroutine.
        mainThread = System.Threading.Thread.CurrentThread;

        alwaysListening = AlwaysListeningToggleHandler.isOn;

        if (speechRecognition == null)
        {
            speechRecognition = FindObjectOfType<SpeechRecognition>();
        }

        if (chatHandler == null)
        {
            chatHandler = FindObjectOfType<ChatHandler>();
        }

        if (characterBehavior == null)
        {
            characterBehavior = FindObjectOfType<BaseCharacterBehavior>();
        }

        // Undone in OnDestroy; both IPC events are routed to the same handler.
        speechRecognition.OnReceivedUserMessage += ReceivedUserMessage;
        speechRecognition.OnRecognizingTimeOut += TriggerOnInactivityTimeOut;

        RentadexDMAIPC.instance.OnMessageEvent += OnMessageEvent;
        RentadexDMAIPC.instance.OnMessageReceived += OnMessageEvent;

        // The history must be initialized before the first prompt; the CharacterBehavior setter
        // repeats this when the behavior is swapped later.
        chatHandler.history.Init(characterBehavior.systemInstruction);

        // Waits for synthesis setup without blocking frames; a faulted task is only logged, and
        // the loop still starts.
        Task task = characterBehavior.speechSynthesis.Initialize();
        yield return new WaitUntil(() => task.IsCompleted);
        if (task.IsFaulted) Debug.LogException(task.Exception);
        
        characterBehavior.InitializeAnimancer();

        while (true)
        {
            // A paused conversation waits here, before recognition is started again.
            while (inactivityPause)
                yield return null;

            loopState = LoopState.Listening;
            interruptSpeak = false;

            RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.CharacterListening);
            yield return new WaitForSecondsRealtime(0.5f);

            Task task2 = speechRecognition.StartContinuousRecognition(characterBehavior.GetLanguageTag());
            yield return new WaitUntil(() => task2.IsCompleted);

            characterBehavior.SetStateListening();

            // Every action event is marked untriggered at the start of each turn, so the
            // wasTriggered check made while the reply streams carries nothing over from the
            // previous turn.
            foreach (CharacterAction action in characterBehavior.actionsInUserInput)
            {
                foreach (ActionEvent actionEvent in action.events)
                {
                    actionEvent.wasTriggered = false;
                }
            }

            foreach (CharacterAction action in characterBehavior.actionsInResponse)
            {
                foreach (ActionEvent actionEvent in action.events)
                {
                    actionEvent.wasTriggered = false;
                }
            }

            // An empty message resets sendMessage to false, which sends the loop back to waiting
            // within the same listening pass; timer is not reset then, so the limit counts from
            // the start of the pass.
            bool sendMessage = false;
            string message = "";
            float timer = 0;

            while (!sendMessage && !inactivityPause)
            {
                sendMessage = true;

                while (!receivedMessageTriggered && !inactivityPause)
                {
                    yield return null;

                    // timer uses scaled frame time. Example: with MaxListeningTimeOutSec at 30,
                    // about 30 seconds without a non-empty message pauses the conversation unless
                    // alwaysListening is on.
                    timer += Time.deltaTime;
                    if (!alwaysListening && timer > speechRecognition.MaxListeningTimeOutSec)
                    {
                        timer = 0;
                        inactivityPause = true;
                        TriggerOnInactivityTimeOut();
                    }

                    // After a recognizer cancellation the flag is cleared, recognition is stopped,
                    // then restarted after a two-second scaled wait with the current language tag;
                    // timer grows by only one frame's delta per pass of this loop, so the restart
                    // adds almost nothing to it.
                    if (speechRecognition.canceledError)
                    {
                        speechRecognition.canceledError = false;

                        Task t1 = speechRecognition.StopRecognition();
                        yield return new WaitUntil(() => t1.IsCompleted);
                        yield return new WaitForSeconds(2);
                        Task t2 = speechRecognition.StartContinuousRecognition(characterBehavior.GetLanguageTag());
                        yield return new WaitUntil(() => t2.IsCompleted);
                    }
                }

                // Reached on a message or on pause. On pause, receivedMessage may still hold
                // earlier text and can be copied here, but the inactivityPause check after
                // StopRecognition discards the turn.
                receivedMessageTriggered = false;

                if (string.IsNullOrEmpty(receivedMessage))
                {
                    Debug.Log("user message is empty or null");
                    sendMessage = false;
                    yield return null;
                    continue;
                }

                message = receivedMessage;

                receiverLock = true;
            }

            // Recognition stays off through thinking and speaking; the next pass restarts it.
            Task task1 = speechRecognition.StopRecognition();
            yield return new WaitUntil(() => task1.IsCompleted);

            receiverLock = false;

            // A pause, or leaving with no message, returns to the top, where the pause wait holds
            // the loop.
            if (inactivityPause || !sendMessage)
                continue;

            loopState = LoopState.Thinking;
            characterBehavior.SetStateThinking();

            // processedMessage is the text sent to the chat; actions matched in the raw message
            // can replace it wholesale through replacementMessage (the last action with non-blank
            // text wins) or edit it through PerformActionEvent.
            string processedMessage = characterBehavior.ProcessMessage(message);
            List<CharacterAction> actions = new List<CharacterAction>();
            characterBehavior.GetActionsInString(message, characterBehavior.actionsInUserInput, ref actions);
            string actionsString = "";
            foreach (CharacterAction action in actions)
            {
                if (!string.IsNullOrWhiteSpace(action.replacementMessage))
                    processedMessage = action.replacementMessage;

                // Only events timed UserInputRecognized run now; CharacterResponds events wait for
                // matching reply text.
                foreach (ActionEvent actionEvent in action.events)
                {
                    if (actionEvent.triggersWhen == TriggerTiming.UserInputRecognized)
                    {
                        characterBehavior.PerformActionEvent(actionEvent, ref processedMessage, ref actionsString);
                    }
                }
            }

            // Trigger events that trigger when user talks or after that
            while (characterBehavior.onUserInputQueue.Count > 0)
            {
                // Each queued coroutine finishes before the next starts, and all of them finish
                // before the knowledge search and the prompt.
                Coroutine c2 = StartCoroutine(characterBehavior.onUserInputQueue.Dequeue());
                yield return c2;
            }

            // Searches run only when a document is selected (docID other than -1). Two searches
            // run one after the other, one over chat history plus the new prompt and one over the
            // prompt alone, each with its own match count from RemoteConfigManager.
            if (KnowledgeGrabber.instance != null && KnowledgeGrabber.instance.docID != -1)
            {
                var knowledgeResponse = new KnowledgeGrabber.ResponseObj();
                var p = "";
                // History entries from index 2 onward are joined with blank lines. Example: with
                // four entries, entries 2 and 3 plus the prompt form the search text; with two or
                // fewer, only the prompt is searched.
                for (int i = 2; i < chatHandler.history.messageList.Count; i++)
                    p += chatHandler.history.messageList[i].content + "\n\n";
                p += processedMessage + "\n\n";
                Debug.Log($"similarity search for chat history:\n{p}");
                yield return StartCoroutine(KnowledgeGrabber.instance.SearchCoroutine(KnowledgeGrabber.instance.docID, p, knowledgeResponse, RemoteConfigManager.instance.MatchCountHistory));

                p = $"{processedMessage}\n\n";
                Debug.Log($"similarity search for last prompt:\n{p}");
                var responseObj = new KnowledgeGrabber.ResponseObj();
                yield return StartCoroutine(KnowledgeGrabber.instance.SearchCoroutine(KnowledgeGrabber.instance.docID, p, responseObj, RemoteConfigManager.instance.MatchCountLastPrompt));

                // A search that got no response leaves its value null, which interpolates as
                // nothing, so the other search's text stands alone.
                var knowledge = $"{knowledgeResponse.value}{responseObj.value}";
                // GiveKnowledge is called on every turn, with an empty string when nothing was
                // found or no document is set.
                if (!string.IsNullOrEmpty(knowledge))
                {
                    chatHandler.history.GiveKnowledge(knowledge);
                    Debug.Log($"<color=cyan>GIVING KNOWLEDGE</color>\n{knowledge}");
                }
                else
                {
                    chatHandler.history.GiveKnowledge("");
                    Debug.Log($"<color=cyan>GIVING KNOWLEDGE empty</color>");
                }
            }
            else
            {
                chatHandler.history.GiveKnowledge("");
                Debug.Log($"<color=cyan>GIVING KNOWLEDGE empty</color>");
            }

            ChatHandler.ResponseData chatResponse = new ChatHandler.ResponseData();

            // Not awaited: the loop below reads chatResponse.chunks each frame as they arrive, and
            // chatResponse.isDone lets it end.
            StartCoroutine(chatHandler.StartStreamingPrompt(processedMessage, chatResponse, characterBehavior.chatPrefix, characterBehavior.GetLanguage()));

            // textQueue holds sentence buffers: the last entry is the one being filled, and every
            // earlier entry is complete and waiting to be spoken. sentencesCleaned feeds the
            // speaking coroutine.
            List<string> textQueue = new List<string>();
            Queue<string> sentencesCleaned = new Queue<string>();
            string npcResponse = "";

            bool finishedSpeaking = false;

            int chunkIndex = 0;
            // Doubles after each batch (1, 2, 4, ...), so speech starts with a single sentence and
            // later Speak calls join more sentences each.
            int chunksToRemove = 1;

            textQueue.Add("");

            while (!chatResponse.isDone || chunkIndex < chatResponse.chunks.Count - 1 || textQueue.Count > 1)
            {
                // chunkIndex persists across frames, so each chunk is read once.
                for (; chunkIndex < chatResponse.chunks.Count; chunkIndex++)
                {
                    var line = chatResponse.chunks[chunkIndex];

                    // [DONE] adds no text but still closes the current buffer.
                    if (line != "[DONE]")
                        textQueue[textQueue.Count - 1] += line;

                    // A buffer closes at the chunk that brings in ., ?, ! or 。, so boundaries
                    // follow chunk edges. Example: chunks "Hi", " there. How", " are" close "Hi
                    // there. How" at the second chunk, and " are" starts the next buffer.
                    if (textQueue[textQueue.Count - 1].Contains(".")
                        || textQueue[textQueue.Count - 1].Contains("?")
                        || textQueue[textQueue.Count - 1].Contains("!")
                        || textQueue[textQueue.Count - 1].Contains("。")
                        || line == "[DONE]")
                    {
                        // Each closed buffer is scanned for response actions; CharacterResponds
                        // events not marked wasTriggered run as soon as their sentence closes,
                        // before it is spoken.
                        characterBehavior.GetActionsInString(textQueue[textQueue.Count - 1], characterBehavior.actionsInResponse, ref actions);
                        foreach (var action in actions)
                        {
                            foreach (ActionEvent actionEvent in action.events)
                            {
                                if (!actionEvent.wasTriggered && actionEvent.triggersWhen == TriggerTiming.CharacterResponds)
                                {
                                    characterBehavior.PerformActionEvent(actionEvent, ref processedMessage, ref actionsString);
                                }
                            }
                        }

                        textQueue.Add("");
                    }
                }

                // Only closed buffers are taken (Count - 1 leaves out the open one). Example: with
                // chunksToRemove at 4 and three closed buffers, all three are joined and
                // chunksToRemove becomes 8.
                if (textQueue.Count > 1)
                {
                    string x = "";
                    int count = Mathf.Min(textQueue.Count - 1, chunksToRemove);
                    for (int j = 0; j < count; j++)
                    {
                        x += textQueue[0];
                        textQueue.RemoveAt(0);
                    }
                    chunksToRemove += chunksToRemove;

                    // Only the first element of each helper's result is kept; that cleaned text is
                    // both spoken and stored as the reply.
                    var xl = TextUtil.ExtractTextBetweenBracketsAndAsterisks(x);

                    xl[0] = ChatHandler.FindEmojis(xl[0])[0];
                    sentencesCleaned.Enqueue(xl[0]);
                    npcResponse += xl[0];

                    // Speaking starts with the first cleaned batch while the stream may still be
                    // running; later batches only enqueue.
                    if (loopState != LoopState.Speaking)
                    {
                        loopState = LoopState.Speaking;
                        RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.CharacterTalking);
                        characterBehavior.SetStateSpeaking();
                        StartCoroutine(SpeakBasedOnResponseData());
                    }
                    // Local function capturing chatResponse, sentencesCleaned and
                    // finishedSpeaking. It speaks queued text in order, waiting for each Speak,
                    // with a 0.075 s unscaled wait at the start of every pass after the first, and
                    // polls each frame while the queue is empty but the stream is not done. It
                    // ends on interrupt, on pause, or once the stream is done and the queue is
                    // empty.
                    IEnumerator SpeakBasedOnResponseData()
                    {
                        bool doneSpeaking = false;
                        while (!interruptSpeak && !inactivityPause && (!chatResponse.isDone || sentencesCleaned.Count > 0))
                        {
                            if (doneSpeaking)
                                yield return new WaitForSecondsRealtime(0.075f);
                            if (sentencesCleaned.Count > 0)
                                yield return characterBehavior.Speak(sentencesCleaned.Dequeue());
                            else
                                yield return new WaitForEndOfFrame();

                            doneSpeaking = true;
                        }

                        yield return new WaitForEndOfFrame();

                        finishedSpeaking = true;
                    }
                }

                // This loop does not check interruptSpeak or inactivityPause, so it keeps
                // collecting reply text until the stream is done, even after speech has stopped.
                yield return new WaitForEndOfFrame();
            }

            // The reply is added to history only after speech ends, and is only the text that had
            // been cleaned and queued. With no sentence queued nothing was spoken, so nothing is
            // waited for.
            yield return new WaitUntil(() => finishedSpeaking || loopState != LoopState.Speaking);

            chatHandler.AddResponseToHistory(npcResponse);
        }
    }

    void Update()
    {
    }

    /// <summary>
    /// Only stores the text and raises the flag for the main loop to consume; a second message
    /// before the loop reads the first overwrites it, and messages arriving while receiverLock is
    /// on are dropped, not queued.
    /// </summary>
    void ReceivedUserMessage(string message)
    {
        if (receiverLock)
        {
            Debug.Log("ignoring user message, receiver lock is on " + message);
            return;
        }

        Debug.Log("received user message: " + message);
        receivedMessage = message;
        receivedMessageTriggered = true;
    }

    void TriggerOnInactivityTimeOut()
    {
        // With alwaysListening on, timeouts from the recognizer are ignored.
        if (alwaysListening) return;

        Debug.Log("received nothing and reach max silence time. Auto off the recognition and pause");
        inactivityPause = true;
        // Pausing makes every listening loop exit; OnInactivityTimeOut is raised only if this IPC
        // message is then received through OnMessageEvent.
        RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.OnInactivityTimeOut);
    }

    private void OnDestroy()
    {
        speechRecognition.OnReceivedUserMessage -= ReceivedUserMessage;
        speechRecognition.OnRecognizingTimeOut -= TriggerOnInactivityTimeOut;
        RentadexDMAIPC.instance.OnMessageEvent -= OnMessageEvent;
        RentadexDMAIPC.instance.OnMessageReceived -= OnMessageEvent;
    }

    /// <summary>
    /// Resume and Pause share one branch; other messages fall through and are ignored.
    /// </summary>
    public void OnMessageEvent(IpcMessage message, string data = null)
    {
        switch (message)
        {
            case IpcMessage.ResumeConversation:
            case IpcMessage.PauseConversation:
                ToggleConversation(message == IpcMessage.ResumeConversation);
                break;

            case IpcMessage.OnInactivityTimeOut:
                OnInactivityTimeOut?.Invoke();
                break;

            case IpcMessage.AlwaysListeningOff:
                alwaysListening = false;
                break;
            case IpcMessage.AlwaysListeningOn:
                alwaysListening = true;
                break;
                
            case IpcMessage.ResetChat:
                ResetChat();
                break;
            
            case IpcMessage.InterruptSpeaking:
                InterruptSpeak();
                break;
        }
    }

    void ResetChat()
    {
        Debug.Log("resetting chat");
        chatHandler.ResetConversation();
    }

    /// <summary>
    /// Clearing receivedMessage keeps text received before the change from being taken as the next
    /// message.
    /// </summary>
    public void ToggleConversation(bool on)
    {
        inactivityPause = !on;
        receivedMessage = "";
    }

    /// <summary>
    /// Calls Stop on the character and ends the speaking coroutine after its current Speak; the
    /// reply stream still runs to its end.
    /// </summary>
    public void InterruptSpeak()
    {
        Debug.Log("[game manager]stop speak");
        interruptSpeak = true;
        characterBehavior?.Stop();
    }
}
