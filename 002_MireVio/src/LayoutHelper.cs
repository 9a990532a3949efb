using System.Collections;
using UnityEngine.UI;

public static class LayoutHelper
{
    /// <summary>
    /// Waits until the end of the frame, then computes sizes before positions on both axes.
    /// </summary>
    public static IEnumerator ChangeUpdate(this VerticalLayoutGroup group)
    {
        // Force a layout rebuild
        yield return new UnityEngine.WaitForEndOfFrame();
        group.CalculateLayoutInputHorizontal();
        group.CalculateLayoutInputVertical();
        group.SetLayoutHorizontal();
        group.SetLayoutVertical();
        yield return null;
    }
    /// <summary>
    /// Same rebuild steps as the vertical version.
    /// </summary>
    public static IEnumerator ChangeUpdate(this HorizontalLayoutGroup horizLayoutGroup)
    {
        /* Rebuild the layout (recurse from parentmost view to the individual element affected by layout change */
        yield return new UnityEngine.WaitForEndOfFrame();
        horizLayoutGroup.CalculateLayoutInputHorizontal();
        horizLayoutGroup.CalculateLayoutInputVertical();
        horizLayoutGroup.SetLayoutHorizontal();
        horizLayoutGroup.SetLayoutVertical();
        yield return null;
    }
}
