/*
 * Two-dimensional form of the uniform surface mesher; the step and the optional forceSplit flag,
 * false by default, pass straight to the base constructor. The Activator hides the base one and
 * creates this subclass through the protected parameterless constructor during deserialization.
 */
using System;

using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Common.XML;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
    public class UniformParametricSurfaceMesher : Geometry.UniformParametricSurfaceMesher<Vector2>
    {
        public new class Activator : Geometry.UniformParametricSurfaceMesher<Vector2>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new UniformParametricSurfaceMesher();
            }

        }

        public UniformParametricSurfaceMesher(double step, bool forceSplit = false)
            : base(step, forceSplit)
        {
        }

        protected UniformParametricSurfaceMesher()
        {
        }
    }
}
