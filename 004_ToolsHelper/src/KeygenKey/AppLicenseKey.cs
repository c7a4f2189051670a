/*
 * Stand-in for the licence service's table of register codes (edition name, then licence type
 * name, then the codes of that type): it holds no code, so no register code is ever found.
 */
using System.Collections.Generic;

namespace ToolsHelper.KeygenKey
{
    public static class AppLicenseKey
    {
        public static Dictionary<string, Dictionary<string, List<string>>> GetAppLicenseKey()
        {
            return new Dictionary<string, Dictionary<string, List<string>>>();
        }
    }
}
