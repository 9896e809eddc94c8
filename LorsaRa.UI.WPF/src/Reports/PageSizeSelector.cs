/*
 * A control for choosing a page size from AvailableSizes, a list of named sizes, while exposing
 * the choice as a plain PageSize in SelectedSize. Its template must contain a ComboBox whose
 * selected item is bound two-way to SelectedSize through SizeConverter. When AvailableSizes is
 * replaced, or an observable list behind it changes, the binding target is refreshed so the
 * ComboBox matches SelectedSize against the current list again. List changes arrive through
 * CollectionChangedEventManager.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using LorsaRa.Common;
using LorsaRa.Common.Reports;

namespace LorsaRa.UI.WPF.Reports
{
    public class PageSizeSelector : Control, IWeakEventListener
    {
        public static readonly DependencyProperty SelectedSizeProperty;
        public static readonly DependencyProperty AvailableSizesProperty;

        /// <summary>
        /// Holds the selector only through a WeakReference. Once the selector is gone, Convert
        /// returns its input unchanged.
        /// </summary>
        private class SizeConverter : IValueConverter
        {
            private WeakReference _selector;

            public SizeConverter(PageSizeSelector selector)
            {
                ValidationHelper.ValidateNonNullArgument(selector, "selector");
                _selector = new WeakReference(selector);

            }

            private PageSizeSelector Selector
            {
                get { return _selector.Target as PageSizeSelector; }
            }

            #region Implementation of IValueConverter

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                PageSizeSelector selector = Selector;
                if (value is PageSize && selector != null && selector.AvailableSizes != null)
                {
                    // Each named size is compared against the PageSize. With no equal entry the
                    // result is null and the ComboBox shows no selection.
                    return selector.AvailableSizes.FirstOrDefault(ps => ps.Equals((PageSize) value));
                }
                return value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Anything other than a PageSizeWithName, null included, is returned as given.
                PageSizeWithName selected = value as PageSizeWithName;
                if (selected == null)
                {
                    return value;
                }
                
                return selected.Size;
                
            }

            #endregion
        }

        static PageSizeSelector()
        {
            SelectedSizeProperty = DependencyProperty.Register($"{nameof(SelectedSize)}", typeof(PageSize),
                typeof(PageSizeSelector));
            AvailableSizesProperty =
                DependencyProperty.Register("AvailableSizes", typeof(IEnumerable<PageSizeWithName>),
                    typeof(PageSizeSelector), new PropertyMetadata(OnAvailableSizesChanged));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(PageSizeSelector),
                new FrameworkPropertyMetadata(typeof(PageSizeSelector)));
        }

        public PageSize SelectedSize
        {
            get { return (PageSize) GetValue(SelectedSizeProperty); }
            set { SetValue(SelectedSizeProperty, value); }
        }

        public IEnumerable<PageSizeWithName> AvailableSizes
        {
            get { return (IEnumerable<PageSizeWithName>) GetValue(AvailableSizesProperty); }
            set { SetValue(AvailableSizesProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ComboBox comboBox = Helper.FindChild<ComboBox>(this, false, false);
            comboBox.SetBinding(Selector.SelectedItemProperty,
                new Binding($"{nameof(SelectedSize)}")
                {
                    Source = this,
                    Mode = BindingMode.TwoWay,
                    Converter = new SizeConverter(this)
                });

        }

        /// <summary>
        /// Besides refreshing the binding, this moves the collection listener from the old list to
        /// the new one, so changes to the old list no longer trigger updates.
        /// </summary>
        private static void OnAvailableSizesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PageSizeSelector selector = d as PageSizeSelector;
            selector.UpdateBinding();

            if (e.OldValue is INotifyCollectionChanged)
            {
                CollectionChangedEventManager.RemoveListener(e.OldValue as INotifyCollectionChanged, selector);
            }
            if (e.NewValue is INotifyCollectionChanged)
            {
                CollectionChangedEventManager.AddListener(e.NewValue as INotifyCollectionChanged, selector);
            }
        }

        private void UpdateBinding()
        {
            ComboBox comboBox = Helper.FindChild<ComboBox>(this, false, false);
            
            // UpdateTarget runs Convert again with the current SelectedSize, so a size that now
            // appears in the list is selected and one that left it is cleared. When no ComboBox is
            // found, nothing happens.
            comboBox?.GetBindingExpression(Selector.SelectedItemProperty).UpdateTarget();
        }

        #region Implementation of IWeakEventListener

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Every weak event received refreshes the binding, whatever its manager, and returning
            // true reports the event as handled.
            UpdateBinding();
            return true;
        }

        #endregion
    }
}
