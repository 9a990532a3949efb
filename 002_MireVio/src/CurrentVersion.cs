/*
 * Shows the application version with a 'v' prefix in the assigned text, once, at Start.
 */
using TMPro;
using UnityEngine;

public class CurrentVersion : MonoBehaviour
{
    public TMP_Text versionText;
    
    private void Start()
    {
        versionText.text = 'v' + Application.version;
    }
}
