/*
 * Holds a set of animation parameter values, each shown as a 0 to 1 slider in the Inspector, as an
 * asset made from Unity's Create menu.
 */
using Animancer;
using UnityEngine;

[CreateAssetMenu(fileName = "New Animation Values", menuName = "Animation Values")]
public class SO_AnimationValues : ScriptableObject
{
    [Range(0, 1)]
    public float armSpace;
    [Range(0, 1)]
    public float legSpace;
    [Range(0, 1)]
    public float kneeBendDirection;
    [Range(0, 1)]
    public float footRotation;
    /// <summary>
    /// A new asset starts at full intensity, while every other value starts at zero.
    /// </summary>
    [Range(0, 1)]
    public float animationIntensity = 1;
}
