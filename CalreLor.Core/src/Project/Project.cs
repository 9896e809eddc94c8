/*
 * Holds the data of one project: its switchgear (enclosure) items, each with a Model, Scheme and
 * ThreePoleScheme scene, plus one-pole and three-pole scheme link lists and report settings. Every
 * recorded change passes through an undo/redo ActionStack: add and remove operations open
 * ActionStack transactions, DoOnPropertyChanged records changes that pass its filters, and
 * OnSubChanged rejects enclosure-list edits made outside a transaction or suppression. New
 * projects come from CreateInitialized. Loaded projects are built by the nested Activator and then
 * upgraded by OnActivated, which runs one step for each older file format. Serialize first
 * deduplicates and trims scene data through OptimizeNodes, then writes the lists under the same
 * names that Activator.FillProperties reads back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using LorsaRa.Common;
using LorsaRa.Common.Actions;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.XML;
using LorsaRa.Data;
using LorsaRa.Data.Project;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using CalreLor.Core.AutomaticNumbering;
using CalreLor.Core.Report;
using CalreLor.Core.TemperatureCalculations;

namespace CalreLor.Core.Project
{
    /// <summary>
    /// Implements IDeserializable, and the nested Activator builds instances when a file is read,
    /// so no public constructor is needed; callers obtain a fresh project through
    /// CreateInitialized.
    /// </summary>
    public class Project : LorsaRa.Data.Project.Project, IDeserializable
    {
        #region Fields

        /// <summary>
        /// Link list for the one-pole scheme; FillProperties replaces a missing value with an empty
        /// list, so after loading it is non-null and registered for sub-change notifications.
        /// </summary>
        private NotifyChangeList<NodeLink> _onePoleSchemeLinks;
        /// <summary>
        /// Link list for the three-pole scheme, handled exactly like the one-pole list during
        /// construction and loading.
        /// </summary>
        private NotifyChangeList<NodeLink> _threePoleSchemeLinks;

        /// <summary>
        /// Changes that come from inside this object are filtered out in DoOnPropertyChanged, so
        /// edits to report settings never enter the undo history.
        /// </summary>
        private ReportSettingsData _reportSettings;

        /// <summary>
        /// Undo/redo history; the constructor attaches a predicate that hides noisy property names,
        /// and CreateInitialized clears the stack once setup is done.
        /// </summary>
        private readonly ActionStack _actionStack;

        /// <summary>
        /// Filled only from files older than format 17 (see FillProperties). OnActivated then
        /// repairs its entries and drops those that cannot be repaired.
        /// </summary>
        private List<CalculationData> _temperatureCalculationData;

        /// <summary>
        /// Its Current item is the default target for AddProduct and for every removal made by
        /// RemoveAll.
        /// </summary>
        private NotifyChangeListWithCurrent<SwitchgearItem> _enclosureItems;

        /// <summary>
        /// Page border meshes keyed by width, height and header position. Within this class,
        /// entries are only ever added, and matching requests get the same mesh instance back.
        /// </summary>
        private readonly List<Tuple<double, double, bool, PolylineMesh>> _pageBorderGeometryCache;

        /// <summary>
        /// Owned bitmap: the setter disposes the previous value whenever a different one is
        /// assigned.
        /// </summary>
        private Bitmap _thumbnail;

        /// <summary>
        /// Property names that the undo stack ignores; filled once by the static constructor and
        /// shared by all instances.
        /// </summary>
        private static HashSet<string> _skippedProperties;

        #endregion

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="CalreLor.Core.Project.Project"/> class.
        /// </summary>
        private Project()
        {
            // Built before anything else, because both the property-change and sub-change handlers
            // read _actionStack.
            _actionStack = new ActionStack(50);

            // Suppress certain items.
            _actionStack.SkipPropertyChangePredicate = p => _skippedProperties.Contains(p) || p.EndsWith("IsEmpty");

            // Starts empty; GetPageBorderMesh fills it lazily.
            _pageBorderGeometryCache = new List<Tuple<double, double, bool, PolylineMesh>>();

            // AddProductClone uses this colour when it reloads the model appearance nodes of
            // cut-to-length products.
            DefaultFrontViewColor = Colors.White;
            DefaultSchemeColor = Colors.White;
        }

        /// <summary>
        /// Runs once before first use, so the predicate set up in the instance constructor always
        /// sees a filled set.
        /// </summary>
        static Project()
        {
            _skippedProperties = new HashSet<string>();
            _skippedProperties.Add("Current");
            _skippedProperties.Add("GlobalTransformation");
            _skippedProperties.Add("IsVisibleInStructure");
            _skippedProperties.Add("IsEnabledInStructure");
            // Indexer-style names such as this one are matched as exact strings, so an indexer
            // change on any other type is still recorded.
            _skippedProperties.Add("Item[CultureInfo]");
            _skippedProperties.Add("TemperatureCalculationData.Item[Int32]");
            _skippedProperties.Add("IsResultGood");
            _skippedProperties.Add("CurrentIndex");
            _skippedProperties.Add("MaxAllowedTemperature");
            _skippedProperties.Add("ButtonStatusText");
            _skippedProperties.Add("RemainingPowerLossCapacity");
            _skippedProperties.Add("MaxTemperature");
            _skippedProperties.Add("MaxTemperatureRise");
            _skippedProperties.Add("TemperatureAtTheMiddle");
            _skippedProperties.Add("ComponentsPowerLossSum");
            _skippedProperties.Add("ComponentPositionsCount");
            _skippedProperties.Add("UsedComponentPositionsCount");
            _skippedProperties.Add("IsOverheated");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalreLor.Core.Project.Project"/> class.
        /// </summary>
        /// <param name="switchgearItems">The EnclosureItems</param>
        private Project(NotifyChangeListWithCurrent<SwitchgearItem> switchgearItems, NotifyChangeList<NodeLink> onePoleLinks, NotifyChangeList<NodeLink> threePoleLinks)
            : this()
        {
            // Only the switchgear list is checked for null; the two link lists are stored and
            // registered exactly as given.
            ValidationHelper.ValidateNonNullArgument(switchgearItems, nameof(switchgearItems));

            _enclosureItems = switchgearItems;
            // Registration routes nested changes of the list into OnSubChanged, where sender
            // equals _enclosureItems.
            RegisterSubChanged(true, _enclosureItems, "EnclosureItems");

            _onePoleSchemeLinks = onePoleLinks;
            _threePoleSchemeLinks = threePoleLinks;

            // Both link lists are registered under their property names, so changes to the links
            // reach the base change handling.
            RegisterSubChanged(true, _onePoleSchemeLinks, "OnePoleSchemeLinks");
            RegisterSubChanged(true, _threePoleSchemeLinks, "ThreePoleSchemeLinks");
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the Report Data
        /// </summary>
        /// <value>
        /// The Report Data
        /// </value>
        public ReportSettingsData ReportSettings
        {
            get => _reportSettings;
            // SetValue receives the reference-inequality result, so assigning the same instance
            // again raises no change and records no undo step.
            set => SetValue(nameof(ReportSettings), _reportSettings != value, value, ref _reportSettings);
        }

        /// <summary>
        /// Gets or sets the ActionStack
        /// </summary>
        /// <value>Undo/Redo container.</value>
        public ActionStack ActionStack => _actionStack;

        /// <summary>
        /// Gets or sets the Component Items
        /// </summary>
        /// <value>
        /// The Component Items
        /// </value>
        public NotifyChangeListWithCurrent<SwitchgearItem> EnclosureItems => _enclosureItems;

        /// <summary>
        /// Gets or sets the One PoleLinks
        /// </summary>
        /// <value>
        /// The One Pole Links
        /// </value>
        public NotifyChangeList<NodeLink> OnePoleSchemeLinks => _onePoleSchemeLinks;

        /// <summary>
        /// Gets or sets the Three PoleLinks
        /// </summary>
        /// <value>
        /// The Three Pole Links
        /// </value>
        public NotifyChangeList<NodeLink> ThreePoleSchemeLinks => _threePoleSchemeLinks;

        /// <summary>
        /// Gets or sets the Thumbnail
        /// </summary>
        /// <value>
        /// The Thumbnail
        /// </value>
        public Bitmap Thumbnail
        {
            get => _thumbnail;
            // Only code in the same assembly may replace the thumbnail.
            internal set
            {
                // Assigning the current bitmap again returns early, which stops the bitmap from
                // being disposed while it is still in use.
                if (_thumbnail == value)
                    return;

                if (_thumbnail != null)
                {
                    // The old bitmap is disposed as soon as it is replaced, so no other holder may
                    // keep using it.
                    _thumbnail.Dispose();
                    _thumbnail = null;
                }

                _thumbnail = value;
            }
        }

        /// <summary>
        /// Set to white by the constructor; read by AddProductClone.
        /// </summary>
        public IColor DefaultFrontViewColor { get; set; }

        /// <summary>
        /// Set to white by the constructor.
        /// </summary>
        public IColor DefaultSchemeColor { get; set; }

        #endregion

        #region Public operations

        /// <summary>
        /// Saving changes the live project: OptimizeNodes clears default materials and merges
        /// duplicate geometries and materials before anything is written. The array names used here
        /// must match the names FillProperties reads.
        /// </summary>
        public override void Serialize(ISerializationData data)
        {
            // Runs before base.Serialize, so every scene is written in its deduplicated form.
            OptimizeNodes();

            base.Serialize(data);
            data.AddArray(_enclosureItems, "EnclosureItems", false);
            data.Add(ReportSettings, "ReportSettings");
            data.AddArray(OnePoleSchemeLinks, "OnePoleSchemeLinks", false);
            data.AddArray(ThreePoleSchemeLinks, "ThreePoleSchemeLinks", false);
        }

        /// <summary>
        /// For each switchgear item it gathers every 2D geometry and text node from the three
        /// scenes and from the scene-node appearances of all components. It then resets materials
        /// equal to a fresh default surface material to null and merges equal geometries and
        /// materials. Each item is processed on its own, so nodes are never shared across items by
        /// this step.
        /// </summary>
        public void OptimizeNodes()
        {
            // A fresh default material is used only for comparison, inside
            // ClearMaterialIfPossible.
            var emptyMaterial = Helper.CreateSurfaceMaterial();

            // Tolerances used when equal geometries are detected during deduplication.
            var tols = new Tolerances(1e-4, 1e-3, 0);
            // Sets make sure a node reached from more than one root is handled only once. Both
            // sets are reused for each item and cleared at the start of each pass.
            var geometryNodes = new HashSet<IGeometryNode<Vector2>>();
            var textNodes = new HashSet<TextNode<Vector2>>();

            foreach (var switchgearItem in EnclosureItems)
            {
                geometryNodes.Clear();
                textNodes.Clear();

                // Get all scene nodes.
                geometryNodes.Add(switchgearItem.Model.AllChildren().OfType<IGeometryNode<Vector2>>());
                geometryNodes.Add(switchgearItem.ThreePoleScheme.AllChildren().OfType<IGeometryNode<Vector2>>());
                geometryNodes.Add(switchgearItem.Scheme.AllChildren().OfType<IGeometryNode<Vector2>>());

                textNodes.Add(switchgearItem.Model.AllChildren().OfType<TextNode<Vector2>>());
                textNodes.Add(switchgearItem.ThreePoleScheme.AllChildren().OfType<TextNode<Vector2>>());
                textNodes.Add(switchgearItem.Scheme.AllChildren().OfType<TextNode<Vector2>>());

                // Find all scene nodes in all components of this switchgear item.
                foreach (var product in switchgearItem.FlatComponentList)
                {
                    // For every scene-node appearance of the product, this takes its scene node
                    // and all of that node's descendants.
                    var nodes = from appearance in product.Appearances.OfType<SceneNodeAppearance<Vector2>>()
                                select appearance.SceneNode into node
                                from descendant in node.AllChildren()
                                select descendant;

                    foreach (var node in nodes)
                    {
                        // Nodes that are neither geometry nor text nodes are ignored.
                        if (node is IGeometryNode<Vector2>)
                            geometryNodes.Add(node as IGeometryNode<Vector2>);
                        else if (node is TextNode<Vector2>)
                            textNodes.Add(node as TextNode<Vector2>);
                    }
                }

                // Default materials are cleared before materials are deduplicated, so nodes that
                // now have null materials do not take part in material merging.
                ClearMaterialIfPossible(geometryNodes, emptyMaterial);

                // The helpers take lists, so a snapshot of each set is passed.
                LorsaRa.Modelling.Scene.Nodes.Helper.DeduplicateGeometries(geometryNodes.ToList(), tols);
                LorsaRa.Modelling.Scene.Nodes.Helper.DeduplicateMaterials(geometryNodes.ToList());
                LorsaRa.Modelling.Scene.Nodes.Helper.DeduplicateMaterials(textNodes.ToList());
            }
        }

        /// <summary>
        /// Runs in parallel over the nodes; each iteration reads and writes only its own node. A
        /// curve material is compared with the default's Wire material and a surface material with
        /// the default itself. On a match the material becomes null with change notifications
        /// suppressed.
        /// </summary>
        public static void ClearMaterialIfPossible(HashSet<IGeometryNode<Vector2>> geometryNodes, SurfaceMaterial<Vector2> defaultMaterial)
        {
            Parallel.ForEach(geometryNodes, (gn) =>
            {
                // Any other material type, or a null material, keeps clear false and is left
                // alone.
                bool clear = false;

                if (gn.Material is CurveMaterial<Vector2>)
                    clear = (gn.Material as CurveMaterial<Vector2>).Equals(defaultMaterial.Wire);
                else if (gn.Material is SurfaceMaterial<Vector2>)
                    clear = (gn.Material as SurfaceMaterial<Vector2>).Equals(defaultMaterial);

                if (clear)
                {
                    /* Using "suppress" to avoid possible, currently unknown problems. */
                    using (gn.SuppressChangeNotifications())
                    {
                        gn.Material = null;
                    }
                }
            });
        }

        /// <summary>
        /// Handles an activation of an object of the current project type.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void OnActivated(IReader reader)
        {
            // Id regeneration stays off on every switchgear item while the upgrade steps below
            // edit the loaded data, and it is switched back on at the end.
            SupressIdRegeneration(true);

            if (EnclosureItems.Count > 0)
            {
                foreach (var switchgearItem in EnclosureItems)
                {
                    // Each cabinet gets defaults only for properties it lacks, so values that were
                    // saved are never overwritten.
                    foreach (var product in switchgearItem.Cabinets)
                    {
                        SetDefaultEnclosureProperties(product);
                    }

                    // Steps keyed to reader.Version apply only to files written in older formats.
                    // Each step runs only when the file is older than its threshold, so a very old
                    // file goes through every step in order.
                    if (reader.Version < 13)
                    {
                        FixTextNodeFontSize(switchgearItem.Model);
                        FixTextNodeFontSize(switchgearItem.Scheme);
                        FixTextNodeFontSize(switchgearItem.ThreePoleScheme);
                    }

                    // Files older than format 17 get their dashed curve styles replaced by the
                    // library dash styles, and empty position prefixes on tagged top-level nodes.
                    if (reader.Version < 17)
                    {
                        FixDashedLines(switchgearItem.Model);
                        FixDashedLines(switchgearItem.Scheme);
                        FixDashedLines(switchgearItem.ThreePoleScheme);

                        FixPrefixes(switchgearItem.Model);
                        FixPrefixes(switchgearItem.Scheme);
                        FixPrefixes(switchgearItem.ThreePoleScheme);
                    }
                }
            }

            // Entries are repaired from the last to the first, so RemoveAt does not shift the
            // entries still waiting to be visited. Any entry whose repair returns false is
            // dropped.
            if (reader.Version < 17)
            {
                if (_temperatureCalculationData != null)
                {
                    for (int i = _temperatureCalculationData.Count - 1; i >= 0; --i)
                    {
                        if (_temperatureCalculationData[i].FixDeserialization(this) == false)
                            _temperatureCalculationData.RemoveAt(i);
                    }
                }
            }

            // Makes sure every item's calculation data points back to its item, and creates the
            // data when it is missing. The page border nodes of both schemes are sorted too.
            if (reader.Version <= 24)
            {
                /* No incompatible versions from TIS 1.x exist at the moment (unlikely that there will be any). 
                 * This case is only covering internal versions. */

                foreach (var item in EnclosureItems)
                {
                    if (item.CalculationsData != null)
                    {
                        if (item.CalculationsData.SwitchgearItem == null)
                        {
                            item.CalculationsData.FixDeserialization2(item);
                        }
                    }
                    else
                    {
                        item.CreateTemperatureCalculationData();
                    }

                    AutomaticNumbering.ViewModel.SortPageBorderNodes(item.Scheme.Children);
                    AutomaticNumbering.ViewModel.SortPageBorderNodes(item.ThreePoleScheme.Children);
                }
            }

            // Moves each product's diameter value into the cross-section property and removes the
            // diameter. For example, a stored diameter of 2.5 becomes a cross-section of 2.5. An
            // exception ends the whole step quietly, so products after the failing one keep their
            // diameter.
            if (reader.Version < 26)
            {
                try // For incompatible versions ignore exceptions.
                {
                    foreach (var item in EnclosureItems)
                    {
                        foreach (var product in item.FlatComponentList)
                        {
                            if (product.DP.Contains(Helper.DiameterProperty))
                            {
                                double diameter = product.DP.Value<double>(Helper.DiameterProperty);

                                product.DP.SetValueFast(Helper.CrossSectionProperty, diameter);
                                product.DP.ClearValueFast(Helper.DiameterProperty);
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            // Scales every text size by 0.57 and rounds with Convert.ToInt32. For example, 14
            // gives 7.98, which becomes 8. A size of 0.8 gives 0.456, which rounds to 0, so that
            // text keeps its old material.
            if(reader.Version < 27)
            {
                foreach (var si in EnclosureItems)
                {
                    // A new set per item means a text node shared by several scenes of the item is
                    // scaled only once.
                    HashSet<TextNode<Vector2>> texts = new HashSet<TextNode<Vector2>>();
                    texts.Clear();
                    texts.Add(si.Model.AllChildren().OfType<TextNode<Vector2>>());
                    texts.Add(si.Scheme.AllChildren().OfType<TextNode<Vector2>>());
                    texts.Add(si.ThreePoleScheme.AllChildren().OfType<TextNode<Vector2>>());

                    foreach (var text in texts)
                    {
                        int size = Convert.ToInt32(text.Material.Size * 0.57);
                        if (size > 0)
                        {
                            text.Material = text.Material.CloneWithChange(size, text.Material.Color);
                        }
                    }
                }
            }

            // Runs after the defaults at the top of this method, so the null written here replaces
            // the EMV norm the cabinet had. Because the property stays present, later default
            // filling leaves it null.
            if(reader.Version < 29)
            {
                foreach (var item in EnclosureItems)
                {
                    foreach (var cabinet in item.Cabinets)
                    {
                        cabinet.SetValueFast(Helper.EMVNormProperty, null);
                    }
                }
            }

            // Refreshes each content item's product type from the data source, looked up by
            // catalog number or name. Items that are not found are left unchanged; items found
            // without a type lose their stored type.
            if(reader.Version < 33)
            {
                foreach (var item in EnclosureItems)
                {
                    foreach (var content in item.Cabinet.AllContent())
                    {
                        string catalogNr = Helper.GetCatalogNumberOrName(content.Item);

                        var prod = DataSource.Instance.FindProduct(catalogNr);
                        if(prod != null)
                        {
                            if(prod.Contains(Helper.ProductTypeProperty))
                            {
                                content.Item.SetValueFast(Helper.ProductTypeProperty, prod.Value<ProductType>(Helper.ProductTypeProperty));
                            }
                            else
                            {
                                content.Item.ClearValueFast(Helper.ProductTypeProperty);
                            }
                        }
                    }
                }
            }

            // Recreates component placeholders for every cabinet of every item.
            if(reader.Version < 34)
            {
                foreach(var item in EnclosureItems)
                {
                    foreach(var cabinet in item.Cabinets)
                    {
                        Helper.SetsComponentPlaceholders(cabinet);
                    }
                }
            }

            // Removes repeated children from the top level of each scene; RemoveDuplicitNodes
            // keeps the first occurrence.
            if(reader.Version < 37)
            {
                foreach (SwitchgearItem item in EnclosureItems)
                {
                    RemoveDuplicitNodes(item.Scheme);
                    RemoveDuplicitNodes(item.Model);
                    RemoveDuplicitNodes(item.ThreePoleScheme);
                }
            }

            // Optimizes every polyline mesh in the three scenes and strips Talratix groups from
            // cabinets and from all of their nested content.
            if(reader.Version < 38)
            {
                foreach (SwitchgearItem item in EnclosureItems)
                {
                    Optimize(item.Scheme);
                    Optimize(item.Model);
                    Optimize(item.ThreePoleScheme);

                    foreach (Product cabinet in item.Cabinets)
                    {
                        // Talratix groups are removed from cabinets and from all nested content.
                        // AddProduct does the same for newly added products.
                        cabinet.RemoveTalratixGroups();
                    }
                    foreach (var content in item.Cabinet.AllContent())
                    {
                        content.Item.RemoveTalratixGroups();
                    }
                }
            }

            // Renames items by their position. For example, the third item becomes the cabinet
            // resource text followed by " - 3".
            if (reader.Version < 54)
            {
                for (int i = 0; i < EnclosureItems.Count; i++)
                {
                    EnclosureItems[i].Name = $"{ResourceValue<string>.GetValue("ProductType_Cabinet")} - {i + 1}";
                }
            }

            // For each project view, top-level children that occur twice are moved to the end of
            // the child list.
            if(reader.Version < 64)
            {
                foreach (SwitchgearItem item in EnclosureItems)
                {
                    Dictionary<int, int> indexMap = new Dictionary<int, int>();

                    /* Scenes have to be from last to first child based on part model. */
                    foreach (ProjectView pv in Enum.GetValues(typeof(ProjectView)))
                    {
                        // GetScene is called for every value of ProjectView, so each of them must
                        // map to a scene root.
                        ISceneNode<Vector2> root = item.GetScene(pv);

                        indexMap.Clear();

                        using (root.SuppressChangeNotifications())
                        {
                            // Walks from the last child backwards and searches the earlier
                            // positions for the same node. On the first match both entries are
                            // removed, index i first so that j stays valid, and the node is
                            // appended once at the end. For example, [A, B, A] becomes [B, A].
                            for (int i = root.Children.Count - 1; i >= 0; i--)
                            {
                                ISceneNode<Vector2> node1 = root.Children[i];

                                for (int j = i - 1; j >= 0; j--)
                                {
                                    ISceneNode<Vector2> node2 = root.Children[j];

                                    if (node1 == node2)
                                    {
                                        root.Children.RemoveAt(i);
                                        root.Children.RemoveAt(j);
                                        root.Children.Add(node1);
                                        break;
                                    }
                                }
                            }                            
                        }
                    }
                }
            }

            // FillProperties assigns the loaded enclosure list straight to the field without
            // registering it; this call connects it to OnSubChanged after the upgrades, so the
            // edits above are not handled there.
            RegisterSubChanged(true, _enclosureItems, "EnclosureItems");
            SupressIdRegeneration(false);
        }

        /// <summary>
        /// Swaps oldCabinet for newCabinet in the given item and keeps its position in the cabinet
        /// list, its shared properties and, where possible, its place in the model view.
        /// Ventilations in the old cabinet that cannot be used with the new one are removed after
        /// the user answers Yes; answering No leaves everything unchanged.
        /// </summary>
        public void ReplaceCabinet(Product newCabinet, Product oldCabinet, SwitchgearItem switchgearItem)
        {
            ValidationHelper.ValidateNonNullArgument(newCabinet, nameof(newCabinet));
            ValidationHelper.ValidateNonNullArgument(oldCabinet, nameof(oldCabinet));
            ValidationHelper.ValidateNonNullArgument(switchgearItem, nameof(switchgearItem));

            // The check runs before any change, so passing a product that is not a cabinet leaves
            // the project untouched.
            if (newCabinet.IsCabinet() == false)
            {
                throw new ArgumentException($"Given product does not represent cabinet. Catalog number:{newCabinet.GetCatalogNumberOrName()}.");
            }

            // Deferred query over the old cabinet's direct content only. It is evaluated once by
            // Any and again by ToArray, and the snapshot is needed because RemoveProduct changes
            // the content being enumerated.
            var notCompatible = from c in oldCabinet.Content
                                where c.Item.IsVentilation()
                                let v = c.Item
                                where v.IsVentilationUsableWithCabinet(newCabinet) == false
                                select v;

            if (notCompatible.Any())
            {
                var result = NavigationService.Current.ShowMessageBox(ResourceValue<string>.GetValue("CabinetNotCompatibleWithVentilationQuestion"), ApplicationInfo.Instance.Name, BradazaMessageBoxButton.YesNo, BradazaMessageBoxImage.Question);

                if (result == BradazaMessageBoxResult.Yes)
                {
                    foreach (var v in notCompatible.ToArray())
                    {
                        switchgearItem.RemoveProduct(v, true);
                    }
                }
                else
                    return;
            }

            // Properties are copied before the swap, so the new cabinet has them when AddCabinet
            // runs.
            CopyCabinetProperties(oldCabinet, newCabinet);

            List<ISceneNode<Vector2>> newNodes = new List<ISceneNode<Vector2>>();
            List<ISceneNode<Vector2>> oldNodes = new List<ISceneNode<Vector2>>();

            // Model-view appearance nodes of both cabinets are collected before the swap, for the
            // alignment below.
            Helper.AddSceneNodeAppearances(newCabinet, ProjectView.Model, newNodes);
            Helper.AddSceneNodeAppearances(oldCabinet, ProjectView.Model, oldNodes);

            // The old bounds are taken before RemoveCabinet detaches the old cabinet; they are
            // null when the old cabinet has no model node.
            BoundingBox oldNodesBounds = oldNodes.FirstOrDefault()?.GetBoundingBoxOfGeometryNodes();
            // Inserting at the old cabinet's index before removing it keeps the order of the other
            // cabinets.
            switchgearItem.AddCabinet(newCabinet, switchgearItem.Cabinets.ToList().IndexOf(oldCabinet));
            switchgearItem.RemoveCabinet(oldCabinet);

            // Alignment happens only when each cabinet has exactly one model node; otherwise the
            // new node stays where AddCabinet put it.
            if (newNodes.Count == 1 && oldNodes.Count == 1)
            {
                BoundingBox newNodesBounds = newNodes[0].GetBoundingBoxOfGeometryNodes();

                if (oldNodesBounds != null && newNodesBounds != null)
                {
                    // Moves the new node so that the minimum corners match. For example, an old
                    // minimum of (10, 20) and a new minimum of (0, 0) give a translation of (10,
                    // 20).
                    var translation = oldNodesBounds.MinCorner - newNodesBounds.MinCorner;
                    newNodes[0].Transform(MatrixD2.Translation(translation));
                }
            }
        }

        public void RemoveEnclosure(SwitchgearItem switchgearItem)
        {
            ValidationHelper.ValidateNonNullArgument(switchgearItem, nameof(switchgearItem));

            string changeActionName = Helper.GetActionName(ResourceValue<string>.GetValue("Remove"), switchgearItem.Cabinet);
            // The removal is one undo step, labelled with the "Remove" resource text.
            using (ActionStack.BeginTransaction(ResourceValue<string>.GetValue("Remove")))
            {
                EnclosureItems.Remove(switchgearItem);
            }
        }

        /// <summary>
        /// With several cabinets, only the given cabinet is removed and the temperature calculation
        /// runs again after the transaction closes. With a single cabinet the whole switchgear item
        /// is removed instead.
        /// </summary>
        public void RemoveCabinet(Product cabinet, SwitchgearItem switchgearItem)
        {
            ValidationHelper.ValidateNonNullArgument(cabinet, nameof(cabinet));
            ValidationHelper.ValidateNonNullArgument(switchgearItem, nameof(switchgearItem));

            if (switchgearItem.HasMultipleCabinets)
            {
                using (ActionStack.BeginTransaction(ResourceValue<string>.GetValue("Remove")))
                {
                    switchgearItem.RemoveCabinet(cabinet);
                }

                // Runs outside the transaction, so the recalculation is not part of the removal's
                // undo step.
                switchgearItem.CalculationsData.Calculate();
            }
            else
            {
                RemoveEnclosure(switchgearItem);
            }
        }

        /// <summary>
        /// All removals form one undo step. If any selected product is marked as a component, every
        /// item goes through the static RemoveProduct, which also moves the remaining set parts.
        /// Otherwise each product is removed from its own switchgear item.
        /// </summary>
        public void RemoveComponents(ComponentItem[] componentItems)
        {
            ValidationHelper.ValidateNonNullArgument(componentItems, nameof(componentItems));

            string changeActionName = Helper.GetActionName(ResourceValue<string>.GetValue("Remove"), componentItems.Select(i => i.Item));
            using (ActionStack.BeginTransaction(changeActionName))
            {
                if (componentItems.Any(p => p.Item.Value<bool>(Helper.IsComponentProperty)))
                {
                    foreach (var item in componentItems)
                    {
                        RemoveProduct(this, item.SwitchgearItem, item.Item, false);
                    }
                }
                else
                {
                    foreach (var item in componentItems)
                    {
                        item.SwitchgearItem.RemoveProduct(item.Item, false);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike RemoveComponents, every product is removed from EnclosureItems.Current and each
        /// item's own SwitchgearItem is not used. For non-components, items marked IsAlwaysSignle
        /// lose only that product and the others lose all matching products.
        /// </summary>
        public void RemoveAll(ComponentItem[] componentItems)
        {
            ValidationHelper.ValidateNonNullArgument(componentItems, nameof(componentItems));

            SwitchgearItem switchgearItem = EnclosureItems.Current;
            string ActionItem = Helper.GetActionName(ResourceValue<string>.GetValue("RemoveAll"), componentItems.Select(i => i.Item));

            using (ActionStack.BeginTransaction(ActionItem))
            {
                if (componentItems.Any(p => p.Item.Value<bool>(Helper.IsComponentProperty)))
                {
                    foreach (var item in componentItems)
                    {
                        RemoveProduct(this, switchgearItem, item.Item, true);
                    }
                }
                else
                {
                    foreach (var item in componentItems)
                    {
                        if (item.IsAlwaysSignle)
                            switchgearItem.RemoveProduct(item.Item, true);
                        else
                            switchgearItem.RemoveAllProducts(item.Item);
                    }
                }
            }
        }

        /// <summary>
        /// Products marked as empty are ignored. Otherwise a clone is added to the current cabinet,
        /// so the given product itself is never placed in the project.
        /// </summary>
        public void AddProductClone(Product product)
        {
            ValidationHelper.ValidateNonNullArgument(product, nameof(product));

            if (product.Value<bool>(Helper.IsEmptyProductProperty))
                return;

            product = product.CloneOrDefault();

            // Cut-to-length clones lose their used length, and their model appearance nodes are
            // rebuilt with DefaultFrontViewColor.
            if (product.AllowCuttingLength())
            {
                product.ClearValueFast(Helper.UsedLengthProperty);
                foreach (var node in ComponentItem.GetAllAppearanceNodes(product, ProjectView.Model))
                    product.ReloadAppearanceNodeContent(node, DefaultFrontViewColor);
            }

            AddProduct(product);
        }

        /// <summary>
        /// Targets the cabinet of the current switchgear item, or no cabinet when there is no
        /// current item.
        /// </summary>
        public void AddProduct(Product product, bool canAddMandatoryAccessories = true)
        {
            AddProduct(product, EnclosureItems.Current?.Cabinet, canAddMandatoryAccessories);
        }

        /// <summary>
        /// Places a product in one of three ways. A non-cabinet product goes into the given
        /// cabinet, or into a new default cabinet when none is given. A cabinet replaces the given
        /// cabinet when that is a default cabinet. Any other cabinet starts a new switchgear item,
        /// which the user confirms in a wizard.
        /// </summary>
        public void AddProduct(Product product, Product currentCabinet, bool canAddMandatoryAccessories = true)
        {
            ValidationHelper.ValidateNonNullArgument(product, nameof(product));

            // Talratix groups are removed before the empty check, so even a product that is then
            // ignored is stripped.
            product.RemoveTalratixGroups();

            if (product.Value<bool>(Helper.IsEmptyProductProperty))
                return;

            // Ventilation checks run before the transaction opens, so a rejected ventilation
            // leaves no undo entry.
            if (currentCabinet != null && Helper.IsVentilation(product) )
            {
                if(!Helper.IsVentilationUsableWithCabinet(product, currentCabinet))
                {
                    NavigationService.Current.ShowErrorMessageBox(ResourceValue<string>.GetValue("VentilationIsNotUsableWithCabinet"));
                    return;
                }
                else if (currentCabinet.ContentSum().Count(i => i.Item.IsVentilation()) > 1)
                {
                    // NOTE: This will be checked also in Project.Current.SwitchgearItem.AddProduct method.
                    // But there it will happend after AddProductClone. So the actions
                    // in Project.Current.SwitchgearItem will be layered, because it start
                    // new transaction, and remove the product.

                    NavigationService.Current.ShowErrorMessageBox(ResourceValue<string>.GetValue("OnlyTwoVentilationsAreAllowed"));
                    return;
                }
            }

            string changeActionName = Helper.GetActionName(ResourceValue<string>.GetValue("AddProductsToProject"), product);
            using (var scope = ActionStack.BeginTransaction(changeActionName))
            {
                // A stored position is dropped so the product is placed fresh.
                product.ClearValue(Helper.PositionProperty);

                // Convert appearances. We want to distinguish between side view and back view 
                // appearances for better control later by user.
                Helper.ConvertAppearances(this, scope.Transaction, product, true);

                // Captured before anything is added. Products that arrive with their own content
                // keep it, and they get no set components or mandatory accessories below.
                bool exists = product.HasContent;
                if (exists)
                {
                    // Convert also content appearances. Mainly used for ESL-xx.
                    foreach (var item in product.AllContent())
                    {
                        Helper.ConvertAppearances(this, scope.Transaction, item.Item, true);
                    }
                }

                //--- Create new empty cabinet. --------------
                if (product.IsCabinet() == false)
                {
                    if (currentCabinet.IsNull())
                    {
                        // A new default cabinet goes through the cabinet wizard. When the wizard
                        // is cancelled it returns null, and the product is then not added to any
                        // cabinet.
                        currentCabinet = AddDefaultCabinet();
                    }

                    if (currentCabinet.IsNull() == false)
                    {
                        currentCabinet.Content.Add(product, false);
                    }
                }
                else if(currentCabinet.IsNull() == false && currentCabinet.IsDefaultCabinet())
                {
                    // A cabinet added while a default cabinet is current replaces that default
                    // cabinet in the current switchgear item.
                    ReplaceCabinet(product, currentCabinet, EnclosureItems.Current);
                }
                else //--- Setup new switchgear item and add it into the project --------------
                {
                    // The new cabinet gets default values only for properties it lacks before the
                    // wizard shows them.
                    SetDefaultEnclosureProperties(product);

                    var switchgearItem = new SwitchgearItem(product);
                    switchgearItem.Name = GetNextSwitchgearItemName();
                    // Page border nodes are added to both scheme scenes only when a current
                    // cabinet was given.
                    if (currentCabinet.IsNull() == false)
                    {
                        var lineWidth = ApplicationSettings.Instance.GetValue<PageBorderSize>(Helper.PageBorderSizeProperty);
                        switchgearItem.ThreePoleScheme.Children.Add(new PageBorderNode(this, lineWidth, Colors.White, 1));
                        switchgearItem.Scheme.Children.Add(new PageBorderNode(this, lineWidth, Colors.White, 1));
                    }
                    
                    var wizardContext = new CabinetPropertiesWizard.Data(this, switchgearItem, product);

                    var wizardSucceded = NavigationService.Current.NavigateTo(wizardContext, true);

                    // Only a result of true adds the item; false and null both discard it.
                    if (wizardSucceded == true)
                        EnclosureItems.Add(switchgearItem);
                }
                //--- Setup new switchgear item and add it into the project end -----------

                if (exists == false)
                {
                    // Set components are always added for content-free products; mandatory
                    // accessories are added only when the caller allows it.
                    Helper.AddSetComponents(this, product, scope.Transaction);

                    if (canAddMandatoryAccessories == true)
                        Helper.AddMandatoryAccessories(this, product, currentCabinet);
                }

                // Runs for every branch, including a cancelled wizard.
                Helper.SetsProductAndContentPlaceholders(product);
            }
        }

        /// <summary>
        /// Builds a default cabinet with default properties inside a new, numbered switchgear item
        /// and shows the cabinet wizard. The item is added and the cabinet returned only when the
        /// wizard returns true; otherwise null is returned and the project is unchanged. Adding the
        /// item must happen inside a transaction or suppression, because OnSubChanged throws
        /// otherwise.
        /// </summary>
        public Product AddDefaultCabinet()
        {
            Product product = Helper.CreateDefaultCabinet();
            SetDefaultEnclosureProperties(product);

            var switchgearItem = new SwitchgearItem(product);
            switchgearItem.Name= GetNextSwitchgearItemName();

            var wizardContext = new CabinetPropertiesWizard.Data(this, switchgearItem, product);

            var wizardSucceded = NavigationService.Current.NavigateTo(wizardContext, true);

            if (wizardSucceded == true)
            {
                EnclosureItems.Add(switchgearItem);
                return product;
            }
            else
                return null;
        }

        /// <summary>
        /// An empty or null sequence is rejected. All clones are added inside one outer
        /// transaction, which nests the transaction each AddProduct opens.
        /// </summary>
        public void AddProducts(IEnumerable<Product> products)
        {
            ValidationHelper.ValidateNonNullOrEmptyArgument(products, nameof(products));

            string changeActionName = Helper.GetActionName(ResourceValue<string>.GetValue("AddProductsToProject"), products);
            using (ActionStack.BeginTransaction(changeActionName))
            {
                foreach (var item in products)
                    AddProductClone(item);
            }
        }

        /// <summary>
        /// Builds a project with empty lists and empty customer and delivery data, applies the
        /// supplier from the application settings and report margins, and finally clears the undo
        /// history so a new project starts with nothing to undo.
        /// </summary>
        public static Project CreateInitialized()
        {
            var project = new Project(new NotifyChangeListWithCurrent<SwitchgearItem>(true), new NotifyChangeList<NodeLink>(false), new NotifyChangeList<NodeLink>(false));

            // Suppression keeps the setup steps out of the undo history.
            using (project.ActionStack.Suppress())
            {
                project.Name = new MultiCulture<string>();
                project.Customer = new Company
                {
                    Name = new MultiCulture<string>(),
                    Address = new Address
                    {
                        Street = new MultiCulture<string>(),
                        City = new MultiCulture<string>()
                    },
                    PhoneNumber = new PhoneNumber(),
                    Email = new Email(),
                    WebSite = new WebSite(),
                    ContactPerson = new Person(),
                    VATRegistrationNumber = new VATRegistrationNumber(),
                    CompanyRegistrationNumber = new CompanyRegistrationNumber()
                };

                project.ReportSettings = new ReportSettingsData
                {
                    PageMargin = new LorsaRa.Common.Reports.Margin(28.34, 28.34, 28.34, 28.34)
                };

                // Always call this to ensure that we have deafult Supplier from Settings.
                // If user didn't overwrite the values.
                project.SetupFromSettings();

                // Delivery data is stored as dynamic properties on the project and not as typed
                // members.
                project.SetValue(Helper.DeliveryAddressProperty, new Address
                {
                    City = new MultiCulture<string>(),
                    Street = new MultiCulture<string>(),
                });
                project.SetValue(Helper.DeliveryAddressContactPersonProperty, new Person());
                project.SetValue(Helper.DeliveryAddressPhoneNumberProperty, new PhoneNumber());
            }

            // Clearing after the suppressed block also removes anything SetupFromSettings recorded
            // through its own transaction.
            project.ActionStack.Clear();

            return project;
        }

        /// <summary>
        /// Fills the supplier from the application settings inside one undo step. An existing
        /// Company supplier is updated; otherwise a new one is created. Every setting that yields
        /// null after CloneOrDefault is replaced by a new empty object, so each supplier member is
        /// non-null afterwards.
        /// </summary>
        public void SetupFromSettings()
        {
            using (ActionStack.BeginTransaction(ResourceValue<string>.GetValue("Project")))
            {
                // A supplier that is not a Company becomes null here and is replaced by a new
                // Company.
                Company supplier = Supplier as Company;
                if (supplier.IsNull())
                {
                    supplier = new Company();
                }

                var srName = ApplicationSettings.Instance.GetValue<IMultiCulture<string>>(Helper.NameProperty).CloneOrDefault();
                if (srName == null) srName = new MultiCulture<string>();

                var srAddress = ApplicationSettings.Instance.GetValue<Address>(Helper.AddressProperty).CloneOrDefault();
                if (srAddress == null) srAddress = new Address
                {
                    Street = new MultiCulture<string>(),
                    City = new MultiCulture<string>(),
                };

                var srEmail = ApplicationSettings.Instance.GetValue<Email>(Helper.EmailProperty).CloneOrDefault();
                if (srEmail == null) srEmail = new Email();

                var srWeb = ApplicationSettings.Instance.GetValue<WebSite>(Helper.WebSiteProperty).CloneOrDefault();
                if (srWeb == null) srWeb = new WebSite();

                var srPhone = ApplicationSettings.Instance.GetValue<PhoneNumber>(Helper.PhoneNumberProperty).CloneOrDefault();
                if (srPhone == null) srPhone = new PhoneNumber();

                // The contact person is kept in settings as a plain string and becomes the given
                // name of a new Person.
                var srContactPerson = ApplicationSettings.Instance.GetValue<string>(Helper.ContactPersonProperty);

                var srVat = ApplicationSettings.Instance.GetValue<VATRegistrationNumber>(Helper.VATRegistrationNumberProperty).CloneOrDefault();
                if (srVat == null) srVat = new VATRegistrationNumber();

                var srCompanyRegNumber = ApplicationSettings.Instance.GetValue<CompanyRegistrationNumber>(Helper.CompanyRegistrationNumberProperty).CloneOrDefault();
                if (srCompanyRegNumber == null) srCompanyRegNumber = new CompanyRegistrationNumber();

                supplier.Name = srName;
                supplier.Address = srAddress;
                supplier.PhoneNumber = srPhone;
                supplier.Email = srEmail;
                supplier.WebSite = srWeb;
                supplier.ContactPerson = new Person { GivenName = srContactPerson };
                supplier.VATRegistrationNumber = srVat;
                supplier.CompanyRegistrationNumber = srCompanyRegNumber;
                // The logo is assigned directly from settings without CloneOrDefault and may be
                // null.
                supplier.SetValue(Helper.LogoProperty, ApplicationSettings.Instance.GetValue<ImageData>(Helper.LogoProperty));

                // Assigning the supplier again at the end makes the change visible to the project
                // even when the existing Company instance was changed in place.
                Supplier = supplier;
            }
        }

        /// <summary>
        /// Returns the temporary root for the view and creates it on first use; later calls return
        /// the same node until ClearTmpScene removes it. Views without a temporary scene property
        /// yield null.
        /// </summary>
        public ISceneNode<Vector2> GetOrCreateTmpSceneNode(ProjectView projectView)
        {
            DynamicProperty sceneProperty = SelectTmpSceneProperty(projectView);
            if (sceneProperty == null)
                return null;

            var tmpRoot = LorsaRa.Common.Collections.Helper.Value<ISceneNode<Vector2>>(this, sceneProperty);
            if (tmpRoot == null)
            {
                tmpRoot = new SceneNode<Vector2>
                {
                    Tag = "TempScene"
                };

                // Any view other than the model view starts as an empty page that holds one page
                // border node.
                if (projectView != ProjectView.Model) // Empty page.
                {
                    var lineWidth = ApplicationSettings.Instance.GetValue<PageBorderSize>(Helper.PageBorderSizeProperty);
                    tmpRoot.Children.Add(new PageBorderNode(this, lineWidth, Colors.White, 1));
                }
                // SetValueFast stores the root as a dynamic property of the project.
                SetValueFast(sceneProperty, tmpRoot);
            }

            return tmpRoot;
        }

        public void ClearTmpScene(ProjectView projectView)
        {
            DynamicProperty sceneProperty = SelectTmpSceneProperty(projectView);
            if (sceneProperty == null)
                return;

            // Removing the property makes the next GetOrCreateTmpSceneNode build a fresh root.
            ClearValueFast(sceneProperty);
        }

        /// <summary>
        /// Sets the flag on each item currently in the list; items added later keep their own
        /// setting.
        /// </summary>
        public void SupressIdRegeneration(bool supress)
        {
            foreach (var item in EnclosureItems)
                item.SupressIdRegeneration = supress;
        }

        /// <summary>
        /// Looks through the cache in a linear search. A hit needs the same header flag and widths
        /// and heights that DoubleHelper treats as equal, and returns the cached instance, so
        /// callers share one mesh. On a miss the mesh is built into preallocated lists and cached.
        /// For example, two calls with (100, 50, true) build the geometry once.
        /// </summary>
        public PolylineMesh GetPageBorderMesh(double width, double height, bool headerAtTheTop)
        {
            foreach (var mesh in _pageBorderGeometryCache)
            {
                if (mesh.Item3 == headerAtTheTop
                    && DoubleHelper.Equal(mesh.Item1, width)
                    && DoubleHelper.Equal(mesh.Item2, height))
                {
                    return mesh.Item4;
                }
            }

            var border = new PolylineMesh(new List<Vector2>(32), new List<LorsaRa.Math.LinearAlgebra.Geometry.IndexPolyline>(17));
            PageBorderNode.CreateBorderGeometry(width, height, headerAtTheTop, border);

            _pageBorderGeometryCache.Add(new Tuple<double, double, bool, PolylineMesh>(width, height, headerAtTheTop, border));
            return border;
        }

        /// <summary>
        /// Numbers the next item from the current count. For example, with two items the name ends
        /// in " - 3".
        /// </summary>
        public string GetNextSwitchgearItemName()
        {
            return $"{ResourceValue<string>.GetValue("ProductType_Cabinet")} - {EnclosureItems.Count + 1}";
        }

        #endregion

        #region Protected operations

        /// <summary>
        /// Records a property change on the undo stack unless the stack is suppressed, the
        /// innermost changed property is "Id", or the change comes from the report settings. The
        /// base handling always runs first.
        /// </summary>
        protected override void DoOnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.DoOnPropertyChanged(e);

            if (_actionStack.IsSuppresed == true)
                return;

            // Common security check.
            if (e.Arguments().Last().SinglePropertyName() == "Id")
                return;

            // Check we've rules.
            if (e.SubSenders().Contains(_reportSettings))
                return;

            _actionStack.AddActionFromEvent(this, e);
        }

        /// <summary>
        /// Cloning a project is not supported: any clone request throws.
        /// </summary>
        protected override object DoClone(object context)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Reacts only to changes of the enclosure list. A nested change counts when it comes from
        /// a switchgear item's appearance list or product list; a top-level change counts when a
        /// switchgear item was added. Outside undo and redo, such changes must happen inside a
        /// transaction or while the stack is suppressed; then the item's cabinet model appearances
        /// are synchronized, and otherwise an InvalidOperationException is thrown.
        /// </summary>
        protected override void OnSubChanged(object sender, EventArgs e, object data)
        {
            base.OnSubChanged(sender, e, data);

            if (sender == _enclosureItems)
            {
                var args = e.SubArguments();

                bool actionable = false;
                SwitchgearItem switchgearItem = null;

                if (args != null)
                {
                    switchgearItem = e.SubSender() as SwitchgearItem;

                    var collectionItem = args.SubSender();

                    if (switchgearItem != null)
                    {
                        // Only the innermost sub-sender decides whether the nested change counts.
                        var subSenders = e.SubSenders().Last();

                        if (subSenders is AppearanceList<IAppearance> || subSenders is IList<Product>)
                            actionable = true;
                    }
                }
                else
                {
                    // Added / removed swithgear item.
                    if (e is IndexedItemsChangedEventArgs<int> i)
                    {
                        // Removals carry no new SwitchgearItem, so they never trigger
                        // synchronization.
                        switchgearItem = i.NewValue as SwitchgearItem;

                        if (switchgearItem != null)
                            actionable = true;
                    }
                }

                // Security check. We don't want to catch changes that results from the Undo/Redo operation, nor 
                // decending changes that results from the same operation.
                if (actionable == true
                    && switchgearItem != null
                    && ActionStack.IsUndoInProgress() == false
                    && ActionStack.IsRedoInProgress() == false)
                {
                    // Callers that add switchgear items or change their product or appearance
                    // lists must wrap the change in BeginTransaction or Suppress; otherwise the
                    // exception below is thrown.
                    if (ActionStack.IsTransactionInProgress || ActionStack.IsSuppresed)
                    {
                        switchgearItem.SynchronizeCabinetModelAppearances();
                    }
                    else
                        throw new InvalidOperationException("Action stack can't handle this event.");
                }
            }
        }

        #endregion

        #region Private operations

        /// <summary>
        /// Gives a cabinet default values only for properties it lacks. For example, a cabinet with
        /// a stored phase count of 1 keeps it, and one without gets 3. The production and check
        /// dates default to today.
        /// </summary>
        private static void SetDefaultEnclosureProperties(Product product)
        {
            SetValueFastIfEmpty(product, Helper.OrderNumberProperty, string.Empty);
            SetValueFastIfEmpty(product, Helper.ProductionDateProperty, DateTime.Today);
            SetValueFastIfEmpty(product, Helper.CheckDateProperty, DateTime.Today);
            SetValueFastIfEmpty(product, Helper.VoltageSystemProperty, "");
            SetValueFastIfEmpty(product, Helper.PhaseCountProperty, 3);
            SetValueFastIfEmpty(product, Helper.ControlVoltageACProperty, 400d);
            SetValueFastIfEmpty(product, Helper.ControlVoltageDCProperty, 400d);
            SetValueFastIfEmpty(product, Helper.NormListProperty, new NotifyChangeList<string>(false));
            SetValueFastIfEmpty(product, Helper.EMVNormProperty, string.Empty);
            SetValueFastIfEmpty(product, Helper.ProtectionClassProperty, string.Empty);
            SetValueFastIfEmpty(product, Helper.MainFuseCurrentProperty, 0d);

            //EA-9500070001 - Neue Felder in den Projektdateien
            SetValueFastIfEmpty(product, LorsaRa.Products.Helper.VoltageFrequencyProperty, 50d);
            SetValueFastIfEmpty(product, LorsaRa.Products.Helper.RatedVoltageProperty, 400d);
            SetValueFastIfEmpty(product, LorsaRa.Products.Helper.ShortCircuitCurrentProperty, 0d);
        }

        /// <summary>
        /// Contains decides whether a value is present, so even a stored null counts as set and is
        /// kept.
        /// </summary>
        private static void SetValueFastIfEmpty<T>(Product product, DynamicProperty dynamicProperty, T value)
        {
            if (product.Contains(dynamicProperty) == false)
                product.SetValueFast(dynamicProperty, value);
        }

        /// <summary>
        /// Removes a product and, when it is a set component, tidies its container. Any other parts
        /// of a component set are moved up a level with their component flag cleared; if the
        /// container is a cabinet, a new switchgear item takes over the remaining cabinet content.
        /// The call then recurses on the container and stops at a product that is not a component
        /// or that has no container.
        /// </summary>
        private static void RemoveProduct(Project project, SwitchgearItem item, Product product, bool removeAll)
        {
            ValidationHelper.ValidateNonNullArgument(project, nameof(project));
            ValidationHelper.ValidateNonNullArgument(product, nameof(product));

            // The container is read before removal so it is still known afterwards.
            var parent = product.Container;

            if (removeAll)
                item.RemoveAllProducts(product);
            else
                item.RemoveProduct(product, false);

            if (product.Value<bool>(Helper.IsComponentProperty) == false || parent.IsNull())
                return;

            // If it is part of a SET.
            // - And we are removing a set (removing the base part of the set), move other parts, so they are not removed.
            // - This doesn't apply when we remove just the specified part of the set.
            if (parent.Value<bool>(Helper.IsComponentProperty))
            {
                // The content is copied first, because each move removes an entry from the
                // collection being walked.
                var toMove = parent.Content.ToArray();
                foreach (var set in toMove)
                {
                    set.Item.SetValue(Helper.IsComponentProperty, false);
                    set.Item.Container.Content.Remove(set);
                    parent.Container.Content.Add(set);
                }
            }

            // The removed component sat directly in a cabinet. The first cabinet in that cabinet's
            // content becomes the new cabinet and gets its properties, or a default cabinet is
            // created. A new item with the same name and copied calculation data takes over the
            // content, the non-cabinet model nodes and all scheme nodes, and the old item leaves
            // the project.
            if (parent.IsCabinet())
            {
                Product newCabinet = parent.Content.FirstOrDefault(i => i.Item.IsCabinet())?.Item;
                if (newCabinet == null)
                {
                    newCabinet = Helper.CreateDefaultCabinet();
                }
                else
                {
                    CopyCabinetProperties(parent, newCabinet);
                    // The chosen nested cabinet is taken out of the old cabinet's content so it is
                    // not also moved as ordinary content below.
                    parent.Content.Remove(i => i.Item == newCabinet);
                }

                SetDefaultEnclosureProperties(newCabinet);

                var si = new SwitchgearItem(newCabinet);
                si.Name = item.Name;
                item.CalculationsData.CopyTo(si.CalculationsData);
                project.EnclosureItems.Add(si);

                // Move other content to new project item.
                foreach (var child in item.Cabinet.Content.ToArray())
                {
                    child.Item.SetValue(Helper.IsComponentProperty, false);
                    child.Item.Container.Content.Remove(child);
                    newCabinet.Content.Add(child);
                }

                foreach (var node in item.Model.Children.ToArray())
                {
                    // Model nodes tagged with a cabinet product stay with the old item; all other
                    // model nodes move.
                    if ((node.Tag is Product) == false || (node.Tag as Product).IsCabinet() == false)
                    {
                        item.Model.Children.Remove(node);
                        si.Model.Children.Add(node);
                    }
                }

                foreach (var node in item.Scheme.Children.ToArray())
                {
                    item.Scheme.Children.Remove(node);
                    si.Scheme.Children.Add(node);
                }
                foreach (var node in item.ThreePoleScheme.Children.ToArray())
                {
                    item.ThreePoleScheme.Children.Remove(node);
                    si.ThreePoleScheme.Children.Add(node);
                }

                project.EnclosureItems.Remove(item);
            }
            else
            {
                // The parent is an ordinary set. Its other parts move into the item's cabinet as
                // standalone products, and the removed product itself is skipped.
                var cabinet = item.Cabinet;
                foreach (var child in parent.Content.ToArray())
                {
                    if (child.Item != product)
                    {
                        child.Item.SetValue(Helper.IsComponentProperty, false);
                        child.Item.Container.Content.Remove(child);
                        cabinet.Content.Add(child);
                    }
                }
            }

            // Recursion on the parent. For example, removing component P from set S in a cabinet
            // moves S's other parts to the cabinet, and the call then removes S and stops if S is
            // not a component.
            RemoveProduct(project, item, parent, removeAll);
        }

        /// <summary>
        /// Copies the same enclosure properties that SetDefaultEnclosureProperties fills.
        /// Properties the old cabinet lacks keep the new cabinet's values.
        /// </summary>
        private static void CopyCabinetProperties(Product oldCabinet, Product newCabinet)
        {
            CopyValue(oldCabinet, newCabinet, Helper.ProductionDateProperty);
            CopyValue(oldCabinet, newCabinet, Helper.CheckDateProperty);
            CopyValue(oldCabinet, newCabinet, Helper.VoltageSystemProperty);

            CopyValue(oldCabinet, newCabinet, Helper.OrderNumberProperty);
            CopyValue(oldCabinet, newCabinet, Helper.PhaseCountProperty);

            CopyValue(oldCabinet, newCabinet, Helper.MainFuseCurrentProperty);

            CopyValue(oldCabinet, newCabinet, Helper.ControlVoltageACProperty);
            CopyValue(oldCabinet, newCabinet, Helper.ControlVoltageDCProperty);
            CopyValue(oldCabinet, newCabinet, Helper.NormListProperty);

            CopyValue(oldCabinet, newCabinet, Helper.EMVNormProperty);
            CopyValue(oldCabinet, newCabinet, Helper.ProtectionClassProperty);
            CopyValue(oldCabinet, newCabinet, LorsaRa.Products.Helper.VoltageFrequencyProperty);
            CopyValue(oldCabinet, newCabinet, LorsaRa.Products.Helper.RatedVoltageProperty);
            CopyValue(oldCabinet, newCabinet, LorsaRa.Products.Helper.ShortCircuitCurrentProperty);
        }

        private static void CopyValue(Product oldCabinet, Product newCabinet, DynamicProperty property)
        {
            // SetValue is used here instead of SetValueFast, and only values present on the old
            // cabinet are copied.
            if (oldCabinet.Contains(property) == true)
                newCabinet.SetValue(property, oldCabinet.GetValue(property));
        }

        /// <summary>
        /// Rescales the root text node and every descendant text node. Sizes 22, 18 and 16 map to
        /// 14, 12 and 10; any other size is divided by 1.5, so 12 becomes 8.
        /// </summary>
        private static void FixTextNodeFontSize(ISceneNode<Vector2> rootNode)
        {
            if (rootNode.IsNull())
                return;

            // The node array is built before the loop, so the material changes cannot disturb the
            // enumeration.
            var textNodes = from node in rootNode.ThisAndAllChildren().OfType<TextNode<Vector2>>().ToArray()
                            let material = node.Material
                            let size = material.Size
                            select new { Node = node, Material = material, Size = size };

            foreach (var n in textNodes)
            {
                double size = n.Size;

                if (size == 22) size = 14;
                else if (size == 18) size = 12;
                else if (size == 16) size = 10;
                else size /= 1.5;

                n.Node.Material = n.Material.CloneWithChange(size, n.Material.Color);
            }
        }

        /// <summary>
        /// Replaces each styled curve material under the root, the root included: a style with two
        /// dash entries becomes Dash and any other becomes DashDot.
        /// </summary>
        private static void FixDashedLines(ISceneNode<Vector2> rootNode)
        {
            if (rootNode.IsNull())
                return;

            var geometries = from node in rootNode.ThisAndAllChildren().OfType<IGeometryNode<Vector2>>().ToArray()
                             let material = node.Material as CurveMaterial<Vector2>
                             where material.IsNull() == false && material.Style != null
                             select new { Node = node, Material = material };

            foreach (var g in geometries)
            {
                if (g.Material.Style.Dashes.Length == 2)
                    g.Node.Material = g.Material.CloneWithChange(LorsaRa.Modelling.Materials.CurveDashStyles.Dash, -1, null);
                else
                    g.Node.Material = g.Material.CloneWithChange(LorsaRa.Modelling.Materials.CurveDashStyles.DashDot, -1, null);
            }
        }

        /// <summary>
        /// Only direct children are visited. Each child tagged with a Product that has no position
        /// prefix gets an empty one.
        /// </summary>
        private static void FixPrefixes(ISceneNode<Vector2> rootNode)
        {
            if (rootNode.IsNull())
                return;

            foreach (var node in rootNode.Children)
            {
                var p = node.Tag as Product;
                if (p.IsNull() == false && !p.Contains(Helper.PositionPrefixProperty))
                {
                    p.SetValue(Helper.PositionPrefixProperty, string.Empty);
                }
            }
        }

        /// <summary>
        /// Maps each of the three views to its temporary-scene property; any other value gives
        /// null.
        /// </summary>
        private static DynamicProperty SelectTmpSceneProperty(ProjectView projectView)
        {
            DynamicProperty sceneProperty = null;
            switch (projectView)
            {
                case ProjectView.Model:
                    sceneProperty = Helper.TmpFrontViewSceneProperty;
                    break;
                case ProjectView.ThreePoleScheme:
                    sceneProperty = Helper.TmpThreeLineSchemeSceneProperty;
                    break;
                case ProjectView.Scheme:
                    sceneProperty = Helper.TmpSchemeSceneProperty;
                    break;
            }

            return sceneProperty;
        }

        /// <summary>
        /// Keeps the first occurrence of each top-level child. For example, [A, B, A, A] loses
        /// index 3 and then index 2 and becomes [A, B].
        /// </summary>
        private static void RemoveDuplicitNodes(ISceneNode<Vector2> root)
        {
            using (root.Children.SuppressChangeNotifications())
            {
                for (int i = root.Children.Count - 1; i >= 0; i--)
                {
                    ISceneNode<Vector2> node = root.Children[i];

                    for (int j = 0; j < i; j++)
                    {
                        if (node == root.Children[j])
                        {
                            root.Children.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Optimizes every PolylineMesh under the root, the root included, in place with the shared
        /// parameters; other geometry types are left alone.
        /// </summary>
        private static void Optimize(ISceneNode<Vector2> root)
        {
            LorsaRa.Math.LinearAlgebra.Geometry.IMeshOptimizationParameters mop = Helper.OptimizationParameters;

            foreach (var geomertyNode in root.ThisAndAllChildren().OfType<IGeometryNode<Vector2>>())
            {
                if (geomertyNode.Geometry is PolylineMesh poly)
                {
                    poly.Optimize(mop);
                }
            }
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Creates projects during deserialization: CreateObject uses the parameterless
        /// constructor, and FillProperties then reads the lists that Serialize wrote.
        /// </summary>
        public class Activator : LorsaRa.Data.Project.Project.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new Project();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                Project project = item as Project;

                // Loading runs with the undo stack suppressed, so none of the assignments below
                // are recorded.
                using (project.ActionStack.Suppress())
                {
                    base.FillProperties(data, item);

                    // Absolutely crucial that this is here.
                    project._enclosureItems = data.GetPropertyValue("EnclosureItems", (NotifyChangeListWithCurrent<SwitchgearItem>)null);
                    // Goes through the property setter and is therefore still kept out of the undo
                    // stack by the suppression.
                    project.ReportSettings = data.GetPropertyValue("ReportSettings", (ReportSettingsData)null);
                    project._onePoleSchemeLinks = data.GetPropertyValue("OnePoleSchemeLinks", (NotifyChangeList<NodeLink>)null);
                    project._threePoleSchemeLinks = data.GetPropertyValue("ThreePoleSchemeLinks", (NotifyChangeList<NodeLink>)null);

                    // Files without link lists get empty ones, so later code can rely on non-null
                    // lists.
                    if (project._onePoleSchemeLinks == null)
                        project._onePoleSchemeLinks = new NotifyChangeList<NodeLink>(false);

                    if (project._threePoleSchemeLinks == null)
                        project._threePoleSchemeLinks = new NotifyChangeList<NodeLink>(false);

                    // Only the link lists are registered here; the enclosure list is registered at
                    // the end of OnActivated.
                    project.RegisterSubChanged(true, project._onePoleSchemeLinks, "OnePoleSchemeLinks");
                    project.RegisterSubChanged(true, project._threePoleSchemeLinks, "ThreePoleSchemeLinks");

                    // Temperature data is read only from files older than format 17; OnActivated
                    // repairs it later.
                    if (data.Reader.Version < 17)
                    {
                        var calculationData = data.GetPropertyValue<IEnumerable<CalculationData>>("TemperatureCalculationData");

                        if (calculationData != null)
                        {
                            project._temperatureCalculationData = new List<CalculationData>();
                            project._temperatureCalculationData.AddRange(calculationData);
                        }
                    }

                }
            }
        }

        #endregion
    }
}
