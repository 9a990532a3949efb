/*
 * Pairs a blendshape name with a weight the Inspector limits to 0–100.
 */
using UnityEngine;

[System.Serializable]
public class BlendshapeTarget
{
	public string name;
	[Range(0f, 100f)]
	public float value;
}
