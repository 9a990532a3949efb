// Stand-in for UniVRM (not its code): the blend shape proxy holds the value set for each key;
// VrmUtility.LoadBytesAsync reads a .vrm (a glTF binary) far enough to build the model's root with its
// name, an Animator and a face mesh with the file's blend shape names. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UniGLTF;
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

    public static class VrmUtility
    {
        public static Task<RuntimeGltfInstance> LoadBytesAsync(string path, byte[] bytes)
        {
            try { return Task.FromResult(Build(Json(bytes))); }
            catch (Exception ex) { return Task.FromException<RuntimeGltfInstance>(ex); }
        }

        /// <summary>The JSON chunk of a glTF binary: header "glTF", version, length, then the chunk.</summary>
        static JObject Json(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 20 || Encoding.ASCII.GetString(bytes, 0, 4) != "glTF")
                throw new InvalidDataException("not a glTF binary");
            int length = BitConverter.ToInt32(bytes, 12);
            if (BitConverter.ToUInt32(bytes, 16) != 0x4E4F534A || 20 + length > bytes.Length)
                throw new InvalidDataException("no JSON chunk");
            return JObject.Parse(Encoding.UTF8.GetString(bytes, 20, length));
        }

        static RuntimeGltfInstance Build(JObject gltf)
        {
            if (gltf["extensions"]?["VRM"] == null) throw new InvalidDataException("not a VRM model");
            var root = new GameObject((string)gltf["extensions"]["VRM"]["meta"]?["title"] ?? "VRM");
            root.AddComponent<Animator>();
            root.AddComponent<VRMBlendShapeProxy>();
            var mesh = new Mesh();
            foreach (var m in gltf["meshes"] ?? new JArray())
                foreach (var p in m["primitives"] ?? new JArray())
                    foreach (var name in p["extras"]?["targetNames"] ?? new JArray())
                        mesh.AddBlendShapeFrame((string)name, 100f, null, null, null);
            var face = new GameObject("Face");
            face.transform.SetParent(root.transform, false);
            var renderer = face.AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = mesh;
            renderer.enabled = false;
            return root.AddComponent<RuntimeGltfInstance>();
        }
    }
}
