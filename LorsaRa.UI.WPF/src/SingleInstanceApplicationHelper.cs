using System;
using System.Reflection;
using System.Windows;

using Microsoft.VisualBasic.ApplicationServices;

namespace LorsaRa.UI.WPF
{
    // helper class for single instance WPF applications - use BringApplicationToForeground() if you need to bring
    // application to foreground (works only across the same application) - activates MainWindow
    public abstract class SingleInstanceApplicationHelper : WindowsFormsApplicationBase
    {
        #region Public properties

        /// <summary>
        /// The concrete Application type, used to find its non-public OnStartup method by
        /// reflection.
        /// </summary>
        protected abstract Type ApplicationType { get; }

        #endregion Public properties

        #region Constructors

        protected SingleInstanceApplicationHelper()
        {
            // Later launches are routed to OnStartupNextInstance in the first process instead of
            // starting a new one.
            IsSingleInstance = true;
        }

        #endregion Constructors

        #region Public methods

        public virtual void BringApplicationToForeground()
        {
            Window appWindow = Application.Current.MainWindow;
            if (appWindow == null)
                return;

            if (appWindow.WindowState == WindowState.Minimized)
                appWindow.WindowState = WindowState.Normal;
            appWindow.Activate();
        }

        #endregion Public methods

        #region Protected methods

        // implement this method to create application object and call Run (note ShutdownMode != ShutdownMode.OnExplicitShutdown may prevent the application to finish afterwards).
        protected abstract void RunApplication();

        // override this method to handle OnStartupNextInstance event for the Application instance
        protected virtual void OnApplicationStartupNextInstance(StartupNextInstanceEventArgs args)
        {
            // OnStartup(StartupEventArgs) is looked up by reflection because it is protected; if
            // it is not found, nothing happens.
            MethodInfo onStartupMethod = ApplicationType.GetMethod("OnStartup", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.Windows.StartupEventArgs) }, null);
            if (onStartupMethod != null)
                onStartupMethod.Invoke(Application.Current, new object[] { args.ToStartupEventArgs() });
        }

        // implementation of the WindowsFormsApplicationBase
        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs e)
        {
            RunApplication();
            // Returning false stops the base class from running its own WinForms startup, so
            // RunApplication alone drives the WPF app.
            return false;
        }

        protected override void OnStartupNextInstance(Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventArgs e)
        {
            // The forwarded command line is copied into a plain array; BringToForeground starts as
            // true, and an override can clear it.
            string[] args = new string[e.CommandLine.Count];
            e.CommandLine.CopyTo(args, 0);

            StartupNextInstanceEventArgs newArgs = new StartupNextInstanceEventArgs(args, true);
            OnApplicationStartupNextInstance(newArgs);
            if (newArgs.BringToForeground)
                BringApplicationToForeground();
        }

        #endregion Protected methods
    }
}
