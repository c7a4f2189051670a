/*
 * Finds the other processes that hold the device's sync library (AirTrafficHost.dll) and ends
 * processes by id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ToolsHelper.SysLog;

namespace ToolsHelper.Tool
{
    public static class WinProcessHelper
    {
        private const string SyncLibraryName = "AirTrafficHost.dll";

        /// <summary>
        /// Every process but this one that has the sync library loaded; a process whose modules
        /// cannot be read is left out.
        /// </summary>
        public static List<ProcessEntry> GetUsedProcess()
        {
            List<ProcessEntry> processList = new List<ProcessEntry>();
            int selfId = Process.GetCurrentProcess().Id;
            foreach (Process process in Process.GetProcesses())
            {
                if (process.Id == selfId)
                {
                    continue;
                }
                try
                {
                    foreach (ProcessModule module in process.Modules)
                    {
                        if (string.Equals(module.ModuleName, SyncLibraryName, StringComparison.OrdinalIgnoreCase))
                        {
                            processList.Add(new ProcessEntry { Pid = process.Id, Processname = process.MainModule.ModuleName });
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    // Modules of system processes and of processes of another bitness are closed to us.
                }
            }
            return processList;
        }

        public static void KillProc(int pid)
        {
            try
            {
                Process.GetProcessById(pid).Kill();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("Kill process {0} error:{1}", pid, ex.Message));
            }
        }
    }
}
