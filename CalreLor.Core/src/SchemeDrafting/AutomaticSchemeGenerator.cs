/*
 * Turns front-view devices into scheme drawings in two stages: GetData collects candidate devices,
 * and DoGenerateScheme draws them when an AutoSchemeGenerationEvent arrives. GetData walks the
 * top-level front-view nodes and resolves devices inside cabinet symbols by article number. It
 * then sorts devices and enclosure boxes with comparers built from the grid-step and
 * vertical-deployment settings, groups the devices per enclosure, and returns the products not yet
 * present in the current view. DoGenerateScheme splits the products into batches, reorders main
 * fuses and drafts each product through a SchemeDraftingViewModel inside one action-stack
 * transaction. A running connection number carries through each batch so that phases are assigned
 * in sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using Prism.Events;
using CalreLor.Core.Project;

namespace CalreLor.Core.SchemeDrafting
{
    public class AutomaticSchemeGenerator
    {
        /// <summary>
        /// The instance keeps no state of its own; apart from the subscription, all the work is
        /// done by static methods.
        /// </summary>
        public AutomaticSchemeGenerator(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<AutoSchemeGenerationEvent>().Subscribe(OnAutoSchemeGenerationEvent);
        }

        /// <summary>
        /// Passes the payload's four members straight on, so the event carries everything the
        /// generator needs.
        /// </summary>
        private void OnAutoSchemeGenerationEvent(AutomaticSchemeGenerationData data)
        {
            DoGenerateScheme(data.ProjectViewModel, data.Products, data.SceneNodes, data.ProjectView);
        }


        /// <summary>
        /// The relevantNodes output is every qualifying front-view node, sorted as one list and not
        /// split by enclosure. Products follow the per-enclosure batch order, so the enclosure
        /// grouping shows only in the order of the products.
        /// </summary>
        public static void GetData(ProjectViewModel projectViewModel, out List<ISceneNode<Vector2>> relevantNodes, out List<Product> products)
        {
            // 1. Get frontview symbols, enclosure bounding boxes and devices
            relevantNodes = new List<ISceneNode<Vector2>>();
            List<IBoundingBox<Vector2>> enclosureBoundings = new List<IBoundingBox<Vector2>>();
            // Only the front view's top-level scene children are scanned. The current view is
            // passed on so that cabinet appearances are looked up in that view.
            GetNodesAndEnclosureBoundings(projectViewModel.FrontViewViewModel.Editor.Scene.Children, relevantNodes, enclosureBoundings, projectViewModel.CurrentView);

            // 2. Sort the nodes according to their global y,x positions ...
            double gridStep = ApplicationSettings.Instance.GetValue<double>(Helper.ModelGridStepProperty);
            var verticalDeploymentDirection = ApplicationSettings.Instance.GetValue<ComponentDeploymentDirection>(Helper.ComponentVerticalDeploymentDirectionProperty);
            // The same comparer sorts the global list and each batch. The horizontal direction is
            // always left to right, whatever the settings say.
            var comparer = new SchemeDraftingComparer(gridStep, verticalDeploymentDirection, ComponentHorizontalDeploymentDirection.FromLeftToRight);

            relevantNodes.Sort(comparer);

            // Enclosure boxes are sorted the same way, so a device that overlaps two enclosures
            // lands in the one that sorts first.
            enclosureBoundings.Sort(new SchemeDraftingBoundingBoxComparer(gridStep, verticalDeploymentDirection, ComponentHorizontalDeploymentDirection.FromLeftToRight));

            // ... and split them into nicely formatted batches corresponding to the enclosures
            var enclosureBatches = CreateSchemeGenerationBatches(relevantNodes, enclosureBoundings, comparer);

            // Products already tagged on a node of the current view's scene are left out of the
            // result.
            products = FillListOfUnusedProducts(enclosureBatches, projectViewModel.CurrentViewViewModel.Editor.Scene.Children);
        }

        /// <summary>
        /// Builds the product list in batch order, then strips the products that the scheme scene
        /// already shows. List.Remove drops only the first occurrence, so each matching scheme node
        /// removes one entry.
        /// </summary>
        private static List<Product> FillListOfUnusedProducts(List<List<ISceneNode<Vector2>>> enclosureBatches,
            IEnumerable<ISceneNode<Vector2>> schemeSceneNodes)
        {
            List<Product> unusedProducts = new List<Product>();
            foreach (List<ISceneNode<Vector2>> batch in enclosureBatches)
            {
                foreach (ISceneNode<Vector2> node in batch)
                {
                    var product = node.Tag as Product;
                    if (product != null && ShouldUseForAutomaticSchemeDrafting(product))
                    {
                        unusedProducts.Add(product);
                    }
                }
            }

            foreach (var sceneSceneNode in schemeSceneNodes)
            {
                var product = sceneSceneNode.Tag as Product;
                if (product != null && ShouldUseForAutomaticSchemeDrafting(product))
                {
                    unusedProducts.Remove(product);
                }
            }

            return unusedProducts;
        }

        /// <summary>
        /// Returns enclosureBoundings.Count + 1 lists: list i belongs to enclosureBoundings[i], and
        /// the last list holds devices outside every enclosure. For example, two enclosures give
        /// three lists.
        /// </summary>
        private static List<List<ISceneNode<Vector2>>> CreateSchemeGenerationBatches(List<ISceneNode<Vector2>> relevantNodes,
            List<IBoundingBox<Vector2>> enclosureBoundings, SchemeDraftingComparer comparer)
        {
            List<List<ISceneNode<Vector2>>> enclosureBatches = new List<List<ISceneNode<Vector2>>>(enclosureBoundings.Count);
            foreach (var enclosureBounding in enclosureBoundings)
            {
                enclosureBatches.Add(new List<ISceneNode<Vector2>>());
            }

            // devices outside of all enclosures go to an extra batch
            enclosureBatches.Add(new List<ISceneNode<Vector2>>());

            foreach (var node in relevantNodes)
            {
                var globalBoundingBox = node.GlobalBoundingBox;
                // A node without a global bounding box cannot be placed, so it is dropped from
                // every batch.
                if (globalBoundingBox != null)
                {
                    bool nodeAddedAtLeastOnce = false;
                    for (int i = 0; i < enclosureBoundings.Count; i++)
                    {
                        // The first intersecting enclosure wins, using a 0.001 tolerance. The
                        // break keeps a device that overlaps two enclosures in only one batch.
                        if (enclosureBoundings[i].Intersects(globalBoundingBox, 0.001))
                        {
                            enclosureBatches[i].Add(node);
                            nodeAddedAtLeastOnce = true;
                            break;
                        }
                    }

                    if (!nodeAddedAtLeastOnce)
                    {
                        enclosureBatches.Last().Add(node);
                    }
                }
            }

            foreach (var batch in enclosureBatches)
            {
                batch.Sort(comparer);
            }

            return enclosureBatches;
        }


        /// <summary>
        /// Products drive the drawing, while relevantNodes serves only to find where phase
        /// numbering restarts.
        /// </summary>
        private static void DoGenerateScheme(ProjectViewModel projectViewModel, Product[] products, ISceneNode<Vector2>[] relevantNodes, ProjectView projectView)
        {
            // 3. For each batch generate schemes.
            double schemeGridStep = ApplicationSettings.Instance.GetValue<double>(Helper.SchemeGridStepProperty);
            // Any view other than ThreePoleScheme uses the one-pole scheme view model for the
            // connection lookups below.
            var schemeViewModel = projectView == ProjectView.ThreePoleScheme
                ? projectViewModel.ThreePoleSchemeViewModel
                : projectViewModel.OnePoleSchemeViewModel;
            // contactNames starts with the defaults. It is replaced whenever an MCB or terminal
            // reads phases from an existing symbol, and the replacement carries over to later
            // products, even in later batches.
            var contactNames = SchemeDraftingViewModel.CreateDefaultPhases(projectView);
            List<List<Product>> enclosureBatches = SchemeDraftingViewModel.SplitToBatches(products.ToList());

            var wasPhaseResetPerformedFor = GetResetPhaseProducts(relevantNodes,
                projectViewModel.Model, projectViewModel.FrontViewViewModel.Editor.Scene.Children);

            var allMainFuses = enclosureBatches.SelectMany(b => b).Where(p => Helper.IsMainFuse(p)).ToArray();
            // A lone main fuse is moved to the front of the batch that holds it. It is then
            // drafted first and can absorb the single-pole fuses and the terminal that follow it.
            if (allMainFuses.Length == 1)
            {
                foreach (var batch in enclosureBatches)
                {
                    if (batch.Remove(allMainFuses[0]))
                    {
                        batch.Insert(0, allMainFuses[0]);
                        break;
                    }
                }
            }
            else if (allMainFuses.Length > 1)
            {
                // With several main fuses, pairing them with RCCBs happens only when there are
                // RCCBs; otherwise the batches stay as split.
                var allRccbs = products.Where(p => Helper.IsRCCB(p)).ToArray();
                if (allRccbs.Length > 0)
                {
                    // The fuses are sorted by position text before the pairing dialog shows them.
                    Array.Sort(allMainFuses, new ProductPositionTextComparer());
                    var vm = new MainFuseConnectionsViewModel(allMainFuses.ToArray(), allRccbs);
                    // A true result means the user confirmed. Pairs that lack either an RCCB or a
                    // main fuse are not moved.
                    if (NavigationService.Current.NavigateTo(vm) == true)
                    {
                        foreach (var item in vm.Model)
                        {
                            if (item.Rccb != null && item.MainFuse != null)
                            {
                                SchemeDraftingViewModel.MoveMainFuseToRCCBBatch(enclosureBatches, item.MainFuse, item.Rccb);
                            }
                        }
                    }
                    else
                    {
                        // Without confirmation, each main fuse in the dialog's model is removed
                        // from the first batch that holds it, so no scheme is drafted for it.
                        foreach (var item in vm.Model)
                        {
                            foreach (var batch in enclosureBatches)
                            {
                                if (batch.Remove(item.MainFuse))
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // A batch that holds only main fuses and terminals counts as non-RCCB. An
                    // empty batch counts too, because All is true for an empty sequence. These
                    // batches keep their order but move to the end, so batches containing other
                    // devices are drafted first.
                    var nonRccbBatches = enclosureBatches.Select(b => b.All(c => Helper.IsMainFuse(c) || Helper.IsTerminal(c))).ToArray();
                    List<List<Product>> toMove = new List<List<Product>>();
                    for (int i = 0; i < nonRccbBatches.Length; i++)
                    {
                        if (nonRccbBatches[i])
                        {
                            toMove.Add(enclosureBatches[i]);
                        }
                    }

                    LorsaRa.Common.Collections.Helper.Remove(enclosureBatches, toMove);
                    enclosureBatches.AddRange(toMove);
                }
            }

            // Groups every change made while drafting into one transaction on the model's action
            // stack, named by the GenerateScheme resource.
            using (projectViewModel.Model.ActionStack.BeginTransaction(ResourceValue<string>.GetValue("GenerateScheme")))
            {
                for (int batchIndex = 0; batchIndex < enclosureBatches.Count; batchIndex++)
                {
                    List<Product> batch = enclosureBatches[batchIndex];
                    // The connection counter and the reset flag restart for each batch, so phase
                    // numbering begins again at every batch.
                    int connectionNr = 0;
                    bool setPhaseResetAfterMultipolesFlag = false;

                    for (int productIndex = 0; productIndex < batch.Count; productIndex++)
                    {
                        var product = batch[productIndex];
                        try
                        {
                            var vm = new SchemeDraftingViewModel(projectViewModel, product, projectView);

                            if (Helper.IsMCB(product))
                            {
                                // An MCB is linked to the first RCCB in its batch if there is one;
                                // otherwise its connection stays as the view model set it up.
                                Product rccbProductInBatch = batch.FirstOrDefault(p => Helper.IsRCCB(p));
                                if (rccbProductInBatch != null)
                                {
                                    vm.ComponentConnection.Model = rccbProductInBatch;
                                }

                                if (Helper.IsMCB(product))
                                {
                                    // Finds the scheme node tagged with the connected product,
                                    // selects its drag point and reads the connected phases from
                                    // there, passing 4, with null entries dropped.
                                    var rccbFrontViewSymbol = schemeViewModel.Editor.Scene.Children.FirstOrDefault(n => n.Tag == vm.ComponentConnection.Model);
                                    var startDragPoint = schemeViewModel.SelectDragPoint(rccbFrontViewSymbol);
                                    contactNames = SchemeDraftingViewModel.GetConnectedPhases(schemeViewModel, startDragPoint, schemeGridStep, 4).NonNull().ToArray();

                                    // Once an RCCB has been drafted in this batch, the first MCB
                                    // or terminal after it restarts numbering at 0. Clearing the
                                    // flag lets the later ones keep counting.
                                    if (setPhaseResetAfterMultipolesFlag)
                                    {
                                        connectionNr = 0;
                                    }

                                    setPhaseResetAfterMultipolesFlag = false;
                                }
                            }
                            else if (SchemeDraftingViewModel.ShouldDrawSchemeForTerminal(product))
                            {
                                // A terminal reads phases only when its connection already points
                                // to a product; otherwise the previous contactNames are kept.
                                if (vm.ComponentConnection?.Model != null)
                                {
                                    var rccbFrontViewSymbol = schemeViewModel.Editor.Scene.Children.FirstOrDefault(n => n.Tag == vm.ComponentConnection.Model);
                                    var startDragPoint = schemeViewModel.SelectDragPoint(rccbFrontViewSymbol);
                                    contactNames = SchemeDraftingViewModel.GetConnectedPhases(schemeViewModel, startDragPoint, schemeGridStep, 4).NonNull().ToArray();
                                }

                                if (setPhaseResetAfterMultipolesFlag)
                                {
                                    connectionNr = 0;
                                }

                                setPhaseResetAfterMultipolesFlag = false;
                            }
                            else if (Helper.IsRCCB(product))
                            {
                                // An RCCB arms the numbering reset for the next MCB or terminal.
                                // Its page-border selection is the first scene appearance, in this
                                // view, of the batch's first main fuse.
                                setPhaseResetAfterMultipolesFlag = true;
                                Product firstMainFuseInBatch = batch.FirstOrDefault(p => Helper.IsMainFuse(p));
                                if (firstMainFuseInBatch != null)
                                {
                                    List<ISceneNode<Vector2>> selection = new List<ISceneNode<Vector2>>();
                                    Helper.AddSceneNodeAppearances(firstMainFuseInBatch, projectView, selection);
                                    vm.PageBorderSelectionNode = selection.FirstOrDefault();
                                }
                            }


                            var additionalProducts = new List<Product>();
                            // A main fuse absorbs the single-pole main fuses and the terminal
                            // directly after it. The returned index moves past them, so the outer
                            // loop does not draft them again.
                            if (Helper.IsMainFuse(product))
                            {
                                productIndex = AddMainFusesToAdditionalProducts(batch, productIndex, additionalProducts);

                                productIndex = AddTerminalToAdditionalProducts(batch, productIndex, additionalProducts);

                                if (additionalProducts.Count > 0)
                                {
                                    vm.AdditionalProducts = additionalProducts.ToArray();
                                }
                            }

                            // Numbering restarts at a product that GetResetPhaseProducts marked as
                            // starting a new position; the counter is zeroed here only if it is
                            // not 0 already.
                            if (connectionNr != 0 && wasPhaseResetPerformedFor.Contains(product))
                            {
                                connectionNr = 0;
                            }

                            // connectionNr is passed by ref, and its updated value feeds the next
                            // product in the batch.
                            vm.PhaseConnection.SetupConnectedContacts(projectView, product, contactNames, ref connectionNr);

                            if (vm.OutputLoadConnection != null)
                            {
                                // Copies the product's memo in the current culture to the
                                // output-load label. The label becomes null when the product has
                                // no memo.
                                var memo = vm.Model.Value<IMultiCulture<string>>(LorsaRa.Products.Helper.MemoProperty)?.Current;
                                vm.OutputLoadConnection.Text = memo;
                            }

                            vm.ExecuteCommand("GenerateScheme");
                            // A new view model is built for every product, and each one is cleared
                            // after its command runs.
                            vm.Clear();
                        }
                        catch
                        {
                            // carry on with the other devices
                        }
                    }
                }
            }

            // Runs only after the transaction has closed, when the setting is on and the original
            // products array holds an MCB. Views other than the two schemes skip the check.
            if (ApplicationSettings.Instance.GetValue<bool>(Helper.CheckSelectivityWhenGeneratingSchemeProperty))
            {
                if (products.Any(p => Helper.IsMCB(p)))
                {
                    if (projectView == ProjectView.ThreePoleScheme)
                    {
                        projectViewModel.ThreePoleSchemeViewModel.ExecuteCommand("CheckSelectivity");
                    }
                    else if (projectView == ProjectView.Scheme)
                    {
                        projectViewModel.OnePoleSchemeViewModel.ExecuteCommand("CheckSelectivity");
                    }
                }
            }
        }

        /// <summary>
        /// Takes at most one terminal, and only when it sits directly after the current index. For
        /// example, with batch [F, T] and index 0, T is added and index 1 is returned.
        /// </summary>
        private static int AddTerminalToAdditionalProducts(List<Product> batch, int productIndex, List<Product> additionalProducts)
        {
            if (productIndex < batch.Count - 1 && Helper.IsTerminal(batch[productIndex + 1]))
            {
                additionalProducts.Add(batch[productIndex + 1]);
                productIndex++;
            }

            return productIndex;
        }

        /// <summary>
        /// Stops at the first product that is not a main fuse limited to one pole, or once two main
        /// fuses have been absorbed. Example: batch [M0, M1, M2, M3, T], all single-pole, index 0:
        /// M1 and M2 are added and 2 is returned. The terminal check then sees M3, so T stays for a
        /// later step.
        /// </summary>
        private static int AddMainFusesToAdditionalProducts(List<Product> batch, int productIndex, List<Product> additionalProducts)
        {
            for (int i = productIndex + 1; i < batch.Count; i++)
            {
                var nextProduct = batch[i];
                var polesCount = PhaseConnection.GetPolesCount(nextProduct.Value<string>(Helper.PoleCountProperty));
                if (Helper.IsMainFuse(nextProduct) && PhaseConnection.LimitPolesCountAccToMultiLineSymbol(nextProduct, polesCount) == 1)
                {
                    additionalProducts.Add(batch[i]);
                    productIndex++;
                    if (additionalProducts.Count(p => Helper.IsMainFuse(p)) >= 2)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }

            return productIndex;
        }

        /// <summary>
        /// Returns the products at which phase numbering restarts. Products are marked only when at
        /// least one placeholder area is at most 16 default component widths wide.
        /// </summary>
        private static HashSet<Product> GetResetPhaseProducts(ISceneNode<Vector2>[] relevantNodes,
            Project.Project project, IEnumerable<ISceneNode<Vector2>> frontViewSceneNodes)
        {
            int placeholderMinimalCount = 16;
            HashSet<Product> resetProducts = new HashSet<Product>();

            List<ISceneNode<Vector2>> cabinetFrontViewSymbols = new List<ISceneNode<Vector2>>();
            double x2 = 0.0;

            foreach (var item in project.EnclosureItems.Current.Cabinets)
            {
                // Cabinet appearances come from the model view, and front-view nodes with
                // placeholders are added as well. A cabinet found in both repeats its rectangles,
                // which does not change the width test.
                Helper.AddSceneNodeAppearances(item, ProjectView.Model, cabinetFrontViewSymbols);
            }

            foreach (var node in frontViewSceneNodes)
            {
                if (node.DP.Contains(Helper.ComponentPlaceHoldersProperty))
                {
                    cabinetFrontViewSymbols.Add(node);
                }
            }

            if (project.EnclosureItems.Current.HasMultipleCabinets)
            {
                // With several cabinets, only cabinet symbols that overlap some device box, within
                // a 0.001 tolerance, are kept. Symbols without a box are removed.
                IBoundingBox<Vector2>[] relevantNodeBoundings = relevantNodes.Select(n => n.GlobalBoundingBox).NonNull().ToArray();

                cabinetFrontViewSymbols.Remove(n =>
                {
                    var cabinetBB = n.GlobalBoundingBox;
                    if (cabinetBB == null)
                    {
                        return true;
                    }

                    return !relevantNodeBoundings.Any(nb => nb.Intersects(cabinetBB, 0.001));
                });
            }

            List<Rectangle> placeholderRects = new List<Rectangle>();
            foreach (var cabinetFrontViewSymbol in cabinetFrontViewSymbols)
            {
                var placeholders = cabinetFrontViewSymbol.Value<Rectangle[]>(Helper.ComponentPlaceHoldersProperty);
                if (!placeholders.IsNullOrEmpty())
                {
                    placeholderRects.Add(placeholders);
                }
            }

            if (placeholderRects.Count == 0)
            {
                return resetProducts;
            }

            // A width counts in default component widths: HalfSize.Width * 2 /
            // DefaultComponentWidth. For example, an area exactly 16 widths wide passes, since the
            // 0.001 margin absorbs rounding.
            var units = placeholderRects.Select(p => p.HalfSize.Width * 2 / Helper.DefaultComponentWidth);
            if (units.Any(c => c < placeholderMinimalCount + 0.001))
            {
                bool referenceSet = false;
                // The first node with a box sets the reference X2 coordinate. Each later node
                // whose X2 differs beyond the 0.09 tolerance becomes the new reference, and its
                // product is marked. Example: X2 values 10, 10.05 and 20 mark only the third
                // node's product. The result depends on the order of relevantNodes.
                for (var i = 0; i < relevantNodes.Length; i++)
                {
                    var relevantNode = relevantNodes[i];
                    if (relevantNode.GlobalBoundingBox == null)
                    {
                        continue;
                    }

                    var posRelativeX2 = relevantNode.GlobalBoundingBox.Position.X2;
                    if (!referenceSet)
                    {
                        x2 = posRelativeX2;
                        referenceSet = true;
                        continue;
                    }

                    if (!DoubleHelper.Equal(x2, posRelativeX2, 0.09))
                    {
                        x2 = posRelativeX2;
                        resetProducts.Add(relevantNode.Tag as Product);
                    }
                }
            }

            return resetProducts;
        }

        /// <summary>
        /// A cabinet never enters relevantNodes itself. Its box becomes an enclosure, and its inner
        /// symbols are examined for devices.
        /// </summary>
        private static void GetNodesAndEnclosureBoundings(IEnumerable<ISceneNode<Vector2>> frontViewSceneNodes,
            List<ISceneNode<Vector2>> relevantNodes, List<IBoundingBox<Vector2>> enclosureBoundings, ProjectView projectView)
        {
            foreach (ISceneNode<Vector2> node in frontViewSceneNodes)
            {
                var product = node.Tag as Product;
                if (product != null)
                {
                    if (Helper.IsCabinet(product))
                    {
                        ProcessCabinetFrontViewSymbol(product, node, projectView, relevantNodes);
                        // A cabinet without a global box adds no enclosure, so devices that
                        // overlap no other enclosure go to the extra batch.
                        if (node.GlobalBoundingBox != null)
                        {
                            enclosureBoundings.Add(node.GlobalBoundingBox);
                        }
                    }
                    else if (ShouldUseForAutomaticSchemeDrafting(product))
                    {
                        relevantNodes.Add(node);
                    }
                }
            }
        }

        private static bool ShouldUseForAutomaticSchemeDrafting(Product tag)
        {
            // Only MCBs, RCCBs, RCCB/MCB sets, main fuses and terminals that get a scheme enter
            // relevantNodes and the product list.
            return Helper.IsMCB(tag) ||
                   Helper.IsRCCB(tag) ||
                   Helper.IsRCCBMCBSet(tag) ||
                   Helper.IsMainFuse(tag) ||
                   SchemeDraftingViewModel.ShouldDrawSchemeForTerminal(tag);
        }

        private static void ProcessCabinetFrontViewSymbol(Product cabinet,
            ISceneNode<Vector2> cabinetFrontViewSymbol,
            ProjectView projectView,
            List<ISceneNode<Vector2>> relevantNodes)
        {
            List<ISceneNode<Vector2>> sceneNodesForCabinetItems = new List<ISceneNode<Vector2>>();
            Helper.AddSceneNodeAppearances(cabinet, projectView, sceneNodesForCabinetItems);
            // When any appearance of the cabinet in this view has a parent node, the cabinet's
            // child symbols are not scanned.
            if (sceneNodesForCabinetItems.Any(n => n.Parent != null))
            {
                return;
            }

            // Matched products are removed from this set. Two child symbols with the same catalog
            // number therefore get two different products with that number, not the same one
            // twice.
            HashSet<Product> cabinetProducts = new HashSet<Product>(cabinet.AllContent(1.0).Select(i => i.Item));
            foreach (ISceneNode<Vector2> node in cabinetFrontViewSymbol.Children)
            {
                TextNode<Vector2> articleNumberTextNode =
                    node.Children.OfType<TextNode<Vector2>>().FirstOrDefault(n => Equals(n.Tag, "ARTICLE_NUMBER"));
                var catalogNumber = articleNumberTextNode?.Value;
                if (!string.IsNullOrEmpty(catalogNumber))
                {
                    var product = cabinetProducts.FirstOrDefault(p => Helper.GetCatalogNumberOrName(p) == catalogNumber);
                    if (product != null && ShouldUseForAutomaticSchemeDrafting(product))
                    {
                        // automatic scheme generation should not send these events
                        using (node.SuppressChangeNotifications())
                        {
                            // Tagging the node with the product lets the later Tag-as-Product
                            // checks, such as batching and the unused-product list, see the
                            // device.
                            node.Tag = product;
                        }

                        relevantNodes.Add(node);
                        cabinetProducts.Remove(product);
                    }
                }
            }
        }
    }
}
