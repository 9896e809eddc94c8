using LorsaRa.Common;
using LorsaRa.Common.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Represents a base class for bounding volume hierarchy trees which are used to efficiently compute intersections between objects
    /// and to find syspected intersections for large numbers of objects.
    /// </summary>
    /// <typeparam name="G">The type of the geometry objects contained by the bounding volume hierarchy.</typeparam>
    /// <typeparam name="V">The type of the values.</typeparam>
    public abstract class BoundingVolumeHierarchy<G, V> where V : struct, IVector<V, double>
    {
        /// <summary>
        /// Creates a <see cref="BoundingVolumeHierarchy{G, V}"/> instance.
        /// </summary>
        /// <param name="data">The geometry (or color) data objects, belonging to the bounding boxes of <paramref name="boundings"/>. The instance will copy the array.</param>
        /// <param name="boundings">The bounding boxes of the <paramref name="data"/>. The instance will copy the array.</param>
        public BoundingVolumeHierarchy(IList<G> data, IList<PointTuple<V>> boundings)
        {
            if (data.Count != boundings.Count)
                throw new ArgumentException("Data count and bounding count must be equal.");

            // Leaf capacity grows with the data count: up to 64 objects allow 4 per leaf, up to
            // 512 allow 8, more allow 16.
            int maxInBounding = 4;
            if (data.Count > 512)
                maxInBounding = 16;
            else if (data.Count > 64)
                maxInBounding = 8;

            // With no data no tree is built, _data and _boxes stay null, and the shared EmptyRoot
            // marks the instance as empty.
            if (data.Count > 0)
            {
                _data = data.ToArray();
                _boxes = boundings.ToArray();

                _root = new Node(0, _boxes.Length);
                Build(_root, this, new double[_data.Length], new double[_data.Length], (Node node) => node.DataCount > maxInBounding);
            }
            else
                _root = EmptyRoot;
        }

        /// <summary>
        /// Creates a <see cref="BoundingVolumeHierarchy{G, V}"/> instance with the given maximum allowed amount of geometry objects
        /// in each bounding box.
        /// </summary>
        /// <param name="data">The geometry (or color) data objects, belonging to the bounding boxes of <paramref name="boundings"/>. The instance will copy the array.</param>
        /// <param name="boundings">The bounding boxes of the <paramref name="data"/>. The instance will copy the array.</param>
        /// <param name="maxInBounding">How many objects <see cref="Node"/>s containing data should hold at the most.</param>
        public BoundingVolumeHierarchy(IList<G> data, IList<PointTuple<V>> boundings, int maxInBounding)
        {
            if (data.Count != boundings.Count)
                throw new ArgumentException("Data count and bounding count must be equal.");

            if (data.Count > 0)
            {
                _data = data.ToArray();
                _boxes = boundings.ToArray();

                _root = new Node(0, _boxes.Length);
                Build(_root, this, new double[_data.Length], new double[_data.Length], (Node node) => node.DataCount > maxInBounding);
            }
            else
                _root = EmptyRoot;
        }

        /// <summary>
        /// Creates a <see cref="BoundingVolumeHierarchy{G, V}"/> instance using the given splitNodePredicate.
        /// </summary>
        /// <param name="data">The geometry (or color) data objects, belonging to the bounding boxes of <paramref name="boundings"/>. The instance will copy the array.</param>
        /// <param name="boundings">The bounding boxes of the <paramref name="data"/>. The instance will copy the array.</param>
        /// <param name="splitNodePredicate">Splitting predicate determining whether a node should be split and thus
        /// became a internal node.</param>
        public BoundingVolumeHierarchy(IList<G> data, IList<PointTuple<V>> boundings, Predicate<Node> splitNodePredicate)
        {
            if (data.Count != boundings.Count)
                throw new ArgumentException("Data count and bounding count must be equal.");

            if (splitNodePredicate == null)
                throw new ArgumentNullException("splitNodePredicate");

            if (data.Count > 0)
            {
                _data = data.ToArray();
                _boxes = boundings.ToArray();

                _root = new Node(0, _boxes.Length);
                Build(_root, this, new double[_data.Length], new double[_data.Length], splitNodePredicate);
            }
            else
                _root = EmptyRoot;
        }

        /// <summary>
        /// IsEmpty compares against this one shared instance by reference, so only the constructors
        /// may assign it.
        /// </summary>
        private static readonly Node EmptyRoot = new Node(0, 0);

        private List<G> _empty = new List<G>();

        protected G[] _data;
        protected PointTuple<V>[] _boxes;

        private Node _root;

        /// <summary>
        /// Adds the applicable geometry objects to the given buffer.
        /// </summary>
        /// <param name="buffer">The buffer, to add the geometry objects to.</param>
        /// <param name="lineStart">The intersection line start.</param>
        /// <param name="lineDirection">The intersection line direction.</param>
        /// <param name="lineType">The intersection line type.</param>
        /// <param name="tolerance">The intersection tolerance.</param>
        public abstract void AddIntersectables(IList<G> buffer, ref V lineStart, ref V lineDirection, LineTypes lineType, double tolerance);

        /// <summary>
        /// Returns whether the given geometry objects that meet the given constraints intersect.
        /// </summary>
        /// <param name="predicate">A function determining whether an object should be considered.</param>
        /// <param name="lineStart">The intersection line start.</param>
        /// <param name="lineDirection">The intersection line direction.</param>
        /// <param name="lineType">The intersection line type.</param>
        /// <param name="tolerance">The intersection tolerance.</param>
        /// <returns>True when a valid pair of points was found, false otherwise.</returns>
        public abstract bool Intersects(Predicate<G> predicate, ref V lineStart, ref V lineDirection, LineTypes lineType, double tolerance);

        /// <summary>
        /// Adds the applicable geometry objects to the given buffer.
        /// </summary>
        /// <param name="buffer">The buffer, to add the geometry objects to.</param>
        /// <param name="minCorner">The minimum corner of the intersection bounding box.</param>
        /// <param name="maxCorner">The maximum corner of the intersection bounding box.</param>
        /// <param name="tolerance">The intersection tolerance.</param>
        public abstract void AddIntersectables(IList<G> buffer, ref V minCorner, ref V maxCorner, double tolerance);

        /// <summary>
        /// Adds the applicable geometry objects to the given buffer.
        /// </summary>
        /// <param name="buffer">The buffer, to add the geometry objects to.</param>
        /// <param name="bounding">The bounding region to test.</param>
        /// <param name="tolerance">The intersection tolerance.</param>
        public abstract void AddIntersectables(IList<G> buffer, IBoundingBox<V> bounding, double tolerance);

        /// <summary>
        /// Adds the applicable geometry objects to the given buffer.
        /// </summary>
        /// <param name="buffer">The buffer, to add the geometry objects to.</param>
        /// <param name="point">The point to intersect.</param>
        /// <param name="tolerance">The intersection tolerance.</param>
        public abstract void AddIntersectables(IList<G> buffer, ref V point, double tolerance);

        /// <summary>
        /// Adds the geometry objects (their bounding boxes) which fulfill the given <paramref name="predicate"/> to the given buffer
        /// </summary>
        /// <param name="buffer">The buffer, to add the geometry objects to.</param>
        /// <param name="predicate">
        /// A function determining whether or not to add the object with the given bounding box. 
        /// If this functions returns true, the object is added to the buffer.
        /// </param>
        public abstract void AddIntersectables(IList<G> buffer, Predicate<PointTuple<V>> predicate);

        /// <summary>
        /// Determines whether or not this bounding volume hierarchy is empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return _root == EmptyRoot; }
        }

        /// <summary>
        /// Determines whether the given geometry object or color object is contained in this BVH.
        /// </summary>
        public bool ContainsData(G data)
        {
            // _data is null when the hierarchy was built from empty input.
            if (_data == null)
                return false;

            return LorsaRa.Common.Collections.Helper.Contains<G>(_data, data, null);
        }

        /// <summary>
        /// Returns the root node of this BVH tree.
        /// </summary>
        /// <returns>The root node.</returns>
        public Node GetRoot()
        {
            return Root;
        }

        /// <summary>
        /// Returns all the stored <typeparamref name="G"/> Objects as array.
        /// </summary>
        /// <returns>The stored data objects.</returns>
        public G[] GetData()
        {
            // Returns the internal array, whose order was changed by Split to match _boxes;
            // changes to it affect queries. Returns null for an empty hierarchy.
            return _data;
        }

        protected Node Root
        {
            get { return _root; }
        }

        /// <summary>
        /// A node of the Bounding Volume Hierarchy.
        /// </summary>
        public class Node
        {
            /// <summary>
            /// Creates an inner node.
            /// </summary>
            /// <param name="left">The left child of this node.</param>
            /// <param name="right">The right child of this node.</param>
            /// <param name="minCorner">The minimum corner of this bounding volume.</param>
            /// <param name="maxCorner">The maximum corner of this bounding volume.</param>
            public Node(Node left, Node right, V minCorner, V maxCorner)
            {
                Left = left;
                Right = right;
                MinCorner = minCorner;
                MaxCorner = maxCorner;
            }

            /// <summary>
            /// Creates a 'inner' leaf node.
            /// </summary>
            /// <param name="dataStartIndex">The index in the data array <see cref="BoundingVolumeHierarchy{G, V}._data"/> and in the bounding array <see cref="BoundingVolumeHierarchy{G, V}._boxes"/> of the data object of'this node.</param>
            /// <param name="dataCount">The number of data objects this node contains.</param>
            public Node(int dataStartIndex, int dataCount)
            {
                DataStartIndex = dataStartIndex;
                DataCount = dataCount;
            }

            public V MinCorner;
            public V MaxCorner;

            public Node Left;
            public Node Right;

            public int DataStartIndex;
            public int DataCount;
        }

        /// <summary>
        /// Splits the data (objects and their bounding boxes) within the given node in between a left child and a right child.
        /// </summary>
        /// <param name="node">The node to split.</param>
        /// <param name="keys">Buffer for the values to sort the objects and boundings by.</param>
        /// <param name="keys2">Buffer for the values to sort the objects and boundings by.</param>
        protected void Split(Node node, double[] keys, double[] keys2)
        {
            // An empty node has nothing to sort and stays a leaf.
            if (node.DataCount == 0)
                return;

            V dif = node.MaxCorner;
            dif.Minus(node.MinCorner);

            int index = dif.AbsMaxComponentIndex;

            for (int i = 0; i < node.DataCount; i++)
            {
                int index2 = node.DataStartIndex + i;
                ref PointTuple<V> box = ref _boxes[index2];
                // The key is the box centre along the axis where this node's bounding volume is
                // widest, so the split halves the longest extent.
                keys[index2] = keys2[index2] = (box.Point1[index] + box.Point2[index]) / 2.0;
            }

            // Two key copies are needed because Array.Sort reorders its key array; sorting _boxes
            // and _data with the same keys in the same order keeps each object at the same index
            // as its box.
            Array.Sort(keys, _boxes, node.DataStartIndex, node.DataCount);
            Array.Sort(keys2, _data, node.DataStartIndex, node.DataCount);

            // The left child takes the lower half by key and the right child the rest, e.g. 9
            // objects give 4 left and 5 right.
            var c = node.DataCount / 2;
            var r = node.DataCount - c;

            if (c > 0)
                node.Left = new Node(node.DataStartIndex, c);

            if (r > 0)
                node.Right = new Node(node.DataStartIndex + c, r);

            // Zeroing DataCount turns this node into an inner node: UpdateBounding and later
            // splits then only follow its children.
            node.DataCount = node.DataStartIndex = 0;
        }

        /// <summary>
        /// Updates the bounding volume of the given node using its children or the data objects if its a leaf node.
        /// </summary>
        /// <param name="node">The node to update.</param>
        protected void UpdateBounding(Node node)
        {
            // Leaves take their bounding from their own boxes; inner nodes only refresh their
            // children here and do not change their own corners.
            if (node.DataCount > 0)
                UpdateBoundingFromBoxes(node);
            else
            {
                if (node.Left != null)
                    UpdateBounding(node.Left);
                if (node.Right != null)
                    UpdateBounding(node.Right);
            }
        }

        /// <summary>
        /// Updates the bounding of the given node using its data objects.
        /// </summary>
        protected abstract void UpdateBoundingFromBoxes(Node node);

        /// <summary>
        /// Recursively splits nodes while the predicate holds; keys and keys2 are shared scratch
        /// buffers sized to the whole data array, and each call writes only its own index range.
        /// </summary>
        private static void Build(Node leaf, BoundingVolumeHierarchy<G, V> bvh, double[] keys, double[] keys2, Predicate<Node> shouldSplitPredicate)
        {
            // The bounding must be current before the predicate runs and before Split, which reads
            // MinCorner and MaxCorner to choose the axis.
            bvh.UpdateBounding(leaf);
            if (shouldSplitPredicate(leaf))
            {
                bvh.Split(leaf, keys, keys2);

                if (leaf.Left != null)
                    Build(leaf.Left, bvh, keys, keys2, shouldSplitPredicate);
                if (leaf.Right != null)
                    Build(leaf.Right, bvh, keys, keys2, shouldSplitPredicate);
            }
        }
    }
}
