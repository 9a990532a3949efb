/*
 * Wires up a button that makes the current character speak a test script in the voice chosen on
 * the customization page. The button is enabled or disabled as chats start and stop.
 */
using MireVio.Rentadex.Customization;
using UnityEngine;
using UnityEngine.UI;

public class VoiceTestHandler : MonoBehaviour
{
    [SerializeField] CustomPageHandler pageHandler;
    private Button voiceButton;
    void Start()
    {
        voiceButton = GetComponent<Button>();
        voiceButton.onClick.AddListener(OnTestClicked);
        
        if (pageHandler == null)
        {
            pageHandler = FindObjectOfType<CustomPageHandler>();
        }
        // Subscribed whether or not the handler was assigned in the Inspector; OnDestroy unsubscribes.
        CustomPageHandler.OnChatStartOrStop += SetInteractable;

    }

    private void OnDestroy()
    {
	    CustomPageHandler.OnChatStartOrStop -= SetInteractable;
    }

    void OnTestClicked()
    {
        BaseCharacterBehavior characterBehavior = FindObjectOfType<GameManager>().CharacterBehavior;
        if (characterBehavior != null)
        {
            // Clearing first leaves the persona with a single style: the page's chosen voice under
            // the persona's own language.
            characterBehavior.persona.languageStyles.Clear();
            characterBehavior.persona.languageStyles.Add(characterBehavior.persona.language, pageHandler.GetVoice());
            // Speak runs as a coroutine on this handler's object.
            StartCoroutine(characterBehavior.Speak(RemoteConfigManager.instance.VoiceTestScript));
        }
        else
        {
        	Debug.LogError("cant find character behavior");
        }
    }

    void SetInteractable(bool on)
    {
		voiceButton.interactable = on;
    }
}
