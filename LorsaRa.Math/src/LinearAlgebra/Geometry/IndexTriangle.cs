/*
 * Holds a triangle as exactly three point indexes, with named accessors over their list positions.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// The three point indexes of a triangle.
    /// </summary>
    public class IndexTriangle : Indexes
    {
        public new class Activator : Indexes.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new IndexTriangle();
            }
        }

        /// <summary>
        /// Seeds three zeros so that Index1 to Index3 have slots to read and write, and the
        /// activator's blank triangle relies on this.
        /// </summary>
        public IndexTriangle() : base(new List<int>() { 0, 0, 0 }) { }

        public IndexTriangle(int index1, int index2, int index3) : base(new List<int>() { index1, index2, index3 }) { }

        /// <summary>
        /// Each setter overwrites its list element in place, so the three positions keep their
        /// order.
        /// </summary>
        public int Index1 { get { return Data[0]; } set { Data[0] = value; } }
        public int Index2 { get { return Data[1]; } set { Data[1] = value; } }
        public int Index3 { get { return Data[2]; } set { Data[2] = value; } }
    }
}
