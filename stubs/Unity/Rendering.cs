// Stand-in for Unity's rendering types (not Unity's code): they hold the values the scripts set and
// read; nothing is drawn.
namespace UnityEngine
{
    public class Sprite : Object { }
}
