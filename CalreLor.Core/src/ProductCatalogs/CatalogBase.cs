/*
 * Abstract product filter that combines an optional caller condition with a word-prefix text
 * search and loads matching items from the data source. When a data source is set, changing
 * TextFilter or AdditionalCondition calls Cancel, sets IsLoadingItems, and restarts a one-shot
 * dispatcher timer. The condition is rebuilt and items are loaded only on the tick, so a burst of
 * keystrokes yields a single load after SearchDelay milliseconds of quiet. Without a data source,
 * the rebuild and load happen at once. The catalog also listens weakly for the data source's
 * IsAvailable changes so it can auto-load once the source becomes available.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Text;
using LorsaRa.Data;
using LorsaRa.Products;
using LorsaRa.UI.WPF.PropertyDefinitions;
using System.Collections.ObjectModel;

namespace CalreLor.Core.ProductCatalogs
{
    public abstract class CatalogBase
        : DataSourceFilter<Product>, System.Windows.IWeakEventListener
    {
        /// <summary>
        /// Read only when a catalog is constructed, so changing it affects only catalogs created
        /// afterwards.
        /// </summary>
        public static int SearchDelay = 500;
        private ObservableCollection<IProperty> _itemsProperties;
        private string _textFilter;
        private ICondition<Product> _additionalCondition;

        private System.Windows.Threading.DispatcherTimer _timer;
        protected CatalogBase()
            : this(new NotifyChangeList<Product>(false))
        { }

        /// <summary>
        /// The filter starts with no data source; InitDataSource assigns the shared one.
        /// </summary>
        protected CatalogBase(NotifyChangeList<Product> selectedItems)
            : base(null, AppInitialization<CalreLorInitialization>.Instance.MainThreadTaskScheduler)
        {
            ValidationHelper.ValidateNonNullArgument(selectedItems, "selectedItems");
            // Builds the initial condition without loading, before _timer and _selectedItems are
            // assigned. In this class both inputs are still null here, so Condition becomes null.
            ReconfigureConditionAndLoadItemsIfNecessary(false);

            _timer = new System.Windows.Threading.DispatcherTimer();
            _timer.Interval = new TimeSpan(0, 0, 0, 0, SearchDelay);
            _timer.Tick += OnTimerTick;

            // The given list is stored by reference, so whoever passed it sees the same selection.
            _selectedItems = selectedItems;
        }

        public ObservableCollection<IProperty> ItemsProperties
        {
            get
            {
                // Built on first read, letting FillItemsProperties overrides run lazily rather
                // than during construction.
                if (_itemsProperties == null)
                {
                    _itemsProperties = new ObservableCollection<IProperty>();

                    FillItemsProperties(_itemsProperties);
                }

                return _itemsProperties;
            }
        }

        public string TextFilter
        {
            get { return _textFilter; }
            set { SetValue("TextFilter", _textFilter != value, value, ref _textFilter); }
        }

        public ICondition<Product> AdditionalCondition
        {
            get
            {
                return _additionalCondition;
            }
            set
            {
                SetValue("AdditionalCondition", _additionalCondition != value, value, ref _additionalCondition);
            }
        }
        private NotifyChangeList<Product> _selectedItems;
        public NotifyChangeList<Product> SelectedItems 
        {
            get
            {
                return _selectedItems;
            }
            private set 
            {
                SetValue("SelectedItems", _selectedItems != value, value, ref _selectedItems); 
            }
        }

        #region IWeakEventListener
        /// <summary>
        /// The only registration made here is for IsAvailable on the data source, so any delivered
        /// event just re-checks auto-loading; returning true marks it handled.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            EnsureAutoLoadProducts();
            return true;
        }
        #endregion IWeakEventListener
        private void EnsureAutoLoadProducts()
        {
            // Loads only when auto-loading is on and a data source exists and is available.
            if (AutoLoadItems && DataSource != null && DataSource.IsAvailable)
                LoadItems();
        }

        public virtual void InitDataSource()
        {
            DataSource = CalreLor.Core.DataSource.Instance;
        }

        protected virtual void FillItemsProperties(IList<IProperty> itemsProperties)
        {
            // The name column shows the Current value of the multi-culture name, labelled by the
            // "Name" resource, and copies the width of the plain NameProperty column.
            var name = ItemWithNameDescription.NameProperty
                .SubProperty(LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<IMultiCulture<string>>("Current", true, true, new ResourceValue<string>("Name")));
            LorsaRa.UI.WPF.PropertyDefinitions.Metadata.UseTextColumn[name.Metadata] = true;

            LorsaRa.UI.WPF.PropertyDefinitions.Metadata.PropertyTableColumnWidth[name.Metadata] = LorsaRa.UI.WPF.PropertyDefinitions.Metadata
                .PropertyTableColumnWidth[ItemWithNameDescription.NameProperty.Metadata];

            itemsProperties.Add(name);
            itemsProperties.Add(Helper.CatalogNumberProperty.Property);
        }

        protected virtual void ReconfigureConditionAndLoadItemsIfNecessary(bool canLoadItems)
        {
            // NonNull drops missing parts. For example, with no AdditionalCondition and an empty
            // TextFilter, Condition becomes null; with one present it is used directly; with both
            // present they are wrapped in a ConditionGroup.
            var conditions = new ICondition<Product>[]
                {
                   AdditionalCondition,
                   CreateTextCondition()
                }
                .NonNull()
                .ToArray();

            if (conditions.Length == 0)
                Condition = null;
            else if (conditions.Length == 1)
                Condition = conditions[0];
            else
                Condition = new ConditionGroup<Product>(conditions);

            if (canLoadItems)
                LoadItems();
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == "DataSource")
            {
                // Swapping data sources moves the IsAvailable listener from the old source to the
                // new one, so only the current source triggers loads; the weak event manager keeps
                // a source from holding this catalog alive.
                var notifyChange = oldValue as INotifyPropertyChanged;
                if (notifyChange != null)
                    PropertyChangedEventManager.RemoveListener(notifyChange, this, "IsAvailable");
                notifyChange = newValue as INotifyPropertyChanged;
                if (notifyChange != null)
                    PropertyChangedEventManager.AddListener(notifyChange, this, "IsAvailable");
            }

            if (propertyName == "TextFilter" || propertyName == "AdditionalCondition")
            {
                if (DataSource != null)
                {
                    // Stop followed by Start restarts the full interval, so each change postpones
                    // the pending rebuild.
                    _timer.Stop();
                    _timer.Start();

                    Cancel();

                    // Marks the list as loading during the delay, before any load has actually
                    // started.
                    IsLoadingItems = true;
                }
                else
                    ReconfigureConditionAndLoadItemsIfNecessary(true);
            }
        }

        protected ICondition<Product> CreateTextCondition()
        {
            // Null or empty text adds no text restriction.
            if (string.IsNullOrEmpty(TextFilter))
                return null;

            var cache = new ConditionGroup<Product>();

            // Splitting on single spaces yields an empty word for doubled spaces, and "^" with
            // nothing after it matches any text.
            var words = TextFilter.Split(' ');

            foreach (var word in words)
            {
                // Regex.Escape makes characters such as '.' or '+' match literally, and "^" turns
                // each word into a prefix match.
                var rule = new TextCondition("^" + System.Text.RegularExpressions.Regex.Escape(word), FindTextTypes.RegularExpression);

                // Despite the variable names, descriptionCondition tests the multi-culture name
                // and nameCondition tests the catalog number.
                var descriptionCondition = new PropertyCondition<Product, IMultiCulture<string>>(ItemWithNameDescription.NameProperty,
                    new MultiCultureValueCondition<string>(rule));

                var nameCondition = new PropertyCondition<Product, string>(Helper.CatalogNumberProperty.Property,
                    rule);

                // Each word passes if either the name or the catalog number starts with it. For
                // "ab cd", two such Or groups are created and combined by the outer group's
                // default operation.
                cache.Children.Add(new ConditionGroup<Product>(new ICondition<Product>[] { descriptionCondition, nameCondition })
                {
                    Operation = LogicalMultaryOperators.Or
                });
            }

            return cache;
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // Stopping makes the timer fire once per burst of changes.
            _timer.Stop();

            ReconfigureConditionAndLoadItemsIfNecessary(true);
        }
    }
}
