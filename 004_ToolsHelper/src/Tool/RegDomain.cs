namespace ToolsHelper.Tool
{
    /// <summary>
    /// The registry root a Register works under.
    /// </summary>
    public enum RegDomain
    {
        ClassesRoot = 0,
        CurrentUser = 1,
        LocalMachine = 2,
        User = 3,
        CurrentConfig = 4,
        PerformanceData = 5,
        /// <summary>
        /// Another spelling of LocalMachine that callers use.
        /// </summary>
        Local_machine = LocalMachine
    }
}
