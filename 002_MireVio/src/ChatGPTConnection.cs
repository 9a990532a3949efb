/*
 * Holds the request limits for a chat completion call and post-processes the answers.
 * GetRentadexOpenAiProxy wraps the messages in a proxy request body that carries maxTokens and
 * fixed presence and frequency penalties, then awaits the proxy's reply. ChoiceFilter picks the
 * first choice whose text contains neither of two disclaimer phrases.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using MireVio;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

public class ChatGPTConnection
{
    public int timeoutSeconds;

    public int maxTokens;

    /// <summary>
    /// Filter some response model, return next one that pass the filter.
    /// </summary>
    public ChatGPTMessageModel ChoiceFilter(ChatGPTResponseModel model)
    {
        // This model is returned only when there are no choices or every choice is filtered out.
        var defaultModel = new ChatGPTMessageModel();
        defaultModel.content = "I don't know";
        
        foreach (var choice in model.choices)
        {
            var message = choice.message;
            var content = message.content;
            
            // The match is case-sensitive, so a differently cased phrase is not filtered.
            if (content.Contains("I am an AI language model") || content.Contains("As an AI language model"))
            {
                Debug.Log($"Filter out AI related response - {content}");
                continue;
            }
            
            return message;
        }
        
        return defaultModel;
    }

    private async Task<RentadexChatProxyResponse> GetRentadexOpenAiProxy(List<Messages> apiMessages)
    {
        var body = new RentadexChatProxyBody
        {
            Model = RentadexChatProxyBodyModel.Gpt3_5Turbo,
            Messages = apiMessages,
            Max_tokens = maxTokens,
            Presence_penalty = 0.3,
            Frequency_penalty = 0.5f
        };

        return await MireVio.Blocks.RentadexUser.GetRentadexOpenAiProxy(body);
    }
}
