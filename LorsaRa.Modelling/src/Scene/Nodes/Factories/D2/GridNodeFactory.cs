/*
 * Lays out copies of a 2D template on a grid spanned by WidthDirection and DepthDirection, which
 * default to the X and Y unit vectors. Deploy takes the template's bounding box size as the cell
 * size. CreateTransformation turns grid coordinates into a plain translation.
 */
using System;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Scene.Nodes.Factories.D2
{
    public class GridNodeFactory : Factories.GridNodeFactory<Vector2>
    {
        public GridNodeFactory() : base(Vector2.E1, Vector2.E2)
        {
        }

        public GridNodeFactory(Vector2 widthDirection, Vector2 depthDirection) : base(widthDirection, depthDirection)
        {
        }

        public void Deploy(int count, Size2 size)
        {
            // Without a template or a bounding box there is no cell size, so nothing is deployed.
            if (Template?.BoundingBox == null) return;
            Deploy(count, size, new Size2(Template.BoundingBox.Size));
        }

        public override ITransformation<Vector2, double> CreateTransformation(double x, double y)
        {
            MatrixD2 transformation = MatrixD2.Identity;
            // Example: directions (1,0) and (0,1) with x = 2 and y = 3 give the offset (2,3).
            transformation.Offset = WidthDirection * x + DepthDirection * y;
            return transformation;
        }

        public class Activator : GridNodeFactory<Vector2>.Activator
        {
            public override object CreateObject(Common.XML.IDeserializationData data) =>
                new GridNodeFactory(data.GetPropertyValue("WidthDirection", Vector2.E1), 
                                    data.GetPropertyValue("DepthDirection", Vector2.E2));
        }
    }
}
