/*
 * Turns speech into chat requests. Windows dictation results get a persona prefix, are added to a
 * message history, and are sent as JSON to a chat-completions endpoint. Replies reach GotGPT
 * through the callback and are appended to the same history. The history starts with the system
 * instruction and is trimmed before each request. Space toggles dictation and microphone capture,
 * and listening stops on its own after duration seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Windows.Speech;
using System.Text;
using UnityEngine.Networking;

public class MicDictation : MonoBehaviour
{
    [Serializable]
    public class MessageModel
    {
        public string role;
        public string content;
    }

    [Serializable]
    public class ChatGPTCompletionRequestModel_
    {
        public string model;
        public List<MessageModel> messages;
    }

    [Serializable]
    public class ChatGPTResponseModel_
    {
        [Serializable]
        public class Choice
        {
            public int index;
            public MessageModel message;
            public string finish_reason;
        }

        [Serializable]
        public class Usage
        {
            public int prompt_tokens;
            public int completion_tokens;
            public int total_tokens;
        }

        public string id;
        public string @object;
        public int created;
        public Choice[] choices;
        public Usage usage;

        public string error_mesage;
    }

    public DictationRecognizer dictationRecognizer;
    /// <summary>
    /// Seconds; used both as the looping microphone clip length and as the listening time limit in
    /// Update.
    /// </summary>
    public float duration = 180f;
    private string apiUrl = "https://api.openai.com/v1/chat/completions";

    public int maxTokens = 60;

    /// <summary>
    /// First retry wait, in milliseconds; GetCompletion doubles its own copy after each failed
    /// attempt.
    /// </summary>
    public int timeout = 5000;


    public string micDeviceName;
    public float elapsedTime = 0.0f;

    public bool isListening = false;

    public string SystemInstruction = "Don't talk about being an AI language model, and dont keep repeating the same kinds of responses unless i ask you to. Whenever possible, think and act like a cartoon rabbit. If it seems appropriate, ask me a follow up question about myself, but not more than 30% of the time. Answer with snappy responses that are funny because they are brief, but give longer and wittier responses if appropriate or asked to give a longer response.";
    public string prefix = "Answer concisely, in the persona of";
    public string persona = "a cartoon rabbit";

    /// <summary>
    /// Number of non-system messages kept in history; the system message at index 0 is never
    /// trimmed.
    /// </summary>
    public int conversationLength = 10;

    private string apiKey;

    public List<MessageModel> history = new List<MessageModel>();

    /// <summary>
    /// Receives the raw response text. Awake subscribes GotGPT, and any other subscriber gets the
    /// same string.
    /// </summary>
    public Action<string> callback;

    public MessageModel myLastMessage;

    public MessageModel lastGPTMessage;

    /// <summary>
    /// Starts dictation and looping capture right away. SystemInstruction is read only here, so
    /// later edits to it don't reach the history.
    /// </summary>
    private void Awake()
    {
        apiKey = null;

        callback += GotGPT;

        micDeviceName = Microphone.devices[0];
        dictationRecognizer = new DictationRecognizer();
        dictationRecognizer.DictationHypothesis += DictationRecognizer_DictationHypothesis;
        dictationRecognizer.DictationResult += DictationRecognizer_DictationResult;
        dictationRecognizer.DictationComplete += DictationRecognizer_DictationComplete;
        dictationRecognizer.DictationError += DictationRecognizer_DictationError;
        dictationRecognizer.Start();

        Microphone.Start(Microphone.devices[0], true, (int)duration, AudioSettings.outputSampleRate);

        MessageModel systemInstructionMessage = new MessageModel();
        systemInstructionMessage.role = "system";
        systemInstructionMessage.content = SystemInstruction;
        history.Add(systemInstructionMessage);
    }

    private void GotGPT(string result)
    {
        print(result);
        // The reply joins the history, so the next request carries the whole conversation.
        lastGPTMessage = JsonUtility.FromJson<ChatGPTResponseModel_>(result).choices[0].message;
        history.Add(lastGPTMessage);
    }

    void Update()
    {
        // Stopping ends both dictation and capture; starting restarts both and resets the elapsed
        // timer.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (isListening)
            {
                dictationRecognizer.Stop();
                Microphone.End(Microphone.devices[0]);
                isListening = false;
            }
            else
            {
                dictationRecognizer.Start();
                Microphone.Start(Microphone.devices[0], true, (int)duration, AudioSettings.outputSampleRate);
                elapsedTime = 0f;
                isListening = true;
            }
        }

        if (isListening)
        {
            elapsedTime += Time.deltaTime;

            // Time counts only while listening, so the limit applies to each listening session
            // separately.
            if (elapsedTime >= duration)
            {
                // Audio clip duration has ended, stop recording
                dictationRecognizer.Stop();
                Microphone.End(micDeviceName);
                isListening = false;
            }
        }
    }

    private void OnDestroy()
    {
        dictationRecognizer.Stop();
        Microphone.End(micDeviceName);
    }

    private void DictationRecognizer_DictationHypothesis(string text)
    {
    }

    /// <summary>
    /// Each final phrase starts its own request at once. Phrases spoken before a reply arrives
    /// therefore start overlapping requests that share the history list.
    /// </summary>
    private void DictationRecognizer_DictationResult(string text, ConfidenceLevel confidence)
    {
        print(text);

        PutPromptInHistory(text);
        StartCoroutine(GetCompletion());
    }

    private void DictationRecognizer_DictationComplete(DictationCompletionCause cause)
    {
    }

    private void DictationRecognizer_DictationError(string error, int hresult)
    {
    }

    

    IEnumerator GetCompletion()
    {
        // Local copy, so backoff doubling leaves the timeout field unchanged for the next call.
        var currentTimeout = timeout;

        ChatGPTCompletionRequestModel_ optionsModel = new ChatGPTCompletionRequestModel_();
        optionsModel.model = "gpt-3.5-turbo";
        // The list itself is referenced, so the whole kept conversation is sent every time; it is
        // trimmed to the system message and the last conversationLength messages first.
        while (history.Count > conversationLength + 1)
            history.RemoveAt(1);
        optionsModel.messages = history;
        var jsonOptions = JsonUtility.ToJson(optionsModel);

        print("hist lenght " + history.Count.ToString() + "pre" + jsonOptions);
        // Retries a failed connection or server error until a non-error result: waits are 5s, 10s,
        // 20s and so on with the default timeout, with no upper limit.
        while (true)
        {
            // Posts with an empty form and then replaces the upload handler, so the body sent is
            // the raw UTF-8 JSON under the header's content type.
            var www = UnityWebRequest.Post(apiUrl, "");
            www.SetRequestHeader("Content-Type", "application/json");
            www.SetRequestHeader("Authorization", "Bearer " + apiKey);
            www.downloadHandler = new DownloadHandlerBuffer();
            www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(jsonOptions));

            yield return www.SendWebRequest();

            print("post");
            // A refused request (bad request, unauthorized, ...) fails the same way again, so it
            // is reported and not retried; a rate limit is.
            if (www.result == UnityWebRequest.Result.ProtocolError && www.responseCode < 500 && www.responseCode != 429)
            {
                Debug.LogError(www.error);
                break;
            }
            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                print("oop");
                yield return new WaitForSeconds(currentTimeout / 1000f);
                currentTimeout *= 2;
            }
            else
            {
                // On success the raw body goes to the callback, where GotGPT parses it and records
                // the reply.
                var completion = www.downloadHandler.text;
                callback?.Invoke(completion);
                break;
            }
        }
    }

    private void PutPromptInHistory(string messageToGPT)
    {
        // Example: with the defaults, "hi" becomes "Answer concisely, in the persona of a cartoon
        // rabbit: hi".
        messageToGPT = prefix + " " + persona + ": " + messageToGPT;
        print("my message to gpt: " + messageToGPT);

        MessageModel newMessage = new MessageModel();
        newMessage.role = "user";
        newMessage.content = messageToGPT;
        history.Add(newMessage);
    }
}
