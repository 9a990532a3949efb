using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public static class ScrollViewFocusFunctions
{
    /// <summary>
    /// Scrolls until item's centre is as near the viewport's centre as the content allows,
    /// covering speed times the remaining distance per second.
    /// </summary>
    public static IEnumerator FocusOnItemCoroutine(ScrollRect scrollView, RectTransform item, float speed)
    {
        Vector2 target = FocusedPosition(scrollView, item);
        while (Vector2.Distance(scrollView.normalizedPosition, target) > 0.001f)
        {
            scrollView.normalizedPosition = Vector2.Lerp(scrollView.normalizedPosition, target, speed * Time.unscaledDeltaTime);
            yield return null;
        }
        scrollView.normalizedPosition = target;
    }

    private static Vector2 FocusedPosition(ScrollRect scrollView, RectTransform item)
    {
        RectTransform content = scrollView.content;
        RectTransform viewport = scrollView.viewport != null ? scrollView.viewport : (RectTransform)scrollView.transform;
        Vector2 itemCentre = content.InverseTransformPoint(item.TransformPoint(item.rect.center));
        Vector2 fromContentMin = itemCentre - content.rect.min;
        Vector2 scrollable = content.rect.size - viewport.rect.size;

        // An axis whose content fits in the viewport does not scroll and keeps its position.
        Vector2 position = scrollView.normalizedPosition;
        if (scrollable.x > 0)
        {
            position.x = Mathf.Clamp01((fromContentMin.x - viewport.rect.width / 2) / scrollable.x);
        }
        if (scrollable.y > 0)
        {
            position.y = Mathf.Clamp01((fromContentMin.y - viewport.rect.height / 2) / scrollable.y);
        }
        return position;
    }
}
