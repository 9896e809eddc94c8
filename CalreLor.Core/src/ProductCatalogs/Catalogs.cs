/*
 * Provides WPF grouping and expansion helpers and three catalog variants built on CatalogBase.
 * ExpandGroupsConverter decides from the filter state, product list and catalog type whether group
 * expanders start open. GroupsGroupDescription assigns each product to the ancestor group that
 * matches the grouping level. ImportedProductCatalog reads an uncompressed imported-products
 * source, and FavoritedProductCatalog keeps only favorited products and reloads when a loaded
 * product's favorite flag changes. ProductCatalog filters by text either locally or through an
 * asynchronous web search; a five-second timer abandons a slow search, turns web search off and
 * falls back to local text matching.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Data;
using LorsaRa.Physics;
using LorsaRa.Products;

using CalreLor.Core.com.talratixTools.ws;

using Group = LorsaRa.Data.Group;

namespace CalreLor.Core.ProductCatalogs
{
    /// <summary>
    /// Expects the bound values in this order: the text filter, a bool filter flag, the product
    /// list and the owning catalog.
    /// </summary>
    public class ExpandGroupsConverter : IMultiValueConverter
    {
        public static readonly ExpandGroupsConverter Instance = new ExpandGroupsConverter();

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A second value that is not a bool leaves the target unchanged rather than forcing a
            // state.
            if (!(values[1] is bool hasFilter))
            {
                return Binding.DoNothing;
            }

            var textFilter = values[0] as string;
            var hasTextFilter = hasFilter;
            var groups = (IList<Product>)values[2];
            var ctlg = (CatalogBase)values[3];
            // A true filter flag, or a missing or empty list, keeps groups collapsed even before
            // the catalog type is checked.
            if (hasTextFilter || groups == null || groups.Count == 0)
            {
                return false;
            }

            if (ctlg is FavoritedProductCatalog)
            {
                return true;
            }
            // Small lists always expand, so 79 products give true whatever the text is.
            if (groups != null && groups.Count < 80)
            {
                return true; // less than x items.
            }
            // Only large lists reach this line; with 120 products, text "abc" expands them and
            // empty text keeps them collapsed.
            return !string.IsNullOrEmpty(textFilter);            
        }

        /// <summary>
        /// The binding is one-way only; any write-back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }//endclass


    /// <summary>
    /// Produces one CatalogGroupItem per level of the group hierarchy, so nested groups appear as
    /// nested sections.
    /// </summary>
    public class GroupsGroupDescription : GroupDescription
    {
        /// <summary>
        /// A scratch list reused by every call and cleared after use, so no group references are
        /// kept between calls and calls must not overlap.
        /// </summary>
        private readonly List<Group> _buffer;
        private readonly Thickness _smallMargin;
        private readonly Thickness _bigMargin;
        private readonly CatalogBase _catalog;

        public GroupsGroupDescription(CatalogBase catalogsContainer)
        {
            _smallMargin = new Thickness();
            _bigMargin = new Thickness(15, 0, 0, 0);
            _catalog = catalogsContainer;
            _buffer = new List<Group>();
        }

        public Thickness SmallMargin
        {
            get { return _smallMargin; }
        }

        public Thickness BigMargin
        {
            get { return _bigMargin; }
        }

        /// <summary>
        /// Only the product's first group is used; products with no groups, or whose first group is
        /// a user group, get a null name.
        /// </summary>
        public override object GroupNameFromItem(object item, int level, System.Globalization.CultureInfo culture)
        {
            var product = item as Product;
            if (product.Groups.IsNullOrEmpty())
            {
                return null;
            }

            var group = product.Groups[0];
            if (group == null || group.IsUserGroup())
            {
                return null;
            }

            _buffer.Clear();

            // ReSharper disable once PossibleUnintendedReferenceComparison
            for (; group != null; group = group.Parent)
            {
                _buffer.Add(group);
            }

            // Level 0 maps to the root; for the chain C→B→A the buffer is [C,B,A], so level 0
            // gives A, level 2 gives C and level 3 gives index -1 and a null name.
            var index = _buffer.Count - level - 1;
            if (index < 0 || index >= _buffer.Count)
            {
                _buffer.Clear();
                return null;
            }

            // The root level gets no indent and every deeper level is indented 15 on the left.
            var margin = (index == _buffer.Count - 1 ? _smallMargin : _bigMargin);

            var cgi = new CatalogGroupItem(_buffer[index], margin, _catalog);

            _buffer.Clear();

            return cgi;
        }

        /// <summary>
        /// A new CatalogGroupItem is created for every product, so names are compared by their
        /// Group reference to put products of the same group together.
        /// </summary>
        public override bool NamesMatch(object groupName, object itemName)
        {
            var cgiGroup = groupName as CatalogGroupItem;
            var cgiItem = itemName as CatalogGroupItem;
            if (cgiGroup == null || cgiItem == null)
            {
                return base.NamesMatch(groupName, itemName);
            }
            return (cgiGroup.Group == cgiItem.Group);
        }
    }//endclass


    public class ImportedProductCatalog : CatalogBase
    {
        #region 
        public override void InitDataSource()
        {
            // Writable in the format Import and Remove write the same file with, as the custom product wizard
            // stores its products into this source.
            DataSource = new ImportedProductsDataSource(CompressedXmlDataSource.WriteFormat.Uncompressed);
        }

        /// <summary>
        /// The cast uses as, so this relies on InitDataSource having installed an
        /// ImportedProductsDataSource.
        /// </summary>
        public void Refresh()
        {
            ((DataSource as ImportedProductsDataSource)).Close();
            LoadItems();
        }

        /// <summary>
        /// Does not call the base method, so the name is the only item property.
        /// </summary>
        protected override void FillItemsProperties(IList<IProperty> itemsProperties)
        {
            itemsProperties.Add(ItemWithNameDescription.NameProperty);
        }
        #endregion 
    }//endclass


    public class FavoritedProductCatalog : CatalogBase
    {
        #region 
        /// <summary>
        /// Accepts a product only when it has a stored favorited value and that value is true; a
        /// missing value counts as not favorited.
        /// </summary>
        private class IsFavoritedCondition : Condition<Product>
        {
            public override bool IsAlwaysSatisfied()
            {
                return false;
            }

            public override bool IsSatisfied(Product product)
            {
                object isFavoritedRaw;
                if (!product.GetValueFast(Helper.IsFavoritedProperty, out isFavoritedRaw))
                {
                    return false;
                }
                return (bool)isFavoritedRaw;
            }
        }
        #endregion

        #region 
        protected override void ReconfigureConditionAndLoadItemsIfNecessary(bool canLoadItems)
        {
            // NonNull drops a null additional or text condition, so the favorited check is always
            // part of the group.
            Condition = new ConditionGroup<Product>(new[] { new IsFavoritedCondition(), AdditionalCondition, CreateTextCondition() }.NonNull().ToArray());
            if (canLoadItems)
            {
                LoadItems();
            }
        }

        /// <summary>
        /// When Items is replaced, handlers move from the old products to the new ones, so each
        /// loaded product has a single subscription.
        /// </summary>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == "Items")
            {
                var enumerable = oldValue as IEnumerable<Product>;
                if (enumerable != null)
                {
                    foreach (var item in enumerable)
                    {
                        item.PropertyChanged -= OnProductPropertyChanged;
                    }
                }
                enumerable = newValue as IEnumerable<Product>;
                if (enumerable != null)
                {
                    foreach (var item in enumerable)
                    {
                        item.PropertyChanged += OnProductPropertyChanged;
                    }
                }
            }
        }

        private void OnProductPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any favorite toggle reloads the whole list, so an unfavorited product leaves the
            // catalog at once.
            if (e.SinglePropertyName() == "IsFavorited")
            {
                LoadItems();
            }
        }
        #endregion
    }//endclass



    public class ProductCatalog : CatalogBase
    {
        #region 
        /// <summary>
        /// Keeps products whose catalog number appears in the SKU list returned by the web search;
        /// an empty list matches nothing.
        /// </summary>
        private class ArticleNumberCondition : Condition<Product>
        {
            private string[] _articleNumbers;
            public ArticleNumberCondition(string[] articleNumbers)
            {
                ValidationHelper.ValidateNonNullArgument(articleNumbers, nameof(articleNumbers));
                _articleNumbers = articleNumbers;
            }

            public override bool IsAlwaysSatisfied()
            {
                return false;
            }

            public override bool IsSatisfied(Product item)
            {
                if (_articleNumbers == null)
                {
                    return false;
                }
                object catalogNumberRaw;
                return item.GetValueFast(Helper.CatalogNumberProperty, out catalogNumberRaw) &&
                       _articleNumbers.Contains(catalogNumberRaw as string);
            }
        }

        /// <summary>
        /// Limits how long a web search may run before the catalog falls back to local text
        /// matching.
        /// </summary>
        private readonly DispatcherTimer _fallbackTimer;

        /// <summary>
        /// Identifies this catalog's requests, both to cancel them and to ignore completions that
        /// belong to other callers.
        /// </summary>
        private object _userState = new object();
        #endregion

        #region 
        public ProductCatalog()
        {
            _fallbackTimer = new DispatcherTimer();
            _fallbackTimer.Interval = new TimeSpan(0, 0, 5);
            _fallbackTimer.Tick += OnFallbackTimerTick;
        }

        protected override void ReconfigureConditionAndLoadItemsIfNecessary(bool canLoadItems)
        {
            // With no text, only empty products and the additional condition filter the list.
            if (string.IsNullOrEmpty(TextFilter))
            {
                SetCondition(
                    new[] { new PredicateCondition<Product>(p => !p.Value<bool>(Helper.IsEmptyProductProperty)), AdditionalCondition }
                        .NonNull().ToArray());
                if (canLoadItems)
                {
                    LoadItems();
                }
                return;
            }

            var installId = Properties.Settings.Default.InstallId;
            // Web search runs only when an install id is set and web search has not been turned
            // off.
            if (!installId.IsEmpty() && DeploymentManager.Instance.SearchUsingWebService)
            {
                var searchText = TextFilter.Trim();

                var ts = DeploymentManager.Instance.ToolsService;
                // Cancels any pending request, and removes the handler before adding it so that
                // repeated searches do not subscribe twice.
                ts.CancelAsync(_userState);
                ts.search_articles_v10Completed -= OnSearchArticles_v10Completed;
                ts.search_articles_v10Completed += OnSearchArticles_v10Completed;
                ts.search_articles_v10Async(DeploymentManager.Instance.ToolsServiceApplicationName,
                        DeploymentManager.Instance.ToolsServiceApplicationVersion, installId, searchText, 0,
                        true, int.MaxValue, true, _userState);
                // When loading is deferred the timer is not started, and the current condition
                // stays until the completion handler replaces it.
                if (canLoadItems)
                {
                    _fallbackTimer.Start();
                }
            }
            else
            {
                SetConditionFromTextFilter();
                if (canLoadItems)
                {
                    LoadItems();
                }
            }
        }

        /// <summary>
        /// Extends the base properties with the empty-product property and the favorited flag.
        /// </summary>
        protected override void FillItemsProperties(IList<IProperty> itemsProperties)
        {
            base.FillItemsProperties(itemsProperties);
            itemsProperties.Add(EmptyProperty.Instance);
            itemsProperties.Add(Helper.IsFavoritedProperty.Property);
        }

        /// <summary>
        /// Zero conditions clear the filter, one is used directly and several are combined into a
        /// group.
        /// </summary>
        private void SetCondition(ICondition<Product>[] conditions)
        {
            if (conditions.Length == 0)
            {
                Condition = null;
                return;
            }
            if (conditions.Length == 1)
            {
                Condition = conditions[0];
                return;
            }
            Condition = new ConditionGroup<Product>(conditions);
        }

        private void OnSearchArticles_v10Completed(object sender, search_articles_v10CompletedEventArgs e)
        {
            // Cancelled results and results carrying another user state are ignored, so a
            // superseded search cannot overwrite a newer one.
            if (e.Cancelled)
            {
                return;
            }
            if (!ReferenceEquals(_userState, e.UserState))
            {
                return;
            }

            // remove event handler
            DeploymentManager.Instance.ToolsService.search_articles_v10Completed -= OnSearchArticles_v10Completed;

            // Stopping here keeps the fallback from firing after a result has arrived.
            _fallbackTimer.Stop();

            if (e.Error == null)
            {
                // A null result becomes an empty SKU list, which shows no products instead of
                // every product.
                var articleNumbers = (e.articles == null || e.articles.sku == null)
                    ? new string[0]
                    : e.articles.sku;

                var conditions = new[]
                {
                    new PredicateCondition<Product>(p => !p.Value<bool>(Helper.IsEmptyProductProperty)), AdditionalCondition,
                    new ArticleNumberCondition(articleNumbers)
                };
                SetCondition(conditions.NonNull().ToArray());
            }
            else
            {
                // After an error the error is logged, web search is turned off for later searches,
                // and the current text is matched locally.
                ApplicationLog.Instance.AddException(e.Error);
                DeploymentManager.Instance.SearchUsingWebService = false;
                SetConditionFromTextFilter();
            }
            // Reloads even when the search was started with loading deferred.
            LoadItems();
        }

        /// <summary>
        /// Runs when no completion arrives within five seconds; it cancels the request and turns
        /// web search off for later searches.
        /// </summary>
        private void OnFallbackTimerTick(object sender, EventArgs e)
        {
            DeploymentManager.Instance.ToolsService.CancelAsync(_userState);
            DeploymentManager.Instance.ToolsService.search_articles_v10Completed -= OnSearchArticles_v10Completed;
            DeploymentManager.Instance.SearchUsingWebService = false;
            ApplicationLog.Instance.AddEntry("SearchUsingWebService disabled because query took too long.");
            SetConditionFromTextFilter();
            LoadItems();
            // The timer is stopped last so a single tick does all the fallback work, items reloaded
            // under the text condition as after a failed search.
            _fallbackTimer.Stop();
        }

        /// <summary>
        /// Builds the local filter from the text condition together with the empty-product and
        /// additional conditions.
        /// </summary>
        private void SetConditionFromTextFilter()
        {
            var textCondition = CreateTextCondition();
            var conditions = new ICondition<Product>[]
            {
                new PredicateCondition<Product>(p => !p.Value<bool>(Helper.IsEmptyProductProperty)), AdditionalCondition,
                textCondition
            };
            SetCondition(conditions.NonNull().ToArray());
        }
        #endregion
    }//endclass
}
