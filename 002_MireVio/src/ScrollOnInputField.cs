using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Passes mouse-wheel scrolling from an input field on to the enclosing ScrollRect.
/// </summary>
public class ScrollOnInputField : MonoBehaviour, IScrollHandler
{
    public ScrollRect scrollRect; // Assign the ScrollRect in the Inspector.
    private float scrollSpeed = 10f; // Adjust the scroll speed as needed.

    void Start()
    {
        if (scrollRect == null)
        { ///< try getting it from parent
            FindScrollRect();
        }

    }



    private void FindScrollRect()
    {
        // Walks up the hierarchy and uses the nearest ScrollRect ancestor.
        Transform parent = transform.parent;
        while (parent != null)
        {
            // Check if the current parent has a ScrollRect component.
            ScrollRect foundScrollRect = parent.GetComponent<ScrollRect>();
            if (foundScrollRect != null)
            {
                // Found the ScrollRect; you can use it here.
                scrollRect = foundScrollRect;
                break;
            }

            // Move up to the next parent.
            parent = parent.parent;
        }


        if (scrollRect == null)
        {
            Debug.LogWarning("No ScrollRect found for the input field.");
        }
        else
        {
            // Replaces the default speed with the ScrollRect's own sensitivity.
            scrollSpeed = scrollRect.scrollSensitivity;
        }
    }



    public void OnScroll(PointerEventData eventData)
    {
        if (scrollRect == null)
        {
            Debug.LogWarning("No ScrollRect for the input field.");
            return;
        }

        float scrollDelta = eventData.scrollDelta.y;

        // Calculate the new scroll position.
        Vector2 newScrollPosition = scrollRect.normalizedPosition;
        // One wheel notch moves scrollSpeed pixels, as a share of the content's scrollable height,
        // e.g. 1 * 10 / 800 = 0.0125 of the range.
        newScrollPosition.y += scrollDelta * scrollSpeed / (scrollRect.content.rect.height - scrollRect.viewport.rect.height);

        // Ensure the scroll position remains within the valid range.
        newScrollPosition.y = Mathf.Clamp01(newScrollPosition.y);

        // Apply the new scroll position to the ScrollRect.
        scrollRect.normalizedPosition = newScrollPosition;
    }
}
