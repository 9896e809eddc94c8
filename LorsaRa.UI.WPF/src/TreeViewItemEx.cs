/*
 * Tree items that drop their multi-selected flag whenever their data context is replaced, and
 * create child containers of the same type so nested items behave alike.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorsaRa.UI.WPF
{
    public class TreeViewItemEx : TreeViewItem
    {
        static TreeViewItemEx()
        {
            FrameworkElement.DataContextProperty.OverrideMetadata(
               typeof(TreeViewItemEx), new FrameworkPropertyMetadata(OnDataContextChanged));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewItemEx();
        }

        private static void OnDataContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Skipped on first assignment, when the old context is null; only a replaced context
            // clears the flag.
            if (e.OldValue != null)
                TreeViewEx.SetIsMultiSelected(d, false);
        }
    }
}
