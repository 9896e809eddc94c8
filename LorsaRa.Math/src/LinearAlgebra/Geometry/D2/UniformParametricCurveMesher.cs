/*
 * Two-dimensional form of the uniform curve mesher, with the vector type fixed to Vector2. Its
 * Activator hides the base one and returns an instance of this subclass through the protected
 * parameterless constructor, so deserialized data yields the 2D type.
 */
using System;

using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
    public class UniformParametricCurveMesher : Geometry.UniformParametricCurveMesher<Vector2>
    {
        public new class Activator : Geometry.UniformParametricCurveMesher<Vector2>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new UniformParametricCurveMesher();
            }
        }

        public UniformParametricCurveMesher(double step)
            : base(step)
        {

        }

        protected UniformParametricCurveMesher()
        {

        }
    }
}
