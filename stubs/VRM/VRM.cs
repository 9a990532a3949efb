// Stand-in for UniVRM's blend shape proxy (not its code): it holds the value set for each key.
using System.Collections.Generic;
using UnityEngine;

namespace VRM
{
    public enum BlendShapePreset { Blink }

    public readonly struct BlendShapeKey
    {
        readonly BlendShapePreset preset;
        BlendShapeKey(BlendShapePreset preset) { this.preset = preset; }

        public static BlendShapeKey CreateFromPreset(BlendShapePreset preset) => new BlendShapeKey(preset);
    }

    public class VRMBlendShapeProxy : MonoBehaviour
    {
        readonly Dictionary<BlendShapeKey, float> values = new Dictionary<BlendShapeKey, float>();

        public void ImmediatelySetValue(BlendShapeKey key, float value) => values[key] = value;
    }
}
