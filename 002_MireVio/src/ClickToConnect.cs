using UnityEngine;
using UnityEngine.EventSystems;

public class ClickToConnect : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        // Looks up the UI on every click; this throws if no Evtalix2DUI exists in the scene.
        FindObjectOfType<Evtalix2DUI>().OnPopupConnectClick();
    }
}
