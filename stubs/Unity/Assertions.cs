// Stand-in for UnityEngine.Assertions (not Unity's code): the scripts name the namespace; no member of it is called.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
