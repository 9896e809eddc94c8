/*
 * A TabControl that builds its TabItem containers itself from TabItemsSource rather than through
 * ItemsSource generation. Assigning TabItemsSource clears ItemsSource, rebuilds every tab through
 * a synthetic Reset, and subscribes weakly to collection notifications. Each later notification
 * goes from ReceiveWeakEvent to SynchronizeTabItems, which mirrors the add, move, remove, replace
 * or reset into Items by position. Setup gives each tab the data item as DataContext, the
 * control's container style and header template, and a ContentPresenter driven by
 * TabContentTemplate or its selector. The _skipItemsSourceChanged flag lets the control null
 * ItemsSource itself without clearing TabItemsSource.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using LorsaRa.Common.Collections;

namespace LorsaRa.UI.WPF
{
    /// <summary>
    /// Custom TabControl
    /// http://stackoverflow.com/questions/7476392/make-tabcontrol-generation-lazy
    /// </summary>
    public class TabControlEx : TabControl, IWeakEventListener
    {
        /// <summary>
        /// The static OnTabItemsSourceChanged callback does the unsubscribe, teardown, rebuild and
        /// resubscribe whenever this value is replaced.
        /// </summary>
        public static readonly DependencyProperty TabItemsSourceProperty = DependencyProperty.Register(nameof(TabItemsSource), typeof(IEnumerable), typeof(TabControlEx), new PropertyMetadata(OnTabItemsSourceChanged));

        public IEnumerable TabItemsSource
        {
            get { return (IEnumerable)GetValue(TabItemsSourceProperty); }
            set { SetValue(TabItemsSourceProperty, value); }
        }


        public static readonly DependencyProperty TabContentTemplateProperty = DependencyProperty.Register(nameof(TabContentTemplate), typeof(DataTemplate), typeof(TabControlEx));

        public DataTemplate TabContentTemplate
        {
            get { return (DataTemplate)GetValue(TabContentTemplateProperty); }
            set { SetValue(TabContentTemplateProperty, value); }
        }


        public static readonly DependencyProperty TabContentTemplateSelectorProperty = DependencyProperty.Register(nameof(TabContentTemplateSelector), typeof(DataTemplateSelector), typeof(TabControlEx));

        public DataTemplateSelector TabContentTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(TabContentTemplateSelectorProperty); }
            set { SetValue(TabContentTemplateSelectorProperty, value); }
        }


        /// <summary>
        /// Only collection-change notifications from CollectionChangedEventManager are expected
        /// here; any other manager type throws rather than returning false.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(CollectionChangedEventManager))
            {
                // The sender is the source collection itself, so it becomes the items argument,
                // which only a Reset uses.
                OnTabItemsSourceChanged(sender, e as NotifyCollectionChangedEventArgs);
                return true;
            }
            throw new InvalidOperationException($"No weak event listener defined for weak event manager of {managerType} type");
        }

        /// <summary>
        /// The base runs first, then TabItemsSource is nulled, so the two sources never drive Items
        /// at the same time.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            // The flag is true only while OnTabItemsSourceChanged assigns null to ItemsSource;
            // without it, that assignment would clear the TabItemsSource being set.
            if (!_skipItemsSourceChanged)
            {
                TabItemsSource = null;
            }
        }

        /// <summary>
        /// Relies on Items positions matching source positions one to one; the event's starting
        /// indexes are used directly as Items indexes.
        /// </summary>
        protected virtual void SynchronizeTabItems(IEnumerable items, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Inserting at NewStartingIndex + i keeps source order: two items added at
                    // index 3 land at 3 and 4.
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        var item = e.NewItems[i];
                        var tabItem = CreateTabItem(item);
                        Setup(tabItem, item, true);
                        Items.Insert(e.NewStartingIndex + i, tabItem);
                    }
                    break;

                case NotifyCollectionChangedAction.Move:
                    // Only the two starting indexes are passed; the item count of the move is not
                    // consulted.
                    LorsaRa.Common.Collections.Helper.Move(Items, e.OldStartingIndex, e.NewStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // Removing from the back keeps lower indexes valid: three items removed from
                    // index 2 are taken out at 4, 3, then 2.
                    for (int i = e.OldItems.Count - 1; i >= 0; i--)
                    {
                        var index = e.OldStartingIndex + i;
                        var tabItem = Items[index] as TabItem;
                        Setup(tabItem, null, false);
                        Items.RemoveAt(index);

                        // If a removal leaves nothing selected while tabs remain, the first tab is
                        // selected.
                        if (SelectedIndex < 0 && Items.Count > 0)
                        {
                            SelectedIndex = 0;
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                    // Replace reuses the existing container found through its old data item and
                    // prepares it again for the new item, instead of creating a new TabItem.
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        var item =  e.OldItems[i];
                        var index = IndexOfTabItem(item);
                        var tabItem = Items[index] as TabItem;

                        Setup(tabItem, e.NewItems[i], true);
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Every element of Items is expected to be a TabItem here; the cast in foreach
                    // throws otherwise.
                    foreach (TabItem item in Items)
                    {
                        Setup(item, null, false);
                    }
                    Items.Clear();
                    // The rebuild uses the items argument in enumeration order, not the event's
                    // item lists.
                    foreach (var item in items)
                    {
                        var tabItem = CreateTabItem(item);
                        Setup(tabItem, item, true);

                        Items.Add(tabItem);
                    }
                    break;
            }
        }

        /// <summary>
        /// Searches from the end. A TabItem argument matches by identity; any other value matches a
        /// tab whose DataContext is that same reference. Returns -1 when nothing matches.
        /// </summary>
        protected int IndexOfTabItem(object item)
        {
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                var tabItem = Items[i] as TabItem;
                if (tabItem != null)
                {
                    if (item is TabItem)
                    {
                        if (item == tabItem)
                        {
                            return i;
                        }
                    }
                    else
                    {
                        if (item == tabItem.DataContext)
                        {
                            return i;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// A data item that is already a TabItem serves as its own container; anything else gets a
        /// fresh TabItem.
        /// </summary>
        protected virtual TabItem CreateTabItem(object item)
        {
            if (!(item is TabItem))
            {
                return new TabItem();
            }
            return item as TabItem;
        }

        /// <summary>
        /// With prepare true, the tab is bound to item; with false, item is ignored and the tab is
        /// torn down through DisposeTabItem.
        /// </summary>
        protected void Setup(TabItem tabItem, object item, bool prepare)
        {
            if (prepare)
            {
                tabItem.DataContext = item;

                // ItemContainerStyle wins over ItemContainerStyleSelector; with neither set, Style
                // is assigned null.
                var style = ItemContainerStyle;
                if (style == null)
                {
                    var styleSelector = ItemContainerStyleSelector;
                    if (styleSelector != null)
                    {
                        style = styleSelector.SelectStyle(item, tabItem);
                    }
                }
                tabItem.Style = style;

                var selectHeader = false;
                // ItemTemplate wins over ItemTemplateSelector. Header is bound only when one of
                // them is set.
                var headerTemplate = ItemTemplate;
                if (headerTemplate != null)
                {
                    tabItem.HeaderTemplate = headerTemplate;
                    selectHeader = true;
                }
                else
                {
                    var headerTemplateSelector = ItemTemplateSelector;
                    if (headerTemplateSelector != null)
                    {
                        tabItem.HeaderTemplateSelector = headerTemplateSelector;
                        selectHeader = true;
                    }
                }
                if (selectHeader)
                {
                    // An empty Binding makes Header the DataContext, which is the data item, so
                    // the header template renders it.
                    tabItem.SetBinding(HeaderedContentControl.HeaderProperty, new Binding());
                }

                // Content follows the tab's DataContext, while both template properties bind to
                // this control, so a later change to TabContentTemplate or its selector reaches
                // every existing tab.
                var cp = new ContentPresenter();
                cp.SetBinding(ContentControl.ContentProperty, new Binding());

                var binding = new Binding(nameof(TabContentTemplate));
                binding.Source = this;
                cp.SetBinding(ContentControl.ContentTemplateProperty, binding);

                binding = new Binding(nameof(TabContentTemplateSelector));
                binding.Source = this;
                cp.SetBinding(ContentControl.ContentTemplateSelectorProperty, binding);

                tabItem.Content = cp;
            }
            else
            {
                DisposeTabItem(tabItem);
            }
        }

        /// <summary>
        /// Clears the bindings, data, style and header on the tab and its ContentPresenter,
        /// releasing the tab's references to the data item and to this control's templates.
        /// </summary>
        protected virtual void DisposeTabItem(TabItem tabItem)
        {
            BindingOperations.ClearAllBindings(tabItem);
            tabItem.DataContext = null;
            tabItem.Style = null;
            var cp = tabItem.Content as ContentPresenter;
            if (cp != null)
            {
                BindingOperations.ClearAllBindings(cp);
                cp.ContentTemplate = null;
                cp.Content = null;
            }
            tabItem.Content = null;
            tabItem.Header = null;
            tabItem.HeaderTemplate = null;
        }

        private void OnTabItemsSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SynchronizeTabItems(sender as IEnumerable, e);
        }

        /// <summary>
        /// The order matters: unsubscribe from the old collection and tear down its tabs, null
        /// ItemsSource, rebuild from the new collection, then subscribe.
        /// </summary>
        private static void OnTabItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tabControlEx = d as TabControlEx;
            if (e.OldValue != null)
            {
                if (e.OldValue is INotifyCollectionChanged)
                {
                    CollectionChangedEventManager.RemoveListener(e.OldValue as INotifyCollectionChanged, tabControlEx);
                }
                // Tabs are torn down only when ItemsSource is null, meaning the tabs in Items were
                // created from TabItemsSource. They are removed back to front.
                if (tabControlEx.Items != null && tabControlEx.ItemsSource == null)
                {
                    for (int i = tabControlEx.Items.Count - 1; i >= 0; i--)
                    {
                        var tabItem = tabControlEx.Items[i] as TabItem;
                        tabControlEx.DisposeTabItem(tabItem);
                        tabControlEx.Items.RemoveAt(i);
                    }
                }
            }

            // When the new value is null, the old tabs are already gone and no subscription is
            // made.
            if (e.NewValue != null)
            {
                try
                {
                    // The finally block guarantees the flag is reset even if clearing ItemsSource
                    // throws.
                    tabControlEx._skipItemsSourceChanged = true;
                    tabControlEx.ItemsSource = null;
                }
                finally
                {
                    tabControlEx._skipItemsSourceChanged = false;
                }

                // A synthetic Reset builds all tabs; an enumerable that does not implement
                // INotifyCollectionChanged is shown once, as it was at assignment.
                tabControlEx.SynchronizeTabItems(e.NewValue as IEnumerable, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                if (e.NewValue is INotifyCollectionChanged)
                {
                    // The weak subscription means the collection does not hold a strong reference
                    // to this control through its event.
                    CollectionChangedEventManager.AddListener(e.NewValue as INotifyCollectionChanged, tabControlEx);
                }
            }
        }

        //
        // Fields
        //
        private bool _skipItemsSourceChanged;
    }
}
