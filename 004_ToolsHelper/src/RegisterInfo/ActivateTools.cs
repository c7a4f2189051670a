/*
 * Stand-in for the licence service's activation: the activation scheme is not part of this code,
 * so no copy is ever found activated and no licence code activates one ("not registered").
 */
using ToolsHelper.SysLog;

namespace ToolsHelper.RegisterInfo
{
    public static class ActivateTools
    {
        /// <summary>
        /// Whether this copy holds a valid activation: never.
        /// </summary>
        public static bool VerifyIsRegister()
        {
            return false;
        }

        /// <summary>
        /// Activates the copy with a licence code: always refused.
        /// </summary>
        public static bool RegisterProgramData(string licenseCode)
        {
            LogMessager.WriteInfo("Register program data refused: not registered.");
            return false;
        }
    }
}
