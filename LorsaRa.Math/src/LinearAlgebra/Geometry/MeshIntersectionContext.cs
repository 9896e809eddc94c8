/*
 * Bundles the state used while triangulating meshes: a Delaunay triangulation supplied by the
 * caller, a list of constraint tuples, and a sorted set of deleted indices. It also keeps pools of
 * reusable int and point lists, handed out by the Request methods and returned by the Recycle
 * methods.
 */
using System.Collections.Generic;
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Helper context for performing mesh triangulation.
    /// </summary>
    public class MeshIntersectionContext<V> where V : struct, IVector<V, double>
    {
        public MeshIntersectionContext(IDelanayTriangulation<V> triangulation)
        {
            Constraints = new List<PointTuple<V>>();
            Triangulation = triangulation;
            DeletedIndices = new SortedSet<int>();

            _valuesLists = new List<List<V>>();
            _intLists = new List<List<int>>();
        }

        public List<PointTuple<V>> Constraints { get; private set; }

        public SortedSet<int> DeletedIndices { get; private set; }

        public IDelanayTriangulation<V> Triangulation { get; private set; }

        public List<int> RequestIntList()
        {
            // Lists are reused last in, first out; a new list is made only when the pool is empty.
            if (_intLists.Count > 0)
            {
                int i = _intLists.Count - 1;
                var l = _intLists[i];
                _intLists.RemoveAt(i);
                return l;
            }
            return new List<int>();
        }

        public void RecycleIntList(List<int> list)
        {
            // Cleared on return so the next request always gets an empty list.
            list.Clear();
            _intLists.Add(list);
        }

        public List<V> RequestValuesList()
        {
            if (_valuesLists.Count > 0)
            {
                int i = _valuesLists.Count - 1;
                var l = _valuesLists[i];
                _valuesLists.RemoveAt(i);
                return l;
            }
            return new List<V>();
        }

        public void RecycleValuesList(List<V> list)
        {
            list.Clear();
            _valuesLists.Add(list);
        }

        /// <summary>
        /// Clears all containers.
        /// </summary>
        public void Clear()
        {
            // The pooled lists are kept, so Clear resets the working data without discarding
            // reusable lists.
            Constraints.Clear();
            Triangulation.Clear();
            DeletedIndices.Clear();
        }

        private List<List<int>> _intLists;
        private List<List<V>> _valuesLists;
    }
}
