/*
 * Drives the automatic numbering dialog, which gives each product on the selected scene nodes a
 * position prefix and a position number ordered by layout on the plane. OnApply parses the start
 * value, groups the nodes into rows or columns with PrepareNodeGrid, and builds (product, prefix,
 * position text) entries with FillPositions. It then compares those entries with
 * CheckForPositionDuplicates against products on the root's other children. If duplicates exist
 * the user must confirm; after that, all values are written inside one action-stack transaction
 * and the dialog closes. SceneNodes, SceneNode and the project must all be set, or Apply does
 * nothing.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.UI.WPF;
using CalreLor.Core.Project;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Item = LorsaRa.Data.Item;
using Product = LorsaRa.Products.Product;

namespace CalreLor.Core.AutomaticNumbering
{
    public class ViewModel : WindowViewModelBase<Object>
    {
        #region data

        /// <summary>
        /// The order of these entries is the style index used by OnApply and FillPositions: index 0
        /// numbers flat ("1, 2, 3") and index 1 numbers dotted ("1.1, 1.2"). The strings also serve
        /// as the lookup keys for Style.
        /// </summary>
        public static String[] Styles = new string[] { "1, 2, 3", "1.1, 1.2, 1.3" };
        public static readonly IProperty OrientationIProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ViewModel>("Orientation", true, false, new ResourceValue<String>("Direction"));
        public static readonly IProperty StyleIProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ViewModel>("Style", true, false, new ResourceValue<String>("NumberingStyle"));
        public static readonly IProperty InitialPositionIProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ViewModel>("InitialPosition", true, false, new ResourceValue<String>("InitialPosition"));

        #endregion

        #region Member

        Project.Project _project;
        Orientation _orientation;
        IList<ISceneNode<Vector2>> _sceneNodes;
        ISceneNode<Vector2> _sceneNode;
        string _style;

        /// <summary>
        /// Prefix rename rows edited in the dialog; FillPositions uses the first row whose OldValue
        /// matches a product's prefix.
        /// </summary>
        NotifyChangeList<PrefixItem> _prefixChanges;
        private string _initialPosition;

        /// <summary>
        /// Static, so one column list is shared by every instance; it holds the OldValue and
        /// NewValue descriptors.
        /// </summary>
        static ObservableCollection<IProperty> _prefixChangeProperties;

        #endregion


        #region construction

        static ViewModel()
        {
            _prefixChangeProperties = new ObservableCollection<IProperty>();
            _prefixChangeProperties.Add(PrefixItem.OldValueProperty);
            _prefixChangeProperties.Add(PrefixItem.NewValueProperty);
        }

        public ViewModel(Project.Project project)
        {
            // The project is required because Apply opens its transaction on the project's action
            // stack.
            ValidationHelper.ValidateNonNullArgument(project, nameof(project));

            _project = project;
            WindowTitle = ResourceValue<string>.GetValue("AutomaticNumbering");
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the orientation.
        /// </summary>
        /// <value>The orientation.</value>
        public Orientation Orientation
        {
            get { return _orientation; }
            set { SetValue(nameof(Orientation), _orientation != value, value, ref _orientation); }
        }

        public IList<ISceneNode<Vector2>> SceneNodes
        {
            get { return _sceneNodes; }
            set { SetValue(nameof(SceneNodes), _sceneNodes != value, value, ref _sceneNodes); }
        }

        public ISceneNode<Vector2> SceneNode
        {
            get { return _sceneNode; }
            set { SetValue(nameof(SceneNode), _sceneNode != value, value, ref _sceneNode); }
        }

        public String Style
        {
            get { return _style; }
            set { SetValue(nameof(Style), _style != value, value, ref _style); }
        }

        public NotifyChangeList<PrefixItem> PrefixChanges
        {
            get { return _prefixChanges; }
            set { SetValue(nameof(PrefixChanges), _prefixChanges != value, value, ref _prefixChanges); }
        }

        public ObservableCollection<IProperty> PrefixChangeProperties
        {
            get { return _prefixChangeProperties; }
        }

        public String InitialPosition
        {
            get { return _initialPosition; }
            set { SetValue(nameof(InitialPosition), _initialPosition != value, value, ref _initialPosition); }
        }

        #endregion


        /// <summary>
        /// Descriptors of the three settings shown for editing: direction, numbering style and
        /// start value.
        /// </summary>
        public IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return OrientationIProperty;
                yield return StyleIProperty;
                yield return InitialPositionIProperty;
            }
        }

        /// <summary>
        /// Chooses the style from the first selected product that has a non-empty position text:
        /// the number of dots picks the index, capped at the last style. For example, "7" has no
        /// dots and gives "1, 2, 3", "3.12" gives "1.1, 1.2, 1.3", and "1.2.3" counts 2, which is
        /// capped to 1. Products without a position are skipped, and Style is left unchanged when
        /// none has one.
        /// </summary>
        public void SetStyleFromScene()
        {
            IList<ISceneNode<Vector2>> sceneNodes = SceneNodes;
            if (sceneNodes.IsNull())
                return;
            foreach (ISceneNode<Vector2> sceneNode in sceneNodes)
            {
                Product product = sceneNode.Tag as Product;
                if (product != null)
                {
                    String text = Helper.Position(product).CurrentOrDefault();
                    if (!String.IsNullOrEmpty(text))
                    {
                        Int32 indexInStyles = Math.Min(Styles.Length - 1, text.Sum(ch => ch.Equals('.') ? 1 : 0));
                        Style = Styles[indexInStyles];

                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Dropping the project makes a later OnApply return early.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            _project = null;
        }

        #region commands
        protected override void InitCommands()
        {
            Commands.Add(OnCancel, null, "Cancel", CommandHelper.CancelCommand.Text);
            Commands.Add(OnApply, null, "Apply", CommandHelper.ApplyCommand.Text);
            Commands.Add(OnAddPrefixChange, null, "AddPrefixChange", CommandHelper.AddCommand.Text);
        }

        private void OnCancel()
        {
            // Navigates back with false before clearing, and nothing is written to the products.
            NavigateBack(false);
            Clear();
        }


        private void OnApply()
        {
            IList<ISceneNode<Vector2>> sceneNodes = SceneNodes;
            if (sceneNodes.IsNull())
                return;
            if (_project == null || SceneNode == null)
                return;

            // A missing or unparsable start value counts from 1; TryParse fails on null too and
            // writes 0 on failure, so the value is reset to 1 then.
            if (!Int32.TryParse(InitialPosition, out Int32 initialPosition))
                initialPosition = 1;

            // Each entry is (product, new prefix, new position text); nothing is written to
            // products until the transaction below.
            var data = new List<Tuple<Product, String, String>>();
            List<List<ISceneNode<Vector2>>> nodesGrid = PrepareNodeGrid(sceneNodes, this.Orientation);
            // A Style that is not one of the known strings falls back to index 1, the dotted
            // style.
            Int32 index = Array.IndexOf(Styles, this.Style);
            if (index < 0)
                index = 1;
            FillPositions(initialPosition, data, nodesGrid, index);

            // Remains true unless duplicates were found and the user chose anything but OK; when
            // it is false, nothing is written and the dialog stays open without clearing.
            Boolean doDuplicateCheck = true;
            // SceneNode was checked for null above, so this returns a set and never null.
            HashSet<String> duplicates = CheckForPositionDuplicates(SceneNode, sceneNodes, data);
            if (duplicates.Count > 0)
            {
                String message = ResourceValue<String>.GetValue("DuplicitPositions") + ":";
                message += "\n";
                message += duplicates.ToText(i => i, ", ");

                BradazaMessageBoxResult result = LorsaRa.Common.MVVM.Helper.ShowMessageBox(NavigationService.Current, message, ApplicationInfo.Instance.Name, BradazaMessageBoxButton.OKCancel, BradazaMessageBoxImage.Exclamation, BradazaMessageBoxResult.None);
                if (result != BradazaMessageBoxResult.OK)
                    doDuplicateCheck = false;
            }

            if (doDuplicateCheck)
            {
                using (_project.ActionStack.BeginTransaction(ResourceValue<String>.GetValue("AutomaticNumbering")))
                {
                    // Page borders under the root are renumbered in the same transaction as the
                    // product positions.
                    SortPageBorderNodes(SceneNode.Children);

                    foreach (Tuple<Product, String, String> item in data)
                    {
                        // Item2 is the prefix after any rename and Item3 the number text; the
                        // appearance update runs after both are set.
                        item.Item1.SetValue(Helper.PositionPrefixProperty, item.Item2);
                        Helper.SetPosition(item.Item1, new MultiCulture<String>(item.Item3));

                        Helper.UpdateProductPositionAppearance(item.Item1);
                    }
                }

                NavigateBack(true);
                Clear();
            }
        }

        /// <summary>
        /// Fills data with one entry per product in grid order, counting separately for each
        /// prefix. With style 0, each prefix counts up from initialPosition over the whole grid;
        /// with start 5, three products with the empty prefix get 5, 6, 7. With style 1,
        /// groupCounter starts at initialPosition and rises by one per grid group, each prefix
        /// restarts at 1 in each group, and the text is "group.position": with start 1, this gives
        /// "1.1", "1.2" and then "2.1" in the next group. Only style indexes 0 and 1 add entries.
        /// </summary>
        private void FillPositions(Int32 initialPosition, List<Tuple<Product, String, String>> data, List<List<ISceneNode<Vector2>>> nodesGrid, Int32 styleIndex)
        {
            var GroupMap = new Dictionary<String, Int32>();
            NotifyChangeList<PrefixItem> prefixChanges = PrefixChanges;

            Int32 groupCounter = initialPosition;
            foreach (List<ISceneNode<Vector2>> nodesGroup in nodesGrid)
            {
                foreach (ISceneNode<Vector2> sceneNode in nodesGroup)
                {
                    Product product = sceneNode.Tag as Product;
                    if (product.IsNull())
                        continue;
                    // A product that is already numbered is not numbered again.
                    if(data.Any(i => i.Item1 == product))
                        continue;
                    String group = product.Value<string>(Helper.PositionPrefixProperty);
                    if (group == null)
                        group = String.Empty;

                    // calculate replacement group
                    if (!prefixChanges.IsNullOrEmpty())
                    {
                        // Only the first row whose OldValue matches counts. When that row is
                        // unchanged or has an empty NewValue, the original prefix is kept.
                        // Otherwise the new prefix is used for both the stored prefix and the
                        // counter key, so renaming "A" to "B" continues the counting of products
                        // that already had "B".
                        foreach (PrefixItem change in PrefixChanges)
                        {
                            String oldValue = change.OldValue;
                            if (oldValue == null)
                                oldValue = String.Empty;
                            if (String.Equals(oldValue, group))
                            {
                                if (!change.HasChanged || String.IsNullOrEmpty(change.NewValue))
                                {
                                    break;
                                }

                                group = change.NewValue;
                                break;
                            }
                        }
                    }

                    if (group == null)
                        group = String.Empty;

                    Int32 groupPosition;
                    
                    // The first product with a given prefix starts at initialPosition for style 0
                    // and at 1 for style 1; each later one is one higher.
                    if (!GroupMap.TryGetValue(group, out groupPosition))
                    {
                        if (styleIndex == 0)
                        {
                            GroupMap[group] = groupPosition = initialPosition;
                        }
                        else
                        {
                            GroupMap[group] = groupPosition = 1;
                        }
                    }
                    else
                    {
                        ++groupPosition;
                        GroupMap[group] = groupPosition;
                    }

                    if (styleIndex == 0)
                    {
                        data.Add(new Tuple<Product, String, String>(product, group, groupPosition.ToString()));
                    }
                    else if (styleIndex == 1)
                    {
                        data.Add(new Tuple<Product, String, String>(product, group, groupCounter.ToString() + "." + groupPosition.ToString()));
                    }
                }

                // change group column
                if (styleIndex > 0)
                {
                    GroupMap.Clear();
                    ++groupCounter;
                }
            }
        }

        /// <summary>
        /// A PrefixChanges list is created on first use; new rows have HasChanged false until their
        /// NewValue is edited.
        /// </summary>
        private void OnAddPrefixChange()
        {
            if (PrefixChanges == null)
            {
                PrefixChanges = new NotifyChangeList<PrefixItem>(false);
            }
            PrefixChanges.Add(new PrefixItem());
        }

        #endregion


        #region static methods
        /// <summary>
        /// Adds one row with a null NewValue for every distinct prefix on the given products that
        /// has no row yet; a missing prefix is listed as the empty string. Rows already present are
        /// kept, including any edits they hold.
        /// </summary>
        public static void InitializePrefixMap(IList<ISceneNode<Vector2>> sceneNodes, IList<PrefixItem> prefixChanges)
        {
            for (Int32 i = 0; i < sceneNodes.Count; ++i)
            {
                Product product = sceneNodes[i].Tag as Product;
                if (product.IsNull())
                    continue;

                String prefix = product.Value<string>(Helper.PositionPrefixProperty);
                if (prefix == null)
                    prefix = String.Empty;

                if (!prefixChanges.Any(change => String.Equals(change.OldValue, prefix)))
                {
                    prefixChanges.Add(new PrefixItem(prefix, null));
                }
            }
        }

        public static List<ISceneNode<Vector2>> SelectSceneNodes(IList<ISceneNode<Vector2>> sceneNodes)
        {
            // Capacity is the input count, which is the most that can be kept.
            var result = new List<ISceneNode<Vector2>>(sceneNodes.Count);

            for (Int32 i = 0; i < sceneNodes.Count; ++i)
            {
                ISceneNode<Vector2> sceneNode = sceneNodes[i];

                Product product = sceneNode.Tag as Product;
                if (product.IsNull())
                    continue;

                // take cabinets separately: they are not numbered and do not participate in sorting
                if (product.IsCabinet())
                    continue;

                result.Add(sceneNode);
            }

            return result;
        }

        /// <summary>
        /// Sorts the PageBorderNodes already placed in the current level
        /// </summary>
        /// <param name="sceneNodes"></param>
        public static void SortPageBorderNodes(IList<ISceneNode<Vector2>> sceneNodes)
        {
            // Only PageBorderNode children are sorted; other nodes are ignored.
            var pages = sceneNodes.OfType<PageBorderNode>().ToArray();
            // Array covariance makes this the same array object as pages, so sorting it reorders
            // pages too; positions then run from 1 to the page count in comparer order.
            ISceneNode<Vector2>[] arrSceneNodes = pages;
            Array.Sort(arrSceneNodes, Helper.SceneNodePositionComparer);
            for (Int32 i = 0; i < pages.Length; ++i)
            {
                pages[i].Position = i + 1;
            }
        }


        /// <summary>
        /// Groups nodes into rows (Horizontal) or columns (otherwise) by rounding a bounding box
        /// edge divided by the smallest half size. With a half height of 50, top edges 240 and 260
        /// both round to 5 and share a row, while 275 rounds to 6. Horizontal rows run from the
        /// highest bucket key down and are ordered by left edge; vertical columns run from the
        /// lowest key up and are ordered by top edge, highest first. Nodes without a geometry
        /// bounding box get no group and so get no number.
        /// </summary>
        public static List<List<ISceneNode<Vector2>>> PrepareNodeGrid(IList<ISceneNode<Vector2>> sceneNodes, Orientation orientation)
        {
            var result = new List<List<ISceneNode<Vector2>>>();
            var tempDict = new SortedDictionary<Int32, List<ISceneNode<Vector2>>>();

            Double stepWidth = Double.MaxValue;
            Double stepHeight = Double.MaxValue;

            // If no node has a positive half size, a step stays at Double.MaxValue, every quotient
            // rounds to 0, and all nodes fall into a single group.
            GetStepSizes(sceneNodes, ref stepWidth, ref stepHeight);

            if (orientation == Orientation.Horizontal)
            {
                foreach (ISceneNode<Vector2> node in sceneNodes)
                {
                    BoundingBox nodeBB = Helper.GetBoundingBoxOfGeometryNodes(node, false, true);
                    if (nodeBB.IsNull())
                        continue;

                    // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                    // one, so 5.5 becomes 6 and 4.5 becomes 4.
                    Int32 column = Convert.ToInt32(nodeBB.MaxCorner.X2 / stepHeight);
                    List<ISceneNode<Vector2>> list;

                    if (!tempDict.TryGetValue(column, out list))
                    {
                        list = new List<ISceneNode<Vector2>>();
                        tempDict.Add(column, list);
                    }

                    list.Add(node);
                }

                foreach (Int32 column in tempDict.Keys.Reverse())
                {
                    List<ISceneNode<Vector2>> list = tempDict[column];
                    list.Sort((a, b) =>
                    {
                        BoundingBox bbA = Helper.GetBoundingBoxOfGeometryNodes(a, false, true);
                        BoundingBox bbB = Helper.GetBoundingBoxOfGeometryNodes(b, false, true);
                        return bbA.MinCorner.X1.CompareTo(bbB.MinCorner.X1);
                    });

                    result.Add(list);
                }
            }
            else
            {
                foreach (ISceneNode<Vector2> node in sceneNodes)
                {
                    BoundingBox nodeBB = Helper.GetBoundingBoxOfGeometryNodes(node, false, true);
                    if (nodeBB.IsNull())
                        continue;

                    Int32 column = Convert.ToInt32(nodeBB.MinCorner.X1 / stepWidth);
                    List<ISceneNode<Vector2>> list;

                    if (!tempDict.TryGetValue(column, out list))
                    {
                        list = new List<ISceneNode<Vector2>>();
                        tempDict.Add(column, list);
                    }

                    list.Add(node);
                }

                foreach (Int32 column in tempDict.Keys)
                {
                    List<ISceneNode<Vector2>> list = tempDict[column];
                    list.Sort((a, b) =>
                    {
                        BoundingBox bbA = Helper.GetBoundingBoxOfGeometryNodes(a, false, true);
                        BoundingBox bbB = Helper.GetBoundingBoxOfGeometryNodes(b, false, true);
                        return bbB.MaxCorner.X2.CompareTo(bbA.MaxCorner.X2);
                    });

                    result.Add(list);
                }
            }

            return result;
        }


        /// <summary>
        /// Returns the position texts of products on the root's direct children that are outside
        /// editedNodes and whose text equals one of the new "prefix number" strings. The comparison
        /// is an exact string match against GetPositionText, so both texts must use the same format
        /// for a match to count. Returns null when root is null and an empty set when no texts
        /// match.
        /// </summary>
        public static HashSet<String> CheckForPositionDuplicates(ISceneNode<Vector2> root, IList<ISceneNode<Vector2>> editedNodes, List<Tuple<Product, String, String>> positionValues)
        {
            if (root == null)
                return null;

            var duplicates = new HashSet<String>();
            var edited = new HashSet<String>();

            foreach (Tuple<Product, String, String> item in positionValues)
            {
                edited.Add(item.Item2 + " " + item.Item3);
            }

            foreach (ISceneNode<Vector2> child in root.Children)
            {
                if (editedNodes.Contains(child))
                    continue;

                Product product = child.Tag as Product;
                if (product.IsNull())
                    continue;

                String position = product.GetPositionText();
                if (edited.Contains(position))
                {
                    duplicates.Add(position);
                }
            }

            return duplicates;
        }


        /// <summary>
        /// Narrows the passed-in values to the smallest positive half width and half height among
        /// node bounding boxes. It then raises each value to at least half the model grid step from
        /// the application settings. Zero or negative half sizes are ignored, so flat nodes do not
        /// set the step.
        /// </summary>
        static void GetStepSizes(IList<ISceneNode<Vector2>> sceneNodes, ref Double minWidth, ref Double minHeight)
        {
            for (Int32 i = 0; i < sceneNodes.Count; ++i)
            {
                IBoundingBox<Vector2> bb = sceneNodes[i].BoundingBox;
                if (bb == null)
                    continue;

                Vector2 halfSize = bb.HalfSize;

                if (halfSize.X1 < minWidth && halfSize.X1 > 0)
                {
                    minWidth = halfSize.X1;
                }
                if (halfSize.X2 < minHeight && halfSize.X2 > 0)
                {
                    minHeight = halfSize.X2;
                }
            }

            Double gridSizeHalf = ApplicationSettings.Instance.GetValue<Double>(Helper.ModelGridStepProperty) / 2.0;

            if (minWidth < gridSizeHalf)
            {
                minWidth = gridSizeHalf;
            }
            if (minHeight < gridSizeHalf)
            {
                minHeight = gridSizeHalf;
            }
        }

        #endregion
    }
}
