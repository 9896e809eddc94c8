/*
 * A replace wizard's view model that swaps a component in a switchgear for a product picked in a
 * catalog container. One constructor takes a ComponentItem, which names several equal products.
 * The other takes a single Product. The "Finish" command, which is also fired when a catalog
 * selection is confirmed, runs OnReplace inside one undo transaction. For each old product it
 * clones the selected product, moves the scene-node appearances over in the front view, swaps the
 * products, and copies position and prefix. Where a "cadsymbol" changes width, neighbouring nodes
 * are re-deployed into placeholders or along a row to the right. Clear detaches the selection
 * handler and drops all references, so the instance cannot replace afterwards.
 */
using LorsaRa.Common;
using LorsaRa.Common.Actions;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.MVVM;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using CalreLor.Core.ProductCatalogs;
using CalreLor.Core.Project;
using System;
using System.Linq;

namespace CalreLor.Core.ComponentReplaceWizard
{
    /// <summary>
    /// Wizard view model whose only result is the replace action; it returns no value to the caller
    /// through the window.
    /// </summary>
    public class Data : WindowViewModelBase<object>
    {
        /// <summary>
        /// May be null; OnCanReplace then returns false, so OnReplace, which uses its Model and
        /// FrontViewViewModel, is never reached through the command.
        /// </summary>
        private ProjectViewModel _projectViewModel;
        /// <summary>
        /// Set only by the Product constructor; OnReplace uses it only when ReplacedComponentItem
        /// is null.
        /// </summary>
        private Product          _replacedComponent;

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="projectViewModel">The project view model.</param>
        /// <param name="switchgearItem">The switchgear item.</param>
        /// <param name="replaceComponentItem">The component item to replace.</param>
        /// <param name="additionalCondition">An additional condition to apply to the products shown in the catalog.</param>
        public Data(ProjectViewModel projectViewModel, SwitchgearItem switchgearItem, ComponentItem replaceComponentItem, ICondition<Product> additionalCondition)
        {
            // A null projectViewModel is accepted, but a given one must carry a Model, because
            // OnReplace uses Model.ActionStack and Model.AddProduct.
            if (projectViewModel != null)
                ValidationHelper.ValidateNonNullArgument(projectViewModel.Model, nameof(projectViewModel) + "?." + nameof(ProjectViewModel.Model)); // allow null!
            // A null switchgearItem is reported under the literal name "oldEnclosure", not under
            // the parameter name.
            ValidationHelper.ValidateNonNullArgument(switchgearItem, "oldEnclosure");
            ValidationHelper.ValidateNonNullArgument(replaceComponentItem, nameof(replaceComponentItem));

            // The handler attached here is removed again in Clear.
            this.CatalogsContainer                 = new CatalogsContainer(true, null);
            this.CatalogsContainer.SelectionConfirmed += this.OnSelectionConfirmed;
            // Only this constructor sets the extra product filter; the Product constructor leaves
            // the container's default.
            this.CatalogsContainer.AdditionalCondition = additionalCondition;
            this.SwitchgearItem                    = switchgearItem;
            _projectViewModel                      = projectViewModel;  // might be null
            // With an item set, _replacedComponent stays null and OnReplace takes the item branch.
            this.ReplacedComponentItem             = replaceComponentItem;

            this.WindowTitle = ResourceValue<string>.GetValue("Replace");
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="projectViewModel">The project view model.</param>
        /// <param name="switchgearItem">The switchgear item.</param>
        /// <param name="replaceComponent">The component item to replace.</param>
        public Data(ProjectViewModel projectViewModel, SwitchgearItem switchgearItem, Product replaceComponent)
        {
            if (projectViewModel != null)
                ValidationHelper.ValidateNonNullArgument(projectViewModel.Model, nameof(projectViewModel) + "?." + nameof(ProjectViewModel.Model)); // allow null!
            ValidationHelper.ValidateNonNullArgument(switchgearItem, "oldEnclosure");
            ValidationHelper.ValidateNonNullArgument(replaceComponent, nameof(replaceComponent));

            this.CatalogsContainer                 = new CatalogsContainer(true, null);
            this.CatalogsContainer.SelectionConfirmed += this.OnSelectionConfirmed;
            this.SwitchgearItem                    = switchgearItem;
            _projectViewModel                      = projectViewModel;  // might be null
            // ReplacedComponentItem stays null here, so OnReplace replaces exactly this one
            // product (quantity 1).
            _replacedComponent                     = replaceComponent;

            this.WindowTitle = ResourceValue<string>.GetValue("Replace");
        }

        /// <summary>
        /// Gets the one-and-only switchgear item.
        /// </summary>
        public SwitchgearItem SwitchgearItem
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the catalog container.
        /// </summary>
        public CatalogsContainer CatalogsContainer
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the component item to replace.
        /// </summary>
        public ComponentItem ReplacedComponentItem
        {
            get;
            private set;
        }

        /// <summary>
        /// Clears resources held by this view model.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            // The handler is detached before the container is cleared and dropped, so the
            // container can no longer trigger Finish on this cleared model.
            this.CatalogsContainer.SelectionConfirmed -= this.OnSelectionConfirmed;
            this.CatalogsContainer.Clear();
            this.CatalogsContainer   = null;
            this.SwitchgearItem      = null;
            _projectViewModel        = null;
            this.ReplacedComponentItem = null;
            _replacedComponent = null;
        }

