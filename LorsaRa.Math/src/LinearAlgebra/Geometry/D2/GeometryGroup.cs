using System.Collections.Generic;
using System.Linq;
using LorsaRa.Math.Geometry;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
    /// <summary>
    /// Geometry group - two dimensional.
    /// </summary>
    /// <typeparam name="T">Type of children</typeparam>
    public class GeometryGroup<T> : LinearAlgebra.Geometry.GeometryGroup<T, Vector2>
        where T : IGeometry<Vector2>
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
            // Hash is the concatenation of child hash bytes in order, so reordering children
            // changes it.
            hash.ValueHashCodes.AddRange(Children.SelectMany(c => c.ValueHash.AllBytes));
        }
    }
}
