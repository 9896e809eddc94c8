/*
 * Lets XAML bind a list to a selecting control's SelectedItems through one attached property.
 * Setting it builds a NotifyCollectionChangedSynchronizer between the bound list and the control's
 * selection. That synchronizer is stored in a second, private attached property on the same
 * element, so the next change disposes the old one before a new one is made.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


using LorsaRa.Common.Collections;
using LorsaRa.Common.WPF.Collections;

using CollectionView = System.Windows.Data.CollectionView;


namespace LorsaRa.UI.WPF
{
    public static class SelectedItemsSynchronizer
    {
        public static readonly DependencyProperty SelectedItemsSynchronizedProperty = DependencyProperty.RegisterAttached("SelectedItemsSynchronized", typeof(IList), typeof(SelectedItemsSynchronizer), new UIPropertyMetadata(null, OnSelectedItemsSynchronizedChanged));
        /// <summary>
        /// Private holder for each element's live synchronizer; nothing outside this class can read
        /// or replace it.
        /// </summary>
        private static readonly DependencyProperty SelectedItemsSynchronizerProperty = DependencyProperty.RegisterAttached("SelectedItemsSynchronizer", typeof(NotifyCollectionChangedSynchronizer), typeof(SelectedItemsSynchronizer));


        public static IList GetSelectedItemsSynchronized(DependencyObject obj)
        {
            return (IList)obj.GetValue(SelectedItemsSynchronizedProperty);
        }

        public static void SetSelectedItemsSynchronized(DependencyObject obj, IList value)
        {
            obj.SetValue(SelectedItemsSynchronizedProperty, value);
        }


        private static NotifyCollectionChangedSynchronizer GetSelectedItemsSynchronizer(DependencyObject obj)
        {
            return (NotifyCollectionChangedSynchronizer)obj.GetValue(SelectedItemsSynchronizerProperty);
        }

        private static void SetSelectedItemsSynchronizer(DependencyObject obj, NotifyCollectionChangedSynchronizer value)
        {
            obj.SetValue(SelectedItemsSynchronizerProperty, value);
        }

        /// <summary>
        /// Disposing first keeps at most one synchronizer attached to an element. Setting the
        /// property to null stops there and does not restore the control's earlier selection mode.
        /// </summary>
        private static void OnSelectedItemsSynchronizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NotifyCollectionChangedSynchronizer synchronizer = GetSelectedItemsSynchronizer(d);
            if (synchronizer != null)
            {
                synchronizer.Dispose();
                SetSelectedItemsSynchronizer(d, null);
            }

            IList sourceCollection = e.NewValue as IList;
            if (sourceCollection == null)
                return;

            IList destinationCollection = null;
            // MultiSelector is tested first. A ListBox or TreeViewEx in Single mode is switched to
            // Multiple so its SelectedItems can hold several items, and any other mode is kept.
            // Every other element type throws.
            if (d is MultiSelector)
                destinationCollection = (d as MultiSelector).SelectedItems;
            else if (d is ListBox)
            {
                if ((d as ListBox).SelectionMode == SelectionMode.Single)
                    (d as ListBox).SelectionMode = SelectionMode.Multiple;
                destinationCollection = (d as ListBox).SelectedItems;
            }
            else if (d is TreeViewEx)
            {
                if ((d as TreeViewEx).SelectionMode == TreeViewEx.SelectionModes.Single)
                    (d as TreeViewEx).SelectionMode = TreeViewEx.SelectionModes.Multiple;
                destinationCollection = (d as TreeViewEx).SelectedItems;
            }

            if (destinationCollection == null)
                throw new System.ArgumentException("SelectedItemsSynchronizer.SelectedItemsSynchronized property can be set only to MultiSelector/ListBox.");

            // The predicate returns false only for CollectionView.NewItemPlaceholder, the item
            // that editable views add for a new row.
            SetSelectedItemsSynchronizer(d, new NotifyCollectionChangedSynchronizer(sourceCollection, destinationCollection, i => i != CollectionView.NewItemPlaceholder));
        }
    }
}
