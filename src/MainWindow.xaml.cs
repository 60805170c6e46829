/*
 * Lets the user pick Wi-Fi or Bluetooth, stores the choice in Settings.Default.ConnectionType, and
 * starts the matching server. Both servers report through the same OnStatusUpdate handler. That
 * handler shows each status on the UI thread and passes any non-empty command to the single
 * SendKeyEvents, so both connection types drive the same key sender. Start stops both servers
 * before starting the chosen one, so switching types never leaves the old server listening.
 */
using System;
using System.ComponentModel;
using System.Windows;
using VoiceAutocadPC.Properties;

namespace VoiceAutocadPC
{
    /// <summary>
    /// The settings window. It keeps the chosen connection type in the user's settings, owns one
    /// server of each kind and hands every command they receive to one SendKeyEvents. Closing it
    /// only hides it, so the tray can show it again.
    /// </summary>
    public partial class MainWindow : Window
    {
        private const string Wifi = "WiFi";
        private const string Bluetooth = "Bluetooth";

        private readonly WifiServer wifiServer = new WifiServer();
        private readonly BluetoothServer bluetoothServer = new BluetoothServer();
        private readonly SendKeyEvents sendKeyEvents = new SendKeyEvents();

        public MainWindow()
        {
            InitializeComponent();
            // Attached before any server starts: BluetoothServer raises Callback without a null check.
            wifiServer.Callback += OnStatusUpdate;
            bluetoothServer.Callback += OnStatusUpdate;
            // Any stored value other than "Bluetooth" selects Wi-Fi, so an empty or unknown
            // setting falls back to the Wi-Fi option.
            if (Settings.Default.ConnectionType == Bluetooth)
            {
                BluetoothOption.IsChecked = true;
            }
            else
            {
                WifiOption.IsChecked = true;
            }
        }

        public void startConnection()
        {
            if (Settings.Default.ConnectionType == Bluetooth)
            {
                // No status text is set here; the Bluetooth server reports its own status through
                // Callback, starting with "Waiting for connection".
                bluetoothServer.Listen();
            }
            else
            {
                wifiServer.StartListening();
                StatusText.Text = "Listening for commands over Wifi on UDP port " + App.UDP_PORT;
            }
        }

        public void StopServer()
        {
            wifiServer.StopListening();
            // Both servers are stopped whatever the setting is, so a server started under a type
            // chosen earlier is stopped too.
            bluetoothServer.Disconnect("");
        }

        private void OnStatusUpdate(string command, string status)
        {
            // Raised on the servers' socket threads.
            Dispatcher.BeginInvoke(new Action(() => StatusText.Text = status));
            // The status is shown even when no command came with it; an empty or null command
            // means a status-only update.
            if (!string.IsNullOrEmpty(command))
            {
                // This runs on the server's socket thread, not the UI thread, because only the
                // status update is queued to the Dispatcher.
                sendKeyEvents.keyPresses(command);
            }
        }

        private void ConnectionType_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, so comparing with true treats an unset state as unchecked and
            // stores Wi-Fi.
            Settings.Default.ConnectionType = BluetoothOption.IsChecked == true ? Bluetooth : Wifi;
            Settings.Default.Save();
            FirewallPanel.Visibility = WifiOption.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            if (WifiOption.IsChecked == true)
            {
                ShowFirewall(App.CheckFirewall());
            }
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            // Stopping first lets Start switch types or restart the same server without two
            // listeners at once.
            StopServer();
            startConnection();
        }

        private async void UpdateFirewall_Click(object sender, RoutedEventArgs e)
        {
            ShowFirewall(await App.UpdateFirewall());
        }

        private void ShowFirewall(bool allowed)
        {
            FirewallText.Text = allowed
                ? "The firewall lets UDP port " + App.UDP_PORT + " through."
                : "The firewall may block UDP port " + App.UDP_PORT + ".";
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling keeps the window and the servers it owns alive; only Hide runs.
            e.Cancel = true;
            Hide();
        }
    }
}
