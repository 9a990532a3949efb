public partial class RemoteConfigManager
{
    /// <summary>
    /// Attributes sent with a fetch for config targeting; none are used yet.
    /// </summary>
    public struct UserAttributes { }

    public struct AppAttributes { }
}
