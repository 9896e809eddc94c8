/*
 * Geometry channel of Vector3 normals whose transformation goes through the helper's vector
 * transform on its data list. The public constructor presizes a new list, and the private one
 * wraps an existing list for the Activator.
 */
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels
{
    public class NormalsChannel : GeometryChannel<string, Vector3, Vector3>
    {
        /// <summary>
        /// The default name "Normals" matches the name of the three-dimensional normal declaration.
        /// </summary>
        public NormalsChannel(int capacity, string name = "Normals")
            : base(name, new List<Vector3>(capacity))
        {
        }

        private NormalsChannel(string name, IList<Vector3> data)
            : base(name, data)
        {
        }

        public override void Transform(ITransformation<Vector3, double> transformation)
        {
            LinearAlgebra.Helper.TransformVectors(Data, transformation);
        }

        public new class Activator : GeometryChannel<string, Vector3, Vector3>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // Deserialization yields a NormalsChannel, so Transform uses the vector handling.
                return new NormalsChannel((string)data.GetPropertyValue("Id"), (IList<Vector3>)data.GetPropertyValue("Data"));
            }
        }
    }
}
