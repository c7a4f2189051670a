/*
 * Registers the copy with a licence code through the licence service, whose stand-in refuses
 * every code: the copy stays "not registered".
 */
namespace ToolsHelper.RegisterInfo
{
    public class RegisterClass
    {
        private static RegisterClass _instence = null;

        private RegisterClass()
        {
        }

        public static RegisterClass getInstence()
        {
            if (_instence == null)
            {
                _instence = new RegisterClass();
            }
            return _instence;
        }

        /// <summary>
        /// true when the licence code registered the copy.
        /// </summary>
        public bool WriteRegisterByLicence(string licence)
        {
            if (string.IsNullOrEmpty(licence))
            {
                return false;
            }
            return ActivateTools.RegisterProgramData(licence);
        }
    }
}
