/*
 * Lets the user refine a character description with a chat model. The enhance button sends the
 * typed description, along with an instruction filled in from the name and pronoun fields, through
 * a ChatHandler added at start, and writes the streamed reply back into the field. The text before
 * each enhance is kept in originalInput, so the revert button can restore it. While a request
 * runs, isProcessing and SetInteractable lock the name, description and pronoun controls and both
 * buttons; SetInteractable also follows CustomPageHandler's chat start and stop event. Start must
 * run first, because it wires the buttons, finds the description field and creates the chat
 * handler.
 */
using OpenAI;
using TMPro;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace MireVio.Rentadex.Customization
{
    public class CustomCharacterDescHandler : MonoBehaviour
    {
        [SerializeField] TMP_InputField m_NameInputfield;
        [SerializeField] TMP_InputField m_DescInputField;
        [SerializeField] TMP_Dropdown m_pronounsDropdown;
        [SerializeField] MultiGraphicButton btnEnhance;
        [SerializeField] MultiGraphicButton btnRevert;
        string defaultPlaceholder;
        Color defaultColor;
        public int timeoutSeconds = 8, maxTokens = 200;
        /// <summary>
        /// Default instruction sent as the first message of each request; Start replaces it with
        /// the remotely fetched one. [NAME] and [PRONOUNS] are substituted in VerifyInputByChatGPT,
        /// but this default contains neither, so it is sent unchanged.
        /// </summary>
        private string chatPrefixInstru =
            @"Generate a brief personality description for use as the following character's brain. 
                    It has to capture the most important elements of the description, 
                    as well as give instruction on how such a character would speak and respond to questions.
                    Here are some examples:
                    ""a helpful assistant,"" 
                    ""a cartoon rabbit who talks like darth vader,"" 
                    ""a corporate mascot who helps people arriving in an office lobby"" 
                    This is the input:";

        string originalInput = "";
        string validatedInput = "";
        bool isProcessing;
        Coroutine verifyCoroutine;
        ChatHandler chatHandler;

        public string CharacterDesc { get => m_DescInputField.text; }
        /// <summary>
        /// Text of the currently selected dropdown option, substituted for [PRONOUNS] in the
        /// instruction.
        /// </summary>
        string pronouns => m_pronounsDropdown.options[m_pronounsDropdown.value].text;
        TMP_Text placeholderTextComponent => m_DescInputField.placeholder as TMP_Text;
        public MultiGraphicButton BtnEnhance { get => btnEnhance; }

        IEnumerator Start()
        {
            btnRevert.onClick.AddListener(OnRevertClicked);
            btnEnhance.onClick.AddListener(OnEnhanceClicked);

            // Replaces the serialized description field with this GameObject's own TMP_InputField,
            // so the component has to sit on the description input.
            m_DescInputField = gameObject.GetComponent<TMP_InputField>();
            m_DescInputField.onSelect.AddListener(OnSelect);
            // The original placeholder text and color are saved so that OnSelect can restore them
            // after an error message has turned the placeholder red.
            defaultPlaceholder = placeholderTextComponent.text;
            defaultColor = placeholderTextComponent.color;

            chatHandler = gameObject.AddComponent<ChatHandler>();
            CustomPageHandler.OnChatStartOrStop += SetInteractable;

            // Waits for remote configs before swapping in the remote instruction; an enhance made
            // before this finishes uses the built-in default.
            yield return RemoteConfigManager.instance.FetchConfigs();
            chatPrefixInstru = RemoteConfigManager.instance.CharacterDescChatGPTInstru;
        }

        void OnSelect(string value)
        {
            if (value == "")
            {
                placeholderTextComponent.color = defaultColor;
                placeholderTextComponent.text = defaultPlaceholder;
            }
        }

        void SetInteractable(bool on)
        {
            m_NameInputfield.interactable = m_DescInputField.interactable = m_pronounsDropdown.interactable = btnEnhance.interactable = btnRevert.interactable = on;
        }

        void OnEnhanceClicked()
        {
            if (m_DescInputField.text == "")
            {
                placeholderTextComponent.color = Color.red;
                placeholderTextComponent.text = "!Please add the Rentadex’ description text to refine with AI.";
            }
            else
            {
                OnEnhanceClicked(m_DescInputField.text);
            }
        }
        void OnRevertClicked()
        {
            if (m_DescInputField.text == "")
            {
                var ph = m_DescInputField.placeholder as TMP_Text;
                ph.color = Color.red;
                ph.text = "!Please add the Rentadex’ description text to enable a revert.";
            }
            // Before any enhance there is nothing to revert to, and the typed text stays.
            else if (originalInput != "")
                m_DescInputField.text = originalInput;
        }

        void OnEnhanceClicked(string input)
        {
            if (!isProcessing)
            {
                // Stops only the previous request, cancelling a stale one before a new one; the
                // Start coroutine still applies the remote instruction.
                if (verifyCoroutine != null) StopCoroutine(verifyCoroutine);
                // Recorded before the name check, so revert can bring back the user's text after
                // the no-name message has replaced it.
                originalInput = input;

                if (m_NameInputfield.text == "")
                {
                    validatedInput = "Can't verify the desc without a name";
                    m_DescInputField.text = validatedInput;
                    return;
                }

                verifyCoroutine = StartCoroutine(VerifyInputByChatGPT(input));
            }
        }

        void OnDestroy()
        {
            CustomPageHandler.OnChatStartOrStop -= SetInteractable;
            StopAllCoroutines();
        }

        IEnumerator VerifyInputByChatGPT(string input)
        {
            // Second guard against overlapping requests; the flag is cleared only at the end of
            // this coroutine.
            if (isProcessing) yield break;
            isProcessing = true;
            SetInteractable(false);

            var customizedMessage = new ChatGPTMessageModel
            {
                role = "user",
                content = chatPrefixInstru
                    .Replace(@"[NAME]", m_NameInputfield.text)
                    .Replace(@"[PRONOUNS]", pronouns)
            };

            // History is reset on every request to just the instruction message, so earlier
            // replies do not carry into a new one; the description itself goes separately as the
            // prompt.
            chatHandler.history = new MessageHistory() { messageList = new List<ChatGPTMessageModel> { customizedMessage }, maxSavedMessages = 5 };
            var responseData = new ChatHandler.ResponseData();
            yield return chatHandler.StartStreamingPrompt(input, responseData);

            if (responseData.isDone)
            {
                var msg = "";
                // Chunks are joined in arrival order, dropping the [DONE] marker; for example "A
                // calm ", "guide.", "[DONE]" gives "A calm guide.".
                for (int i = 0; i < responseData.chunks.Count; i++)
                {
                    var chunk = responseData.chunks[i];
                    if (chunk != "[DONE]")
                        msg += chunk;
                }
 
                validatedInput = msg;
                m_DescInputField.text = validatedInput;
            }
            else
            {
                Debug.LogError($"Failed to enhance character description");
            }
            // Controls are re-enabled after both success and failure; on failure the field keeps
            // its previous text.
            isProcessing = false;
            SetInteractable(true);
        }
    }

}
