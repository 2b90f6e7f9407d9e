namespace SeaDock.Properties
{
    /// <summary>
    /// Settings from Settings.settings: IsBeta for the title, and the update-check choice that
    /// SeaLib's AutoUpdateDialog reads and writes through the settings it is handed.
    /// </summary>
    [global::System.Configuration.SettingsProvider(typeof(global::System.Configuration.LocalFileSettingsProvider))]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsBeta
        {
            get { return ((bool)(this["IsBeta"])); }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CheckForProgramUpdates
        {
            get { return ((bool)(this["CheckForProgramUpdates"])); }
            set { this["CheckForProgramUpdates"] = value; }
        }
    }
}
