// Stand-in for UniGLTF (not its code): the string helper the scripts call and the loaded-model
// component that VRM loading returns.
using UnityEngine;

namespace UniGLTF
{
    public static class StringExtensions
    {
        /// <summary>The text with its first letter in upper case ("idle_01" gives "Idle_01").</summary>
        public static string ToUpperCamelCase(this string lower) => char.ToUpperInvariant(lower[0]) + lower.Substring(1);
    }

    /// <summary>A loaded model's root; its meshes stay hidden until ShowMeshes.</summary>
    public class RuntimeGltfInstance : MonoBehaviour
    {
        public void ShowMeshes()
        {
            foreach (var r in GetComponentsInChildren<Renderer>(true)) r.enabled = true;
        }
    }
}
