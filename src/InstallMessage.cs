using System.Windows;

namespace VoiceAutocadPC
{
    static class InstallMessage
    {
        /// <summary>
        /// Asked on the first run after install; true when the user wants the settings window now.
        /// </summary>
        public static bool OpenMessageDialog()
        {
            return MessageBox.Show("Assistant for AutoCAD® was installed. Open the settings to select the type of connection now?",
                "Assistant for AutoCAD®", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }
    }
}
