/*
 * A character list entry that shows a preview picture and reveals chat, edit and delete buttons
 * only while the pointer is over it. Start hides the container of those buttons and wires them,
 * and OnDestroy unwires them. Each button hands on the stored id: delete to Evtalix2DUI, edit as a
 * text IPC message, and chat through the static OnCustomCharacterClicked event along with the name
 * and sprite. The preview is filled either by SetImage from a texture or by OnLoadDone from an
 * async load, and both hide the loading animation.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ReadyPlayerMe.Core;
using UnityEngine.ResourceManagement.AsyncOperations;

public class CustomCharacterButton : CharacterButtonHandler
{
    [SerializeField] private MultiGraphicButton btnChat, btnEdit, btnDelete;
    /// <summary>
    /// Stays -1 until SetID or the four-argument UpdateButton runs, and it is the value every
    /// button hands on.
    /// </summary>
    [SerializeField] private double id = -1;

    GameObject buttonParent;

    public Image characterPreview; //character preview on that in the network folder
    public GameObject loadingImg; //when loading preview image, this is the loading animation

    public static UnityAction<double, string, Sprite> OnCustomCharacterClicked;

    // Start is called before the first frame update
    private void Start()
    {
        // The chat button's parent is taken as the container for all three buttons, so hiding it
        // here keeps them invisible until OnPointerEnter shows it.
        buttonParent = btnChat.transform.parent.gameObject;
        buttonParent.SetActive(false);
        btnDelete.onClick.AddListener(OnDeleteClicked);
        btnEdit.onClick.AddListener(OnEditClicked);
        btnChat.onClick.AddListener(OnChatClicked);
    }

    private void OnDeleteClicked()
    {
        Evtalix2DUI.OnDeleteCharacterClicked(id);
    }

    private void OnEditClicked()
    {
        Debug.Log("Edit ID " + id.ToString());
        // The id goes out as text, so an id of 12 is sent as "12".
        RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.EditCharacterPopUp, id.ToString());
    }

    private void OnChatClicked()
    {
        OnCustomCharacterClicked?.Invoke(id, CharacterName, CharacterSprite);
    }

    public void SetID(double id)
    {
        this.id = id;
    }

    public void SetImage(Texture2D texture)
    {
        // A disabled or inactive entry ignores the texture and keeps showing its loading
        // animation.
        if (!enabled || !gameObject.activeInHierarchy)
        {
            return;
        }
        texture = TextureTrimmer.TrimTexture(texture);
        // The rect covers the whole trimmed texture, and a pivot of 0.45 sits slightly left of
        // centre.
        Sprite sprite = Sprite.Create(texture , new Rect(0.0f,0.0f,(float)texture.width,(float)texture.height), new Vector2(0.45f,0.5f));
        // Stored so that a later chat click passes this sprite on.
        CharacterSprite = sprite;
        characterPreview.enabled = true;
        characterPreview.sprite = sprite;
        loadingImg.SetActive(false);
    }

    public void UpdateButton(string buttonKey, string previewKey, string characterName, double id)
    {
        characterPreview.enabled = true;
        loadingImg.SetActive(false);
        // The base update runs before the id is set, so the id is set last.
        UpdateButton(buttonKey, previewKey, characterName);
        SetID(id);
    }

    public override void OnLoadDone(AsyncOperationHandle<Texture2D> obj)
    {
        characterPreview.enabled = true;
        loadingImg.SetActive(false);
        // Unlike SetImage, this only changes the shown sprite and leaves CharacterSprite as it
        // was.
        characterPreview.sprite = obj.Result.ConvertToSprite();
    }

    /// <summary>
    /// Left empty so that the base click handling does not run and clicks act only through the
    /// three buttons.
    /// </summary>
    public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {

    }

    public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        buttonParent.SetActive(true);
    }

    public override void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        buttonParent.SetActive(false);
    }

    private void OnDestroy()
    {
        btnDelete.onClick.RemoveListener(OnDeleteClicked);
        btnEdit.onClick.RemoveListener(OnEditClicked);
        btnChat.onClick.RemoveListener(OnChatClicked);
    }
}
