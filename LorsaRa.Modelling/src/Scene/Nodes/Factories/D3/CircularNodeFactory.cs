/*
 * Places copies in a circle in 3D. Each transformation is a translation of radius along X with a
 * rotation by angle about E2 appended. The activator reads no properties.
 */
using LorsaRa.Math.LinearAlgebra;
using System;

namespace LorsaRa.Modelling.Scene.Nodes.Factories.D3
{
    public class CircularNodeFactory : Factories.CircularNodeFactory<Vector3>
    {
        public override ITransformation<Vector3, double> CreateTransformation(double angle, double radius)
        {
            MatrixD3 transformation = MatrixD3.Translation(radius, 0, 0);
            transformation.Append(MatrixD3.Rotation(Vector3.E2, angle));
            return transformation;
        }

        public class Activator : CircularNodeFactory<Vector3>.Activator
        {
            public override object CreateObject(Common.XML.IDeserializationData data) => new CircularNodeFactory();
        }
    }
}
