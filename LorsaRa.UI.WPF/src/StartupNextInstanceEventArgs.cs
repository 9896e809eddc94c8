/*
 * Carries the command line of a later launch, plus a flag that decides whether the running
 * application comes to the front. Handlers can set the flag, and SingleInstanceApplicationHelper
 * reads it after its handler returns. ToStartupEventArgs converts this to WPF's StartupEventArgs
 * for code that accepts only that type.
 */
using System;
using System.Reflection;
using System.Windows;

namespace LorsaRa.UI.WPF
{
    public class StartupNextInstanceEventArgs : EventArgs
    {
        #region Private fields

        private string[] _args;
        private bool _bringToForeground;

        #endregion Private fields

        #region Constructors

        public StartupNextInstanceEventArgs(string[] args, bool bringToForeground)
        {
            // The array itself is stored, so Args returns the caller's array and a change made on
            // either side shows on the other.
            _args = args;
            _bringToForeground = bringToForeground;
        }

        #endregion Constructors

        #region StartupNextInstanceEventArgs Members

        /// <summary>
        /// This conversion function should be used only for legacy applications, which doesn't know anything about this class. 
        /// Wherever you can avoid, don't call this.
        /// </summary>
        public StartupEventArgs ToStartupEventArgs()
        {
            // StartupEventArgs has no public constructor, so one is created through reflection and
            // its private _args and _performDefaultAction fields are set. A field that is not
            // found is skipped and keeps its default.
            StartupEventArgs args = Activator.CreateInstance(typeof(StartupEventArgs), BindingFlags.Instance | BindingFlags.NonPublic, null, null, null) as StartupEventArgs;

            // set args using reflection
            FieldInfo fieldArgs = typeof(StartupEventArgs).GetField("_args", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fieldArgs != null)
                fieldArgs.SetValue(args, Args);

            // set performDefaultAction using reflection
            FieldInfo fieldPerformDefaultAction = typeof(StartupEventArgs).GetField("_performDefaultAction", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fieldPerformDefaultAction != null)
                fieldPerformDefaultAction.SetValue(args, false);
            
            return args;
        }

        public string[] Args
        {
            get { return _args; }
        }

        public bool BringToForeground
        {
            get { return _bringToForeground; }
            set { _bringToForeground = value; }
        }

        #endregion StartupNextInstanceEventArgs Members
    }
}
