/*
 * Attaches a relative path segment (ControlPath) and an optional fixed absolute path
 * (AbsoluteControlPath) to any DependencyObject and builds a control's full path from them.
 * GetAbsoluteControlPath returns a set absolute path directly. Otherwise it walks the control's
 * parents through LorsaRa.UI.WPF.Helper.Parents and joins their segments with a backslash. Every
 * resolution shares one static StringBuilder, which is cleared before and after each use.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace LorsaRa.UI.WPF.UserSettings
{
    public static class Helper
    {
        #region Public Static Fields

        public static readonly DependencyProperty ControlPathProperty = DependencyProperty.RegisterAttached("ControlPath", typeof(string), typeof(Helper));
        public static readonly DependencyProperty AbsoluteControlPathProperty = DependencyProperty.RegisterAttached("AbsoluteControlPath", typeof(string), typeof(Helper));
        public static readonly char PathSeparator = '\\';

        #endregion

        #region Private Static Fields

        private static StringBuilder _stringBuilder;

        #endregion

        #region Public Static Methods

        public static string ControlPath(this DependencyObject control)
        {
            return control.GetValue(ControlPathProperty) as string;
        }

        public static void SetControlPath(this DependencyObject control, string path)
        {
            control.SetValue(ControlPathProperty, path);
        }

        public static void SetAbsoluteControlPath(this DependencyObject control, string absoluteControlPath)
        {
            control.SetValue(AbsoluteControlPathProperty, absoluteControlPath);
        }

        public static string GetAbsoluteControlPath(this DependencyObject control)
        {
            // A resolved path is returned but not written back to the attached property, so each
            // call on a control without a set absolute path walks the parents again.
            string absolutePath = control.GetValue(AbsoluteControlPathProperty) as string;
            if(string.IsNullOrEmpty(absolutePath))
            {
                absolutePath = ResolveAbsoluteControlPath(control);
            }
            return absolutePath;
        }

        #endregion

        #region Private Static Methods

        private static string ResolveAbsoluteControlPath(this DependencyObject control)
        {
            if(_stringBuilder == null)
            {
                _stringBuilder = new StringBuilder();
            }
            else
            {
                _stringBuilder.Clear();
            }

            IEnumerable<DependencyObject> parents = LorsaRa.UI.WPF.Helper.Parents(control);
            bool reachedAbsolutePath = false;

            // Each segment is prepended, so a parent visited later ends up to the left of earlier
            // ones. Parents with neither property are skipped, and the first parent with an
            // absolute path is added and ends the walk. Example: parents Page (ControlPath
            // "Page"), an unnamed panel, then Root (AbsoluteControlPath "Root"), with own path
            // "Grid1", give "Root\Page\Grid1".
            foreach(DependencyObject parent in parents)
            {
                string segment = parent.GetValue(AbsoluteControlPathProperty) as string;
                if(!string.IsNullOrEmpty(segment))
                {
                    reachedAbsolutePath = true;
                }
                else
                {
                    segment = ControlPath(parent);
                    if(string.IsNullOrEmpty(segment))
                    {
                        continue;
                    }
                }

                if(_stringBuilder.Length > 0)
                {
                    _stringBuilder.Insert(0, PathSeparator);
                }
                _stringBuilder.Insert(0, segment);

                if(reachedAbsolutePath)
                {
                    break;
                }
            }

            // A control with no ControlPath gets only its ancestors' path, which is empty when
            // none of them has a segment.
            string ownPath = ControlPath(control);
            if(ownPath != null)
            {
                if(_stringBuilder.Length > 0)
                {
                    _stringBuilder.Append(PathSeparator);
                }
                _stringBuilder.Append(ownPath);
            }

            string result = _stringBuilder.ToString();
            _stringBuilder.Clear();
            return result;
        }

        #endregion
    }
}