        /// <summary>
        /// Initializes commands bound to this view model.
        /// </summary>
        protected override void InitCommands()
        {
            // Cancel leads to OnCancel, which navigates back with false.
            LorsaRa.Common.MVVM.Helper.AddCancelCommand(this.Commands, this.OnCancel, null);
            // The "Finish" key is the one OnSelectionConfirmed executes, and OnCanReplace decides
            // whether the command is enabled.
            this.Commands.Add(this.OnReplace, this.OnCanReplace, "Finish", ResourceValue<string>.GetValue("Replace"), null);
        }

        /// <summary>
        /// Selection is confirmed.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnSelectionConfirmed(object sender, EventArgs e)
        {
            // A confirmed catalog selection takes the same route as the Replace button.
            this.ExecuteCommand("Finish", null);
        }

        /// <summary>
        /// Returns whether replace is allowed.
        /// </summary>
        /// <returns>true if replace is allowed, false otherwise.</returns>
        private bool OnCanReplace()
        {
            // Without a container (after Clear) or without a project there is nothing to add the
            // new product to.
            if (this.CatalogsContainer == null || _projectViewModel == null)
                return false;

            // Exactly one selected product is required; an empty selection or several selections
            // disable replacing.
            return (this.CatalogsContainer.SelectedItems != null) && (this.CatalogsContainer.SelectedItems.Count() == 1);
        }

        /// <summary>
        /// Replace the component.
        /// </summary>
        private void OnReplace()
        {
            Product[] oldComponents = null;
            double quantity = 0;
            if (this.ReplacedComponentItem != null)
            {
                // Collects every product in the cabinet that matches the item's catalog number
                // path and group. The loop below reads oldComponents[i] for each i below quantity,
                // so this array must hold at least that many entries.
                oldComponents = ComponentItem.GetAllProducts(this.SwitchgearItem.Cabinet, this.ReplacedComponentItem.CatalogNumberPath, false, this.ReplacedComponentItem.Group).ToArray();
                // Quantity is a double. The loop runs while i < quantity, so a quantity of 3 gives
                // the iterations i = 0, 1, 2, and 2.5 also gives three.
                quantity = this.ReplacedComponentItem.Quantity;
            }
            else
            {
                oldComponents = new Product[] { _replacedComponent };
                quantity = 1;
            }

            // OnCanReplace has ensured exactly one selected item, so First() has a value to
            // return.
            Product newComponentOrig = this.CatalogsContainer.SelectedItems.First();
            // All product and scene changes of every iteration fall into one transaction, so undo
            // reverts the whole replace in one step.
            using (ActionStack.NewTransactionRecord record = _projectViewModel.Model.ActionStack.BeginTransaction(ResourceValue<string>.GetValue("Replace")))
            {
                for (int i = 0; i < quantity; i++)
                {
                    // Each old product gets its own clone, so the selected catalog product itself
                    // is never added to the model.
                    Product newComponent = newComponentOrig.Clone();

                    // Appearances are converted inside the transaction before
                    // AddTransformAppearanceNodes compares the clone's appearance tags and scene
                    // nodes with the old product's. The old product is still attached at that
                    // point, so its nodes' parents can still be read.
                    Helper.ConvertAppearances(_projectViewModel.Model, record.Transaction, newComponent, false);

                    // Transformations
                    Data.AddTransformAppearanceNodes(_projectViewModel.FrontViewViewModel, oldComponents[i], newComponent);

                    // switch the products
                    this.SwitchgearItem.RemoveProduct(oldComponents[i], true);
                    // The new product enters the model only after the old one is removed from the
                    // switchgear. Its position and position prefix are then copied from that old
                    // product.
                    _projectViewModel.Model.AddProduct(newComponent, true);

                    // set position
                    Helper.SetPosition(newComponent, Helper.Position(oldComponents[i]));

                    // set position prefix
                    newComponent.SetValue(Helper.PositionPrefixProperty, oldComponents[i].Value<string>(Helper.PositionPrefixProperty));
                }
            }
            // Calculated once after the transaction closes, not once per replaced product.
            this.SwitchgearItem.CalculationsData.Calculate();  // don't recurse
            
            // true marks a finished wizard, as opposed to OnCancel's false.
            this.NavigateBack(true);
        }

