/*
 * Only holds a ColorBlock that starts with Unity's default colours.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextColorSet : MonoBehaviour
{
    public ColorBlock colorBlock = ColorBlock.defaultColorBlock;
}
