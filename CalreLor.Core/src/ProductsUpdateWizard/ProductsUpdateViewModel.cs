/*
 * Builds a wizard page that shows how the products stored in a project differ from their database
 * versions, and applies the rows the user has ticked. Three arrays set through dependency
 * properties hold the rows: removed components, removed enclosures and changed items. Each row is
 * an Item that carries an IsEnabled flag. A ChangedItem collects property differences through
 * CheckPropertyValueChange and appearance differences through CheckApearaceChanges, which rely on
 * the static SkipProperty and GetUpdatedAppearances. OnApply opens one transaction on the
 * project's action stack, removes products, replaces cabinets with default ones, writes the new
 * property values and rebuilds the changed photo and symbol appearances. It then navigates back
 * and clears the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using LorsaRa.UI.WPF.MVVM;
using LorsaRa.UI.WPF.PropertyDefinitions;
using CalreLor.Core.Project;

namespace CalreLor.Core.ProductsUpdateWizard
{
    /// <summary>
    /// View model for the update page; the row arrays and the column definitions of its two tables
    /// are dependency properties, so bindings see when they are replaced.
    /// </summary>
    public class ProductsUpdateViewModel : ViewModelBase<object>
    {
        /// <summary>
        /// One table row: a switchgear item, the products the row covers and the user's opt-in flag
        /// that OnApply checks before acting on the row.
        /// </summary>
        public class Item : NotifyPropertyChange
        {
            private bool _isEnabled;
            private SwitchgearItem _switchgearItem = null;
            /// <summary>
            /// A set, so adding the same product again has no effect; its enumeration order is
            /// unspecified, so Product picks any one of several products.
            /// </summary>
            private HashSet<Product> _products = null;

            public Item(SwitchgearItem switchgearItem, Product product, bool isEnabled)
            {
                ValidationHelper.ValidateNonNullArgument(switchgearItem, "switchgearItem");
                ValidationHelper.ValidateNonNullArgument(product, nameof(product));

                _switchgearItem = switchgearItem;
                _products = new HashSet<Product>();
                _products.Add(product);
                _isEnabled = isEnabled;
            }

            /// <summary>
            /// Starts with no product, so Product returns null and Products is empty until
            /// AddProduct is called.
            /// </summary>
            public Item(SwitchgearItem switchgearItem, bool isEnabled)
            {
                ValidationHelper.ValidateNonNullArgument(switchgearItem, "switchgearItem");

                _switchgearItem = switchgearItem;
                _products = new HashSet<Product>();
                _isEnabled = isEnabled;
            }

            public SwitchgearItem SwitchgearItem
            {
                get { return _switchgearItem; }
            }

            public IEnumerable<Product> Products
            {
                get { return _products; }
            }

            /// <summary>
            /// First product of the set, or null; the table columns read catalog number and name
            /// through this property.
            /// </summary>
            public Product Product
            {
                get { return _products.FirstOrDefault(); }
            }

            public bool IsEnabled
            {
                get => _isEnabled;
                set => SetValue(nameof(IsEnabled), _isEnabled != value, value, ref _isEnabled, true);
            }

            public bool ContainsProduct(Product product)
            {
                return _products.Contains(product);
            }

            public void AddProduct(Product product)
            {
                _products.Add(product);
            }
        }

        /// <summary>
        /// Row for a product whose data differs from the database; the base constructor is always
        /// called with true, so every changed row starts ticked.
        /// </summary>
        public class ChangedItem : Item
        {
            public static readonly IProperty ChangedPropertiesProperty;

            static ChangedItem()
            {
                // Column definition that shows the ChangedProperties list; it is named from the
                // "ApplicationVersionChanges" resource and marked read-only.
                ChangedPropertiesProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ChangedItem>(nameof(ChangedProperties), true, false, null);
                LorsaRa.Common.Metadata.Name[ChangedPropertiesProperty.Metadata] = ResourceValue<string>.GetValue("ApplicationVersionChanges");
                LorsaRa.Common.Metadata.IsReadOnly[ChangedPropertiesProperty.Metadata] = true;
            }

            /// <summary>
            /// Records the first change at once; the other constructors start with empty change
            /// lists.
            /// </summary>
            public ChangedItem(SwitchgearItem switchgear, Product product, IProperty property, object oldValue, object newValue)
                : base(switchgear, product, true)
            {
                ValidationHelper.ValidateNonNullArgument(property, nameof(property));

                ChangedProperties = new List<Tuple<IProperty, object, object>>();
                ChangedAppearances = new List<ImageAppearance>();
                Add(product, property, oldValue, newValue);
            }

            public ChangedItem(SwitchgearItem switchgear, Product product)
                : base(switchgear, product, true)
            {
                ChangedProperties = new List<Tuple<IProperty, object, object>>();
                ChangedAppearances = new List<ImageAppearance>();
            }

            public ChangedItem(SwitchgearItem switchgear)
                : base(switchgear, true)
            {
                ChangedProperties = new List<Tuple<IProperty, object, object>>();
                ChangedAppearances = new List<ImageAppearance>();
            }

            /// <summary>
            /// Wraps the property in a new Owner holding a copy of its metadata plus an
            /// "OriginalProperty" entry that points back to the real property, which OnApply uses
            /// to write the value. Each tuple is (wrapper, old project value, new database value),
            /// and the product joins the row's set, so one change found on several products builds
            /// up their set.
            /// </summary>
            public void Add(Product product, IProperty property, object oldValue, object newValue)
            {
                ValidationHelper.ValidateNonNullArgument(property, nameof(property));

                var propertyOwner = new Owner();
                // Cleared first, so the wrapper's metadata holds only what is copied from the real
                // property.
                propertyOwner.Metadata.Clear();
                property.Metadata.CopyTo(propertyOwner.Metadata);
                propertyOwner.Metadata["OriginalProperty"] = property;

                ChangedProperties.Add(Tuple.Create<IProperty, object, object>(propertyOwner, oldValue, newValue));
                AddProduct(product);
            }

            public List<Tuple<IProperty, object, object>> ChangedProperties { get; private set; }

            public List<ImageAppearance> ChangedAppearances { get; private set; }

            /// <summary>
            /// Ignores properties named in the skip set, then compares the project and database
            /// values with Helper.AreValuesEqual. For example, a project value of 10 against a
            /// database value of 12 records (wrapper, 10, 12), and OnApply later writes 12 to the
            /// product.
            /// </summary>
            public void CheckPropertyValueChange(IProperty property, Product projectProduct, Product databaseProduct)
            {                
                if (SkipProperty(property))
                    return;

                object projectValue = property[projectProduct];
                object databaseValue = property[databaseProduct];
                if (Helper.AreValuesEqual(projectValue, databaseValue))
                    return;

                Add(projectProduct, property, projectValue, databaseValue);
            }

            /// <summary>
            /// When any appearance differs, records a placeholder EmptyProperty named by the
            /// "Symbols" resource so the row shows a symbol change. OnApply skips EmptyProperty
            /// entries when it writes values and applies ChangedAppearances separately.
            /// </summary>
            public void CheckApearaceChanges(Product projectProduct, Product databaseProduct)
            {
                IList<ImageAppearance> updatedAppearances = GetUpdatedAppearances(projectProduct, databaseProduct);
                if (updatedAppearances.IsNullOrEmpty())
                    return;

                EmptyProperty symbolsProperty = new EmptyProperty();
                LorsaRa.Common.Metadata.Name[symbolsProperty.Metadata] = ResourceValue<string>.GetValue("Symbols");

                Add(projectProduct, symbolsProperty, null, null);
                ChangedAppearances.Add(updatedAppearances);
            }

            
        }

        public static readonly DependencyProperty RemovedComponentsProperty = DependencyProperty.Register(
            nameof(RemovedComponents),
            typeof(Item[]),
            typeof(ProductsUpdateViewModel));

        public static readonly DependencyProperty RemovedEnclosuresProperty = DependencyProperty.Register(
           nameof(RemovedEnclosures),
           typeof(Item[]),
           typeof(ProductsUpdateViewModel));

        public static readonly DependencyProperty ChangedItemsProperty = DependencyProperty.Register(
          nameof(ChangedItems),
          typeof(ChangedItem[]),
          typeof(ProductsUpdateViewModel));

        public static readonly DependencyProperty ProjectProperty = DependencyProperty.Register(
          nameof(Project),
          typeof(Project.Project),
          typeof(ProductsUpdateViewModel));

        public static readonly DependencyProperty ChangedItemsPropertiesProperty = DependencyProperty.Register(
         nameof(ChangedItemsProperties),
         typeof(ObservableCollection<IProperty>),
         typeof(ProductsUpdateViewModel));

        public static readonly DependencyProperty RemovedItemsPropertiesProperty = DependencyProperty.Register(
        nameof(RemovedItemsProperties),
        typeof(ObservableCollection<IProperty>),
        typeof(ProductsUpdateViewModel));

        private Project.Project _project = null;

        /// <summary>
        /// Property names never compared; matched against IProperty.Name with the default
        /// case-sensitive string comparer.
        /// </summary>
        private static HashSet<string> _skippedProperties;

        static ProductsUpdateViewModel()
        {
            _skippedProperties = new HashSet<string>();
            _skippedProperties.Add("MandatoryAccessories");
            _skippedProperties.Add("Container");
            _skippedProperties.Add("Content");
            _skippedProperties.Add("Id");
            _skippedProperties.Add("Appearances");
            _skippedProperties.Add("MandatoryAccessories");
            _skippedProperties.Add("Groups");
            _skippedProperties.Add("UsedLength");
            _skippedProperties.Add("CatalogNumber");
            _skippedProperties.Add("Specification");
            _skippedProperties.Add("IsFavorited");
        }

        /// <summary>
        /// Builds the two column sets. The changed table shows the catalog number and name of
        /// Item.Product, an "Update" check box bound to IsEnabled and the change list. The removed
        /// tables show only catalog number and name. The argument goes to _project, which
        /// UpdateAppearances uses, while OnApply reads the Project dependency property.
        /// </summary>
        public ProductsUpdateViewModel(Project.Project project)
        {
            ValidationHelper.ValidateNonNullArgument(project, "project");

            var changedPropertis = new ObservableCollection<IProperty>();
            var enableProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Item>(nameof(Item.IsEnabled), true, false, null);
            LorsaRa.Common.Metadata.Name[enableProperty.Metadata] = ResourceValue<string>.GetValue("Update");
            LorsaRa.UI.WPF.PropertyDefinitions.Metadata.ShowEditorDirectly[enableProperty.Metadata] = true;

            // The same parent property roots the sub-property columns of both tables.
            var productsProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Item>(nameof(Item.Product), true, false, null);
            changedPropertis.Add(LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(productsProperty, Helper.CatalogNumberProperty.Property, null));
            changedPropertis.Add(LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(productsProperty, ItemWithNameDescription.NameProperty, null));
            changedPropertis.Add(enableProperty);
            changedPropertis.Add(ChangedItem.ChangedPropertiesProperty);
            ChangedItemsProperties = changedPropertis;

            ObservableCollection<IProperty> removedPropert = new ObservableCollection<IProperty>();
            removedPropert.Add(LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(productsProperty, Helper.CatalogNumberProperty.Property, null));
            removedPropert.Add(LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(productsProperty, ItemWithNameDescription.NameProperty, null));
            RemovedItemsProperties = removedPropert;

            LorsaRa.UI.WPF.MVVM.Helper.SetWindowData(this, ResourceValue<string>.GetValue("UpdateAvailable"), null);
            _project = project;
        }

        public Item[] RemovedEnclosures
        {
            get { return (Item[])GetValue(RemovedEnclosuresProperty); }
            set { SetValue(RemovedEnclosuresProperty, value); }
        }

        public Item[] RemovedComponents
        {
            get { return (Item[])GetValue(RemovedComponentsProperty); }
            set { SetValue(RemovedComponentsProperty, value); }
        }

        public ChangedItem[] ChangedItems
        {
            get { return (ChangedItem[])GetValue(ChangedItemsProperty); }
            set { SetValue(ChangedItemsProperty, value); }
        }

        public Project.Project Project
        {
            get { return (Project.Project)GetValue(ProjectProperty); }
            set { SetValue(ProjectProperty, value); }
        }

        public ObservableCollection<IProperty> ChangedItemsProperties
        {
            get { return (ObservableCollection<IProperty>)GetValue(ChangedItemsPropertiesProperty); }
            set { SetValue(ChangedItemsPropertiesProperty, value); }
        }

        public ObservableCollection<IProperty> RemovedItemsProperties
        {
            get { return (ObservableCollection<IProperty>)GetValue(RemovedItemsPropertiesProperty); }
            set { SetValue(RemovedItemsPropertiesProperty, value); }
        }

        /// <summary>
        /// Matches by name only, so any property with a listed name is skipped whatever its owner.
        /// </summary>
        public static bool SkipProperty(IProperty property)
        {
            return _skippedProperties.Contains(property.Name);
        }

        /// <summary>
        /// Walks the database product's image appearances. A "foto" image counts as changed when no
        /// project "foto" image has the same Uri value. A symbol-type tag counts as changed when
        /// the project has no scene-node appearance with that tag, or when the database Uri carries
        /// a checksum that differs, ignoring case, from the one stored on the project scene node.
        /// So "AB12" against "ab12" is no change. Appearances with other tags are ignored.
        /// </summary>
        public static IList<ImageAppearance> GetUpdatedAppearances(Product projectProduct, Product databaseProduct)
        {
            var change = new List<ImageAppearance>();

            foreach (ImageAppearance databaseProductAppearance in databaseProduct.Appearances.OfType<ImageAppearance>())
            {
                if (object.Equals("foto", databaseProductAppearance.Tag))
                {
                    if (!projectProduct.Appearances.OfType<ImageAppearance>().Where(a => object.Equals("foto", a.Tag)).Any(ia => ia.Uri?.Value == databaseProductAppearance.Uri?.Value))
                        change.Add(databaseProductAppearance);
                }

                else if (FileProvider.Instance.IsSymbolType(databaseProductAppearance.Tag as string))
                {
                    // Only the first project appearance with the tag is compared, although
                    // UpdateSymbolAppearance later replaces every appearance with that tag.
                    var appearance = projectProduct.Appearances.OfType<SceneNodeAppearance<Vector2>>().FirstOrDefault(a => object.Equals(databaseProductAppearance.Tag, a.Tag));
                    if (appearance == null)
                        change.Add(databaseProductAppearance);

                    else
                    {
                        // A symbol whose database Uri has no checksum is not reported as changed
                        // once a matching project appearance exists.
                        var fileUri = databaseProductAppearance.Uri as UriWithCheckSum;
                        if (fileUri != null)
                        {
                            string checkSum = appearance.SceneNode.Value<string>(Helper.SourceFileCheckSumProperty);
                            if (!string.Equals(checkSum, fileUri.CheckSum, StringComparison.OrdinalIgnoreCase))
                            {
                                change.Add(databaseProductAppearance);
                            }
                        }
                    }
                }
            }

            return change;
        }

        /// <summary>
        /// Registers the Apply and Cancel commands with their resource captions.
        /// </summary>
        protected override void InitCommands()
        {
            Commands.Add(OnApply, null, "Apply", ResourceValue<string>.GetValue("Apply"), null);
            Commands.Add(OnCancel, null, "Cancel", ResourceValue<string>.GetValue("Cancel"), null);
        }

        /// <summary>
        /// Leaves the page without applying anything, then clears its data.
        /// </summary>
        private void OnCancel()
        {
            NavigateBack(false);
            Clear();
        }

        private void OnApply()
        {
            //use variable to prevent setting property to null when setting Data to null
            var project = Project;
            // Without a project nothing is applied and the page stays open, because this returns
            // before NavigateBack.
            if (project == null)
                return;

            // Every edit below is made inside this one transaction, which ends when the using
            // block disposes it.
            using (var context = project.ActionStack.BeginTransaction(ResourceValue<string>.GetValue("CheckProductsAgainstDB")))
            {
                if (RemovedComponents != null)
                {
                    foreach (var missingComponent in RemovedComponents)
                    {
                        if (missingComponent.IsEnabled)
                        {
                            // Removes every occurrence of the row's first product from its
                            // switchgear item; First throws on an empty set, so this needs an Item
                            // built with a product.
                            missingComponent.SwitchgearItem.RemoveAllProducts(missingComponent.Products.First());
                        }
                    }
                }

                if (RemovedEnclosures != null)
                {
                    foreach (var removedEnclosure in RemovedEnclosures)
                    {
                        if (removedEnclosure.IsEnabled)
                        {
                            // Each ticked removed enclosure gets a freshly created default cabinet
                            // in place of its current cabinet.
                            Product newCabinet = Helper.CreateDefaultCabinet();
                            project.ReplaceCabinet(newCabinet, removedEnclosure.SwitchgearItem.Cabinet, removedEnclosure.SwitchgearItem);
                        }
                    }
                }

                if (ChangedItems != null)
                {
                    foreach (var changedItem in ChangedItems)
                    {
                        if (changedItem.IsEnabled)
                        {
                            foreach (var changedPropertyInfo in changedItem.ChangedProperties)
                            {
                                // Recovers the real property that ChangedItem.Add stored in the
                                // wrapper's metadata.
                                var originalProperty = changedPropertyInfo.Item1.Metadata["OriginalProperty"] as IProperty;
                                //dont update property when he doesnt exist
                                if (originalProperty is EmptyProperty)
                                    continue;

                                //update properties for every product
                                foreach (var product in changedItem.Products)
                                {
                                    // Item3 is the database value, and it is written to every
                                    // product the row covers, not just the one shown.
                                    originalProperty[product] = changedPropertyInfo.Item3;
                                }
                            }

                            // Appearances are rebuilt after the property values, inside the same
                            // transaction.
                            UpdateAppearances(changedItem, context.Transaction);
                        }

                    }
                }
            }

            // Runs after the transaction has been disposed, so the page closes only once all edits
            // are recorded.
            NavigateBack(false);
            Clear();
        }

        /// <summary>
        /// Sends each stored appearance to the photo or symbol updater by its tag, rebuilding
        /// symbols in white. When any appearance changed, it refreshes each product's electric
        /// description and position label. It then runs ConvertAppearances on every product of the
        /// row with the open transaction, even when no appearance changed.
        /// </summary>
        private void UpdateAppearances(ChangedItem item, LorsaRa.Common.Actions.Transaction transaction)
        {
            foreach (ImageAppearance ap in item.ChangedAppearances)
            {
                if (object.Equals("foto", ap.Tag))
                {
                    UpdateImageAppearance(item, ap);
                }
                else if (FileProvider.Instance.IsSymbolType(ap.Tag as string))
                {
                    UpdateSymbolAppearance(item, ap, LorsaRa.Common.Colors.Colors.White); //we dont have color, so these nodes will have fixed color
                }
            }

            //electric description and product position parts of add on products needs to be updated
            if (!item.ChangedAppearances.IsNullOrEmpty())
            {
                foreach (var product in item.Products)
                {
                    //electric description
                    Helper.UpdateElectricDescriptionAppearance(product);
                    //product position label
                    Helper.UpdateProductPositionAppearance(product);
                }
            }

            //update textures and style of productparts
            foreach (var product in item.Products)
            {
                Helper.ConvertAppearances(_project, transaction, product, true);
            }
        }

        /// <summary>
        /// For each product, collects every scene-node appearance with the database tag. If none
        /// exists, a clone of the database appearance is added. Otherwise it needs a checksum Uri
        /// and a resolvable file, rebuilds the appearances from that file and swaps them in by
        /// position. For example, 3 present appearances and 3 new ones pair up as 0–0, 1–1, 2–2; if
        /// the file yields 2, the product is left unchanged.
        /// </summary>
        private static void UpdateSymbolAppearance(ChangedItem item, ImageAppearance databaseProductAppearance, IColor color)
        {
            foreach (var product in item.Products)
            {
                //get all appearances with this check sum, some appearances are layer visibility, some general settings...
                SceneNodeAppearance<Vector2>[] presentSymbolAppearances = (from a in product.Appearances.OfType<SceneNodeAppearance<Vector2>>()
                                                                           where object.Equals(databaseProductAppearance.Tag, a.Tag)
                                                                           select a).ToArray();

                if (presentSymbolAppearances.IsNullOrEmpty())
                {
                    product.Appearances.Add(databaseProductAppearance.CloneOrDefault<ImageAppearance>(null));
                    continue;
                }

                var fileUri = databaseProductAppearance.Uri as UriWithCheckSum;
                if (fileUri == null)
                    continue;

                // Transformations are captured before anything is replaced, so each new node keeps
                // the placement of the node it replaces; a missing scene node gives a null entry.
                var matrices = presentSymbolAppearances.Select(a => a.SceneNode?.Transformation.ToMatrixD2()).ToArray();

                var checkSum = fileUri.CheckSum;
                // The name returned by ReplaceDwgDxf is both resolved to a full path and passed on
                // as the original file name.
                var originalFileName = FileProvider.ReplaceDwgDxf(fileUri.Value.OriginalString);

                var fileName = FileProvider.Instance.GetFullPath(originalFileName);
                // An unresolved path leaves this product's symbol untouched.
                if (fileName == null)
                    continue;

                //get all appearances created from change symbol
                SceneNodeAppearance<Vector2>[] newSymbolAppearances = Helper.CreateAppearancesFromDxfFile(fileName, originalFileName, checkSum, product, databaseProductAppearance.Tag as string, color).OfType<SceneNodeAppearance<Vector2> >().ToArray();

                // Without equal counts there is no positional pairing, so the product is skipped
                // rather than partly updated.
                if (newSymbolAppearances.Length != matrices.Length)
                    continue;

                for (int i = 0; i < newSymbolAppearances.Length; ++i)
                {
                    newSymbolAppearances[i].SceneNode.Transformation = matrices[i];

                    // Replacing at the same index keeps the order of the product's appearance
                    // list.
                    var index = product.Appearances.IndexOf(presentSymbolAppearances[i]);
                    product.Appearances[index] = newSymbolAppearances[i];

                    // The new scene node also takes the old one's slot among its parent's
                    // children; a node without a parent is replaced only in the appearance list.
                    var parent = presentSymbolAppearances[i].SceneNode.Parent;
                    if (parent != null)
                        parent.Children[parent.Children.IndexOf(presentSymbolAppearances[i].SceneNode)] = newSymbolAppearances[i].SceneNode;
                }

                
            }
        }

        /// <summary>
        /// For each product, only the first "foto" image gets the database Uri; a product without
        /// one receives a clone of the database appearance.
        /// </summary>
        private static void UpdateImageAppearance(ChangedItem item, ImageAppearance databaseProductAppearance)
        {
            foreach (var product in item.Products)
            {
                var imageAp = product.Appearances.OfType<ImageAppearance>().FirstOrDefault(a => object.Equals("foto", a.Tag));
                if (imageAp == null)
                {
                    product.Appearances.Add(databaseProductAppearance.CloneOrDefault<ImageAppearance>(null));
                }
                else
                {
                    imageAp.Uri = databaseProductAppearance.Uri;
                }
            }
        }
    }
}
