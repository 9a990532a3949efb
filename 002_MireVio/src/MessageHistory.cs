using MireVio;
using MireVio.Blocks;
using System.Collections.Generic;
using System;

/// <summary>
/// Contains data for an individual ChatGPT message.
/// </summary>
[Serializable]
public class ChatGPTMessageModel
{
    /// <summary>
    /// Can be: User, Assistant, and System
    /// </summary>
    public string role;
    [UnityEngine.TextArea(1, 12)]
    public string content;

    public Messages GetAPIMessage()
    {
        return new Messages()
        {
            Role = GetAPIRole(),
            Content = content,
        };
    }

    /// <summary>
    /// Converts string role into an enum that the Blocks API can use as an argument
    /// </summary>
    public MessagesRole GetAPIRole()
    {
        // Matching is case-insensitive, and unknown roles fall back to User. role must be
        // non-null.
        if (role.ToLower() == "system") return MessagesRole.System;
        else if (role.ToLower() == "user") return MessagesRole.User;
        else if (role.ToLower() == "assistant") return MessagesRole.Assistant;
        else return MessagesRole.User;
    }
}

/// <summary>
/// Model to hold a list of streamed ChatGPT requests
/// </summary>
[Serializable]
public class ChatGPTCompletionRequestModel
{
    /// <summary>
    /// Field names are the JSON keys, so renaming them changes the request.
    /// </summary>
    public string model;
    public List<ChatGPTMessageModel> messages;
    public int max_tokens;
    public bool stream;
}

/// <summary>
/// Stores chatGPT's response
/// </summary>
[Serializable]
public class ChatGPTResponseModel
{
    public string id;
    /// <summary>
    /// @ allows the C# keyword as a field, so it maps to "object".
    /// </summary>
    public string @object;
    public int created;
    public Choice[] choices;
    public Usage usage;
    public string error_mesage;

    [Serializable]
    public class Choice
    {
        public int index;
        public ChatGPTMessageModel message;
        public string finish_reason;
    }

    [Serializable]
    public class Usage
    {
        public int prompt_tokens;
        public int completion_tokens;
        public int total_tokens;
    }
}

/// <summary>
/// Stores ChatGPT's response in a stream data format.
/// </summary>
[Serializable]
public class ChatStreamingResponseModel
{
    public string id;
    public string @object;
    public string created;
    public string model;
    public Choice[] choices;

    [Serializable]
    public class Choice
    {
        public Delta delta;
        public string finish_reason;

        [Serializable]
        public class Delta
        {
            public string role;
            public string content;
        }
    }
}

/// <summary>
/// Stores chat history for ChatGPT, also includes maximum message limit for posterity.
/// </summary>
[Serializable]
public class MessageHistory
{
    /// <summary>
    /// Layout: [0] is the system message, [1] is the knowledge message when hasKnowledge is set,
    /// and the conversation follows.
    /// </summary>
    public List<ChatGPTMessageModel> messageList;
    public int maxSavedMessages;
    /// <summary>
    /// Not serialized, so it is absent after deserialization until Init runs.
    /// </summary>
    [NonSerialized]
    public string systemInstruction;
    public bool hasKnowledge = false;

    /// <summary>
    /// Initializes the message list with the system instruction, needs to be called whenever the system instruction changes.
    /// </summary>
    /// <param name="_systemInstruction"></param>
    public void Init(string _systemInstruction)
    {
        if (_systemInstruction != "")
        {
            systemInstruction = _systemInstruction;
            // A new list drops all earlier messages, including any knowledge.
            messageList = new List<ChatGPTMessageModel>();
            messageList.Add(new ChatGPTMessageModel { role = "system", content = systemInstruction });
        }
        else
        {
            UnityEngine.Debug.LogError("System instruction is empty on ChatGPT init");
        }
    }

    /// <summary>
    /// Add message to message history and remove the oldest one if exceeding max message count.
    /// </summary>
    public void AddMessage(string role, string content)
    {
        messageList.Add(new ChatGPTMessageModel { role = role, content = content });

        // One message is removed per add. With the system and knowledge messages present,
        // startIndex is 2, so the oldest conversation message goes and both pinned messages stay.
        if (messageList.Count > maxSavedMessages)
        {
            // If first 2 messages are system instruction and knowledge, start removing messages at index 2
            int startIndex = 0;
            if(systemInstruction != "")
            {
                startIndex++;
            }
            if (hasKnowledge)
            {
                startIndex++;
            }

            messageList.RemoveAt(startIndex);
        }
    }

    /// <summary>
    /// Adds knowledge-containing user-prompt to the ChatGPT messagelist, should only be called once per chat.
    /// </summary>
    public void GiveKnowledge(string knowledge)
    {
        // The system message must already be at index 0.
        if (messageList.Count < 1)
        {
            UnityEngine.Debug.LogError("trying to add knowledge before system instruction");
            return;
        }

        // Uses local time in the current culture. "MMMM" gives the full month name and "d" a day
        // without a leading zero.
        knowledge = $"Today's date is " + DateTime.Now.ToString("MMMM d, yyyy") + " and the time is currently " + DateTime.Now.ToString("h:mm tt") + "\n\n" + knowledge;

        // Index 1 is replaced whatever it holds. Calling this after a chat has started without
        // knowledge overwrites the first conversation message.
        if (messageList.Count < 2)
        {
            // Requires RemoteConfigManager.instance to exist.
            messageList.Add(new ChatGPTMessageModel { role = "user", content = RemoteConfigManager.instance.KnowledgePromptInstruction + $"\n{knowledge} \n### End of contextual information." });
        }
        else
        {
            messageList[1] = new ChatGPTMessageModel { role = "user", content = RemoteConfigManager.instance.KnowledgePromptInstruction + $"\n{knowledge} \n### End of contextual information." };
        }

        // Pins index 1 so AddMessage never trims it.
        hasKnowledge = true;
    }

    /// <summary>
    /// Replaces the last message of the message history; only used to remove any knowledge that may have been interpolated into the query.
    /// </summary>
    public void CleanLastMessage(string content)
    {
        // Edits in place and needs a non-empty list.
        messageList[messageList.Count - 1].content = content;
    }

    public void ResetConversation()
    {
        UnityEngine.Debug.Log("resetting chat history");
        messageList = new List<ChatGPTMessageModel>();
        // Knowledge is not restored and must be given again.
        Init(systemInstruction);
    }
}
