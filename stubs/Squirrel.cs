/*
 * Stand-in for the squirrel.windows installer library, with only the members App calls.
 * HandleEvents reads the command-line arguments the installer passes and runs the matching
 * callback; the shortcut calls create and delete one small file per chosen location.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Squirrel
{
    [Flags]
    public enum ShortcutLocation
    {
        StartMenu = 1,
        Desktop = 2,
        Startup = 4
    }

    public class UpdateManager : IDisposable
    {
        public UpdateManager(string urlOrPath, string applicationName, string rootDirectory, object downloader)
        {
        }

        public void CreateShortcutsForExecutable(string exeName, ShortcutLocation locations, bool updateOnly)
        {
            foreach (string shortcut in ShortcutFiles(exeName, locations))
            {
                // The real UpdateManager creates Windows shell shortcuts; this stub writes a plain
                // text file holding the executable's path under the .lnk name.
                File.WriteAllText(shortcut, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName));
            }
        }

        public void RemoveShortcutsForExecutable(string exeName, ShortcutLocation locations)
        {
            foreach (string shortcut in ShortcutFiles(exeName, locations))
            {
                File.Delete(shortcut);
            }
        }

        private static IEnumerable<string> ShortcutFiles(string exeName, ShortcutLocation locations)
        {
            string name = Path.GetFileNameWithoutExtension(exeName) + ".lnk";
            if (locations.HasFlag(ShortcutLocation.Desktop))
                yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), name);
            if (locations.HasFlag(ShortcutLocation.StartMenu))
                yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), name);
            if (locations.HasFlag(ShortcutLocation.Startup))
                yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), name);
        }

        public void Dispose()
        {
        }
    }

    public static class SquirrelAwareApp
    {
        public static void HandleEvents(
            Action<Version> onInitialInstall,
            Action<Version> onAppUpdate,
            Action<Version> onAppObsoleted,
            Action<Version> onAppUninstall,
            Action onFirstRun)
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length > 1 && args[1] == "--squirrel-firstrun")
            {
                onFirstRun();
                return;
            }
            if (args.Length < 3 || !args[1].StartsWith("--squirrel-"))
            {
                return;
            }
            Version version = Version.Parse(args[2]);
            switch (args[1])
            {
                case "--squirrel-install":
                    // The real HandleEvents ends the process after running an install, update,
                    // obsolete or uninstall callback; this stub returns to the caller.
                    onInitialInstall(version);
                    break;
                case "--squirrel-updated":
                    onAppUpdate(version);
                    break;
                case "--squirrel-obsolete":
                    onAppObsoleted(version);
                    break;
                case "--squirrel-uninstall":
                    onAppUninstall(version);
                    break;
            }
        }
    }
}
