/*
 * Waits for a process named by the first startup argument to end, then starts the program at the
 * path in the second argument, passing on the remaining arguments. All of this runs once, in
 * OnInitialized, which reads the arguments that App stored during startup. Each of its outcomes
 * ends with Application.Current.Shutdown(), whether that is an argument error, a successful launch
 * or a launch failure. QuoteArgument builds each forwarded argument's quoted form.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Diagnostics;

namespace LorsaRa.AppRestarter
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            var args = (Application.Current as App).StartupArgs;

            if (args == null)
            {
                MessageBox.Show("App restarter must be run with arguments.");
                Application.Current.Shutdown();
                return;
            }

            if (args.Length < 2)
            {
                MessageBox.Show("App restarter must be run with at least 2 arguments.");
                Application.Current.Shutdown();
                return;
            }

            string appName = args[0];
            int totalSleepingTime = 0;
            int sleepingInterval = 250; //ms
            int totalSleepingTimeTimeout = 10000; //ms

            // Polls every 250 ms. The total first exceeds 10000 after 41 sleeps (10250 ms), and at
            // that point every remaining instance is killed.
            while (Process.GetProcessesByName(appName).Length != 0)
            {
                Thread.Sleep(sleepingInterval);
                totalSleepingTime += sleepingInterval;
                if (totalSleepingTime > totalSleepingTimeTimeout)
                {
                    foreach (var process in Process.GetProcessesByName(appName))
                    {
                        process.Kill();
                        // Shown once for each killed instance.
                        MessageBox.Show(LorsaRa.AppRestarter.Properties.Resources.HadToKillProcess);
                    }
                    break;
                }
            }

            Thread.Sleep(sleepingInterval);

            try
            {
                // Percent-decoded, so "C%3A%5CApp.exe" becomes "C:\App.exe".
                string appPath = Uri.UnescapeDataString(args[1]);
                var psInfo = new ProcessStartInfo();
                psInfo.FileName = appPath;
                // With exactly two arguments this is empty and Arguments stays "".
                var usrArgs = args.Skip(2);
                string psInfoArguments = string.Empty;
                foreach (var arg in usrArgs)
                {
                    // For args "x", "y", "a", "b" this yields " "a" "b"", each argument passed on
                    // quoted.
                    psInfoArguments += " " + QuoteArgument(arg);
                }
                psInfo.Arguments = psInfoArguments;
                Process.Start(psInfo);
            }
            catch(Exception ex)
            {
                // A failed start is only reported; shutdown still follows.
                MessageBox.Show(ex.Message);
            }

            Application.Current.Shutdown();
        }

        /// <summary>
        /// Wraps in double quotes, so a\"b becomes "a\\\"b" and dir\ becomes "dir\\". Backslashes
        /// before a quote are doubled plus one, and trailing ones are doubled because the closing
        /// quote follows them.
        /// </summary>
        private static string QuoteArgument(string arg)
        {
            var sb = new System.Text.StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\') { backslashes++; continue; }
                if (c == '"') sb.Append('\\', backslashes * 2 + 1);
                else sb.Append('\\', backslashes);
                sb.Append(c);
                backslashes = 0;
            }
            sb.Append('\\', backslashes * 2);
            return sb.Append('"').ToString();
        }
    }
}
