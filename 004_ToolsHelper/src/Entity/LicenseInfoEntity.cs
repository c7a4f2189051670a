namespace ToolsHelper.Entity
{
    /// <summary>
    /// The licence a register code stands for; SoftwareInfo keeps a slot for it.
    /// </summary>
    public class LicenseInfoEntity
    {
    }
}
