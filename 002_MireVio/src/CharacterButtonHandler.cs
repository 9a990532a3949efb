/*
 * Represents one character choice in a picker. It holds a name and a preview sprite, which it
 * fills either directly or by loading Addressable textures, and it broadcasts them through static
 * events on hover and click. Listeners such as a preview panel subscribe to those static events,
 * so all instances share one subscriber list.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.AddressableAssets;

public class CharacterButtonHandler : MonoBehaviour, ISelectHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public string CharacterName = "Coming Soon!";
    public Sprite CharacterSprite;

    /// <summary>
    /// Because this is static, one subscription receives clicks from every character button, and it
    /// is invoked only when it has a subscriber.
    /// </summary>
    public static UnityAction<string, Sprite> OnCharacterClicked;
    public static UnityAction<string, Sprite> OnCharacterHovered;
    public GameObject indicator;

    /// <summary>
    /// A null sprite argument leaves the current sprite in place.
    /// </summary>
    public void UpdateButton(Sprite buttonSprite, Sprite previewSprite, string characterName)
    {
        if (buttonSprite != null) GetComponent<Image>().sprite = buttonSprite;
        CharacterName = characterName;
        if (previewSprite != null) CharacterSprite = previewSprite;
    }

    /// <summary>
    /// The name is set at once, but the button image and the preview sprite change later, when each
    /// asynchronous load completes. Exceptions thrown while starting the loads are logged and not
    /// rethrown.
    /// </summary>
    public void UpdateButton(string buttonKey, string previewKey, string characterName)
    {
        try
        {
            Addressables.LoadAssetAsync<Texture2D>(buttonKey).Completed += OnLoadDone;
            Addressables.LoadAssetAsync<Texture2D>(previewKey).Completed += OnPreviewDone;
        } catch (System.Exception e)
        {
            Debug.LogException(e);
        }
        CharacterName = characterName;
    }

    public virtual void OnLoadDone(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Texture2D> obj)
    {
        GetComponent<Image>().enabled = true;
        GetComponent<Image>().sprite = obj.Result.ConvertToSprite();
    }
    void OnPreviewDone(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Texture2D> obj)
    {
        CharacterSprite = obj.Result.ConvertToSprite();
    }

    public void OnSelect(BaseEventData data)
    {
     
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log(CharacterName + " Selected");

        OnCharacterClicked?.Invoke(CharacterName, CharacterSprite);
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        OnCharacterHovered?.Invoke(CharacterName, CharacterSprite);
        indicator.SetActive(true);
    }
    public virtual void OnPointerExit(PointerEventData eventData)
    {
        indicator.SetActive(false);
    }

}
