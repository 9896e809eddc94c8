/*
 * Lays out copies of a 3D template on a grid spanned by WidthDirection and DepthDirection, which
 * default to the X and Z unit vectors. The cell size is the template's bounding box projected onto
 * those directions. Each grid coordinate pair becomes a plain translation.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using System;

namespace LorsaRa.Modelling.Scene.Nodes.Factories.D3
{
    public class GridNodeFactory : Factories.GridNodeFactory<Vector3>
    {
        public GridNodeFactory() : base(Vector3.E1, Vector3.E3)
        {
        }

        public GridNodeFactory(Vector3 widthDirection, Vector3 depthDirection) : base(widthDirection, depthDirection)
        {
        }

        public void Deploy(int count, Size2 size)
        {
            if (Template?.BoundingBox == null) return;

            Vector3 size3 = Template.BoundingBox.Size;
            // Dot products measure the box along each direction. Example: size (2,5,3) with the X
            // and Z directions gives width 2 and depth 3, while a direction of length 2 would
            // double its result.
            double width = size3.DotProduct(WidthDirection);
            double depth = size3.DotProduct(DepthDirection);
            Deploy(count, size, new Size2(width, depth));
        }

        public override ITransformation<Vector3, double> CreateTransformation(double x, double y)
        {
            MatrixD3 transformation = MatrixD3.Identity;
            transformation.Offset = WidthDirection * x + DepthDirection * y;
            return transformation;
        }

        public class Activator : GridNodeFactory<Vector3>.Activator
        {
            public override object CreateObject(Common.XML.IDeserializationData data) =>
                new GridNodeFactory(data.GetPropertyValue("WidthDirection", Vector3.E1), 
                                    data.GetPropertyValue("DepthDirection", Vector3.E3));
        }
    }
}
