/*
 * Makes a button act as a collapsible section header. Each click flips toggleOn, tweens the arrow
 * with DOTween to 0° (open) or -90° (closed) over 0.2 seconds, and shows or hides the target
 * panel. It then refreshes every VerticalLayoutGroup from this object up to the root so the
 * surrounding list resizes.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DropdownArrowController : MonoBehaviour
{
    [SerializeField] bool toggleOn = false;

    [SerializeField] GameObject panelToToggle;

    // Start is called before the first frame update
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnArrowClicked);

        // Start always opens the section, whatever toggleOn was serialized as.
        toggleOn = true;
        UpdateToggle();
    }

    private void OnDestroy()
    {
        GetComponent<Button>().onClick.RemoveAllListeners();
    }

    void OnArrowClicked()
    {
        // Any running rotation stops where it is, so the next tween starts from the current angle
        // instead of stacking on top of it.
        transform.DOKill(complete: false);
        toggleOn = !toggleOn;

        UpdateToggle();        
    }

    void UpdateToggle()
    {
        if (toggleOn)
            transform.DOLocalRotate(new Vector3(0, 0, 0), .2f);
        else
            transform.DOLocalRotate(new Vector3(0, 0, -90), .2f);
        
        panelToToggle.SetActive(toggleOn);
        
        StartCoroutine(UpdateParentLayout());
    }

    IEnumerator UpdateParentLayout()
    {
        Transform parent = transform;
        while (parent != null)
        {
            if (parent.TryGetComponent(out VerticalLayoutGroup vertical))
            {
                yield return LayoutHelper.ChangeUpdate(vertical);
            }
            parent = parent.parent;
        }
    }
}
