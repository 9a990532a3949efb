/*
 * A toast that shows a fixed upgrade message; its OnEnable skips the base layout refresh and timed
 * hide.
 */
using TMPro;

public class UpgradeToastHandler : ToastHandler
{
    public TextMeshProUGUI text;

    private string textFormat = "Found MireVio Bridge ${currentVersion}, but ${requiredVersion} or newer is required! Download the latest version.";
    public override void OnEnable()
    {
        var toshowText = textFormat;
        text.text = toshowText;
    }
}
