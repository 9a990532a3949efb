// Stand-in for Unity's rendering types (not Unity's code): they hold the values the scripts set and
// read; nothing is drawn.
namespace UnityEngine
{
    public class Sprite : Object { }
    public class Texture : Object { }
    public class Texture2D : Texture
    {
        // Only what the OpenAI stand-in calls (Unity's signatures, also used by the scripts), until the
        // rendering area fills Texture2D in: the texture keeps the encoded image it was loaded from.
        byte[] encoded = new byte[0];
        public Texture2D(int width, int height) { }
        public bool LoadImage(byte[] data) { encoded = data; return true; }
        public byte[] EncodeToJPG() => encoded;
    }
    public class RenderTexture : Texture { }
    public class Material : Object { }
    public class Mesh : Object { }
    public class Renderer : Component { }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class Camera : Behaviour { }
    public class Light : Behaviour { }
}
