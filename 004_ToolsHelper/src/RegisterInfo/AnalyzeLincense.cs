/*
 * Stand-in for the licence service's serial-number check: no serial number is valid here, so
 * every copy stays "not registered".
 */
namespace ToolsHelper.RegisterInfo
{
    public class AnalyzeLincense
    {
        private static AnalyzeLincense _instence = null;

        private AnalyzeLincense()
        {
        }

        public static AnalyzeLincense getInstence()
        {
            if (_instence == null)
            {
                _instence = new AnalyzeLincense();
            }
            return _instence;
        }

        /// <summary>
        /// Whether the serial number stands for a valid licence: never.
        /// </summary>
        public bool AnalyzeLicenseInfo(string serialNumber)
        {
            return false;
        }
    }
}
