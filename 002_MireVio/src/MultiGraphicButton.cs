using UnityEngine;
using UnityEngine.UI;

// Changes the colors of all graphics that are both on the button and children of the button.
// Gradients can't be colored with a regular tint, so this will instead check if the material name has "Gradient" in it.

public class MultiGraphicButton : Button
{
    /// <summary>
    /// Tints gradient graphics with the button colours and sets all others to the text colours from
    /// TextColorSet.
    /// </summary>
    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        Color stateColor = state switch
        {
            SelectionState.Disabled    => base.colors.disabledColor,
            SelectionState.Highlighted => base.colors.highlightedColor,
            SelectionState.Pressed     => base.colors.pressedColor,
            SelectionState.Selected    => base.colors.selectedColor,
            SelectionState.Normal      => base.colors.normalColor,
            _                          => Color.white
        };

        // Without TextColorSet the text uses Unity's default colour block.
        ColorBlock textColorBlock = GetComponent<TextColorSet>() ? GetComponent<TextColorSet>().colorBlock : ColorBlock.defaultColorBlock;
        Color stateTextColor = state switch
        {
            SelectionState.Disabled => textColorBlock.disabledColor,
            SelectionState.Highlighted => textColorBlock.highlightedColor,
            SelectionState.Pressed => textColorBlock.pressedColor,
            SelectionState.Selected => textColorBlock.selectedColor,
            SelectionState.Normal => textColorBlock.normalColor,
            _ => Color.white
        };

        Graphic[] graphics = GetComponentsInChildren<Graphic>();
        foreach (var graphic in graphics)
        {
            // Reading material on each graphic on each transition; a name with "Gradient" selects
            // the fading path.
            if (graphic.material.name.Contains("Gradient"))
            {
                graphic.CrossFadeColor(stateColor, (instant ? 0f : this.colors.fadeDuration), true, true);
            }
            else
            {
                // Text colour is set at once, with no fade.
                graphic.color = stateTextColor;
            }      
        }
        // Run last so the target graphic ends on the button colour even if the loop set it to the
        // text colour.
        targetGraphic.color = stateColor;
    }
}
