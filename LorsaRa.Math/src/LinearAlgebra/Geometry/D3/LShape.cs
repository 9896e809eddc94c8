/*
 * Builds the flat outline of a rectangle with one corner notched out, as a closed list of points
 * in the z = 0 plane. DoCreatePoints lays the outline out around the origin from half of Size,
 * cuts the RemovedSize rectangle out of the corner named by RemovedCorner, and then shifts the
 * points by NonTransformMiddle. The size, removed size, corner and origin values are held by
 * CornerShape. The nested Activator supplies a default instance for deserialization.
 */
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    public class LShape : CornerShape
    {
        public LShape() { }

        public LShape(
          Size2 size,
          Size2 removedSize,
          Corner removedCorner,
          OriginLocation location = OriginLocation.Center)
          : base(size, removedSize, removedCorner, location)
        { }

        /// <summary>
        /// Appends to points rather than replacing them. An invalid surface adds nothing and skips
        /// the shift. Each branch traces the outline counter-clockwise with y pointing up, but each
        /// starts at a different vertex.
        /// </summary>
        protected override void DoCreatePoints(IList<Vector3> points)
        {
            if (!this.IsValidSurface)
                return;
            Size2 halfSize = this.Size / 2.0;
            // With no removed area the outline is the plain four-corner rectangle. A RemovedCorner
            // value outside the four cases adds no points.
            if (this.RemovedSize.HasArea)
            {
                switch (this.RemovedCorner)
                {
                    // Example: Size 4 x 2 and RemovedSize 1 x 1 give halfSize 2 x 1 and the points
                    // (2,-1), (2,1), (-1,1), (-1,0), (-2,0), (-2,-1). That leaves a notch spanning
                    // x -2..-1 and y 0..1.
                    case Corner.LeftTop:
                        points.Add(new Vector3(halfSize.Width, -halfSize.Height, 0.0));
                        points.Add(new Vector3(halfSize.Width, halfSize.Height, 0.0));
                        points.Add(new Vector3(-halfSize.Width + this.RemovedSize.Width, halfSize.Height, 0.0));
                        points.Add(new Vector3(-halfSize.Width + this.RemovedSize.Width, halfSize.Height - this.RemovedSize.Height, 0.0));
                        points.Add(new Vector3(-halfSize.Width, halfSize.Height - this.RemovedSize.Height, 0.0));
                        points.Add(new Vector3(-halfSize.Width, -halfSize.Height, 0.0));
                        break;
                    case Corner.RightTop:
                        points.Add(new Vector3(halfSize.Width, -halfSize.Height, 0.0));
                        points.Add(new Vector3(halfSize.Width, halfSize.Height - this.RemovedSize.Height, 0.0));
                        points.Add(new Vector3(halfSize.Width - this.RemovedSize.Width, halfSize.Height - this.RemovedSize.Height, 0.0));
                        points.Add(new Vector3(halfSize.Width - this.RemovedSize.Width, halfSize.Height, 0.0));
                        points.Add(new Vector3(-halfSize.Width, halfSize.Height, 0.0));
                        points.Add(new Vector3(-halfSize.Width, -halfSize.Height, 0.0));
                        break;
                    case Corner.RightBottom:
                        points.Add(new Vector3(halfSize.Width - this.RemovedSize.Width, -halfSize.Height, 0.0));
                        points.Add(new Vector3(halfSize.Width - this.RemovedSize.Width, -halfSize.Height + this.RemovedSize.Height, 0.0));
                        points.Add(new Vector3(halfSize.Width, -halfSize.Height + this.RemovedSize.Height, 0.0));
                        points.Add(new Vector3(halfSize.Width, halfSize.Height, 0.0));
                        points.Add(new Vector3(-halfSize.Width, halfSize.Height, 0.0));
                        points.Add(new Vector3(-halfSize.Width, -halfSize.Height, 0.0));
                        break;
                    case Corner.LeftBottom:
                        points.Add(new Vector3(-halfSize.Width + this.RemovedSize.Width, -halfSize.Height + this.RemovedSize.Height, 0.0));
                        points.Add(new Vector3(-halfSize.Width + this.RemovedSize.Width, -halfSize.Height, 0.0));
                        points.Add(new Vector3(halfSize.Width, -halfSize.Height, 0.0));
                        points.Add(new Vector3(halfSize.Width, halfSize.Height, 0.0));
                        points.Add(new Vector3(-halfSize.Width, halfSize.Height, 0.0));
                        points.Add(new Vector3(-halfSize.Width, -halfSize.Height + this.RemovedSize.Height, 0.0));
                        break;
                }
            }
            else
            {
                points.Add(new Vector3(halfSize.Width, -halfSize.Height, 0.0));
                points.Add(new Vector3(halfSize.Width, halfSize.Height, 0.0));
                points.Add(new Vector3(-halfSize.Width, halfSize.Height, 0.0));
                points.Add(new Vector3(-halfSize.Width, -halfSize.Height, 0.0));
            }
            // The outline is built around the origin first, so one added offset places the whole
            // shape. The loop runs over the full list, so points that were in it before the call
            // are shifted too.
            Vector3 nonTransformMiddle = this.NonTransformMiddle;
            for (int index = 0; index < points.Count; ++index)
                points[index] += nonTransformMiddle;
        }

        public class Activator : CornerShape.Activator
        {
            /// <summary>
            /// Ignores data and returns a default-constructed LShape.
            /// </summary>
            public override object CreateObject(IDeserializationData data)
            {
                return new LShape();
            }
        }
    }
}
