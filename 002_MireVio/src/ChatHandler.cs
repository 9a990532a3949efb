/*
 * Sends the conversation history to a streaming chat proxy and turns the reply into sentence
 * chunks, and provides helpers that pull actions, asterisk text and emojis out of reply text.
 * StartStreamingPrompt is a coroutine: it appends the user message to history, posts the whole
 * history, and polls the growing response body. Each new part of the body is split at sentence
 * ends through SplitString, and the pieces are appended to a shared ResponseData. Failed requests
 * are retried, and from the third failure on, the retry asks for a short answer. ParseActions and
 * the static helpers work on finished text and do not depend on the request.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using System.Text.RegularExpressions;

public class ChatHandler : MonoBehaviour
{
    public MessageHistory history;

    public int timeoutSeconds = 8;
    public int maxTokens = 200;

    /// <summary>
    /// Shared with whoever started the coroutine: chunks grows while the stream is read, and isDone
    /// is set once the request has finished, whether it succeeded or every retry failed.
    /// </summary>
    public class ResponseData
    {
        public bool isDone;
        public List<string> chunks = new List<string>();
    }

    public IEnumerator StartStreamingPrompt(string prompt, ResponseData responseData, string prefix="", string language="english")
    {
        var conn = new ChatGPTConnection();
        conn.timeoutSeconds = this.timeoutSeconds;
        conn.maxTokens = this.maxTokens;     

        string fullPrompt = prompt;

        // A non-English language adds an answer-language instruction, which is part of the text
        // passed to CleanLastMessage at the end.
        if (language.ToLower() != "english" && language != "")
        {
            fullPrompt += $" Answer in {language}";
        }

        string newMessage = fullPrompt;

        // The prefix goes only into the stored history message, e.g. prefix "Sam" and prompt "Hi"
        // store "Sam: Hi".
        if (prefix != "")
        {
            newMessage = $"{prefix}: {newMessage}";
        }

        history.AddMessage("user", newMessage);

        // Retry for "Client-side time out".
        int tryCount = 0;

        // Up to five retries follow the first attempt, so at most six requests are sent.
        const int RetryCountMax = 5;

        bool limited = false;

        // The limiter goes on the first history message for this prompt's retries only; its text
        // is put back once the request is over.
        var firstMessage = history.messageList[0];
        string firstContent = firstMessage.content;

        while (true)
        {
            // From the third failure on, each retry sends the first message with the limiter text.
            if (limited)
            {
                firstMessage.content = firstContent + " Limit your response to a few sentences";
            }

            List<MireVio.Messages> messages = new();
            foreach (var messageModel in history.messageList)
            {
                messages.Add(messageModel.GetAPIMessage());
            }
            string s = JsonUtility.ToJson(messages);

            string messagelog = "";
            foreach (var m in messages)
            {
                messagelog += $"{m.Name}, {m.Role}, {m.Content}\n";
            }

            string baseUrl = MireVio.Blocks.MireVioWebRequests.Servers.endpoint;
            string endpoint = baseUrl + "/api/rentadex/chat_proxy_stream";
            // When a non-empty user OpenAI key is saved in PlayerPrefs, it is sent as the bearer
            // token in place of the MireVio access token.
            var p = PlayerPrefs.GetString("userOpenAIAPIKey", "") != "" ?
                            PlayerPrefs.GetString("userOpenAIAPIKey") 
                            : MireVio.Blocks.MireVioUser.AccessToken;

            var headers = new Dictionary<string, string>
                {
                    { "Authorization", $"Bearer {p}" },
                    { "Content-type", "application/json" },
                    { "X-Slack-No-Retry", "1" }
                };

            var requestModel = new ChatGPTCompletionRequestModel();
            requestModel.model = RemoteConfigManager.instance.LLMModel;

            // The history list itself is sent, so the limiter text set on its first message above
            // goes into the request.
            requestModel.messages = history.messageList;
            requestModel.max_tokens = this.maxTokens;
            requestModel.stream = true;

            var postData = JsonUtility.ToJson(requestModel);

            // Declared with using inside the loop, so each attempt's request is disposed when that
            // iteration ends, including on continue.
            using var request = new UnityWebRequest(endpoint, UnityWebRequest.kHttpVerbPOST)
            {
                uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData)),
                downloadHandler = new DownloadHandlerBuffer(),
                timeout = this.timeoutSeconds,
            };

            foreach (var header in headers)
            {
                request.SetRequestHeader(header.Key, header.Value);
            }

            var asyncGetResponseOp = request.SendWebRequest();

            string prevResponseText = "";

            // The buffered body grows while the request runs and is read about every 0.3 s real
            // time, and once more when a successful request is done. Only the part that is new
            // since the last poll gets split. The body of an error status is not a reply.
            bool lastRead = false;
            while (!lastRead)
            {
                lastRead = asyncGetResponseOp.isDone;
                string _text = (lastRead && request.result != UnityWebRequest.Result.Success) || request.responseCode >= 400 ? "" : request.downloadHandler.text;

                if (!string.IsNullOrEmpty(_text))
                {
                    var responseText = _text;
                    if (!string.IsNullOrEmpty(prevResponseText))
                    {
                        // Strips the previously read body so only newly arrived text is split.
                        // E.g. after a body of "Hi. How", a body of "Hi. How are you? " leaves "
                        // are you? ".
                        responseText = _text.Replace(prevResponseText, "");
                    }

                    var includePattern = new Regex(@"((\.)|(\?)|(\!)|(\。))\s");
                    var excludePattern = new Regex(@"(([A-Z]\.)+)|(Dr\.)|(Jr\.)|(Mr\.)|(Ms\.)|(Mrs\.)|(Prof\.)|(Rev\.)|(Hon\.)|(St\.)|(Gen\.)|(Col\.)|(Maj\.)|(Capt\.)|(Lt\.)|(Cmdr\.)|(Sgt\.)|(Cpl\.)|(Pvt\.)\s");

                    var patterns = new Indices { includePattern = includePattern, excludePattern = excludePattern };
                    var sentences = SplitString(responseText, ref patterns);

                    foreach (var sentence in sentences)
                    {
                        if (!string.IsNullOrEmpty(sentence))
                        {
                            // A piece ending in the [DONE] marker is added as its own text and
                            // then as a separate "[DONE]" chunk, so readers get the end marker as
                            // its own entry.
                            if (sentence.EndsWith("[DONE]"))
                            {
                                responseData.chunks.Add(sentence.Replace("[DONE]", ""));
                                responseData.chunks.Add("[DONE]");
                            }
                            else
                            {
                                responseData.chunks.Add(sentence);
                            }
                        } 
                    }
                    prevResponseText = _text;
                }

                if (!lastRead)
                    yield return new WaitForSecondsRealtime(0.3f);
            }

            try
            {
                if (request.result == UnityWebRequest.Result.ConnectionError ||
                    request.result == UnityWebRequest.Result.DataProcessingError ||
                    request.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError($"web request error: {request.responseCode}");

                    tryCount++;
                    // Retries 1 and 2 send the plain history, while retries 3 to 5 set limited so
                    // the first message gets the limiter text. Once the fifth retry fails, the
                    // error is thrown into the catch below, which shows a popup, and the loop ends
                    // as a finished response.
                    if (tryCount <= RetryCountMax)
                    {
                        if (tryCount > 2)
                        {
                            limited = true;
                            Debug.Log("adding limiter");
                        }
                        else
                        {
                            limited = false;
                        }

                        Debug.Log($"Retrying request ({tryCount}/{RetryCountMax})...");
                        continue;
                    }

                    throw new Exception(request.error);
                }
            }
            catch (Exception e)
            {
                PopUpHandler.OnErrorThrown(e.Message, "Please check your internet connect");
                Debug.LogError(e);
            }

            responseData.isDone = true;
            break;
        }

        // Puts back the first message's original text, so the limiter never stays in history after
        // this prompt.
        firstMessage.content = firstContent;
        history.CleanLastMessage(fullPrompt);
    }

    public void AddResponseToHistory(string response)
    {
        history.AddMessage("assistant", response);
    }

    public void ResetConversation()
    {
        history.ResetConversation();
    }
    
    public class ParsedResponse
    {
        public string message;
        public List<string> actionStrings;
    }

    public ParsedResponse ParseActions(string message)
    {
        ParsedResponse result;

        message = RemoveTextBetweenAsterisks(message);

        Regex regex = new Regex(@"\((.*?)\)|\[(.*?)\]");
        Match match = regex.Match(message);
        
        if (match.Success)
        {
            // Determine which group has a non-empty value
            string action = match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value;

            Debug.Log("found action: " + action);

            // Remove the matched substrings from the original string
             message = regex.Replace(message, "");

            result = new ParsedResponse
            {
                message = message,
                actionStrings = new List<string> {
                    action.ToLower().TrimEnd('!').TrimEnd('?').TrimEnd('.')
                }
            };
        }
        else
        {
            result = new ParsedResponse
            {
                message = message,
                actionStrings = new List<string>()
            };
        }

        return result;
    }

    /// <summary>
    /// Removes only the first pair of asterisks and the text between them, e.g. "Hi *waves* there"
    /// becomes "Hi  there". With fewer than two asterisks the input is returned unchanged.
    /// </summary>
    public static string RemoveTextBetweenAsterisks(string input)
    {
        int firstIndex = input.IndexOf('*');
        if (firstIndex == -1)
        {
            return input;
        }

        int secondIndex = input.IndexOf('*', firstIndex + 1);
        if (secondIndex == -1)
        {
            return input;
        }

        string removedText = input.Substring(firstIndex, secondIndex - firstIndex + 1);
        string result = input.Remove(firstIndex, secondIndex - firstIndex + 1);

        Debug.Log("Removed between asterisks: " + removedText);

        return result;
    }

    struct Indices
    { 
        public Regex includePattern;
        public Regex excludePattern;
    }

    /// <summary>
    /// Splits after each include match that overlaps no exclude match. The split falls at the
    /// match's last character, the whitespace, which then starts the next piece. E.g. "Hi. Dr. Lee
    /// is here. " gives "Hi.", " Dr. Lee is here." and " ", because the ". " after "Dr" overlaps
    /// the "Dr." exclusion and is not a split.
    /// </summary>
    string[] SplitString(string input, ref Indices p)
    {
        var includeMatches = p.includePattern.Matches(input);
        var excludeMatches = p.excludePattern.Matches(input);

        List<int> splitIndices = new List<int>();

        foreach (Match includeMatch in includeMatches)
        {
            bool inExcludedGroup = false;

            foreach (Match excludeMatch in excludeMatches)
            {
                if (Overlaps(includeMatch, excludeMatch))
                {
                    inExcludedGroup = true;
                    break;
                }
            }

            if (!inExcludedGroup)
            {
                splitIndices.Add(includeMatch.Index + includeMatch.Length - 1);
            }
        }

        string[] result = new string[splitIndices.Count + 1];
        int resIndex = 0, start = 0;

        for (int i = 0; i < splitIndices.Count; i++)
        {
            result[resIndex++] = input.Substring(start, splitIndices[i] - start);
            start = splitIndices[i];
        }

        if (start < input.Length)
        {
            result[result.Length - 1] = input.Substring(start);
        }

        return result;
    }

    bool Overlaps(Match a, Match b)
    {
        return Overlaps(a.Index, a.Length, b.Index, b.Length);
    }

    /// <summary>
    /// Ranges are half-open, so spans that only touch, such as [0,3) and [3,5), do not overlap.
    /// </summary>
    bool Overlaps(int startIndexA, int lengthA, int startIndexB, int lengthB)
    {
        var endIndexA = startIndexA + lengthA;
        var endIndexB = startIndexB + lengthB;

        return startIndexA < endIndexB && endIndexA > startIndexB;
    }

    /// <summary>
    /// Returns an array whose first entry is the input with every matched emoji or other symbol
    /// removed, followed by each match in order; repeated symbols are listed once per occurrence.
    /// Each match is reduced to the code point at its start before it is removed.
    /// </summary>
    public static string[] FindEmojis(string input)
    {
        var matcheEmoji = new List<string>();
        var textWithoutEmoji = input;

        var matches = System.Text.RegularExpressions.Regex.Matches(input, @"\p{So}|(\ud83c[\ud000-\udfff]|\ud83d[\ud000-\udfff]|\ud83e[\ud000-\udfff])");

        foreach (Match m in matches)
        {
            string emojiInput = char.ConvertFromUtf32(char.ConvertToUtf32(m.ToString(), 0));
            if (!string.IsNullOrEmpty(emojiInput))
            {
                matcheEmoji.Add(emojiInput);
                textWithoutEmoji = textWithoutEmoji.Replace(emojiInput, string.Empty);
            }
        }

        matcheEmoji.Insert(0, textWithoutEmoji);

        var name = "emoji names: ";
        foreach (var n in matcheEmoji)
        {
            name += (n + "\n");
        }

        return matcheEmoji.ToArray();
    }
}