        /// <summary>
        /// Cancels the wizard.
        /// </summary>
        private void OnCancel()
        {
            this.NavigateBack(false);
        }

        /// <summary>
        /// Moves the scene graph over from the old product to the new one. For each 2D scene-node
        /// appearance of the old product that has a parent, it finds the new appearance with an
        /// equal Tag and computes a transformation that aligns the two. If the new node has not
        /// been placed by the re-deploy logic, it is hung in the old node's place with that
        /// transformation.
        /// </summary>
        private static void AddTransformAppearanceNodes(FrontViewViewModel frontViewViewModel, Product oldComponent, Product newComponent)
        {
            // This setting decides in which direction the placeholders are walked when neighbours
            // are re-deployed.
            ComponentHorizontalDeploymentDirection direction = ApplicationSettings.Instance.GetValue<ComponentHorizontalDeploymentDirection>(Helper.ComponentHorizontalDeploymentDirectionProperty);

            foreach (IAppearance a in oldComponent.Appearances)
            {
                SceneNodeAppearance<Vector2> oldSceneNodeAppearance = a as SceneNodeAppearance<Vector2>;
                if (oldSceneNodeAppearance == null)
                    continue;  // DrawingAppearance

                // oldParent below is taken from this parent, so it is never null in the rest of
                // the loop.
                if (oldSceneNodeAppearance.SceneNode.Parent == null)
                    continue;  // a node without a parent node is probably not shown

                // Tags are compared with object.Equals, so two null tags also match. A match that
                // is not a 2D scene-node appearance is skipped like no match.
                SceneNodeAppearance<Vector2> sameAppearance = newComponent.Appearances.FirstOrDefault(p => object.Equals(p.Tag, oldSceneNodeAppearance.Tag)) as SceneNodeAppearance<Vector2>;
                if (sameAppearance == null)
                    continue;

                ISceneNode<Vector2> oldParent = oldSceneNodeAppearance.SceneNode.Parent;
                // Computed from both nodes before any node is detached or moved in this iteration.
                ITransformation<Vector2, double> transformation = Data.GetTransformation(sameAppearance.SceneNode, oldSceneNodeAppearance.SceneNode);

                if ("cadsymbol".Equals(sameAppearance.Tag))
                {
                    // note that this code only works for widths, not for heights
                    BoundingBox oldNodeBB = Helper.GetBoundingBoxOfGeometryNodes(oldSceneNodeAppearance.SceneNode, false, true);
                    BoundingBox newNodeBB = Helper.GetBoundingBoxOfGeometryNodes(sameAppearance.SceneNode, false, true);
                    // Re-deploying happens only when the half sizes differ beyond the 0.001
                    // tolerance; an equal-size symbol keeps its neighbours in place.
                    if (oldNodeBB != null && newNodeBB != null && !newNodeBB.HalfSize.VectorEqual(oldNodeBB.HalfSize, 0.001))
                    {
                        ISceneManager<Vector2> sceneManager = frontViewViewModel.Editor.SceneManager;

                        // The placeholders are looked up with the old symbol's box. When one of
                        // them overlaps it, the placeholder branch below is taken instead of the
                        // ray branch.
                        IBoundingBox<Vector2>[] placeHolders = frontViewViewModel.GetPlaceHolders(oldNodeBB);

                        System.Collections.Generic.List<Tuple<ISceneNode<Vector2>, BoundingBox>> movedNodes = new System.Collections.Generic.List<Tuple<ISceneNode<Vector2>, BoundingBox>>();

                        // Stays -1 when there are no placeholders, when the new component is a
                        // cabinet, front plate or meter box, or when nothing overlaps. Any of
                        // these leads to the ray branch.
                        int pii = -1;
                        if (placeHolders != null && !Ignore(newComponent))  // not for the cabinet, not for meterboxes etc.
                        {
                            pii = placeHolders.IndexOf(bb => (bb as IBoundingBox<Vector2>).Intersects(oldNodeBB, 0.001), true);
                        }
                        if (pii >= 0)
                        {
                            if (direction == ComponentHorizontalDeploymentDirection.FromRightToLeft)
                            {
                                // Example with 5 placeholders and pii = 2: from right to left
                                // keeps placeholders 2, 3, 4 in that order.
                                placeHolders = placeHolders.Skip(pii).ToArray();
                            }
                            else
                            {
                                // Otherwise the same example keeps 0, 1, 2 and the reversal gives
                                // 2, 1, 0, so the walk always starts at the replaced node's
                                // placeholder.
                                placeHolders = placeHolders.Take(pii + 1).ToArray();
                                Array.Reverse(placeHolders);
                            }
                            
                            for (int i = 0; i < placeHolders.Length; i++)
                            {
                                IBoundingBox<Vector2> ph = placeHolders[i];                              
                                // Iterates over a copy, because matching nodes are removed from
                                // their parent inside the loop.
                                foreach (ISceneNode<Vector2> node in sceneManager.Scene.Children.ToArray())
                                {
                                    if (Ignore(node.Tag as Product))
                                        continue;  // modules might also be in the cabinet hirachy

                                    BoundingBox bb = Helper.GetBoundingBoxOfGeometryNodes(node, false, true);
                                    if (bb != null && ph.Intersects(bb, 0.001))
                                    {
                                        // The transformation is cleared before the box is stored,
                                        // so the stored box describes the node without its old
                                        // placement.
                                        node.Transformation = null;
                                        node.RemoveFromParent();
                                        movedNodes.Add(new Tuple<ISceneNode<Vector2>, BoundingBox>(node, Helper.GetBoundingBoxOfGeometryNodes(node, false, false)));
                                    }
                                }
                                // The old node is swapped for the new one in the list, so the new
                                // symbol takes the old one's slot in the deployment order.
                                for (int j = 0; j < movedNodes.Count; j++)
                                {
                                    if (movedNodes[j].Item1 == oldSceneNodeAppearance.SceneNode)
                                    {
                                        movedNodes[j] = new Tuple<ISceneNode<Vector2>, BoundingBox>(sameAppearance.SceneNode, Helper.GetBoundingBoxOfGeometryNodes(sameAppearance.SceneNode, false, false));
                                        break;
                                    }
                                }
                                // DeployNodes leaves in the list only the nodes that did not fit.
                                // Those are offered to the next placeholder together with the ones
                                // collected there, and an empty list ends the walk.
                                Data.DeployNodes(frontViewViewModel, oldParent, ph, movedNodes);
                                if (movedNodes.Count == 0)
                                    break;
                            }
                            // Nodes left after the last placeholder are re-attached behind the last moved node.
                            foreach (Tuple<ISceneNode<Vector2>, BoundingBox> t in movedNodes)
                            {
                                // Nodes still left when the placeholders run out are re-attached
                                // to the old parent if needed and auto-deployed one after another.
                                if (t.Item1.Parent == null)
                                    oldParent.Children.Add(t.Item1);
                                t.Item1.Transformation = null;
                                t.Item1.Transformation = frontViewViewModel.GetAutoDeployTransformation(t.Item1, t.Item2);
                                frontViewViewModel.SetLastMovedNode(t.Item1);
                            }
                        }
                        else
                        {
                            // not merged into the cabinet yet, just place with the same relation to the cabinet
                            Data.GetNodesToTheRightOfReplacedNode(oldSceneNodeAppearance.SceneNode, sameAppearance.SceneNode, oldNodeBB, sceneManager, movedNodes);

                            // The first collected node gets the aligned transformation; the others
                            // are auto-deployed after it.
                            Data.DeployNodes(frontViewViewModel, oldParent, transformation, movedNodes);
                        }
                    }
                }
                // A node placed by the re-deploy code above already has a parent and is left as it
                // is. An untouched new node takes the old node's place, and a null transformation
                // from GetTransformation clears its placement.
                if (sameAppearance.SceneNode.Parent == null)  // do not add, if geometry not changed (auto-deployed)
                {
                    oldSceneNodeAppearance.SceneNode.Transformation = null;
                    oldSceneNodeAppearance.SceneNode.RemoveFromParent();
                    oldParent.Children.Add(sameAppearance.SceneNode);
                    sameAppearance.SceneNode.Transformation = transformation;
                }
            }
        }

