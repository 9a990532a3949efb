// Stand-in for UniGLTF (not its code): the string helper the scripts call.
namespace UniGLTF
{
    public static class StringExtensions
    {
        /// <summary>The text with its first letter in upper case ("idle_01" gives "Idle_01").</summary>
        public static string ToUpperCamelCase(this string lower) => char.ToUpperInvariant(lower[0]) + lower.Substring(1);
    }
}
