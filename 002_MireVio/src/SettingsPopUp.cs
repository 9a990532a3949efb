/*
 * Settings popup that shows the signed-in account and tier and turns the permanent login control
 * on or off according to tier access. It listens for tier updates over IPC and for remote config
 * fetches. The texts are rebuilt on enable, on show and on each tier update, and saving only hides
 * the popup.
 */
using MireVio;
using MireVio.Blocks;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniGLTF;
public class SettingsPopUp : PopUp
{

    public GameObject saveButton;

    [SerializeField] GameObject permanentHandler;


    [SerializeField] TextMeshProUGUI txtAccount, txtTier;



    private void Awake()
    {
        // Subscribed in Awake, so these handlers are attached even when Start returns early.
        RentadexDMAIPC.instance.OnMessageEvent += MessageEvent;
        RemoteConfigManager.FetchDone += UpdatePermanentHandler;

    }

    public override void Start()
    {

        // Without a save button the method returns before base.Start, so base.Start never runs and
        // the popup is neither registered nor hidden.
        if (!saveButton)
        {
            Debug.LogError("No save button found");
            return;
        }
        saveButton.GetComponent<Button>().onClick.AddListener(SaveSettings);

        base.Start();

        if (permanentHandler == null)
        {
            Debug.LogError("no permanentHandler found");
            return;
        }
        var permanentLoginHandler = permanentHandler.GetComponent<PermanentLoginHandler>();
        // A permanent relogin closes the popup the same way the save button does.
        permanentLoginHandler.PermanentRelogin += SaveSettings;
    }
    public override void Show()
    {

        // The account may have changed since the texts were set (another login of the same tier
        // sends no tier update).
        UpdateTier();
        base.Show();
    }

    void UpdatePermanentHandler()
    {
        // While no tier access is loaded, the control keeps its current active state.
        if (RemoteConfigManager.instance.CurrentUserTierAccess == null)
        {
            return;
        }
        bool enable = RemoteConfigManager.instance.CurrentUserTierAccess.PermanentLogin;
        permanentHandler.SetActive(enable);
    }

    private void OnEnable()
    {
        UpdateTier();
    }

    void UpdateTier()
    {
        txtAccount.text = RentadexUser.Email;
        // The numeric tier is shown as its enum name, lowercased and split at underscores, with
        // each part passed through ToUpperCamelCase and followed by a space, so the text ends with
        // a space.
        string tier = ((Entitlements2Type)RentadexUser.UserTier).ToString().ToLower();
        string[] tierArray = tier.Split('_');
        tier = "";
        foreach (string t in tierArray)
        {
            tier += t.ToUpperCamelCase() + " ";
        }

        txtTier.text = tier;
    }

    void MessageEvent(IpcMessage message, string data = null)
    {
        switch (message)
        {
            case IpcMessage.UserTierUpdated:
                OnTierUpdated(data);
                break;
        }
    }

    /// <summary>
    /// The tier in the message is not used; text is rebuilt from RentadexUser.
    /// </summary>
    void OnTierUpdated(string tier)
    {
        UpdatePermanentHandler();
        UpdateTier();
    }

    private void OnDestroy()
    {
        saveButton.GetComponent<Button>().onClick.RemoveAllListeners();
        RentadexDMAIPC.instance.OnMessageEvent -= MessageEvent;
        RemoteConfigManager.FetchDone -= UpdatePermanentHandler;
    }

    void SaveSettings()
    {

        Hide();
    }

}
