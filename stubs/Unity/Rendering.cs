// Stand-in for Unity's rendering types (not Unity's code): they hold the values the scripts set and
// read; nothing is drawn.
namespace UnityEngine
{
    public class Sprite : Object { }
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class RenderTexture : Texture { }
    public class Material : Object { }
    public class Mesh : Object { }
    public class Renderer : Component { }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class Camera : Behaviour { }
    public class Light : Behaviour { }
}
