namespace KnobsterToMelbetraAaoBridge.Properties
{
    /// <summary>
    /// User-scoped settings: the main window's last position.
    /// </summary>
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

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainWindowLocationLeft
        {
            get
            {
                return ((double)(this["MainWindowLocationLeft"]));
            }
            set
            {
                this["MainWindowLocationLeft"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainWindowLocationTop
        {
            get
            {
                return ((double)(this["MainWindowLocationTop"]));
            }
            set
            {
                this["MainWindowLocationTop"] = value;
            }
        }
    }
}
