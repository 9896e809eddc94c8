using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// A segment between two point indexes. Two lines are equal when they join the same two points in
    /// either order.
    /// </summary>
    public class IndexLine : Indexes, IIndexLine
    {
        public new class Activator : Indexes.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new IndexLine();
            }
        }

        public IndexLine() : base(new List<int>() { 0, 0 }) { }

        public IndexLine(int index1, int index2) : base(new List<int>() { index1, index2 }) { }

        public int Index1 { get { return Data[0]; } set { Data[0] = value; } }
        public int Index2 { get { return Data[1]; } set { Data[1] = value; } }

        /// <summary>
        /// The segments joining consecutive indexes, and the last to the first when <paramref name="closed"/>.
        /// </summary>
        public static IEnumerable<IndexLine> Segments(IList<int> indexes, bool closed)
        {
            for (int i = 0; i + 1 < indexes.Count; i++)
                yield return new IndexLine(indexes[i], indexes[i + 1]);

            if (closed && indexes.Count > 2)
                yield return new IndexLine(indexes[indexes.Count - 1], indexes[0]);
        }

        public bool Equals(IIndexLine other)
        {
            return other != null && ((Index1 == other.Index1 && Index2 == other.Index2) || (Index1 == other.Index2 && Index2 == other.Index1));
        }

        public override bool Equals(object obj) { return Equals(obj as IIndexLine); }

        public override int GetHashCode() { return Index1 ^ Index2; }
    }
}
