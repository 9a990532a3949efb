/*
 * Fills a TextMeshPro label from a format string by replacing the ${character} token. It uses a
 * fixed name in Awake and then updates the label on every LoadCharacter IPC message.
 */
using MireVio.Blocks;
using UnityEngine;
using UnityEngine.UI;

public class KeywordTextUpdater : MonoBehaviour
{
    TMPro.TextMeshProUGUI text;
    Evtalix2DUI ui;
    public string format = "${character} ...";
    // Start is called before the first frame update
    void Awake()
    {
        text = GetComponent<TMPro.TextMeshProUGUI>();
        if (text == null)
        {
            this.enabled = false;
            Debug.LogError("No text attached");
            return;
        }
        RentadexDMAIPC.instance.OnMessageEvent += OnMessageEvent;
        ui = FindObjectOfType<Evtalix2DUI>();
        text.text = format.Replace("${character}", "Fensadex");
    }

    void OnMessageEvent(IpcMessage message, string data = null)
    {
        if (message == IpcMessage.LoadCharacter)
        {
            // Numeric data is treated as a character id and resolved to a name through
            // RentadexUser; for example, data "12" becomes the name of character 12. Non-numeric
            // data is inserted as given.
            if (double.TryParse(data, out double id))
            {
                text.text = format.Replace("${character}", RentadexUser.GetCharacterById(id).Name);
            }
            else
            {
                text.text = format.Replace("${character}", data);
            }
        }
    }

    private void OnDestroy()
    {
        RentadexDMAIPC.instance.OnMessageEvent -= OnMessageEvent;
    }
}
