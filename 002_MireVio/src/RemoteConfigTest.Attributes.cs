public partial class RemoteConfigTest
{
    /// <summary>
    /// Attributes sent with a fetch for config targeting; none are used yet.
    /// </summary>
    public struct userAttributes { }

    public struct appAttributes { }
}
