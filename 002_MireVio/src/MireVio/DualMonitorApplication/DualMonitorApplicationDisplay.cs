namespace MireVio.DualMonitorApplication
{
    /// <summary>
    /// Which window a process of the dual-monitor application is.
    /// </summary>
    public enum DualMonitorApplicationDisplay
    {
        /// <summary>The main program: the ordinary 2D window.</summary>
        Window2D,
        /// <summary>The second program, on the hologram display.</summary>
        MireVio,
        Launcher
    }
}
