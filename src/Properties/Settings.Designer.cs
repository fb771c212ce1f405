namespace JSFFileViewer.Properties
{
    /// <summary>
    /// User settings of the viewer
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Full path of the last file opened
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastFileName
        {
            get { return ((string)(this["LastFileName"])); }
            set { this["LastFileName"] = value; }
        }
    }
}
