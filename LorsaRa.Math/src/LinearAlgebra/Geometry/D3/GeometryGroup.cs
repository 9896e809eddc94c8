using System.Collections.Generic;
using System.Linq;
using LorsaRa.Math.Geometry;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    /// <summary>
    /// Geometry group - three dimensional.
    /// </summary>
    /// <typeparam name="T">Type of children</typeparam>
    public class GeometryGroup<T> : LinearAlgebra.Geometry.GeometryGroup<T, Vector3>
        where T : IGeometry
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="children">List of children - if null empty list is created.</param>
        public GeometryGroup(IList<T> children = null)
            : base(children == null ? new List<T>() : children)
        {
        }

        /// <summary>
        /// <see cref="LorsaRa.Math.LinearAlgebra.Geometry.D3.Geometry{T,V}.GeometryIsValid"/>
        /// </summary>
        protected override bool GeometryIsValid { get { return true; } }

        /// <summary>
        /// <see cref="LorsaRa.Math.LinearAlgebra.Geometry.GeometryWithTransformation{V}.FillGeometryHashCode"/>
        /// </summary>
        protected override void FillGeometryHashCode(GeometryValueHash hash)
        {
            // Child hash bytes are concatenated in order; same children in another order hash
            // differently.
            hash.ValueHashCodes.AddRange(Children.SelectMany(c => c.ValueHash.AllBytes));
        }
    }
}
