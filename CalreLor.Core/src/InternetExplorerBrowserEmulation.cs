/*
 * Reads and writes the current user's FEATURE_BROWSER_EMULATION value, named after this
 * executable's file name. Reading gives Default when the key or value is missing or is not an
 * integer. Setting reads the installed Internet Explorer major version from the machine key and
 * writes the matching mode as a DWORD.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace CalreLor.Core
{
    /// <summary>
    /// The emulation mode of the web browser control for this program (FEATURE_BROWSER_EMULATION of the current user).
    /// </summary>
    public static class InternetExplorerBrowserEmulation
    {
        private const string FeatureKey = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";

        /// <summary>
        /// The value name is the executable's file name only, without its folder.
        /// </summary>
        private static string ProgramName => Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);

        public static BrowserEmulationVersion GetBrowserEmulationVersion()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(FeatureKey))
            {
                // A DWORD value reads back as int. Any other kind, or none, gives Default.
                return key?.GetValue(ProgramName) is int value ? (BrowserEmulationVersion)value : BrowserEmulationVersion.Default;
            }
        }

        public static bool IsBrowserEmulationSet()
        {
            return GetBrowserEmulationVersion() != BrowserEmulationVersion.Default;
        }

        /// <summary>
        /// The mode of the installed Internet Explorer (from 7 to 11).
        /// </summary>
        public static void SetBrowserEmulationVersion()
        {
            // 7 is kept when the key is missing or the version cannot be parsed.
            int major = 7;
            using (var key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer"))
            {
                // svcVersion is preferred over Version. A version of "11.0.9600" gives 11.
                var version = (key?.GetValue("svcVersion") ?? key?.GetValue("Version")) as string;
                if (version != null && int.TryParse(version.Split('.')[0], out var value))
                    major = value;
            }

            // 11 or higher maps to Version11. 6 or lower maps to Version7.
            var emulation = major >= 11 ? BrowserEmulationVersion.Version11 : major == 10 ? BrowserEmulationVersion.Version10 : major == 9 ? BrowserEmulationVersion.Version9 : major == 8 ? BrowserEmulationVersion.Version8 : BrowserEmulationVersion.Version7;
            // CreateSubKey opens the key, or creates it if it is missing, before writing.
            using (var key = Registry.CurrentUser.CreateSubKey(FeatureKey))
            {
                key.SetValue(ProgramName, (int)emulation, RegistryValueKind.DWord);
            }
        }
    }
}