        /// <summary>
        /// Casts a ray from the old box's position along the positive first axis and keeps the
        /// intersected nodes that don't belong to an ignored component. After sorting, it takes the
        /// leading run of nodes whose boxes touch end to start, detaches their component root nodes
        /// into the list, and puts the new node in place of the old one.
        /// </summary>
        private static void GetNodesToTheRightOfReplacedNode(ISceneNode<Vector2> oldSceneNode, ISceneNode<Vector2> newSceneNode, BoundingBox oldNodeBB, ISceneManager<Vector2> sceneManager, System.Collections.Generic.List<Tuple<ISceneNode<Vector2>, BoundingBox>> nodes)
        {
            // collect to the right of that    
            if (Ignore(newSceneNode.Tag as Product))
                return;

            System.Collections.Generic.List<ISceneNode<Vector2>> intersectables = new System.Collections.Generic.List<ISceneNode<Vector2>>();

            Vector2 origin = oldNodeBB.Position;
            Vector2 direction = Vector2.E1;

            sceneManager.BoundingVolumeHierarchy.AddIntersectables(intersectables, ref origin, ref direction, LineTypes.Ray, 1e-06);

            // Filtering goes by the product on each hit's component root node, not by the hit
            // geometry node.
            intersectables.Remove(n => Ignore(n.FindComponentRootNode()?.Tag as Product));
            // Sorted by position, so the contiguity check below sees neighbours in order.
            intersectables.Sort(Helper.SceneNodePositionComparer);
            
            // not all intersectables are really next to each other but this selects only contiguous nodes from the start
            int i = 0;
            // Stops at the first gap larger than 0.001. Example: boxes spanning [0,10], [10,20],
            // [25,30] give i = 1, so the first two are taken.
            for (; i < (intersectables.Count - 1); i++)
            {
                IBoundingBox<Vector2> bb1 = intersectables[i].GlobalBoundingBox;
                IBoundingBox<Vector2> bb2 = intersectables[i + 1].GlobalBoundingBox;
                
                if (!DoubleHelper.Equal(bb1.MaxCorner.X1, bb2.MinCorner.X1, 0.001))
                    break;
            }
            for (int ii = 0; ii <= i; ii++)
            {
                // With an empty list i stays 0, and this guard stops the loop before it indexes.
                if (ii >= intersectables.Count)
                    break;

                // The whole component root is moved rather than the single intersected node; a hit
                // without a root is skipped.
                ISceneNode<Vector2> n = intersectables[ii].FindComponentRootNode();
                if (n != null)
                {
                    n.Transformation = null;
                    n.RemoveFromParent();
                    nodes.Add(new Tuple<ISceneNode<Vector2>, BoundingBox>(n, n.GetBoundingBoxOfGeometryNodes(false, false)));
                }
            }
            // old node needs to be replaced by new node
            for (int ii = 0; ii < nodes.Count; ii++)
            {
                // Without this swap the detached old node, rather than the new symbol, would be
                // re-deployed.
                if (nodes[ii].Item1 == oldSceneNode)
                {
                    nodes[ii] = new Tuple<ISceneNode<Vector2>, BoundingBox>(newSceneNode, newSceneNode.GetBoundingBoxOfGeometryNodes(false, false));
                    break;
                }
            }
        }

