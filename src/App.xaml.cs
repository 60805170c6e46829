/*
 * Runs the tray side of the program. At startup it first lets Squirrel handle any install, update,
 * uninstall or first-run event, then puts an icon with Open and Exit items in the notification
 * area and starts the main window's connection. Depending on flags set during the first-run event,
 * it then shows a balloon tip and the window. The Squirrel step must come first because its
 * onFirstRun callback sets firstRun and showMainWindow, which the rest of OnStartup reads. Exit
 * stops the server, removes the icon and shuts down WPF. Two static helpers query the Windows
 * firewall for the UDP port and, through an elevated netsh call, replace this program's rules with
 * an inbound UDP allow rule.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Forms;
using NetFwTypeLib;
using System.Reflection;
using Squirrel;
using System.Drawing;
using System.Xml.Serialization;
using VoiceAutocadPC;
using System.Threading.Tasks;

namespace VoiceAutocadPC
{
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Port WifiServer listens on and CheckFirewall checks; the netsh rule added by
        /// UpdateFirewall is tied to the program, not to this port.
        /// </summary>
        public const int UDP_PORT = 12555;
        /// <summary>
        /// Both flags are set only inside the onFirstRun callback and are read afterwards in
        /// OnStartup; on any other launch they stay false.
        /// </summary>
        bool firstRun = false;
        bool showMainWindow = false;

        protected override void OnStartup(StartupEventArgs e)
        {
            // Must run before anything else here so the first-run flags are set before they are
            // tested below.
            HandleSquirrelAwareAppEvents();
            try
            {
                // The icon is loaded from the Resources folder next to the executable; if loading
                // or the menu setup throws, the error is shown in a message box and startup still
                // goes on.
                this.notifyIcon.Icon = new Icon(AppDomain.CurrentDomain.BaseDirectory + "/Resources/IconRED.ico");
                this.notifyIcon.Text = "Assistant for AutoCAD® Software";
                this.notifyIcon.Visible = true;

                // Add menu to tray icon and show it.

                this.notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.NotifyIcon_MouseClick);
                // The right-click menu: Open shows the main window, and Exit tears everything down
                // through ExitApp.
                this.notifyIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
                this.notifyIcon.ContextMenuStrip.Items.Add(new System.Windows.Forms.ToolStripButton("Open ", null, OpenApp));
                this.notifyIcon.ContextMenuStrip.Items.Add(new System.Windows.Forms.ToolStripButton("Exit ", null, ExitApp));
            } catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString(), "Exception");
            }

            // Runs whether or not the tray setup above succeeded.
            mainWindow.startConnection();
            if (firstRun)
            {
                // Shown only on the first run after install; 10000 is the balloon timeout in
                // milliseconds.
                this.notifyIcon.ShowBalloonTip(10000, "Assistant for AutoCAD® was installed successfully!", "Go to AutoCAD Assistant settings to select the type of connection.", ToolTipIcon.Info);
            }
            if (showMainWindow)
            {
                mainWindow.Show();
            }
            // Bootstrap the base class
            base.OnStartup(e);
        }

        void HandleSquirrelAwareAppEvents()
        {
            Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss} | {1}.{2} | Started.", DateTime.Now, "App", "HandleSquirrelAwareAppEvents"));
            try
            {
                // The manager is used here only for creating and removing shortcuts. The callbacks
                // capture mgr, and HandleEvents calls them before the using block ends, so it is
                // still live when they run.
                using (var mgr = new UpdateManager("", null, null, null))
                {
                    // HandleEvents looks at the command-line arguments Squirrel passes and runs
                    // the matching callback, so on an ordinary launch none of them fires.
                    SquirrelAwareApp.HandleEvents(
                    onInitialInstall: v =>
                    {
                        Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss} | {1}.{2}.onInitialInstall | Started. Version: {3}", DateTime.Now, "App", "HandleSquirrelAwareAppEvents", v));
                        // Shortcuts go to the desktop, the Start menu and the Startup folder, the
                        // last making the program launch at sign-in; uninstall removes the same
                        // three.
                        mgr.CreateShortcutsForExecutable("VoiceAutocadPC.exe", ShortcutLocation.Desktop | ShortcutLocation.StartMenu | ShortcutLocation.Startup, false);
                        Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss} | {1}.{2}.onInitialInstall | Finished.", DateTime.Now, "App", "HandleSquirrelAwareAppEvents"));
                    },
                    onAppUpdate: v =>
                    {
                        Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss} | {1}.{2}.onAppUpdate | Started. Version: {3}", DateTime.Now, "App", "HandleSquirrelAwareAppEvents", v));
                        Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss} | {1}.{2}.onAppUpdate | Finished.", DateTime.Now, "App", "HandleSquirrelAwareAppEvents"));
                    }, 
                    onAppObsoleted: v =>
                    {
                        Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss} | {1}.{2}.onAppObsoleted | Started. Version: {3}", DateTime.Now, "App", "HandleSquirrelAwareAppEvents", v));
                        Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss} | {1}.{2}.onAppObsoleted | Finished.", DateTime.Now, "App", "HandleSquirrelAwareAppEvents"));
                    },
                    onAppUninstall: v =>
                    {
                        Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss} | {1}.{2}.onAppUninstall | Started. Version: {3}", DateTime.Now, "App", "HandleSquirrelAwareAppEvents", v));
                        mgr.RemoveShortcutsForExecutable("VoiceAutocadPC.exe", ShortcutLocation.Desktop | ShortcutLocation.StartMenu | ShortcutLocation.Startup);
                        Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss} | {1}.{2}.onAppUninstall | Finished.", DateTime.Now, "App", "HandleSquirrelAwareAppEvents", v));
                    },
                    onFirstRun: () => {
                        Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss} | {1}.{2}.onFirstRun | Started.", DateTime.Now, "App", "HandleSquirrelAwareAppEvents"));
                        firstRun = true;
                        // The dialog's answer decides whether OnStartup opens the main window
                        // right away.
                        showMainWindow = InstallMessage.OpenMessageDialog();
                        Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss} | {1}.{2}.onFirstRun | Finished. showMainWindow={3}, firstRun={4}", DateTime.Now, "App", "HandleSquirrelAwareAppEvents", showMainWindow, firstRun));
                    });
                }
            }
            catch (Exception e)
            {
                // Failures here are only traced, so startup continues with both flags at whatever
                // values they held.
                Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss} | {1}.{2} | Error occured\n{3}", DateTime.Now, "App", "HandleSquirrelAwareAppEvents", e));
            }
            finally {
                Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss} | {1}.{2} | Finished.", DateTime.Now, "App", "HandleSquirrelAwareAppEvents"));
            }
        }

        /// <summary>
        /// Both are created when App is constructed, before OnStartup runs, so the window object
        /// exists but stays hidden until Show is called.
        /// </summary>
        System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon();
        private MainWindow mainWindow = new MainWindow();

        private void OpenApp(object sender, EventArgs e)
        {
            mainWindow.Show();
        }

        private void ExitApp(object sender, EventArgs e)
        {
            // The server is stopped first, then the icon is disposed so it leaves the tray at
            // once, and only then is WPF shut down.
            mainWindow.StopServer();
            notifyIcon.Dispose();
            System.Windows.Application.Current.Shutdown();
        }

        private void NotifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss} | {1}.{2} | Started.", DateTime.Now, "App", "NotifyIcon_MouseClick"));
            // Only a left click opens the window; a right click is left to the context menu.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                mainWindow.Show();
            }
            Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss} | {1}.{2} | Finished.", DateTime.Now, "App", "NotifyIcon_MouseClick"));
        }

        static public bool CheckFirewall()
        {
            // Create Type from Prog ID 
            try
            {
                // Uses the firewall manager COM object by ProgID; if the ProgID is not registered,
                // the null type makes CreateInstance throw, and the catch turns that into false.
                Type NetFwMgrType = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
                INetFwMgr netFwMgr = (INetFwMgr)Activator.CreateInstance(NetFwMgrType);

                string assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                object alreadyEnabled;
                object blockedByPolicy;
                // Asks whether this executable may use UDP_PORT over IPv4 on any local address;
                // both answers come back as boxed objects that may be null.
                netFwMgr.IsPortAllowed(assemblyPath, NET_FW_IP_VERSION_.NET_FW_IP_VERSION_V4, UDP_PORT, null, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP, out alreadyEnabled, out blockedByPolicy);

                // True only when both outputs are present, alreadyEnabled is true and
                // blockedByPolicy is false; for example, allowed but blocked by policy gives
                // false.
                if (alreadyEnabled != null && (bool)alreadyEnabled && blockedByPolicy != null && !(bool)blockedByPolicy)
                {
                    return true;
                }
                return false;
            } catch(Exception e)
            {
                Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss} | {1}.{2} | Error occured\n{3}", DateTime.Now, "App", "HandleSquirrelAwareAppEvents", e));
            }
            return false;
        }

        static public async Task<bool> UpdateFirewall()
        {
            try {
                // The elevated process is started and waited for on a worker thread, so the
                // caller's thread is not held while the user answers the elevation prompt.
                await Task.Run(() =>
                {
                    ProcessStartInfo proc = new ProcessStartInfo("cmd");
                    proc.UseShellExecute = true;
                    // runas needs UseShellExecute and asks for administrator rights, which netsh
                    // needs to change rules.
                    proc.Verb = "runas";
                    proc.CreateNoWindow = true;
                    // cmd /C runs both commands and exits, and '&' runs the add even when the
                    // delete finds nothing. The delete removes every rule bound to this
                    // executable; then one inbound UDP allow rule named after the assembly is
                    // added for it.
                    proc.Arguments = "/C (netsh advfirewall firewall delete rule name=all program=\"" + System.Reflection.Assembly.GetExecutingAssembly().Location + "\") "
                                     + "& (netsh advfirewall firewall add rule name=\"" + typeof(App).Assembly.GetName().Name + "\" program=\"" + System.Reflection.Assembly.GetExecutingAssembly().Location + "\" dir=in action=allow protocol=UDP)";
                    try
                    {
                        // A declined elevation prompt surfaces as Win32Exception; it is swallowed
                        // so the method still reaches the re-check below.
                        using (Process process = Process.Start(proc))
                        {
                            process.WaitForExit();
                        }
                    }
                    catch (Win32Exception)
                    {
                        // avoid unhandled exception being thrown
                    }
                });
                // The result reflects the firewall state after the attempt, so a declined prompt
                // yields the state as it was before.
                return CheckFirewall();
            } catch(Exception e)
            {
                Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss} | {1}.{2} | Error occured\n{3}", DateTime.Now, "App", "HandleSquirrelAwareAppEvents", e));
            }

            return false;
        }
    }
}
