using System.Windows;

namespace LorsaRa.AppRestarter
{
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set in OnStartup before the base call; MainWindow reads it while it initializes.
        /// </summary>
        public string[] StartupArgs { get; private set; }  // what should be undertood with App, used in MainWindow.xaml.cs

        protected override void OnStartup(StartupEventArgs e)
        {
            this.StartupArgs = e.Args;
            base.OnStartup(e);
        }
    }
}
