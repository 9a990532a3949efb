/*
 * Opens a URL given by the caller or the inspector link; an empty link does nothing.
 */
using UnityEngine;

public class URLHandler : MonoBehaviour
{
    public string link = "";
    public void OpenLink(string url) {
        Application.OpenURL(url);
    }

    public void OpenLink() {
        if (link != "")
        {
            Application.OpenURL(link);
        }
    }
}