        /// <summary>
        /// Fills one placeholder. The first node is aligned to the placeholder's minimum corner,
        /// and each following node is auto-deployed after the last moved node. When a following
        /// node lands outside the placeholder, it is detached again and the list is trimmed with
        /// RemoveToStart(i - 1) before returning, so the caller carries the rest on. If all nodes
        /// fit, the list is emptied.
        /// </summary>
        private static void DeployNodes(FrontViewViewModel frontViewViewModel, ISceneNode<Vector2> parent, IBoundingBox<Vector2> placeHolder, System.Collections.Generic.List<Tuple<ISceneNode<Vector2>, BoundingBox>> nodes)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                Tuple<ISceneNode<Vector2>, BoundingBox> t = nodes[i];
                parent.Children.Add(t.Item1);
                if (i == 0)
                {
                    // Cleared so that the drag point is taken from the node without its previous
                    // placement.
                    t.Item1.Transformation = null;

                    // move substraction from nodes first BB to fit into placeHolder
                    Vector2 translation = placeHolder.BoundingBox.MinCorner;

                    // plus move from node position to start of its drag point
                    
                    Vector2 moveDragPointToAlignment = new Vector2(0, Helper.ComponentPlaceHolderHeight) - frontViewViewModel.SelectDragPoint(t.Item1);

                    // Example: minimum corner (100, 40), placeholder height 60 and drag point (5,
                    // 60) give (0, 60) - (5, 60) = (-5, 0), so the translation is (95, 40).
                    t.Item1.Transformation = MatrixD2.Translation(translation + moveDragPointToAlignment);
                }
                else
                {
                    t.Item1.Transformation = frontViewViewModel.GetAutoDeployTransformation(t.Item1, t.Item2);
                    BoundingBox bb = Helper.GetBoundingBoxOfGeometryNodes(t.Item1, false, true);
                    // Only nodes after the first are tested; the first is placed in the
                    // placeholder unconditionally.
                    if (bb != null && !bb.Intersects(placeHolder, 0.001))
                    {
                        t.Item1.RemoveFromParent();
                        nodes.RemoveToStart(i - 1);
                        return;
                    }
                }
                frontViewViewModel.SetLastMovedNode(t.Item1);
            }
            // Reached only when every node fit, which tells the caller to stop walking
            // placeholders.
            nodes.Clear();
        }

        /// <summary>
        /// Places the list in a row: the first node gets the given transformation and each
        /// following one is auto-deployed after the last moved node. Unlike the placeholder
        /// overload, this one leaves the list unchanged.
        /// </summary>
        private static void DeployNodes(FrontViewViewModel frontViewViewModel, ISceneNode<Vector2> parent, ITransformation<Vector2, double> transformation, System.Collections.Generic.List<Tuple<ISceneNode<Vector2>, BoundingBox>> nodes)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                Tuple<ISceneNode<Vector2>, BoundingBox> t = nodes[i];
                parent.Children.Add(t.Item1);
                if (i == 0)
                {
                    t.Item1.Transformation = transformation;
                }
                else
                {
                    t.Item1.Transformation = frontViewViewModel.GetAutoDeployTransformation(t.Item1, t.Item2);
                }
                frontViewViewModel.SetLastMovedNode(t.Item1);
            }
        }

        private static bool Ignore(Product component)
        {
            // A null product counts as ignored, so nodes without a product tag are never moved by
            // the re-deploy code.
            return component == null || component.IsCabinet() || component.IsFrontplate() || component.IsMeterBox();
        }

        /// <summary>
        /// Returns the replaced node's transformation followed by a translation. Returns null when
        /// either node or its geometry box is missing.
        /// </summary>
        private static ITransformation<Vector2, double> GetTransformation(ISceneNode<Vector2> newNode, ISceneNode<Vector2>   replacedNode)
        {
            BoundingBox boxOld = replacedNode == null ? null : replacedNode.GetBoundingBoxOfGeometryNodes(false, false);
            BoundingBox boxNew = newNode == null ? null : newNode.GetBoundingBoxOfGeometryNodes(false, false);
            if (boxOld == null || boxNew == null)
                return null;

            ITransformation<Vector2, double> tToReturn = replacedNode.Transformation;
            Vector2 newPos = boxNew.Position;
            Vector2 oldPos = boxOld.Position;
            // Horizontally the offset is the position difference minus the half-size difference;
            // vertically it is the position difference alone. Example: old X 50, new X 40, old
            // half width 10 and new half width 15 give 50 - 40 - (10 - 15) = 15.
            Vector2 totalAdditionalTranslation = new Vector2(oldPos.X1 - newPos.X1 - (boxOld.HalfSize.X1 - boxNew.HalfSize.X1), boxOld.Position.X2 - boxNew.Position.X2);
            if (tToReturn == null)
            {
                tToReturn = MatrixD2.Translation(totalAdditionalTranslation);
            }
            else
            {
                // The offset is appended to the old transformation, so the old node's existing
                // placement is kept and the offset is applied after it.
                tToReturn = tToReturn.Append(MatrixD2.Translation(totalAdditionalTranslation));
            }

            return tToReturn;
        }
    }
}
