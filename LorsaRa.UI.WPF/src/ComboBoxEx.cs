/*
 * When the combo box loads, Items scans backwards and makes the last ISelected item whose
 * IsSelected is true the current item; without such an item the position is left as it is.
 */
namespace LorsaRa.UI.WPF
{
    using LorsaRa.Common;
    using System.Windows;
    using System.Windows.Controls;

    public class ComboBoxEx : ComboBox
    {

        public ComboBoxEx()
        {
            Loaded += OnLoaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                ISelected selected = Items[i] as ISelected;
                if (selected != null && selected.IsSelected)
                {
                    Items.MoveCurrentToPosition(i);
                    return;
                }
            }
        }
    }
}
