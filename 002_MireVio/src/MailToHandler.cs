/*
 * Opens the system mail client on a new message with a fixed recipient, a fixed subject and an
 * empty body.
 */
using UnityEngine;
public class MailToHandler : MonoBehaviour
{
    private string email = "sales@vendor.example";
    private string subject = "Rentadex Upgrade";
    private string body = "";

    public void SendEmails()
    {
        Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
    }
}
