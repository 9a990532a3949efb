/*
 * Shows the name and sprite of whichever character button the pointer last entered. It subscribes
 * to the shared hover event in Start and unsubscribes in OnDestroy.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CharacterPreviewHandler : MonoBehaviour
{
    public TextMeshProUGUI CharacterText;
    public Image CharacterImage;

    void Start()
    {
        CharacterButtonHandler.OnCharacterHovered += UpdateCharacterPreview;
    }

    private void OnDestroy()
    {
        CharacterButtonHandler.OnCharacterHovered -= UpdateCharacterPreview;
    }

    private void UpdateCharacterPreview(string name, Sprite sprite)
    {
        CharacterText.text = name;
        if (sprite != null)
        {
            CharacterImage.sprite = sprite;
        }
    }

}
