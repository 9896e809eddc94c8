/*
 * Stores a closed polygon as an ordered list of point indexes and builds its edges on demand,
 * including the closing edge from the last index back to the first.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// The point indexes of a closed polygon.
    /// </summary>
    public class IndexPolygon : Indexes
    {
        public new class Activator : Indexes.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new IndexPolygon();
            }
        }

        public IndexPolygon() { }

        public IndexPolygon(params int[] indexes) : base(indexes) { }

        public IndexPolygon(List<int> indexes) : base(indexes) { }

        /// <summary>
        /// For indexes {4,7,9} this yields 4-7, 7-9 and 9-4, while two indexes yield only one edge.
        /// </summary>
        public IEnumerable<IndexLine> Segments { get { return IndexLine.Segments(Data, true); } }
    }
}
