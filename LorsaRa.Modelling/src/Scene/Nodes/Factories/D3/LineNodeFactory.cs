/*
 * Binds the generic line factory to 3D vectors by supplying its per-offset transformation, with a
 * nested Activator that builds the instance during deserialization.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using System;

namespace LorsaRa.Modelling.Scene.Nodes.Factories.D3
{
    public class LineNodeFactory : Factories.LineNodeFactory<Vector3>
    {
        protected override ITransformation<Vector3, double> CreateTransformation(double offset)
        {
            // Copies are lined up along the Z axis, one translation per offset.
            return MatrixD3.Translation(0, 0, offset);
        }

        public class Activator : Factories.LineNodeFactory<Vector3>.Activator
        {
            /// <summary>
            /// The data argument is not read here, so the new factory starts from its constructor
            /// defaults.
            /// </summary>
            public override object CreateObject(Common.XML.IDeserializationData data) => new LineNodeFactory();
        }
    }
}
