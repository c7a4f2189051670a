using System;
using System.IO;
using Xunit;

namespace Tests.ToolsHelper
{
    /// <summary>
    /// SoftwareInfo keeps static state, and these tests change the app data folder and the
    /// registry of the process: they run on their own.
    /// </summary>
    [CollectionDefinition("SoftwareInfo", DisableParallelization = true)]
    public class SoftwareInfoCollection
    {
    }

    /// <summary>
    /// Points the app data folder of the run (where the registration ini and the log go) at a
    /// fresh temporary folder, once, before the first test of this area touches it.
    /// </summary>
    internal static class ToolsHelperTestEnv
    {
        private static readonly object _lock = new object();
        private static string _root;

        public static string Root
        {
            get
            {
                lock (_lock)
                {
                    if (_root == null)
                    {
                        _root = Path.Combine(Path.GetTempPath(), "toolshelper-tests-" + Guid.NewGuid().ToString("N"));
                        Directory.CreateDirectory(_root);
                        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "appdata"));
                        string root = _root;
                        AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
                        {
                            try { Directory.Delete(root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                        };
                    }
                    return _root;
                }
            }
        }
    }
}
