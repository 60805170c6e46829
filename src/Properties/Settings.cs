using System.Configuration;

namespace VoiceAutocadPC.Properties
{
    /// <summary>
    /// The user's settings: the connection type chosen in the main window, which
    /// MainWindow.startConnection opens at the next start.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("WiFi")]
        public string ConnectionType
        {
            get { return (string)this["ConnectionType"]; }
            set { this["ConnectionType"] = value; }
        }
    }
}
