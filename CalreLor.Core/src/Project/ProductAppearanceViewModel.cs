/*
 * Wraps a component item as a view model that lists the scene nodes its products can still place
 * in one project view, together with a remaining/total quantity text. Construction and model
 * changes fetch the products through ComponentItem.GetAllProducts. They then subscribe weakly to
 * each product's Appearances collection and to property changes of the relevant nodes, and rebuild
 * Appearances and RemainingQuantity. ReceiveWeakEvent reacts to those subscriptions by rebuilding
 * and asking the switchgear item to recompute component positions. When no node can be listed,
 * Appearances holds one of two shared marker nodes, which the nested TemplateSelector maps to its
 * own templates.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CalreLor.Core.Project
{
    public class ProductAppearanceViewModel : SimpleViewModelBase<ComponentItem>, IWeakEventListener
    {
        #region static

        /// <summary>
        /// Shared marker placed alone in Appearances when there are neither unused nor used nodes;
        /// TemplateSelector recognises it by reference, so it must stay a single instance.
        /// </summary>
        public static readonly ISceneNode<Vector2> NotAvailableSceneNode = new SceneNode<Vector2>();

        /// <summary>
        /// Marker placed alone in Appearances when there are no unused nodes but at least one used
        /// node.
        /// </summary>
        public static readonly ISceneNode<Vector2> AllAreUsedSceneNode = new SceneNode<Vector2>();

        #endregion

        #region constructors

        public ProductAppearanceViewModel(ComponentItem componentItem, double quantity, ProjectView projectView, bool showQuantityText = true)
            : base(componentItem)
        {
            _projectView = projectView;
            _quantity = quantity;

            // Both collections must exist before the update calls below, because ClearAppearances
            // iterates both of them.
            _appearances = new ObservableCollection<ISceneNode<Vector2>>();
            _observedNodes = new HashSet<ISceneNode<Vector2>>();
            ShowQuantityText = showQuantityText;

            // Products are computed once here and passed to all three calls, so they all work on
            // the same list.
            List<Product> components = ComponentItem.GetAllProducts(componentItem.SwitchgearItem.Cabinet, componentItem.CatalogNumberPath,
                                                                     componentItem.Item.Value<bool>(CalreLor.Core.Helper.IsComponentProperty), componentItem.Group);

            // With notify false, the backing fields are written directly, so no change
            // notifications are raised while the object is being built.
            UpdateRemainingQuantity(components, notify: false);
            RegenerateAppearances(components);
            // Subscribes to each product's Appearances collection, so that later additions or
            // removals reach ReceiveWeakEvent.
            RegisterProductAppearanceChanges(components, register: true);
        }

        #endregion

        #region properties

        public double Quantity
        {
            get
            {
                return _quantity;
            }

            set
            {
                SetValue(nameof(Quantity), _quantity != value, value, ref _quantity);
            }
        }

        public double RemainingQuantity
        {
            get
            {
                return _remainingQuantity;
            }

            set
            {
                SetValue(nameof(RemainingQuantity), _remainingQuantity != value, value, ref _remainingQuantity);
            }
        }

        public ProjectView ProjectView
        {
            get
            {
                return _projectView;
            }

            set
            {
                SetValue(nameof(ProjectView), _projectView != value, value, ref _projectView);
            }
        }

        public ObservableCollection<ISceneNode<Vector2>> Appearances
        {
            get
            {
                return _appearances;
            }
        }

        public string QuantityText
        {
            get
            {
                return _quantityText;
            }

            set
            {
                SetValue(nameof(QuantityText), _quantityText != value, value, ref _quantityText);
            }
        }

        /// <summary>
        /// Set only in the constructor; Converter2 passes false to hide the quantity text for
        /// single-product previews.
        /// </summary>
        public bool ShowQuantityText { get; private set; }

        #endregion

        #region IWeakEventListener

        /// <summary>
        /// Receives both kinds of subscription made here: property changes of observed nodes and
        /// collection changes of product Appearances. It returns true in every path to tell the
        /// manager the event was handled.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Once Clear has nulled the model, late events are ignored.
            if(Model == null)
            {
                return true;
            }

            bool regenerate = false;

            // A node property change only matters when the single changed property is Parent; any
            // other property leaves the list as it is.
            if (managerType == typeof(PropertyChangedEventManager))
            {
                if (LorsaRa.Common.Events.Helper.SinglePropertyName(e) == nameof(ISceneNode<Vector2>.Parent))
                {
                    regenerate = true;
                }
            }
            else
            {
                // The only other manager subscribed in this class is the collection change manager
                // on product Appearances, so any addition or removal there triggers a rebuild.
                regenerate = true;
            }

            if (regenerate)
            {
                if(Model != null)
                {
                    // Products are fetched again because the event may have changed which nodes
                    // count as used or unused.
                    List<LorsaRa.Products.Product> components = ComponentItem.GetAllProducts(Model.SwitchgearItem.Cabinet, Model.CatalogNumberPath,
                                                                                              Model.Item.Value<bool>(CalreLor.Core.Helper.IsComponentProperty), Model.Group);

                    RegenerateAppearances(components);
                    UpdateRemainingQuantity(components);

                    // Runs only after a rebuild, once the list and the remaining quantity have
                    // been refreshed.
                    Model.SwitchgearItem.RecomputeComponentPositions();
                    
                }
            }

            return true;

        }

        #endregion

        #region public methods

        /// <summary>
        /// Detaches every node listener before dropping the model, so the nodes stop calling back
        /// into this instance.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            ClearAppearances();
            Model = null;
        }

        #endregion

        #region protected/private methods

        /// <summary>
        /// Moves subscriptions from the old component item to the new one. The old item's products
        /// are fetched again from the old item, so the same nodes and collections that were
        /// subscribed are the ones unsubscribed.
        /// </summary>
        protected override void OnModelChanged(ComponentItem newValue, ComponentItem oldValue)
        {
            base.OnModelChanged(newValue, oldValue);

            if (oldValue != null)
            {
                List<Product> components = ComponentItem.GetAllProducts(oldValue.SwitchgearItem.Cabinet, oldValue.CatalogNumberPath,
                                                                        oldValue.Item.Value<bool>(CalreLor.Core.Helper.IsComponentProperty), oldValue.Group);

                RegisterUsedAppearancesEvents(oldValue, components, register: false);
                RegisterProductAppearanceChanges(components, register: false);
            }

            if (newValue != null)
            {
                List<Product> components = ComponentItem.GetAllProducts(newValue.SwitchgearItem.Cabinet, newValue.CatalogNumberPath,
                                                                        newValue.Item.Value<bool>(CalreLor.Core.Helper.IsComponentProperty), newValue.Group);

                // Subscription comes before the rebuild, so collection changes of the new products
                // are caught from this point on.
                RegisterProductAppearanceChanges(components, register: true);
                RegenerateAppearances(components);
                UpdateRemainingQuantity(components);
            }
            else
            {
                // With no model, the list and the observed set are simply emptied.
                ClearAppearances();
            }
        }

        /// <summary>
        /// No commands are created.
        /// </summary>
        protected override void InitCommands()
        {
            
        }

        /// <summary>
        /// Quantity feeds the text, and ProjectView decides which nodes count as used or unused.
        /// Both cases fetch the products again and rebuild the list and the remaining quantity in
        /// the same way.
        /// </summary>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (Model != null)
            {
                if(propertyName == nameof(Quantity))
                {
                    List<Product> components = ComponentItem.GetAllProducts(Model.SwitchgearItem.Cabinet, Model.CatalogNumberPath,
                                                                            Model.Item.Value<bool>(CalreLor.Core.Helper.IsComponentProperty), Model.Group);

                    RegenerateAppearances(components);
                    UpdateRemainingQuantity(components);
                }
                else if(propertyName == nameof(ProjectView))
                {
                    List<Product> components = ComponentItem.GetAllProducts(Model.SwitchgearItem.Cabinet, Model.CatalogNumberPath,
                                                                            Model.Item.Value<bool>(CalreLor.Core.Helper.IsComponentProperty), Model.Group);

                    RegenerateAppearances(components);
                    UpdateRemainingQuantity(components);
                }
            }
        }

        /// <summary>
        /// Rebuilds Appearances from scratch. It clears all listeners and items, re-observes the
        /// used nodes, fills the list with the unused nodes or one marker, and observes every
        /// listed node.
        /// </summary>
        private void RegenerateAppearances(List<Product> components)
        {
            ClearAppearances();

            var componentItem = Model;

            if (TypeHelper.IsNull(componentItem))
            {
                // Called when clearing.

                return;
            }

            // Observing the used nodes means a Parent change on any of them triggers a rebuild,
            // even though they are not listed.
            IList<ISceneNode<Vector2>> usedAppearances = RegisterUsedAppearancesEvents(componentItem, components, register: true);
            List<ISceneNode<Vector2>> availableAppearances = componentItem.GetUnusedAppearanceNodesOfFirst(ProjectView, false, components);

            // Example: no unused nodes and two used nodes give a single AllAreUsedSceneNode; no
            // unused and no used nodes give NotAvailableSceneNode. Markers are never observed.
            if(availableAppearances.IsNullOrEmpty())
            {
                if(usedAppearances.IsNullOrEmpty())
                {
                    Appearances.Add(NotAvailableSceneNode);
                }
                else
                {
                    Appearances.Add(AllAreUsedSceneNode);
                }
            }
            else
            {
                // Adds the whole list of unused nodes, then observes each listed node;
                // StartObserving skips any node that is already observed.
                Appearances.Add(availableAppearances);

                foreach (ISceneNode<Vector2> appearance in Appearances)
                {
                    StartObserving(appearance, start: true);
                }
            }

            // For items that allow a cutting length, every node returned by
            // GetUnusedAppearanceNodes with a null product list is observed as well. The variable
            // is reused to hold these unused nodes, and nothing is added to Appearances here.
            if (CalreLor.Core.Helper.AllowCuttingLength(componentItem.Item))
            {
                usedAppearances = componentItem.GetUnusedAppearanceNodes(ProjectView, false, null);

                foreach (ISceneNode<Vector2> appearance in usedAppearances)
                {
                    StartObserving(appearance, start: true);
                }
            }
        }

        /// <summary>
        /// Listeners are removed for the listed items and for the observed set, because the set can
        /// hold used nodes that never appear in Appearances.
        /// </summary>
        private void ClearAppearances()
        {
            foreach(var appearance in Appearances)
            {
                PropertyChangedEventManager.RemoveListener(appearance, this, string.Empty);
            }

            Appearances.Clear();

            foreach (var appearance in _observedNodes)
            {
                PropertyChangedEventManager.RemoveListener(appearance, this, string.Empty);
            }

            _observedNodes.Clear();
        }

        /// <summary>
        /// In this class only the constructor passes notify false. The remaining quantity comes
        /// from GetUnusedQuantity for the current ProjectView, and it is 0 when there is no model.
        /// </summary>
        private void UpdateRemainingQuantity(List<LorsaRa.Products.Product> components, bool notify = true)
        {
            var componentItem = Model;

            if (TypeHelper.IsNull(componentItem))
            {
                if (notify)
                {
                    RemainingQuantity = 0d;
                }
                else
                {
                    _remainingQuantity = 0d;
                }
            }
            else
            {
                if (notify)
                {
                    RemainingQuantity = componentItem.GetUnusedQuantity(ProjectView, components);
                }
                else
                {
                    _remainingQuantity = componentItem.GetUnusedQuantity(ProjectView, components);
                }
            }


            // The text is refreshed in the same notify mode, so it always matches the quantity
            // just computed.
            UpdateQuantityText(notify);
        }

        /// <summary>
        /// Example: a remaining quantity of 2 and a quantity of 5 give "2/5". The numbers use the
        /// current culture, so 2.5 may appear as "2,5".
        /// </summary>
        private void UpdateQuantityText(bool notify = true)
        {
            if (notify)
            {
                QuantityText = $"{RemainingQuantity}/{Quantity}";
            }
            else
            {
                _quantityText = $"{RemainingQuantity}/{Quantity}";
            }
        }

        /// <summary>
        /// Starts or stops observing the nodes already used in the current view and returns them.
        /// It returns null when there is no item; RegenerateAppearances uses the result to choose
        /// between the two markers.
        /// </summary>
        private IList<ISceneNode<Vector2>> RegisterUsedAppearancesEvents(ComponentItem componentItem, List<Product> components, bool register)
        {
            if (componentItem == null)
            {
                return null;
            }

            var usedAppearances = componentItem.GetUsedAppearanceNodes(ProjectView, components);

            if (usedAppearances != null)
            {
                foreach (var appearance in usedAppearances)
                {
                    StartObserving(appearance, register);
                }
            }

            return usedAppearances;
        }

        /// <summary>
        /// Removing before adding keeps a product collection from getting a second listener when
        /// this runs twice for the same product. With register false it only unsubscribes, and a
        /// null or empty list does nothing.
        /// </summary>
        private void RegisterProductAppearanceChanges(List<Product> components, bool register)
        {
            if (components.IsNullOrEmpty())
            {
                return;
            }

            foreach (var component in components)
            {
                CollectionChangedEventManager.RemoveListener(component.Appearances, this);

                if (register)
                {
                    CollectionChangedEventManager.AddListener(component.Appearances, this);
                }
            }
        }

        /// <summary>
        /// The set guards against duplicate subscriptions: for example, a listed node observed
        /// again in the cutting-length pass still gets only one listener. Stopping removes the
        /// listener and drops the node from the set.
        /// </summary>
        private void StartObserving(ISceneNode<Vector2> sceneNode, bool start)
        {
            if (start)
            {
                if (_observedNodes.Add(sceneNode))
                {
                    PropertyChangedEventManager.AddListener(sceneNode, this, string.Empty);
                }
            }
            else
            {
                PropertyChangedEventManager.RemoveListener(sceneNode, this, string.Empty);

                _observedNodes.Remove(sceneNode);
            }
        }

        #endregion

        #region fields

        private string _quantityText;
        /// <summary>
        /// Every node with a live property listener, including used nodes not shown in Appearances;
        /// ClearAppearances empties it.
        /// </summary>
        private HashSet<ISceneNode<Vector2>> _observedNodes;
        /// <summary>
        /// Bound list holding either the unused nodes or a single marker node.
        /// </summary>
        private ObservableCollection<ISceneNode<Vector2>> _appearances;
        private ProjectView _projectView;
        private double _remainingQuantity;
        private double _quantity;

        #endregion

        #region nested types

        /// <summary>
        /// Multi-binding converter that creates a fresh view model from a component item, its
        /// quantity and the project view, in that order. Any other number or type of values gives
        /// null, and ConvertBack throws.
        /// </summary>
        public class Converter : IMultiValueConverter
        {
            #region interface IMultiValueConverter

            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                if (values != null && values.Length == 3)
                {
                    if (values[0] is ComponentItem && values[1] is double && values[2] is ProjectView)
                    {
                        var componentItem = values[0] as ComponentItem;
                        // Unboxing is safe here because the type check above has already confirmed
                        // the value is a double.
                        double quantity = (double)values[1];

                        ProjectView projectView = (ProjectView)values[2];

                        return new ProductAppearanceViewModel(componentItem, quantity, projectView);
                    }
                }

                return null;
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                throw new System.NotImplementedException();
            }

            #endregion

            #region properties

            public static Converter Instance = new Converter();

            #endregion
        }

        /// <summary>
        /// Builds a preview view model for a single product, taking values[1] as the ProjectView
        /// and values[0] as the Product. The Model view gives null, as does any other shape of
        /// input.
        /// </summary>
        public class Converter2 : IMultiValueConverter
        {
            #region interface IMultiValueConverter

            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                if (values != null && values.Length == 2)
                {
                    if (values[1] is ProjectView)
                    {
                        var projectView = (ProjectView)values[1];

                        if(projectView == ProjectView.Model)
                        {
                            return null;
                        }

                        Product product = values[0] as Product;

                        // The product is wrapped in a new switchgear item and component item with
                        // quantity 1, and the quantity text is hidden.
                        return new ProductAppearanceViewModel(new ComponentItem(new SwitchgearItem(product), null, product, 1d),
                                                              1, projectView, showQuantityText: false);
                    }
                }

                return null;
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                throw new System.NotImplementedException();
            }

            #endregion

            #region properties

            public static Converter2 Instance = new Converter2();

            #endregion
        }

        public class TemplateSelector : DataTemplateSelector
        {
            #region constructors

            /// <summary>
            /// Looks up the three templates once through Application.Current. FindResource throws
            /// when a key is missing, so the application and its resources must exist before the
            /// shared Instance is first created.
            /// </summary>
            public TemplateSelector()
            {
                _naTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(CalreLorInitialization), "NotAvailableTemplate")) as DataTemplate;
                _enabledViewerTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(CalreLorInitialization), "EnabledSymbolViewerTemplate")) as DataTemplate;
                _allSymbolsUsedTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(CalreLorInitialization), "AllSymbolsUsedTemplate")) as DataTemplate;
            }

            #endregion

            #region interface

            /// <summary>
            /// Shared selector; creating it runs the resource lookups in the constructor.
            /// </summary>
            public static readonly TemplateSelector Instance = new TemplateSelector();

            #endregion

            #region DataTemplateSelector

            /// <summary>
            /// Compares the item by reference against the two shared markers, and any real scene
            /// node gets the enabled viewer template. Example: a list holding only
            /// AllAreUsedSceneNode shows the all-symbols-used template.
            /// </summary>
            public override DataTemplate SelectTemplate(object item, DependencyObject container)
            {
                if (item == NotAvailableSceneNode)
                {
                    return _naTemplate;
                }
                else if(item == AllAreUsedSceneNode)
                {
                    return _allSymbolsUsedTemplate;
                }

                return _enabledViewerTemplate;
            }

            #endregion

            #region fields

            private DataTemplate _naTemplate;
            private DataTemplate _enabledViewerTemplate;
            private DataTemplate _allSymbolsUsedTemplate;

            #endregion
        }

        #endregion
    }
}
