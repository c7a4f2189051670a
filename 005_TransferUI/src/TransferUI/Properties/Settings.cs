namespace TransferUI.Properties
{
    /// <summary>
    /// The user settings of the program, kept by the .NET settings provider.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// The culture of the language the user chose last ("en-US", "ja-JP"...).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("en-US")]
        public string Culture
        {
            get
            {
                return ((string)(this["Culture"]));
            }
            set
            {
                this["Culture"] = value;
            }
        }

        /// <summary>
        /// The first time server the trial asks for the date of first use (this machine).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1/")]
        public string TimeServer_Url
        {
            get
            {
                return ((string)(this["TimeServer_Url"]));
            }
        }
    }
}
