/*
 * Stores an ordered list of integer indexes forming a polyline, built from two to six separate
 * indexes, an array or a list. The polyline exposes its consecutive pieces as IndexLine values
 * produced by IndexLine.Segments over the stored Data. A nested Activator supplies an empty
 * instance for deserialization.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;

using System;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    public class IndexPolyline : Indexes
    {
        public class Activator : Indexes.Activator
        {
            /// <summary>
            /// The data argument is ignored; the result is always an empty polyline.
            /// </summary>
            public override object CreateObject(IDeserializationData data)
            {
                return new IndexPolyline();
            }
        }

        public IndexPolyline() { }

        /// <summary>
        /// The fixed-count overloads put their arguments into a new list in the order given.
        /// </summary>
        public IndexPolyline(Int32 index1, Int32 index2)
            : base(new List<Int32>(){ index1, index2 })
        { }

        public IndexPolyline(Int32 index1, Int32 index2, Int32 index3)
            : base(new List<Int32>() { index1, index2, index3 })
        { }

        public IndexPolyline(Int32 index1, Int32 index2, Int32 index3, Int32 index4)
            : base(new List<Int32>() { index1, index2, index3, index4 })
        { }

        public IndexPolyline(Int32 index1, Int32 index2, Int32 index3, Int32 index4, Int32 index5)
            : base(new List<Int32>() { index1, index2, index3, index4, index5 })
        { }

        public IndexPolyline(Int32 index1, Int32 index2, Int32 index3, Int32 index4, Int32 index5, Int32 index6)
            : base(new List<Int32>() { index1, index2, index3, index4, index5, index6 })
        { }

        public IndexPolyline(Int32[] indexes)
            : base (indexes)
        { }

        public IndexPolyline(List<Int32> indexes)
            : base(indexes)
        { }

        /// <summary>
        /// Recomputed from the current Data on each read; nothing is cached.
        /// </summary>
        public IEnumerable<IndexLine> Segments
        {
            get
            {
                return IndexLine.Segments(this.Data, false);
            }
        }
    }
}
