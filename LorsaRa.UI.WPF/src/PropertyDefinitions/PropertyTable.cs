/*
 * A WPF DataGrid that builds its columns from a collection of IProperty objects, usually produced
 * by a PropertyProvider from the ItemsSource, and maps each column back to its property through
 * the column header. Changes to Properties, Columns, the provider and the ItemsFilters condition
 * all reach ReceiveWeakEvent through weak-event managers, which then rebuilds columns, reapplies
 * the item filter or reorders columns. Column visibility and order are kept in step with
 * InvisiblePropertyNames and PropertiesNamesOrder in both directions, and skip flags stop each
 * update from echoing back. When AutoLoadAndStoreUserSettings is set, user settings are loaded on
 * Loaded and stored on Unloaded, keyed by the control's absolute path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Timers;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Microsoft.VisualBasic;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.UserSettings;
using LorsaRa.Common.WPF;
using LorsaRa.Common.WPF.Converters;
using LorsaRa.UI.WPF.UserSettings;
using LorsaRa.UI.WPF.WeakEvent;
using LorsaRa.Common.MVVM;
using LorsaRa.Common;
using UserSettingsHelper = LorsaRa.Common.UserSettings.Helper;

namespace LorsaRa.UI.WPF.PropertyDefinitions
{
    public partial class PropertyTable : DataGrid, IWeakEventListener, IHaveUserSettings
    {
        /// <summary>
        /// Builds one filter condition per visible property from its metadata, for ItemsType and
        /// this control's path, and adds only the non-null ones. When VisibleProperties is null (no
        /// Properties), nothing is added.
        /// </summary>
        protected void FillItemsConditionFromProperties(IList<ICondition<object>> conditions)
        {
            var properties = VisibleProperties;
            if (properties != null)
            {
                var context = this.GetAbsoluteControlPath();
                conditions.Add(properties.Select(p => LorsaRa.Common.Metadata<object>.Condition.GetValueForType(p.Metadata, ItemsType, context)).NonNull());
            }
        }

        /// <summary>
        /// Filter for the grid's items that combines two lists with And: conditions derived from
        /// the properties and any extra conditions callers add. An item passes only if every child
        /// condition passes.
        /// </summary>
        public class ItemsFilterCondition : ConditionGroupBase<object>
        {
            /// <summary>
            /// Both lists are created here, so a freshly built condition always has two lists to
            /// enumerate in ChildrenInternal.
            /// </summary>
            public ItemsFilterCondition()
            {
                this.AdditionalFilters = new NotifyChangeList<ICondition<object>>();
                this.FiltersFromProperties = new NotifyChangeList<ICondition<object>>();
            }

            public NotifyChangeList<ICondition<object>> AdditionalFilters
            {
                get { return _additionalFilters; }
                private set
                {
                    // The setter is private, so the list instance is replaced only here and in
                    // DoClone; callers change its contents instead.
                    SetValue("AdditionalFilters", value != _additionalFilters, value, ref _additionalFilters);
                }
            }

            public NotifyChangeList<ICondition<object>> FiltersFromProperties
            {
                get { return _filtersFromProperties; }
                private set { SetValue("FiltersFromProperties", _filtersFromProperties != value, value, ref _filtersFromProperties); }
            }

            /// <summary>
            /// The base clone supplies the new instance. Each list is then cloned through
            /// CloneOrDefault, so the clone gets its own list objects rather than this instance's.
            /// </summary>
            protected override object DoClone(object context)
            {
                var result = base.DoClone(context) as ItemsFilterCondition;

                result.AdditionalFilters = _additionalFilters.CloneOrDefault();
                result.FiltersFromProperties = _filtersFromProperties.CloneOrDefault();
                return result;
            }

            protected override LogicalMultaryOperators GetOperation()
            {
                return LogicalMultaryOperators.And;
            }

            /// <summary>
            /// Property-derived filters come first, then the additional ones. With And the order
            /// doesn't change the result, only the evaluation order.
            /// </summary>
            protected override IEnumerable<ICondition<object>> ChildrenInternal
            {
                get
                {
                    return _filtersFromProperties.Concat(_additionalFilters);
                }
            }

            private NotifyChangeList<ICondition<object>> _additionalFilters;
            private NotifyChangeList<ICondition<object>> _filtersFromProperties;
        }

        /// <summary>
        /// Opens the property selector; bound in the constructor to OnHideColumns and
        /// OnCanHideColumns, with its text read from the "HideColumns" resource.
        /// </summary>
        public static readonly RoutedUICommandEx HideColumnsCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("HideColumns"), null, "HideColumns", typeof(PropertyTable));

        public static readonly RoutedUICommandEx ClearFiltersCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("ClearFilters"), null, "ClearFilters", typeof(PropertyTable));

        /// <summary>
        /// The coerce callback replaces any value that isn't a ConvertPropertiesToColumnsMethod,
        /// null included, with Helper.ToDataGridColumns. So setting the property to null restores
        /// the default converter, and SetColumnsFromProperties can always call it.
        /// </summary>
        public static readonly DependencyProperty ConvertPropertiesToColumnsFuncProperty =
            DependencyProperty.Register(
                "ConvertPropertiesToColumnsFunc",
                typeof(ConvertPropertiesToColumnsMethod),
                typeof(PropertyTable),
                new PropertyMetadata(
                        new ConvertPropertiesToColumnsMethod(Helper.ToDataGridColumns),
                        null,
                        (d, baseValue) => (baseValue is ConvertPropertiesToColumnsMethod) ? baseValue as ConvertPropertiesToColumnsMethod : new ConvertPropertiesToColumnsMethod(Helper.ToDataGridColumns)));

        public static readonly DependencyProperty CustomComparerProperty =
            DependencyProperty.Register(
                "CustomComparer",
                typeof(IComparer),
                typeof(PropertyTable),
                new PropertyMetadata(OnCustomComparerChanged));

        /// <summary>
        /// The changed callback copies the value into _ignoresReturnCache, which OnKeyDown reads
        /// instead of calling GetValue on every key press.
        /// </summary>
        public static readonly DependencyProperty IgnoresReturnProperty =
            DependencyProperty.Register(
                "IgnoresReturn",
                typeof(bool),
                typeof(PropertyTable),
                new PropertyMetadata(false, (s, e) => (s as PropertyTable)._ignoresReturnCache = (bool)e.NewValue));

        /// <summary>
        /// Binds two-way by default, so names written by UpdateVisibleColumns or OnHideColumns flow
        /// back to a bound source.
        /// </summary>
        public static readonly DependencyProperty InvisiblePropertyNamesProperty =
            DependencyProperty.Register(
                "InvisiblePropertyNames",
                typeof(IEnumerable<string>),
                typeof(PropertyTable),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnInvisiblePropertyNamesChanged));

        /// <summary>
        /// Read-only to the outside. The value is assigned once, in the constructor, through this
        /// key.
        /// </summary>
        private static readonly DependencyPropertyKey ItemsFiltersPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "ItemsFilters",
                typeof(ItemsFilterCondition),
                typeof(PropertyTable),
                new PropertyMetadata());

        public static readonly DependencyProperty PropertyProviderProperty =
            DependencyProperty.Register(
                "PropertyProvider",
                typeof(IPropertyProvider),
                typeof(PropertyTable),
                new PropertyMetadata(OnPropertyProviderChanged));

        /// <summary>
        /// Replacing the collection runs OnPropertiesChanged, which rebuilds the columns and moves
        /// the collection-changed listener to the new instance.
        /// </summary>
        public static readonly DependencyProperty PropertiesProperty =
             DependencyProperty.Register(
                 "Properties",
                 typeof(ObservableCollection<IProperty>),
                 typeof(PropertyTable),
                 new UIPropertyMetadata(OnPropertiesChanged));

        public static readonly DependencyProperty UseItemsFilteringProperty =
            DependencyProperty.Register(
                "UseItemsFiltering",
                typeof(bool),
                typeof(PropertyTable),
                new PropertyMetadata(false, OnUseItemsFilteringChanged));

        public static readonly DependencyProperty PropertyDescriptionsComparerProperty =
            DependencyProperty.Register(
                "PropertyDescriptionsComparer",
                typeof(IComparer<IProperty>),
                typeof(PropertyTable),
                new PropertyMetadata(OnColumnComparisonChanged));

        /// <summary>
        /// Column order as property names. Changing it reorders the columns unless
        /// UpdatePropertiesNamesOrderFromColumns is the one writing it.
        /// </summary>
        public static readonly DependencyProperty PropertiesNamesOrderProperty =
            DependencyProperty.Register(
                "PropertiesNamesOrder",
                typeof(string[]),
                typeof(PropertyTable),
                new PropertyMetadata((s, e) =>
                {
                    (s as PropertyTable).OnPropertiesNamesOrderChanged(e);
                }));

        public static readonly DependencyProperty SuppressUserSettingsProperty =
            DependencyProperty.Register(
                "SuppressUserSettings",
                typeof(bool),
                typeof(PropertyTable),
                new PropertyMetadata(false));

        /// <summary>
        /// When false, ItemsFilters changes are not pushed to the view, either by ReceiveWeakEvent
        /// or by SetFilter.
        /// </summary>
        public static readonly DependencyProperty SetConditionFilterToViewProperty =
            DependencyProperty.Register(
                "SetConditionFilterToView",
                typeof(bool),
                typeof(PropertyTable),
                new PropertyMetadata(true));

        public static readonly DependencyProperty AutoLoadAndStoreUserSettingsProperty =
            DependencyProperty.Register(
                "AutoLoadAndStoreUserSettings",
                typeof(bool),
                typeof(PropertyTable),
                new PropertyMetadata(true));

        /// <summary>
        /// Delay in milliseconds before an ItemsFilters change is applied. 0 applies it at once.
        /// Other values are used as a System.Timers.Timer interval, which must be greater than
        /// zero.
        /// </summary>
        public static readonly DependencyProperty ConditionFilterDelayProperty =
            DependencyProperty.Register(
                "ConditionFilterDelay",
                typeof(int),
                typeof(PropertyTable),
                new PropertyMetadata(0));

        public static readonly DependencyProperty ForceShowEditorDirectlyProperty =
            DependencyProperty.Register(
                "ForceShowEditorDirectly",
                typeof(bool),
                typeof(PropertyTable),
                new PropertyMetadata(false));

        /// <summary>
        /// Turning this on or off runs an immediate reorder attempt, which does nothing while the
        /// flag is true.
        /// </summary>
        public static readonly DependencyProperty SuppressSetColumnsOrderFromPropertiesNameProperty =
            DependencyProperty.Register(
                "SuppressSetColumnsOrderFromPropertiesName",
                typeof(bool),
                typeof(PropertyTable),
                new PropertyMetadata(false, (s, e) =>
                {
                    (s as PropertyTable).UpdateColumnsOrderFromPropertiesNamesOrder();
                }));

        /// <summary>
        /// Identifies the propertyTable.ItemsType dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsTypeProperty =
            DependencyProperty.Register("ItemsType",
                typeof(Type), typeof(PropertyTable),
                new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// When false, OnApplyTemplate leaves ContextMenu unset.
        /// </summary>
        public static readonly DependencyProperty InitializeContextMenuProperty =
            DependencyProperty.Register("InitializeContextMenu", typeof(bool), typeof(PropertyTable), new PropertyMetadata(true));

        /// <summary>
        /// Listens to every property of the filter condition (empty property name) and to the
        /// Columns collection through weak-event managers. Both kinds of notification are handled
        /// in ReceiveWeakEvent.
        /// </summary>
        public PropertyTable()
        {
            var it = new ItemsFilterCondition();
            PropertyChangedEventManager.AddListener(it, this, string.Empty);
            ItemsFilters = it;

            CommandBindings.Add(new CommandBinding(HideColumnsCommand, OnHideColumns, OnCanHideColumns));

            CollectionChangedEventManager.AddListener(Columns, this);
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
            this.MouseDoubleClick += OnMouseDoubleClick;
            this.MouseLeftButtonUp += OnMouseLeftButtonUp;
            this.SetValue(QualifiedValueEditor.ShowQualityProperty, false);
            PropertyControl.SetSetupAfterItemChange(this, false);
            // Standard mode creates a row container per item instead of recycling them.
            this.SetValue(VirtualizingStackPanel.VirtualizationModeProperty, VirtualizationMode.Standard);
        }

        /// <summary>
        /// Routes all weak events. Properties is itself an IEnumerable&lt;IProperty&gt;, so it must
        /// be tested before the generic IEnumerable&lt;IProperty&gt; branch; any other collection
        /// sender is taken to be Columns. The three checks are independent ifs, not else-ifs.
        /// </summary>
        public virtual bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(CollectionChangedEventManager))
            {
                if (sender == Properties)
                {
                    this.SetColumnsFromProperties();
                    // The columns are rebuilt before the filter and the order. SetFilter reads
                    // VisibleProperties, and reordering needs the new columns in place.
                    this.SetFilter();
                    this.UpdateColumnsOrderFromPropertiesNamesOrder();
                }
                else if (sender is IEnumerable<IProperty>)
                {
                    OnSelectedPropertiesChanged(sender, e as NotifyCollectionChangedEventArgs);
                }
                else
                {
                    OnColumnsChanged(sender, e as NotifyCollectionChangedEventArgs);
                }
            }
            // Filter condition changes reach the view only while SetConditionFilterToView is true.
            if (managerType == typeof(PropertyChangedEventManager) && sender is ItemsFilterCondition && this.SetConditionFilterToView)
            {
                if (this.ConditionFilterDelay == 0)
                {
                    this.DoSetFilterToItems();
                }
                else
                {
                    // The lock protects _conditionFilterTimer, which the timer callback clears
                    // from a pool thread.
                    lock (_syncRoot)
                    {
                        // First change in a quiet period: create a one-shot timer. AutoReset false
                        // makes Elapsed fire once, and the callback then disposes the timer.
                        if (_conditionFilterTimer == null)
                        {
                            _conditionFilterTimer = new Timer();
                            _conditionFilterTimer.AutoReset = false;
                            _conditionFilterTimer.Interval = this.ConditionFilterDelay;
                            _conditionFilterTimer.Elapsed += OnConditionFilterTimerElapsed;
                            _conditionFilterTimer.Start();
                        }
                        else
                        {
                            // A further change before the delay runs out restarts the countdown.
                            // For example, with a 300 ms delay and changes at 0, 100 and 250 ms,
                            // the filter is applied once, at about 550 ms. The interval is the
                            // delay read when the timer was created.
                            _conditionFilterTimer.Stop();
                            _conditionFilterTimer.Start();
                        }
                    }
                }
            }
            if (managerType == typeof(PropertyProviderNeedDoPropertiesOfWeakEventManager))
            {
                this.GenerateProperties();
            }
            // Returns true for every event, handled or not.
            return true;
        }

        public string Id { get { return this.GetAbsoluteControlPath(); } }

        /// <summary>
        /// Yields at most one entry: the settings last captured or applied. It is empty until
        /// either has happened.
        /// </summary>
        public virtual IEnumerable<IUserSettings> UserSettings
        {
            get
            {
                if (_propertyTableSettings != null)
                {
                    yield return _propertyTableSettings.Item2;
                }
            }
        }

        /// <summary>
        /// Applies loaded settings once. The flag blocks repeats until GetUserSettings resets it.
        /// SingleOrDefault throws if the sequence holds more than one PropertyTableSettings.
        /// </summary>
        public virtual void ProcessUserSettings(IEnumerable<IUserSettings> userSettings)
        {
            if (_userSettingsLoaded || this.SuppressUserSettings)
            {
                return;
            }
            var propSettings = userSettings.OfType<PropertyTableSettings>().SingleOrDefault();
            if (propSettings != null)
            {
                propSettings.SetupPropertyTable(this);
                // The settings may change what filtering applies to, so the filter is rebuilt
                // after SetupPropertyTable.
                this.SetFilter();
                // The settings are stored with the current Id, so later checks can tell whether
                // they still match this control's path.
                _propertyTableSettings = new Tuple<string, PropertyTableSettings>(this.Id, propSettings);
            }
            _userSettingsLoaded = true;
        }

        /// <summary>
        /// Captures the current state as a new PropertyTableSettings. A control without a path
        /// produces nothing.
        /// </summary>
        public void GetUserSettings(List<IUserSettings> userSettings)
        {
            if (SuppressUserSettings)
            {
                return;
            }
            var id = this.Id;
            if (string.IsNullOrEmpty(id))
            {
                return;
            }
            _propertyTableSettings = new Tuple<string, PropertyTableSettings>(id,
                    PropertyTableSettings.Create(this, id)
                );
            userSettings.Add(_propertyTableSettings.Item2);
            // Resetting the flag lets the next ProcessUserSettings call apply settings again.
            _userSettingsLoaded = false;
        }

        public ObservableCollection<IProperty> Properties
        {
            get { return (ObservableCollection<IProperty>)GetValue(PropertiesProperty); }
            set { SetValue(PropertiesProperty, value); }
        }

        public bool ForceShowEditorDirectly
        {
            get { return (bool)GetValue(ForceShowEditorDirectlyProperty); }
            set { SetValue(ForceShowEditorDirectlyProperty, value); }
        }

        public bool IgnoresReturn
        {
            get { return (bool)GetValue(IgnoresReturnProperty); }
            set { SetValue(IgnoresReturnProperty, value); }
        }

        public IEnumerable<string> InvisiblePropertyNames
        {
            get { return (IEnumerable<string>)GetValue(InvisiblePropertyNamesProperty); }
            set { SetValue(InvisiblePropertyNamesProperty, value); }
        }

        public ItemsFilterCondition ItemsFilters
        {
            get { return (ItemsFilterCondition)GetValue(ItemsFiltersPropertyKey.DependencyProperty); }
            private set { this.SetValue(ItemsFiltersPropertyKey, value); }
        }

        public bool UseItemsFiltering
        {
            get { return (bool)GetValue(UseItemsFilteringProperty); }
            set { SetValue(UseItemsFilteringProperty, value); }
        }

        public IComparer<IProperty> PropertyDescriptionsComparer
        {
            get { return (IComparer<IProperty>)GetValue(PropertyDescriptionsComparerProperty); }
            set { SetValue(PropertyDescriptionsComparerProperty, value); }
        }

        public IComparer CustomComparer
        {
            get { return (IComparer)GetValue(CustomComparerProperty); }
            set { SetValue(CustomComparerProperty, value); }
        }

        public IPropertyProvider PropertyProvider
        {
            get { return (IPropertyProvider)GetValue(PropertyProviderProperty); }
            set { SetValue(PropertyProviderProperty, value); }
        }

        public string[] PropertiesNamesOrder
        {
            get { return (string[])GetValue(PropertiesNamesOrderProperty); }
            set { SetValue(PropertiesNamesOrderProperty, value); }
        }

        public bool SuppressSetColumnsOrderFromPropertiesName
        {
            get { return (bool)GetValue(SuppressSetColumnsOrderFromPropertiesNameProperty); }
            set { SetValue(SuppressSetColumnsOrderFromPropertiesNameProperty, value); }
        }

        public bool SuppressUserSettings
        {
            get { return (bool)GetValue(SuppressUserSettingsProperty); }
            set { SetValue(SuppressUserSettingsProperty, value); }
        }

        public ConvertPropertiesToColumnsMethod ConvertPropertiesToColumnsFunc
        {
            get { return (ConvertPropertiesToColumnsMethod)GetValue(ConvertPropertiesToColumnsFuncProperty); }
            set { SetValue(ConvertPropertiesToColumnsFuncProperty, value); }
        }

        public ObservableCollection<GroupDescription> GroupDescriptions
        {
            get { return Items.GroupDescriptions; }
        }

        public SortDescriptionCollection SortDescriptions
        {
            get { return Items.SortDescriptions; }
        }

        /// <summary>
        /// With no invisible names, this returns Properties itself, which may be null. Otherwise it
        /// returns a lazy filter by name. Example: Properties A, B, C with invisible names {B}
        /// yields A, C.
        /// </summary>
        public IEnumerable<IProperty> VisibleProperties
        {
            get
            {
                var invisiblePropertiesNames = InvisiblePropertyNames;
                if (invisiblePropertiesNames.IsNullOrEmpty())
                {
                    return Properties;
                }

                return (Properties == null) ? null : Properties.Where(c => !invisiblePropertiesNames.Contains(c.Name));
            }
        }

        /// <summary>
        /// Properties minus the visible ones. It is empty when no names are marked invisible,
        /// because VisibleProperties is then Properties itself.
        /// </summary>
        public IEnumerable<IProperty> InvisibleProperties
        {
            get { return Properties.Except(this.VisibleProperties); }
        }

        public string Path { get { return this.GetAbsoluteControlPath(); } }
        /// <summary>
        /// Signature for turning properties into columns. SetColumnsFromProperties passes
        /// UseItemsFiltering as showConditionEditor and Path as context.
        /// </summary>
        public delegate IList<DataGridColumn> ConvertPropertiesToColumnsMethod(IEnumerable<IProperty> properties, bool isReadOnly, bool showConditionEditor, string context, Type itemsType, bool showEditorDirectly);

        public bool SetConditionFilterToView
        {
            get { return (bool)GetValue(SetConditionFilterToViewProperty); }
            set { SetValue(SetConditionFilterToViewProperty, value); }
        }

        public bool AutoLoadAndStoreUserSettings
        {
            get { return (bool)GetValue(AutoLoadAndStoreUserSettingsProperty); }
            set { SetValue(AutoLoadAndStoreUserSettingsProperty, value); }
        }

        public int ConditionFilterDelay
        {
            get { return (int)GetValue(ConditionFilterDelayProperty); }
            set { SetValue(ConditionFilterDelayProperty, value); }
        }

        public Type ItemsType
        {
            get { return (Type)GetValue(ItemsTypeProperty); }
            set { SetValue(ItemsTypeProperty, value); }
        }

        public bool InitializeContextMenu
        {
            get { return (bool)GetValue(InitializeContextMenuProperty); }
            set { SetValue(InitializeContextMenuProperty, value); }
        }

        /// <summary>
        /// Raised from OnItemsChanged before the base DataGrid handles the change.
        /// </summary>
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler ItemsCollectionChanged;

        public event RoutedEventHandler RowDoubleClicked
        {
            add { this.AddHandler(RowDoubleClickedEvent, value); }
            remove { this.RemoveHandler(RowDoubleClickedEvent, value); }
        }

        /// <summary>
        /// Clears every child condition inside the scope returned by SuppressChangeNotifications.
        /// It does nothing when ItemsFilters is null.
        /// </summary>
        public void ClearItemFilters()
        {
            var condition = ItemsFilters;
            if (condition == null)
            {
                return;
            }
            using (condition.SuppressChangeNotifications())
            {
                condition.Clear();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A context menu assigned by the user takes precedence. The default menu is built only
            // when none is set and InitializeContextMenu is true.
            if (this.ContextMenu == null && this.InitializeContextMenu)
            {
                this.InitContextMenu();
            }
        }

        protected void InitContextMenu()
        {
            var menu = RoutedUICommandEx.CreateMenu<ContextMenu>();
            this.SetupContextMenu(menu);
            this.ContextMenu = menu;
        }

        /// <summary>
        /// Virtual, so subclasses can add or replace entries. CommandTarget = this raises each
        /// command on the table rather than on the element with focus.
        /// </summary>
        protected virtual void SetupContextMenu(ContextMenu menu)
        {
            menu.Items.Add(new MenuItem() { Command = HideColumnsCommand, CommandTarget = this, Style = RoutedUICommandEx.MenuItemStyle });
            menu.Items.Add(new MenuItem() { Command = CommandHelper.ViewCommand, CommandTarget = this, Style = RoutedUICommandEx.MenuItemStyle });
            menu.Items.Add(new MenuItem() { Command = CommandHelper.RemoveCommand, CommandTarget = this, Style = RoutedUICommandEx.MenuItemStyle });
            menu.Items.Add(new MenuItem() { Command = CommandHelper.SelectCommand, CommandTarget = this, Style = RoutedUICommandEx.MenuItemStyle });
        }

        /// <summary>
        /// While UseItemsFiltering is false it only clears a filter left on the view. Otherwise it rebuilds the property
        /// conditions from the visible properties and pushes them to the view.
        /// </summary>
        protected void SetFilter()
        {
            var view = Items;
            // The Filter setter of a view that cannot filter throws. CanFilter is therefore
            // checked both before building a filter and before clearing one.
            var canFilter = view.CanFilter;
            if (!UseItemsFiltering || !canFilter)
            {
                if ((view.Filter != null) && canFilter)
                {
                    view.Filter = null;
                }
                return;
            }
            var itemsConditions = this.ItemsFilters;
            // The property-derived list is emptied and refilled inside the suppression scope, so
            // the condition is rebuilt as a whole.
            using (itemsConditions.SuppressChangeNotifications())
            {
                itemsConditions.FiltersFromProperties.Clear();
                this.FillItemsConditionFromProperties(itemsConditions.FiltersFromProperties);
            }
            if (SetConditionFilterToView)
            {
                // Editing is cancelled first because a collection view cannot be refreshed during
                // an edit transaction. DeferRefresh then collapses any refreshes into one when the
                // block ends.
                this.CancelEdit();
                using (view.DeferRefresh())
                {
                    this.DoSetFilterToItems();
                }
            }
        }

        #region Messine

        #region EventHandling

        static void OnColumnComparisonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        static void OnCustomComparerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PropertyTable).SetCustomComparer();
        }

        /// <summary>
        /// UpdateVisibleColumns sets the skip flag when it has already set column visibility
        /// itself. The filter is rebuilt in every case, since it depends on VisibleProperties.
        /// </summary>
        static void OnInvisiblePropertyNamesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pt = d as PropertyTable;
            if (!pt._skipInvisiblePropertyNamesChanged)
            {
                pt.ApplyInvisiblePropertyNamesToColumns();
            }
            pt.SetFilter();
        }

        static void OnPropertiesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PropertyTable).OnPropertiesChanged(e);
        }

        static void OnPropertyProviderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PropertyTable).OnPropertyProviderChanged(e);
        }

        static void OnUseItemsFilteringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PropertyTable).SetFilter();
        }

        /// <summary>
        /// A column dragged by the user is written back into PropertiesNamesOrder, so the new order
        /// can be saved with the settings.
        /// </summary>
        protected override void OnColumnReordered(DataGridColumnEventArgs e)
        {
            base.OnColumnReordered(e);

            this.UpdatePropertiesNamesOrderFromColumns();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // While IgnoresReturn is set, the Return key never reaches the base DataGrid, so its
            // own Enter handling is skipped. All other keys pass through.
            if (!_ignoresReturnCache || e.Key != Key.Return)
            {
                base.OnKeyDown(e);
            }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            if (this.ItemsCollectionChanged != null)
            {
                this.ItemsCollectionChanged(this, e);
            }
            base.OnItemsChanged(e);
        }

        /// <summary>
        /// The view's refresh is deferred while properties are regenerated and the comparer is
        /// applied, so the two changes cause only one refresh.
        /// </summary>
        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            using (this.Items.DeferRefresh())
            {
                this.GenerateProperties();
                this.SetCustomComparer();
            }
        }

        /// <summary>
        /// Added columns get their widths from the stored settings. Visibility is then reapplied to
        /// all columns. Order is restored after additions, moves and replacements only, because a
        /// removal or reset leaves nothing new to place. SetColumnsFromProperties clears and then
        /// adds one column at a time, so the order is reapplied after each addition.
        /// </summary>
        protected virtual void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!e.NewItems.IsNullOrEmpty())
            {
                this.SetColumnsSizeFromUserSettings(e.NewItems.OfType<DataGridColumn>().ToArray());
            }
            this.ApplyInvisiblePropertyNamesToColumns();
            if (e.Action != NotifyCollectionChangedAction.Remove && e.Action != NotifyCollectionChangedAction.Reset)
            {
                this.UpdateColumnsOrderFromPropertiesNamesOrder();
            }
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.AutoLoadAndStoreUserSettings)
            {
                UserSettingsHelper.LoadUserSettings(this);
            }
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.AutoLoadAndStoreUserSettings)
            {
                UserSettingsHelper.StoreSettings(this);
            }
        }

        /// <summary>
        /// Hiding columns is offered only when there are properties to choose from.
        /// </summary>
        void OnCanHideColumns(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !Properties.IsNullOrEmpty();
        }

        void OnHideColumns(object sender, ExecutedRoutedEventArgs e)
        {
            // The selector is shown through the current navigation service; without one, the
            // command does nothing.
            if (NavigationService.Current == null)
            {
                return;
            }
            var viewModel = new PropertiesSelectorViewModel(this.Properties);
            var properties = this.VisibleProperties;
            if (properties != null)
            {
                // The visible properties are preselected, so the dialog opens showing the current
                // state.
                viewModel.SelectedProperties.Add(properties);
            }
            
            // Only an explicit true result applies the selection; false or null leaves
            // InvisiblePropertyNames as it was.
            if (NavigationService.Current.NavigateTo(viewModel, false) == true)
            {
                // A copy of all properties, after Remove takes out the selection, supplies the
                // names to hide. The HashSet drops duplicate names.
                var restProperties = this.Properties.ToList();
                var selectedProperties = viewModel.SelectedProperties;
                restProperties.Remove(selectedProperties);
                var names = new HashSet<string>(restProperties.Select(p => p.Name));
                this.InvisiblePropertyNames = names.ToArray();
            }
            // The view model is cleared whether or not the dialog was confirmed.
            viewModel.Clear();
        }

        void OnPropertiesChanged(DependencyPropertyChangedEventArgs e)
        {
            // Stored settings are applied only if they were captured or loaded for this control's
            // current path. Their property conditions are set up before the columns and filter are
            // rebuilt from the new collection.
            if (_propertyTableSettings != null && _propertyTableSettings.Item1 == this.Id)
            {
                _propertyTableSettings.Item2.SetupPropertyConditions(this);
            }

            this.SetColumnsFromProperties();
            this.SetFilter();
            this.UpdateColumnsOrderFromPropertiesNamesOrder();
            // The listener moves from the old collection to the new one, so later in-place changes
            // reach ReceiveWeakEvent's Properties branch.
            var properties = e.OldValue as ObservableCollection<IProperty>;
            if (properties != null)
            {
                CollectionChangedEventManager.RemoveListener(properties, this);
            }

            properties = e.NewValue as ObservableCollection<IProperty>;
            if (properties != null)
            {
                CollectionChangedEventManager.AddListener(properties, this);
            }
        }

        /// <summary>
        /// The table's columns are its Properties, turned into columns by ConvertPropertiesToColumnsFunc.
        /// </summary>
        void SetColumnsFromProperties()
        {
            // All columns are replaced. A null result from the converter leaves the grid with no
            // columns. Each Add raises Columns' collection change, which OnColumnsChanged handles.
            this.Columns.Clear();
            var columns = this.ConvertPropertiesToColumnsFunc(this.Properties, this.IsReadOnly, this.UseItemsFiltering, this.Path, this.ItemsType, this.ForceShowEditorDirectly);
            if (columns != null)
            {
                foreach (var column in columns)
                {
                    this.Columns.Add(column);
                }
            }
        }

        void OnPropertiesNamesOrderChanged(DependencyPropertyChangedEventArgs e)
        {
            this.UpdateColumnsOrderFromPropertiesNamesOrder();
        }

        /// <summary>
        /// Detaches itself from the popup, reads the selector view model from the popup's Tag,
        /// stops listening to its selection and clears it.
        /// </summary>
        void OnPropertiesSelectorPopupClosed(object sender, EventArgs e)
        {
            (sender as System.Windows.Controls.Primitives.Popup).Closed -= OnPropertiesSelectorPopupClosed;
            var viewModel = (sender as System.Windows.Controls.Primitives.Popup).Tag as PropertiesSelectorViewModel;
            var selected = viewModel.SelectedProperties;
            CollectionChangedEventManager.RemoveListener(selected, this);
            selected.Clear();
        }

        void OnPropertyProviderChanged(DependencyPropertyChangedEventArgs e)
        {
            // The table subscribes to the new provider's weak event, so the provider can ask for
            // the properties to be regenerated. It unsubscribes from the old one, then regenerates
            // at once.
            if (e.NewValue != null)
            {
                PropertyProviderNeedDoPropertiesOfWeakEventManager.AddListener(e.NewValue as IPropertyProvider, this);
            }
            if (e.OldValue != null)
            {
                PropertyProviderNeedDoPropertiesOfWeakEventManager.RemoveListener(e.OldValue as IPropertyProvider, this);
            }
            this.GenerateProperties();
        }

        /// <summary>
        /// A double-click over a row only records the row and marks the event handled.
        /// RowDoubleClicked is raised at the following left-button release. A double-click that
        /// finds no row, for example on empty space, raises nothing.
        /// </summary>
        void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var row = e.MouseDevice.DirectlyOver as FrameworkElement;
            if (row != null)
            {
                _doubleClickedRow = row.FindParent<DataGridRow>();
                if (_doubleClickedRow != null)
                {
                    e.Handled = true;
                }
            }
        }

        void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_doubleClickedRow != null)
            {
                this.RaiseEvent(new RoutedEventArgs(RowDoubleClickedEvent, this));
                _doubleClickedRow = null;
            }
        }

        void OnSelectedPropertiesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The changed list is used as the set of properties whose columns are collapsed.
            UpdateVisibleColumns(sender as IList<IProperty>);
        }

        #endregion EventHandling

        #region MethodsAndProperties

        /// <summary>
        /// With no invisible names, every column is shown. Otherwise a column is collapsed when its
        /// header property's name is in the list. Columns whose header is not an IProperty stay
        /// visible. Example: names {"Price"} with headers Name and Price collapses only Price.
        /// </summary>
        void ApplyInvisiblePropertyNamesToColumns()
        {
            var columns = this.Columns;
            if (columns.IsNullOrEmpty())
            {
                return;
            }
            var invisibleColumns = InvisiblePropertyNames == null ? null : InvisiblePropertyNames.ToArray();
            if (invisibleColumns == null)
            {
                foreach (var column in columns)
                {
                    column.Visibility = Visibility.Visible;
                }
            }
            else
            {
                foreach (var column in columns)
                {
                    var property = Property(column);
                    column.Visibility = (property == null || !invisibleColumns.Contains(property.Name, null)).ToVisibility(Visibility.Collapsed);
                }
            }
        }

        /// <summary>
        /// Reverse of Property(column). It compares headers by reference and returns null when no
        /// column holds the property.
        /// </summary>
        DataGridColumn Column(IProperty property)
        {
            return this.Columns.Where(c => Property(c) == property).FirstOrDefault();
        }

        /// <summary>
        /// Without a provider, Properties is left untouched. With no ItemsSource, or with no
        /// properties returned, it becomes null. Otherwise a new collection is assigned, which
        /// always counts as a change and runs OnPropertiesChanged.
        /// </summary>
        void GenerateProperties()
        {
            var items = this.ItemsSource;
            var provider = this.PropertyProvider;
            if (provider == null)
            {
                return;
            }
            var properties = items == null ? null : provider.PropertiesOf(items);
            this.Properties = properties.IsNullOrEmpty() ? null : new ObservableCollection<IProperty>(properties);
        }

        /// <summary>
        /// Columns are tied to properties only through their Header. A column with any other header
        /// maps to null, and the visibility, ordering and lookup code all skip it.
        /// </summary>
        IProperty Property(DataGridColumn column)
        {
            return column.Header as IProperty;
        }

        void SetColumnsSizeFromUserSettings(DataGridColumn[] dataGridColumns)
        {
            // Widths are applied only from settings whose stored Id still equals the current
            // control path.
            if (_propertyTableSettings == null || _propertyTableSettings.Item1 != this.Id)
            {
                return;
            }
            _propertyTableSettings.Item2.SetupColumnsSize(dataGridColumns, this.GetAbsoluteControlPath());
        }

        void SetCustomComparer()
        {
            IComparer comparer = this.CustomComparer;

            // Only a ListCollectionView has CustomSort. Any other default view, including none
            // when there is no ItemsSource, leaves sorting unchanged.
            var collectionView = CollectionViewSource.GetDefaultView(this.ItemsSource);
            if (collectionView is ListCollectionView)
            {
                var listCollectionView = (ListCollectionView)collectionView;
                // CustomSort is assigned only when it differs, because assigning it re-sorts the
                // view.
                if (listCollectionView != null && listCollectionView.CustomSort != comparer)
                {
                    listCollectionView.CustomSort = comparer;
                }
            }
        }

        void UpdateColumnsOrderFromPropertiesNamesOrder()
        {
            if (this.SuppressSetColumnsOrderFromPropertiesName)
            {
                return;
            }
            var order = this.PropertiesNamesOrder;
            // The skip flag is true only while UpdatePropertiesNamesOrderFromColumns writes the
            // order. Without it, the write would reorder the columns it was read from.
            if (_skipUpdateColumnsOrderFromPropertiesNamesOrder || order.IsNullOrEmpty())
            {
                return;
            }
            var columns = this.Columns;
            if (columns != null)
            {
                columns.UpdateColumnsOrder(order);
            }
        }

        /// <summary>
        /// Reads the names of the IProperty-headed columns in display order. Example: DisplayIndex
        /// B=0, A=1 gives {"B","A"}.
        /// </summary>
        void UpdatePropertiesNamesOrderFromColumns()
        {
            if (this.SuppressSetColumnsOrderFromPropertiesName)
            {
                return;
            }
            _skipUpdateColumnsOrderFromPropertiesNamesOrder = true;
            var orderedColumns = Columns.OrderBy(c => c.DisplayIndex);
            this.PropertiesNamesOrder =
                (from c in orderedColumns
                 let p = Property(c)
                 where p != null
                 select p.Name).NonNull().ToArray();
            _skipUpdateColumnsOrderFromPropertiesNamesOrder = false;
        }

        void UpdateVisibleColumns(IList<IProperty> invisibleProperties)
        {
            // The guard stops nested calls, for example when writing InvisiblePropertyNames leads
            // back here through a change notification.
            if (_skipUpdateVisibleColumns)
            {
                return;
            }
            try
            {
                _skipUpdateVisibleColumns = true;
                // set visibility of columns
                foreach (var column in Columns)
                {
                    IProperty property = Property(column);
                    // Columns without a property header are always shown. Others are collapsed
                    // when their property is in the list; membership uses the list's Contains, not
                    // the name.
                    column.Visibility = property == null ? Visibility.Visible : (!invisibleProperties.Contains(property)).ToVisibility(Visibility.Collapsed);
                }

                // update InvisiblePropertyNames dependency property
                _skipInvisiblePropertyNamesChanged = true;
                this.InvisiblePropertyNames = (from p in invisibleProperties select p.Name).ToArray();
                _skipInvisiblePropertyNamesChanged = false;
            }
            finally
            {
                _skipUpdateVisibleColumns = false;
            }
        }

        #endregion MethodsAndProperties

        #endregion Messine
        /// <summary>
        /// True only while UpdatePropertiesNamesOrderFromColumns writes PropertiesNamesOrder.
        /// </summary>
        bool _skipUpdateColumnsOrderFromPropertiesNamesOrder;
        /// <summary>
        /// True only while UpdateVisibleColumns writes InvisiblePropertyNames.
        /// </summary>
        bool _skipInvisiblePropertyNamesChanged;
        /// <summary>
        /// Reentry guard for UpdateVisibleColumns, reset in its finally block.
        /// </summary>
        bool _skipUpdateVisibleColumns;

        /// <summary>
        /// Set once settings have been applied; reset by GetUserSettings so they can be applied
        /// again.
        /// </summary>
        bool _userSettingsLoaded;
        /// <summary>
        /// The control path the settings belong to, paired with the settings. The path is checked
        /// before column sizes or conditions are reused.
        /// </summary>
        Tuple<string, PropertyTableSettings> _propertyTableSettings;

        /// <summary>
        /// The row found by the last double-click; cleared once RowDoubleClicked has been raised on
        /// button release.
        /// </summary>
        DataGridRow _doubleClickedRow;

        /// <summary>
        /// Bubbles, so a handler on any ancestor of the table can receive it.
        /// </summary>
        public static readonly RoutedEvent RowDoubleClickedEvent =
            EventManager.RegisterRoutedEvent(
                    "RowDoubleClicked",
                    RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(PropertyTable));

        /// <summary>
        /// Turns any IEnumerable&lt;IProperty&gt; into a new ObservableCollection&lt;IProperty&gt;,
        /// suitable for Properties; any other value becomes null.
        /// </summary>
        public static IValueConverter PropertiesToObservableCollectionConverter = new DelegateConverter(
                p => (p is IEnumerable<IProperty>) ? new ObservableCollection<IProperty>(p as IEnumerable<IProperty>) : null,
                null
            );

        /// <summary>
        /// Lock object shared by ReceiveWeakEvent and the timer callback for access to
        /// _conditionFilterTimer.
        /// </summary>
        private object _syncRoot = new object();

        private bool _ignoresReturnCache;

        static PropertyTable()
        {
            // Makes the control use the default style keyed by its own type rather than
            // DataGrid's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyTable), new FrameworkPropertyMetadata(typeof(PropertyTable)));
        }

        /// <summary>
        /// Pending delayed filter application; null when none is scheduled.
        /// </summary>
        private Timer _conditionFilterTimer = null;

        /// <summary>
        /// Runs on a thread-pool thread. It disposes the timer and clears the field, so the next
        /// change creates a new timer with the delay current at that time.
        /// </summary>
        private void OnConditionFilterTimerElapsed(object sender, ElapsedEventArgs e)
        {
            lock (_syncRoot)
            {
                if (_conditionFilterTimer != null)
                {
                    _conditionFilterTimer.Elapsed -= OnConditionFilterTimerElapsed;
                    _conditionFilterTimer.Dispose();
                    _conditionFilterTimer = null;
                }
                // Applying the filter touches the view, so it is queued to the control's
                // Dispatcher thread instead of running here.
                this.Dispatcher.BeginInvoke(new Action(() => this.DoSetFilterToItems()));
            }
        }
    }
}
