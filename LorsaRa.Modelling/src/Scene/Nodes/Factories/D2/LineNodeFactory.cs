/*
 * Binds the generic line factory to 2D vectors by supplying its per-offset transformation, with a
 * nested Activator that builds the instance during deserialization.
 */
using System;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Modelling.Scene.Nodes.Factories.D2
{
    public class LineNodeFactory : Factories.LineNodeFactory<Vector2>
    {
        protected override ITransformation<Vector2, double> CreateTransformation(double offset)
        {
            // Copies are lined up along the X axis, one translation per offset.
            return MatrixD2.Translation(offset, 0);
        }

        public class Activator : Factories.LineNodeFactory<Vector2>.Activator
        {
            /// <summary>
            /// The data argument is not read here, so the new factory starts from its constructor
            /// defaults.
            /// </summary>
            public override object CreateObject(Common.XML.IDeserializationData data) => new LineNodeFactory();
        }
    }
}
