// Stand-in for Unity's rendering types (not Unity's code): they hold the values the scripts set and
// read; nothing is drawn. Textures keep pixels (LoadImage reads a PNG's or JPEG's size, decodes plain
// 8-bit PNGs and keeps the bytes; EncodeToPNG builds a real PNG), cameras map screen points to the
// world through their projection, gradients evaluate their keys.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture.name };
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        internal Color[] pixels;
        internal byte[] encoded;

        public Texture2D(int width, int height) { Resize(width, height); }

        internal void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }

        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; encoded = null; }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        /// <summary>
        /// Apply does nothing in this stub, unlike Unity, where it uploads the pixel changes to the
        /// GPU; GetPixel and GetPixels read straight from the pixels array either way.
        /// </summary>
        public void Apply() { }

        /// <summary>Copies from the active render texture; nothing is drawn, so the pixels read as the clear colour.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height && destY + y < height; y++)
                for (int x = 0; x < (int)source.width && destX + x < width; x++) SetPixel(destX + x, destY + y, Color.black);
        }
    }

    /// <summary>Image file reading and writing for Texture2D.</summary>
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') return LoadPng(tex, data);
            if (data[0] != 0xFF || data[1] != 0xD8) return false;
            for (int i = 2; i + 9 < data.Length;)
            {
                if (data[i] != 0xFF) return false;
                int marker = data[i + 1], size = data[i + 2] << 8 | data[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    // JPEG pixels are not decoded here: they read as opaque white.
                    tex.Resize(data[i + 7] << 8 | data[i + 8], data[i + 5] << 8 | data[i + 6]);
                    Array.Fill(tex.pixels, Color.white);
                    tex.encoded = data;
                    return true;
                }
                i += 2 + size;
            }
            return false;
        }

        static bool LoadPng(Texture2D tex, byte[] data)
        {
            int w = 0, h = 0, depth = 0, type = 0, interlace = 0;
            var idat = new MemoryStream();
            for (int i = 8; i + 8 <= data.Length;)
            {
                int len = data[i] << 24 | data[i + 1] << 16 | data[i + 2] << 8 | data[i + 3];
                string kind = System.Text.Encoding.ASCII.GetString(data, i + 4, 4);
                if (kind == "IHDR")
                {
                    w = data[i + 8] << 24 | data[i + 9] << 16 | data[i + 10] << 8 | data[i + 11];
                    h = data[i + 12] << 24 | data[i + 13] << 16 | data[i + 14] << 8 | data[i + 15];
                    depth = data[i + 16]; type = data[i + 17]; interlace = data[i + 20];
                }
                else if (kind == "IDAT") idat.Write(data, i + 8, len);
                i += 12 + len;
            }
            if (w <= 0 || h <= 0) return false;
            tex.Resize(w, h);
            tex.encoded = data;
            int bpp = type switch { 0 => 1, 2 => 3, 4 => 2, 6 => 4, _ => 0 };
            if (depth != 8 || interlace != 0 || bpp == 0)
            {
                // Only plain 8-bit grey/RGB(A) PNGs are decoded; other pixels read as opaque white.
                Array.Fill(tex.pixels, Color.white);
                return true;
            }
            idat.Position = 0;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
            byte[] b = raw.ToArray();
            int stride = w * bpp;
            var prev = new byte[stride];
            for (int y = 0; y < h; y++)
            {
                int at = y * (stride + 1), filter = b[at];
                var row = new byte[stride];
                for (int x = 0; x < stride; x++)
                {
                    int a = x >= bpp ? row[x - bpp] : 0, up = prev[x], c = x >= bpp ? prev[x - bpp] : 0;
                    int p = a + up - c, pa = Math.Abs(p - a), pb = Math.Abs(p - up), pc = Math.Abs(p - c);
                    int pred = filter switch { 1 => a, 2 => up, 3 => (a + up) / 2, 4 => pa <= pb && pa <= pc ? a : pb <= pc ? up : c, _ => 0 };
                    row[x] = (byte)(b[at + 1 + x] + pred);
                }
                for (int x = 0; x < w; x++)
                {
                    int o = x * bpp;
                    byte r = row[o], g = bpp >= 3 ? row[o + 1] : r, bl = bpp >= 3 ? row[o + 2] : r;
                    byte al = bpp == 4 ? row[o + 3] : bpp == 2 ? row[o + 1] : (byte)255;
                    tex.pixels[(h - 1 - y) * w + x] = new Color32(r, g, bl, al);
                }
                prev = row;
            }
            return true;
        }

        /// <summary>The loaded file while the pixels are unchanged, else a PNG built from the pixels.</summary>
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.encoded ?? BuildPng(tex);

        /// <summary>No JPEG encoder here: the loaded file while unchanged, else a PNG of the pixels.</summary>
        public static byte[] EncodeToJPG(this Texture2D tex) => tex.encoded ?? BuildPng(tex);

        static byte[] BuildPng(Texture2D tex)
        {
            var rows = new MemoryStream();
            using (var z = new ZLibStream(rows, CompressionLevel.Optimal, true))
                for (int y = tex.height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < tex.width; x++)
                    {
                        Color32 c = tex.pixels[y * tex.width + x];
                        z.Write(new[] { c.r, c.g, c.b, c.a });
                    }
                }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
            var header = new byte[13];
            BigEndian(header, 0, tex.width); BigEndian(header, 4, tex.height);
            header[8] = 8; header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", rows.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string kind, byte[] body)
        {
            var b = new byte[body.Length + 12];
            BigEndian(b, 0, body.Length);
            System.Text.Encoding.ASCII.GetBytes(kind, 0, 4, b, 4);
            body.CopyTo(b, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < b.Length - 4; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            BigEndian(b, b.Length - 4, (int)~crc);
            s.Write(b);
        }
    }

    public enum RenderTextureFormat { ARGB32 = 0 }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth and format arguments are ignored in this stub, unlike Unity, which uses them
        /// to set the depth buffer and colour format; only the size is kept.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Release does nothing here, unlike Unity, which frees the texture's GPU memory.
        /// </summary>
        public void Release() { }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Vector2 mainTextureOffset;
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material() { }
        public Material(Material source)
        {
            name = source.name; color = source.color; mainTextureOffset = source.mainTextureOffset;
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        public Texture mainTexture { get => textures.GetValueOrDefault("_MainTex"); set => textures["_MainTex"] = value; }
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.GetValueOrDefault(name);
        public void SetTexture(string name, Texture value) => textures[name] = value;
    }

    public class Mesh : Object
    {
        readonly List<string> blendShapes = new List<string>();

        public int blendShapeCount => blendShapes.Count;
        public string GetBlendShapeName(int shapeIndex) => blendShapes[shapeIndex];
        public int GetBlendShapeIndex(string blendShapeName) => blendShapes.IndexOf(blendShapeName);

        /// <summary>Adds a named blend shape (the deltas are not kept: nothing is drawn).</summary>
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (!blendShapes.Contains(shapeName)) blendShapes.Add(shapeName);
        }
    }

    [Serializable]
    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        [SerializeField] Material m_Material;
        Material instance;

        /// <summary>This renderer's own copy of its material, made on first use as Unity does.</summary>
        public Material material
        {
            get => instance ??= m_Material != null ? new Material(m_Material) : new Material();
            set => instance = m_Material = value;
        }

        /// <summary>
        /// Here the bounds are always a zero-size box at the transform's position, unlike Unity,
        /// which gives the world-space box around everything the renderer draws.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();

        public float GetBlendShapeWeight(int index) => weights.GetValueOrDefault(index);
        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public RenderTexture targetTexture;

        /// <summary>Renders into targetTexture: nothing is drawn.</summary>
        public void Render() { }

        public void CopyFrom(Camera other) => SerializedFields.CopyFields(other, this, new Dictionary<Object, Object>());

        /// <summary>A screen point (pixels, z = distance in front of the camera) to world space, through the perspective projection.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
            float halfH = position.z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            var local = new Vector3((position.x / w * 2f - 1f) * halfH * w / h, (position.y / h * 2f - 1f) * halfH, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>Colour and alpha keys blended linearly, clamped outside the keys.</summary>
    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public Color Evaluate(float time)
        {
            Color c = Blend(colorKeys.Length, i => colorKeys[i].time, i => colorKeys[i].color, time);
            c.a = Blend(alphaKeys.Length, i => alphaKeys[i].time, i => new Color(0, 0, 0, alphaKeys[i].alpha), time).a;
            return c;
        }

        static Color Blend(int n, Func<int, float> at, Func<int, Color> value, float t)
        {
            if (n == 0) return Color.white;
            if (t <= at(0)) return value(0);
            for (int i = 1; i < n; i++)
                if (t <= at(i)) return Color.Lerp(value(i - 1), value(i), Mathf.InverseLerp(at(i - 1), at(i), t));
            return value(n - 1);
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Scripts name this namespace; no member of it is called.</summary>
    public static class GraphicsSettings { }
}

namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D loaded;

        public Texture2D texture
        {
            get
            {
                if (loaded == null) { loaded = new Texture2D(2, 2); loaded.LoadImage(data); }
                return loaded;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
            => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
    }
}
