/*
 * Eases named blend shapes on a main skinned mesh and any extra meshes toward target weights.
 * InitDefaults must run first: it builds the renderer list and records each listed shape's current
 * weight on the main mesh as both target and default. Callers then change targets, and Lerp moves
 * every renderer's weights part of the way there. The reset methods restore the defaults, either
 * gradually through targets or at once.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BlendshapeLerper
{
    public SkinnedMeshRenderer meshRenderer;

    public List<SkinnedMeshRenderer> extraRenderers;
    List<SkinnedMeshRenderer> allRenderers;

    public float lerpSpeed;

    public List<string> blendshapeNames;

    [System.NonSerialized]
    public BlendshapeValueDict targets;

    [System.NonSerialized]
    public BlendshapeValueDict defaults;

    bool errorShown;

    public void InitDefaults()
    {
        allRenderers = new List<SkinnedMeshRenderer>();
        allRenderers.Add(meshRenderer);
        allRenderers.AddRange(extraRenderers);

        targets = new BlendshapeValueDict();
        defaults = new BlendshapeValueDict();

        foreach (var name in blendshapeNames)
        {
            int index = meshRenderer.sharedMesh.GetBlendShapeIndex(name);

            float value = meshRenderer.GetBlendShapeWeight(index);
            targets.Add(name, value);
            defaults.Add(name, value);
        }
    }

    public void Lerp(float dt)
    {
        Lerp(lerpSpeed, dt);
    }

    /// <summary>
    /// The fraction is t*dt; for example, speed 10 at dt 0.02 moves each weight 20% of the
    /// remaining distance per call. A shape missing on any renderer ends the whole call early, and
    /// its error is shown only once per instance.
    /// </summary>
    public void Lerp(float t, float dt)
    {
        foreach(var mr in allRenderers)
        {
            foreach (KeyValuePair<string, float> kvp in targets)
            {
                int index = mr.sharedMesh.GetBlendShapeIndex(kvp.Key);
                if (index == -1)
                {
                    if(!errorShown)
                    {
                        Debug.LogError(string.Format("blendshape {0} ({1}) not valid index on {2}", index, kvp.Key, mr.name));
                        string error = $"Failed to find blendshape ({kvp.Key}) on mesh ({mr.name})";
                        PopUpHandler.OnErrorThrown.Invoke(error, "Failed to find blend shapes on the VRM model.");
                        errorShown = true;
                    }
                    return;
                }
                float newValue = Mathf.Lerp(mr.GetBlendShapeWeight(index), kvp.Value, t * dt);
                mr.SetBlendShapeWeight(index, newValue);
            }
        }
    }

    /// <summary>
    /// Only changes the targets; the weights themselves move through later Lerp calls.
    /// </summary>
    public void ResetToDefaults()
    {
        targets.CopyFrom(defaults);
    }

    public void ResetToDefaultsImmediate()
    { 
        foreach (var mr in allRenderers)
        {

            targets.CopyFrom(defaults);
            foreach (var kvp in targets)
            {
                int index = mr.sharedMesh.GetBlendShapeIndex(kvp.Key);
                // A renderer without the shape is skipped; Lerp reports it.
                if (index == -1) continue;
                mr.SetBlendShapeWeight(index, defaults[kvp.Key]);
            }
        }
    }
}
