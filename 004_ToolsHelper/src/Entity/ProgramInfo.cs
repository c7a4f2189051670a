using System.Reflection;
using ToolsHelper.RegisterInfo;

namespace ToolsHelper.Entity
{
    /// <summary>
    /// The running edition, its licence type and the program's version.
    /// </summary>
    public class ProgramInfo
    {
        public ProgramInfo()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            AppVersion = entry == null ? "" : entry.GetName().Version.ToString();
        }

        public AppNameEnum AppName { get; set; }
        public ProgramType AppType { get; set; }
        public string AppVersion { get; set; }
    }
}
