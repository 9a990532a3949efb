using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class VisemeGroupTargetDict : SerializableDictionary<VisemeGroup, BlendshapeTarget> { }

[System.Serializable]
public class BlendshapeValueDict : SerializableDictionary<string, float> { }

public class LipSync : VisemeReceiver
{
	public BlendshapeLerper blendshapeLerper;
	public VisemeGroupTargetDict visemeShapes; // define viseme to blendshape and values
	public VisemeGroupTargetDict defaultVisemeShapes; // define viseme to blendshape and values
	public VisemeGroupTargetDict vroidVisemeShapes; // define viseme to blendshape and values

	public bool useVroid = false;

	/// <summary>
	/// Picks the VRoid mapping when useVroid is set; defaultVisemeShapes is never read here.
	/// </summary>
	public VisemeGroupTargetDict VisemeShapes
	{
		get
		{
			if (!useVroid)
			{
				return visemeShapes;
			}
			else
			{
				return vroidVisemeShapes;
			}
		}
	}

	/// <summary>
	/// Rebuilt on every enable, so useVroid takes effect only after a disable and enable.
	/// </summary>
	private void OnEnable()
	{
		// create the blendshape name list - Get all blendshape names from dictionary, without duplicates
		// set all to defaults
		blendshapeLerper.blendshapeNames = new List<string>();
		foreach (var blendshape in VisemeShapes)
		{
			if (!blendshapeLerper.blendshapeNames.Contains(blendshape.Value.name))
				blendshapeLerper.blendshapeNames.Add(blendshape.Value.name);
		}
		blendshapeLerper.InitDefaults();
	}

	private void LateUpdate()
	{
		blendshapeLerper.Lerp(Time.deltaTime);
	}

	public override void SetViseme(Viseme viseme)
	{
		// reset all blendshapes to their defaults
		blendshapeLerper.ResetToDefaults();

		// get the group
		VisemeGroup visemeGroup = GetVisemeGroup(viseme);

		// set the blendshape
		if(VisemeShapes.ContainsKey(visemeGroup)){
			var vTarget = VisemeShapes[visemeGroup];
			blendshapeLerper.targets[vTarget.name] = vTarget.value;
		}
	}
}
