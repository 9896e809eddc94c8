/*
 * Extension and static helpers over scene-node trees: hit-testing nodes against a point, a line or
 * a set of planes; choosing the closest hit among picked intersections; wrapping geometries in 2D
 * or 3D nodes; reading node flags and bounding boxes; and making node lists share equal materials
 * or geometries. Point hit-testing runs either as a recursive walk of a node tree or over
 * candidates from a bounding volume hierarchy, and both use GetIntersectable for the exact test.
 * The pick helpers take the lists of node/intersection pairs that such searches produce and reduce
 * them to one node, point or index. The de-duplication methods both rewrite node properties and
 * shrink the list they are given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Dimensions;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes.D2;
using D2 = LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Nodes.D3;
using D3 = LorsaRa.Modelling.Scene.Nodes.D3;
using GeometryD2 = LorsaRa.Math.LinearAlgebra.Geometry.D2;
using GeometryD3 = LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Modelling.Scene.Nodes
{
    public static class Helper
    {
        #region Static
        /// <summary>
        /// Dynamic property read by ManipulationPointMoveConstraint; registered with Vector3.Zero
        /// as its default value.
        /// </summary>
        public static readonly DynamicProperty ManipulationPointMoveConstraintD3Property;
        public static readonly DynamicProperty IsSnapLineProperty;
        static Helper()
        {
            // Registers under the name "ManipulationPointMoveConstraint" with DynamicProperties as
            // the owner type, Vector3.Zero as the default and a true flag.
            ManipulationPointMoveConstraintD3Property = DynamicProperty.Register<Vector3>("ManipulationPointMoveConstraint", typeof(DynamicProperties), Vector3.Zero, true);
            IsSnapLineProperty = DynamicProperty.Register<bool>("IsSnapLine", false);
            // The snap-line flag is registered with a default of false, and its metadata entry in
            // Metadata.IsEnabled is then set to false.
            Metadata.IsEnabled[IsSnapLineProperty.Metadata] = false;
        }
        #endregion

        #region Nodes intersection
        /// <summary>
        /// Depth-first, pre-order walk that appends to buffer every node in the subtree that
        /// passes, in order, the enabled, visibility, bounding-box, predicate and exact
        /// intersection tests. The cheap checks run first, so the exact Intersects call only runs
        /// on nodes whose global bounding box already contains the point within tolerance.
        /// </summary>
        public static void IntersectedNodes<V>(this ISceneNode<V> node, V point, double tolerance, bool onlyVisible, Predicate<ISceneNode<V>> sceneNodePredicate, List<ISceneNode<V>> buffer) where V : struct, IVector<V, double>
        {
            // This gate only decides whether this node itself can be added; children are still
            // visited below even when this node is disabled, hidden or missed.
            if (node.IsEnabledInStructure)
            {
                if (!onlyVisible || node.IsVisibleInStructure<V>())
                {
                    if (PointBoundingIntersects(node.GlobalBoundingBox, point, tolerance))
                    {
                        if (sceneNodePredicate == null || sceneNodePredicate(node))
                        {
                            // Only nodes implementing IIntersectableSource are tested here, even
                            // though GetIntersectable would first try IGeometryNode.Intersectable.
                            if (node is IIntersectableSource<V>)
                            {
                                IIntersectable<V> intersectable = node.GetIntersectable<V>();
                                if (intersectable != null && intersectable.Intersects(point, tolerance))
                                {
                                    buffer.Add(node);
                                }
                            }
                        }
                    }
                }

            }
            // Recursion is unconditional, so a missed parent never prunes its subtree; the whole
            // tree is visited on every call.
            for (int i = 0; i < node.Children.Count; i++)
            {
                IntersectedNodes(node.Children[i], point, tolerance, onlyVisible, sceneNodePredicate, buffer);
            }
        }

        /// <summary>
        /// Uses the hierarchy to collect bounding-volume candidates into buffer, then filters only
        /// the newly appended range; entries already in buffer before the call are left untouched.
        /// Unlike the tree walk, any node with a non-null intersectable counts, whether or not it
        /// implements IIntersectableSource.
        /// </summary>
        public static void IntersectedNodes<V>(this BoundingVolumeHierarchy<ISceneNode<V>, V> bvh, V point, double tolerance, bool onlyVisible, Predicate<ISceneNode<V>> predicate, List<ISceneNode<V>> buffer) where V : struct, IVector<V, double>
        {
            // Marks where the new candidates begin, so the filter never removes entries the caller
            // put in buffer earlier.
            int start = buffer.Count;
            bvh.AddIntersectables(buffer, ref point, tolerance);
            // Walks backwards so RemoveAt only shifts entries that have already been checked.
            for (int i = buffer.Count - 1; i >= start; --i)
            {
                ISceneNode<V> node = buffer[i];
                if (!node.IsEnabledInStructure || (onlyVisible && !node.IsVisibleInStructure<V>()))
                {
                    buffer.RemoveAt(i);
                    continue;
                }
                if (predicate != null && !predicate(node))
                {
                    buffer.RemoveAt(i);
                    continue;
                }
                IIntersectable<V> inters = node.GetIntersectable<V>();
                if (inters == null || !inters.Intersects(point, tolerance))
                {
                    buffer.RemoveAt(i);
                    continue;
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one enabled (and, if requested, visible) node in the flat list
        /// reports a line hit. Children are not visited, nodes that do not implement
        /// ILineIntersectable are skipped, and an empty list gives false.
        /// </summary>
        public static bool LineIntersects<V>(this List<ISceneNode<V>> nodes, V lineStart, V lineDirection, LineTypes lineType, double tolerance, bool onlyVisible) where V : struct, IVector<V, double>
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                ISceneNode<V> node = nodes[i];
                if (node.IsEnabledInStructure)
                {
                    if (!onlyVisible || node.IsVisibleInStructure())
                    {
                        LorsaRa.Math.LinearAlgebra.Geometry.ILineIntersectable<V> lineInt = node as LorsaRa.Math.LinearAlgebra.Geometry.ILineIntersectable<V>;
                        if (lineInt != null)
                        {
                            if (lineInt.Intersects(lineStart, lineDirection, lineType, tolerance))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Lazy iterator: nothing is tested until the result is enumerated, and planes and
        /// validPlaneSides are enumerated again for every node, so planes must be re-enumerable. A
        /// node is yielded when the side it reports for each plane is one of validPlaneSides.
        /// </summary>
        public static IEnumerable<ISceneNode<Vector3>> NodePlanesIntersection(this ISceneNode<Vector3> node, IEnumerable<Tuple<Vector3, double>> planes, double tolerance, params PlaneIntersection[] validPlaneSides)
        {
            // Group nodes are judged by their descendants that have their own global bounding box;
            // the group is yielded in place of those descendants, which are not yielded
            // themselves.
            if (node is GroupNode<Vector3>)
            {
                // If Intersects is accepted, one matching descendant is enough to yield the group;
                // otherwise every bounded descendant must match. All returns true on an empty set,
                // so a group with no bounded descendants is yielded in the second case.
                if (validPlaneSides.Contains(PlaneIntersection.Intersects))
                {
                    // Each descendant is tested with a full recursive call, which itself walks
                    // that descendant's subtree, so nested groups repeat work.
                    if (node.AllChildren().Where(n => { return n.GetGlobalBoundingBoxOfThisNode() != null; }).Any(child => NodePlanesIntersection(child, planes, tolerance, validPlaneSides).Any()))
                    {
                        yield return node;
                    }
                }
                else
                {
                    if (node.AllChildren().Where(n => { return n.GetGlobalBoundingBoxOfThisNode() != null; }).All(child => NodePlanesIntersection(child, planes, tolerance, validPlaneSides).Any()))
                    {
                        yield return node;
                    }
                }
            }
            else
            {
                if (node is D3.IGeometryNode gn)
                {
                    // The cast to IPlaneIntersectable is unchecked, so a geometry node reaching
                    // this line must implement it; nodes with invalid geometry are never yielded.
                    if (gn.Geometry.IsValid() && planes.All(plane => { return validPlaneSides.Contains(((IPlaneIntersectable)gn).Intersection(plane.Item1, plane.Item2, tolerance)); }))
                    {
                        yield return gn;
                    }
                }
                else
                {
                    // Other non-group nodes are tested through their own global bounding box; a
                    // null box, or one that is not IPlaneIntersectable, yields nothing for this
                    // node.
                    if (node.GetGlobalBoundingBoxOfThisNode() is IPlaneIntersectable bb
                        && planes.All(plane => { return validPlaneSides.Contains(bb.Intersection(plane.Item1, plane.Item2, tolerance)); }))
                    {
                        yield return node;
                    }
                }
                // Children of non-group nodes are always searched, whether or not the node itself
                // was yielded.
                foreach (ISceneNode<Vector3> child in node.Children)
                {
                    IEnumerable<ISceneNode<Vector3>>  children = NodePlanesIntersection(child, planes, tolerance, validPlaneSides);
                    foreach (ISceneNode<Vector3> n in children)
                    {
                        yield return n;
                    }
                }
            }
        }
        #endregion

        #region Pick nodes
        /// <summary>
        /// Returns the index of the closest point, or -1 for an empty list. After each new best,
        /// the threshold is lowered by minDifference, so a later point replaces it only if it is
        /// closer by more than that margin. Example with distances 5, 4.5, 3 and minDifference 1:
        /// index 0 sets the threshold to 4, 4.5 fails, 3 passes, and the result is 2.
        /// </summary>
        public static int IndexOfClosestPoint<V>(this List<PointIntersection<V>> pointIntersections, V point, double minDifference) where V : struct, IVector<V, double>
        {
            int cpi = -1;
            double cp = double.MaxValue;
            for (int i = 0; i < pointIntersections.Count; i++)
            {
                double a = pointIntersections[i].Point.Distance(point);
                if (a < cp)
                {
                    cpi = i;
                    cp = a - minDifference;
                }
            }
            return cpi;
        }
        /// <summary>
        /// Same margin rule as IndexOfClosestPoint, but on squared distances: minDifference is
        /// squared once and subtracted from the best squared distance. Example: best distance 5
        /// (25) with minDifference 3 (9) leaves 16, so a later point must be nearer than 4. Returns
        /// null for an empty list.
        /// </summary>
        public static ISceneNode<V> ClosestNode<V>(this List<KeyValuePair<ISceneNode<V>, PointIntersection<V>>> nodes, V point, double minDifference) where V : struct, IVector<V, double>
        {
            ISceneNode<V> res = null;
            double cp = double.MaxValue;
            minDifference *= minDifference;

            foreach (KeyValuePair<ISceneNode<V>, PointIntersection<V>> kv in nodes)
            {
                double a = kv.Value.Point.DistanceSquared(point);
                if (a < cp)
                {
                    res = kv.Key;
                    cp = a - minDifference;
                }
            }
            return res;
        }

        /// <summary>
        /// Considers every intersection point of every node and returns the node owning the winning
        /// point, using the same unsquared minDifference margin as IndexOfClosestPoint; null if no
        /// node has any point.
        /// </summary>
        public static ISceneNode<V> ClosestNode<V>(this List<KeyValuePair<ISceneNode<V>, PointIntersection<V>[]>> nodes, V point, double minDifference) where V : struct, IVector<V, double>
        {
            ISceneNode<V> res = null;
            double cp = double.MaxValue;
            foreach (KeyValuePair<ISceneNode<V>, PointIntersection<V>[]> kv in nodes)
            {
                foreach (PointIntersection<V> pi in kv.Value)
                {
                    double a = pi.Point.Distance(point);
                    if (a < cp)
                    {
                        res = kv.Key;
                        cp = a - minDifference;
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Like the array-based ClosestNode, but only intersections whose normal does not point
        /// along dir count, so a hit with a normal perpendicular to dir still counts. Returns null
        /// when every intersection is skipped.
        /// </summary>
        public static ISceneNode<Vector3> ClosestIncomingNode(this List<KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>[]>> nodes, Vector3 point, Vector3 dir, double minDifference)
        {
            ISceneNode<Vector3> res = null;
            double cp = double.MaxValue;
            foreach (KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>[]> kv in nodes)
            {
                foreach (PointIntersection<Vector3> pi in kv.Value)
                {
                    if (pi.Normal.DotProduct(dir) > 0)
                        continue;
                    double a = pi.Point.Distance(point);
                    if (a < cp)
                    {
                        res = kv.Key;
                        cp = a - minDifference;
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Returns the winning intersection point itself; with no points at all the result is
        /// default(V), which cannot be told apart from a genuine hit at the zero vector.
        /// </summary>
        public static V ClosestPoint<V>(this List<KeyValuePair<ISceneNode<V>, PointIntersection<V>[]>> nodes, V point, double minDifference) where V : struct, IVector<V, double>
        {
            V res = default;
            double cp = double.MaxValue;
            foreach (KeyValuePair<ISceneNode<V>, PointIntersection<V>[]> kv in nodes)
            {
                foreach (PointIntersection<V> pi in kv.Value)
                {
                    double a = pi.Point.Distance(point);
                    if (a < cp)
                    {
                        res = pi.Point;
                        cp = a - minDifference;
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Picks the closest hit to lineStart, with the same minDifference margin, first among
        /// front-facing intersections only. It also tracks, under a separate threshold, the closest
        /// hit whose normal is neither NaN nor zero and writes it to closestWithNormal. That ref
        /// argument is overwritten only when such a hit is found, so otherwise the caller's value
        /// is kept.
        /// </summary>
        public static KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>> ClosestNode(this List<KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>>> nodes, Vector3 lineStart, Vector3 lineDirection, double minDifference, ref KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>> closestWithNormal)
        {
            KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>> res = default;
            double cp = double.MaxValue;
            double cpwn = double.MaxValue;
            foreach (KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>> kv in nodes)
            {
                PointIntersection<Vector3> pi = kv.Value;
                // Skips hits whose normal points along the line direction, keeping only
                // intersections facing back toward the line start.
                if (lineDirection.DotProduct(pi.Normal) > 0)
                    continue;
                double a = pi.Point.Distance(lineStart);
                if (a < cp)
                {
                    res = new KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>>(kv.Key, pi);
                    cp = a - minDifference;
                }
                if (a < cpwn)
                {
                    if (!pi.Normal.IsNaN())
                    {
                        if (!pi.Normal.IsZero)
                        {
                            closestWithNormal = new KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>>(kv.Key, pi);
                            cpwn = a - minDifference;
                        }
                    }
                }
            }
            // Nothing front-facing was found, so a second pass accepts any facing direction. cp
            // and cpwn carry over from the first pass, which normally left both at MaxValue here.
            if (res.Key == null)
            {
                foreach (KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>> kv in nodes)
                {
                    PointIntersection<Vector3> pi = kv.Value;
                    double a = pi.Point.Distance(lineStart);
                    if (a < cp)
                    {
                        res = new KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>>(kv.Key, pi);
                        cp = a - minDifference;
                    }
                    if (a < cpwn)
                    {

                        if (!pi.Normal.IsNaN())
                        {
                            if (!pi.Normal.IsZero)
                            {
                                closestWithNormal = new KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>>(kv.Key, pi);
                                cpwn = a - minDifference;
                            }
                        }
                    }
                }
            }
            // Still no result, for example because the list is empty, so the method throws instead
            // of returning an empty pair.
            if (res.Key == null)
            {
                throw new ArgumentException("At least one node is required.", nameof(nodes));
            }
            return res;
        }
       
        /// <summary>
        /// Prefers the geometry node's existing Intersectable and only asks an IIntersectableSource
        /// to create one when that is null; returns null when the node is neither or both give
        /// null.
        /// </summary>
        public static IIntersectable<V> GetIntersectable<V>(this ISceneNode<V> intersectedNode) where V : struct, IVector<V, double>
        {
            IIntersectable<V> intersectable = (intersectedNode as IGeometryNode<V>)?.Intersectable;
            if (intersectable == null)
            {
                intersectable = (intersectedNode as IIntersectableSource<V>)?.CreateIntersectable(null);
            }
            return intersectable;
        }
        #endregion

        #region Creation
        public static D2.GeometryNode<T> Node2D<T>(this T geometry, IMaterial<Vector2> material = null) where T : class, IGeometry<Vector2>
        {
            return new D2.GeometryNode<T>(geometry, material);
        }
        public static D3.GeometryNode<T> Node3D<T>(this T geometry, IMaterial<Vector3> material = null) where T : class, GeometryD3.IGeometry
        {
            return new D3.GeometryNode<T>(geometry, material);
        }
        /// <summary>
        /// Picks the node class from the runtime type of geometry. The material is cast with as, so
        /// a material of the other dimension becomes null. The result is also cast with as, and
        /// geometry that is neither 2D nor 3D gives null.
        /// </summary>
        public static IGeometryNode<V> Node<V>(this IGeometry<V> geometry, IMaterial<V> material = null) where V : struct, IVector<V, double>
        {
            if (geometry is IGeometry<Vector2>)
            {
                return new D2.GeometryNode<IGeometry<Vector2>>(geometry as IGeometry<Vector2>, material as IMaterial<Vector2>) as IGeometryNode<V>;
            }
            if (geometry is GeometryD3.IGeometry geometryD3)
            {
                return new D3.GeometryNode<GeometryD3.IGeometry>(geometryD3, material as IMaterial<Vector3>) as IGeometryNode<V>;
            }
            return null;
        }
        #endregion

        #region ManipulationPointMoveConstraint
        /// <summary>
        /// Reads the stored constraint vector; a node that never set it returns the registered
        /// default, Vector3.Zero.
        /// </summary>
        public static Vector3 ManipulationPointMoveConstraint(this ISceneNode<Vector3> sceneNode)
        {
            return sceneNode.Value<Vector3>(Helper.ManipulationPointMoveConstraintD3Property);
        }
        #endregion

        #region Helper
        #region IsGenerated
        public static bool IsGenerated<V>(this ISceneNode<V> sceneNode) where V : struct, IVector<V, double>
        {
            return sceneNode.Value<bool>(SceneNode<V>.IsGeneratedProperty);
        }
        public static void SetIsGenerated<V>(this ISceneNode<V> sceneNode, bool isGenerated) where V : struct, IVector<V, double>
        {
            sceneNode.SetValue<bool>(SceneNode<V>.IsGeneratedProperty, isGenerated);
        }
        /// <summary>
        /// Writes straight through DP.SetValueFast and skips SetValue, which SetIsGenerated uses.
        /// </summary>
        public static void SetIsGeneratedFast<V>(this ISceneNode<V> sceneNode, bool isGenerated) where V : struct, IVector<V, double>
        {
            sceneNode.DP.SetValueFast(SceneNode<V>.IsGeneratedProperty, isGenerated);
        }
        /// <summary>
        /// Sets the flag on this node and then, pre-order, on every descendant, all through the
        /// same SetValueFast path as SetIsGeneratedFast.
        /// </summary>
        public static void SetIsGeneratedRecursively<V>(this ISceneNode<V> node, bool value) where V : struct, IVector<V, double>
        {
            node.DP.SetValueFast(SceneNode<V>.IsGeneratedProperty, value);

            foreach (ISceneNode<V> child in node.Children)
            {
                SetIsGeneratedRecursively(child, value);
            }
        }
        #endregion
        /// <summary>
        /// A node counts as visible in structure only if its own flag is set and its layer, if it
        /// has one, is visible; a node with no layer passes the layer check.
        /// </summary>
        public static bool IsVisibleInStructure<V>(this ISceneNode<V> node) where V : struct, IVector<V, double>
        {
            return node.IsVisibleInStructure && (node.Layer == null || node.Layer.IsVisible);
        }
        public static bool IsVisible<V>(this ISceneNode<V> node) where V : struct, IVector<V, double>
        {
            return node.IsVisible && (node.Layer == null || node.Layer.IsVisible);
        }
        /// <summary>
        /// Walks from node up through its parents, stopping before nodeParent, or at the root when
        /// nodeParent is null or is not an ancestor. Each non-null transformation is appended to
        /// the accumulated one, starting from the node's own. Example: node with T1, parent with
        /// T2, grandparent without one gives T1.Append(T2). Returns null, not an identity, when no
        /// node on the path has a transformation.
        /// </summary>
        public static ITransformation<V, double> Transformation<V>(this ISceneNode<V> node, ISceneNode<V> nodeParent = null) where V : struct, IVector<V, double>
        {
            ITransformation<V, double> t = null;
            for (; node != null && node != nodeParent; node = node.Parent)
            {
                if (node.Transformation != null)
                {
                    if (t == null)
                    {
                        t = node.Transformation;
                    }
                    else
                    {
                        t = t.Append(node.Transformation);
                    }
                }
            }
            return t;
        }
        public static void RemoveFromParent<V>(this ISceneNode<V> sceneNode) where V : struct, IVector<V, double>
        {
            // A root node has no parent, so the call does nothing.
            if (sceneNode.Parent != null)
            {
                sceneNode.Parent.Children.Remove(sceneNode);
            }
        }
        /// <summary>
        /// Unites the local BoundingBox of all nodes, skipping null boxes; returns null when
        /// IsNullOrEmpty holds for nodes or when no node has a box. The sequence is enumerated more
        /// than once.
        /// </summary>
        public static IBoundingBox<V> BoundingBox<V>(IEnumerable<ISceneNode<V>> nodes) where V : struct, IVector<V, double>
        {
            if (nodes.IsNullOrEmpty())
                return null;

            ISceneNode<V> first = nodes.First();

            // The first box goes through CloneOrDefault so that the Include calls below grow that
            // value and not the first node's own box object.
            IBoundingBox<V> bb = first.BoundingBox.CloneOrDefault();
            // Except uses set semantics, so every occurrence of the first node is skipped and
            // repeated nodes are included once, which leaves the union unchanged.
            foreach (ISceneNode<V> node in nodes.Except(first))
            {
                IBoundingBox<V> nodeBoundingBox = node.BoundingBox;
                if (nodeBoundingBox != null)
                {
                    if (bb == null)
                    {
                        bb = nodeBoundingBox.CloneOrDefault();
                    }
                    else
                    {
                        bb.Include(nodeBoundingBox);
                    }
                }
            }
            return bb;
        }
        public static IList<IDimensionData<V>> DimensionData<V>(this ISceneNode<V> sceneNode) where V : struct, IVector<V, double>
        {
            // The as cast returns null when nothing is stored or the stored value is not a list of
            // this type.
            return sceneNode.DP.GetValue(SceneNode<V>.DymensionDataProperty) as IList<IDimensionData<V>>;
        }
        public static void SetDimensionData<V>(this ISceneNode<V> sceneNode, IList<IDimensionData<V>> dimensionData) where V : struct, IVector<V, double>
        {
            sceneNode.DP.SetValue(SceneNode<V>.DymensionDataProperty, dimensionData);
        }
        /// <summary>
        /// A leaf returns its GlobalBoundingBox directly. Otherwise the corners start as NaN and
        /// are grown by GrowBoundingBoxByThisNode with the node's global transformation, so this
        /// path needs the node to be a SceneNode.
        /// </summary>
        public static IBoundingBox<Vector3> GetGlobalBoundingBoxOfThisNode(this ISceneNode<Vector3> node)
        {
            if (node.Children.Count == 0)
            {
                return node.GlobalBoundingBox;
            }
            Vector3 globalMinCorner = Vector3.NaN;
            Vector3 globalMaxCorner = Vector3.NaN;
            (node as SceneNode<Vector3>).GrowBoundingBoxByThisNode(ref globalMinCorner, ref globalMaxCorner, node.GlobalTransformation);
            // Corners still NaN mean nothing contributed to the box, which is reported as null
            // rather than as an empty box.
            if (globalMinCorner.IsNaN())
            {
                return null;
            }
            return new GeometryD3.BoundingBox() { MinCorner = globalMinCorner, MaxCorner = globalMaxCorner };
        }
        /// <summary>
        /// 2D counterpart of the method above, with the same leaf shortcut and NaN rule.
        /// </summary>
        public static IBoundingBox<Vector2> GetGlobalBoundingBoxOfThisNode(this ISceneNode<Vector2> node)
        {
            if (node.Children.Count == 0)
            {
                return node.GlobalBoundingBox;
            }
            Vector2 globalMinCorner = Vector2.NaN;
            Vector2 globalMaxCorner = Vector2.NaN;
            (node as SceneNode<Vector2>).GrowBoundingBoxByThisNode(ref globalMinCorner, ref globalMaxCorner, node.GlobalTransformation);
            if (globalMinCorner.IsNaN())
            {
                return null;
            }
            return new GeometryD2.BoundingBox() { MinCorner = globalMinCorner, MaxCorner = globalMaxCorner };
        }
        /// <summary>
        /// Builds a new 2D box from GrowBoundingBox with the given filters and transformation; null
        /// when nothing was included.
        /// </summary>
        public static GeometryD2.BoundingBox GetBoundingBox(this ISceneNode<Vector2> node, bool onlyEnabled, bool onlyVisible, ITransformation<Vector2, double> transformation)
        {
            Vector2 minCorner = Vector2.NaN;
            Vector2 maxCorner = Vector2.NaN;
            node.GrowBoundingBox(ref minCorner, ref maxCorner, onlyEnabled, onlyVisible, transformation);
            if (minCorner.IsNaN())
            {
                return null;
            }
            return new GeometryD2.BoundingBox() { MinCorner = minCorner, MaxCorner = maxCorner };
        }
        /// <summary>
        /// 3D counterpart of the method above: a new box, or null when the corners stay NaN.
        /// </summary>
        public static GeometryD3.BoundingBox GetBoundingBox(this ISceneNode<Vector3> node, bool onlyEnabled, bool onlyVisible, ITransformation<Vector3, double> transformation)
        {
            Vector3 minCorner = Vector3.NaN;
            Vector3 maxCorner = Vector3.NaN;
            node.GrowBoundingBox(ref minCorner, ref maxCorner, onlyEnabled, onlyVisible, transformation);
            if (minCorner.IsNaN())
            {
                return null;
            }
            return new GeometryD3.BoundingBox() { MinCorner = minCorner, MaxCorner = maxCorner };
        }
        #endregion

        #region De-Duplication
        /// <summary>
        /// Makes later text nodes whose material equals an earlier node's material share that
        /// earlier instance, and shrinks the list so one node remains per distinct material.
        /// Returns how many nodes were reassigned. Example: materials A, A, B equal to A, C: B is
        /// reassigned to A and removed (count 1), the second A is removed uncounted, and the list
        /// ends as the first A node and the C node.
        /// </summary>
        public static int DeduplicateMaterials<V>(List<TextNode<V>> textNodes) where V : struct, IVector<V, double>
        {
            textNodes.ValidateNonNullArgument(nameof(textNodes));

            int ret = 0;
            for (int i = 0; i < textNodes.Count; i++)
            {
                TextMaterial<V> refValue = textNodes[i].Material;
                // Scans from the end so that RemoveAt does not shift entries still to be visited.
                // Only entries after i are compared.
                for (int j = textNodes.Count - 1; j > i; j--)
                {
                    // Already the same instance, so the node is dropped from the list without
                    // being counted.
                    if (textNodes[j].Material == refValue)
                    {
                        textNodes.RemoveAt(j);
                        continue;
                    }
                    if (TextMaterial<V>.Equals(textNodes[j].Material, refValue))
                    {
                        // The assignment is made with change notifications suppressed.
                        using (textNodes[j].SuppressChangeNotifications())
                        {
                            textNodes[j].Material = refValue;
                        }
                        textNodes.RemoveAt(j);
                        ret++;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Drops nodes without a material, then applies the same share-and-remove scheme as the
        /// text-node overload, separately for curve and surface reference materials. Nodes whose
        /// reference material is of another type are kept and never used as a reference. Returns
        /// how many nodes were reassigned.
        /// </summary>
        public static int DeduplicateMaterials<V>(List<IGeometryNode<V>> geometryNodes) where V : struct, IVector<V, double>
        {
            geometryNodes.Remove(gn => { return gn.Material == null; });
            int ret = 0;
            for (int i = 0; i < geometryNodes.Count; i++)
            {
                IMaterial<V> refValue = geometryNodes[i].Material;
                if (refValue is CurveMaterial<V>)
                {
                    CurveMaterial<V> refCM = refValue as CurveMaterial<V>;
                    for (int j = geometryNodes.Count - 1; j > i; j--)
                    {
                        if (geometryNodes[j].Material == refValue)
                        {
                            geometryNodes.RemoveAt(j);
                            continue;
                        }
                        if (CurveMaterial<V>.Equals(geometryNodes[j].Material as CurveMaterial<V>, refCM))
                        {
                            using (geometryNodes[j].SuppressChangeNotifications())
                            {
                                geometryNodes[j].Material = refValue;
                            }
                            geometryNodes.RemoveAt(j);
                            ret++;
                        }
                    }
                }
                else if (refValue is SurfaceMaterial<V>)
                {
                    SurfaceMaterial<V> refSM = refValue as SurfaceMaterial<V>;
                    for (int j = geometryNodes.Count - 1; j > i; j--)
                    {
                        if (geometryNodes[j].Material == refValue)
                        {
                            geometryNodes.RemoveAt(j);
                            continue;
                        }
                        if (SurfaceMaterial<V>.Equals(geometryNodes[j].Material as SurfaceMaterial<V>, refSM))
                        {
                            using (geometryNodes[j].SuppressChangeNotifications())
                            {
                                geometryNodes[j].Material = refValue;
                            }
                            geometryNodes.RemoveAt(j);
                            ret++;
                        }
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Makes nodes with geometry equal within tolerances share the earlier node's instance, and
        /// removes them from the list. refValue.Equals is called on each node's geometry, so a null
        /// geometry at i throws.
        /// </summary>
        public static int DeduplicateGeometries<V>(List<IGeometryNode<V>> geometryNodes, Tolerances tolerances) where V : struct, IVector<V, double>
        {
            int ret = 0;
            for (int i = 0; i < geometryNodes.Count; i++)
            {
                IGeometry<V> refValue = geometryNodes[i].Geometry;
                for (int j = geometryNodes.Count - 1; j > i; j--)
                {
                    // Nodes already holding the same geometry instance are removed without being
                    // counted.
                    if (geometryNodes[j].Geometry == refValue)
                    {
                        geometryNodes.RemoveAt(j);
                        continue;
                    }
                    if (refValue.Equals(geometryNodes[j].Geometry, tolerances))
                    {
                        using (geometryNodes[j].SuppressChangeNotifications())
                        {
                            geometryNodes[j].Geometry = refValue;
                        }
                        // Only real reassignments are counted, so the result can be lower than the
                        // number of entries removed.
                        ret++;
                        geometryNodes.RemoveAt(j);
                    }
                }
            }
            return ret;
        }

        
        #endregion

        #region Intersection & Bounding Intersection
        /// <summary>
        /// A null bounding region counts as a miss, so nodes without a global bounding box never
        /// pass the point search in the tree walk.
        /// </summary>
        private static bool PointBoundingIntersects<V>(IBoundingRegion<V> boundingRegion, V point, double tolerance) where V : struct, IVector<V, double>
        {
            return boundingRegion != null && boundingRegion.Intersects(point, tolerance);
        }
        /// <summary>
        /// Line counterpart of PointBoundingIntersects; a null region again counts as a miss.
        /// </summary>
        private static bool LineBoundingIntersects<V>(IBoundingRegion<V> boundingRegion, V lineStart, V lineDirection, LineTypes lineType, double tolerance) where V : struct, IVector<V, double>
        {
            return boundingRegion != null && boundingRegion.Intersects(lineStart, lineDirection, lineType, tolerance);
        }
        #endregion
    }
}
