/*
 * Models an unbounded 2D plane that covers every point, so most queries have fixed answers. The
 * closest point is the query point itself, the bounding box is the full vector range, transforms
 * change nothing and any two planes are equal. Meshing stands in for the infinite extent with one
 * square whose side is the mesh parameters' InifiniteLenght. PlaneIntersectable answers yes to
 * every point and line query, and Activator rebuilds a plane without reading any stored data.
 */
using LorsaRa.Common;
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
    public class Plane : Geometry<Vector2>, ISurface<Vector2>
    {
        #region Properties

        public override int Dimension { get { return 2; } }

        public override string Name { get { return Properties.Resources.Plane; } }

        public override bool IsTransformable { get { return true; } }

        #endregion


        #region ISurface<Vector2> Members

        public bool IsValidSurface { get { return true; } }

        public bool HasBorder { get { return false; } }

        /// <summary>
        /// HasBorder is false, and Border is null rather than an empty sequence.
        /// </summary>
        public IEnumerable<ICurve<Vector2>> Border { get { return null; } }
        #endregion

        #region IGeometry Members

        public override void Serialize(ISerializationData data)
        {
            // Nothing is written; the matching Activator also reads no properties back.
            throw new NotSupportedException();
        }

        #endregion

        #region IGeometry<Vector2> Members

        public override void AddSnapData(SnapData<Vector2> snapData) { }

        public override void GrowBoundingBox(ref Vector2 minCorner, ref Vector2 maxCorner, ITransformation<Vector2, double> transformation)
        {
            // The corners are overwritten with the full range rather than grown, and the
            // transformation is ignored.
            minCorner = Vector2.MinValue;
            maxCorner = Vector2.MaxValue;
        }
        #endregion

        #region IHashCoder Members

        public override void FillGeometryHashCode(GeometryValueHash hash) { }

        #endregion

        #region IIntersectableSource<Vector2> Members

        public override IIntersectable<Vector2> CreateIntersectable(ITransformation<Vector2, double> transformation)
        {
            // The transformation is not used and the intersectable holds no state, so every call
            // returns an equivalent object.
            return new PlaneIntersectable();
        }

        #endregion

        public Vector2 ClosestPointTo(Vector2 point) { return point; }

        protected override void DoTransform(ITransformation<Vector2, double> transformation)
        {
            // An infinite plane maps onto itself, so there is nothing to transform.
        }

        public void Flip() { }

        public virtual void Mesh(IMesh<Vector2> mesh, ISurfaceMeshParameters<Vector2> parameters)
        {
            if (!IsValidSurface)
                return;

            // Half the side length: an InifiniteLenght of 100 gives corners at -50 and 50, a 100
            // by 100 square centred on the origin.
            var size = parameters.InifiniteLenght / 2.0;

            mesh.Points.Add(new Vector2(-size, -size));
            mesh.Points.Add(new Vector2(size, -size));
            mesh.Points.Add(new Vector2(size, size));
            mesh.Points.Add(new Vector2(-size, size));

            // One four-sided polygon over the corners just added, listed counter-clockwise with
            // indices 0 to 3.
            mesh.Add(new int[] { 0, 1, 2, 3 });
        }

        public override bool Equals(IGeometry other, LorsaRa.Math.Geometry.Tolerances tolerances)
        {
            // Tolerances are not used; any Plane equals any other Plane.
            return other is Plane;
        }

        #region PlaneIntersectable

        public class PlaneIntersectable : IIntersectable<Vector2>, ILineIntersectable<Vector2>, IPointIntersectable<Vector2>
        {
            #region ILineIntersectable<Vector2> Members

            public void IntersectionPoints(List<PointIntersection<Vector2>> buffer, Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
            {
                // Line types without a case here, such as LineTypes.Segment, add no points.
                switch (lineType)
                {
                    case LineTypes.Line:
                        // A full line yields two points: its start and start plus direction, each
                        // paired with the direction's perpendicular.
                        buffer.Add(new PointIntersection<Vector2>(lineStart, lineDirection.Perpendicular));
                        buffer.Add(new PointIntersection<Vector2>(lineStart + lineDirection, lineDirection.Perpendicular));
                        break;
                    case LineTypes.Ray:
                        // A ray yields only its start point.
                        buffer.Add(new PointIntersection<Vector2>(lineStart, lineDirection.Perpendicular));
                        break;
                }
            }

            public bool Intersects(Vector2 point, double tolerance)
            {
                // Every point lies on the plane, whatever the tolerance.
                return true;
            }

            public bool Intersects(Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
            {
                return true;
            }


            #endregion

            #region IPointIntersectable<Vector2> Members

            /// <summary>
            /// The plane counts as a surface, not as a solid or a curve: SolidContains and
            /// CurveContains are false, SurfaceContains is true.
            /// </summary>
            public bool SolidContains(Vector2 point, double tolerance)
            {
                return false;
            }

            public bool SurfaceContains(Vector2 point, double tolerance)
            {
                return true;
            }


            #endregion

            #region IPointIntersectable Members

            public bool CurveContains(Vector2 point, double tolerance)
            {
                return false;
            }

            #endregion
        }

        /// <summary>
        /// CanFillProperties is false and FillProperties throws, so CreateObject alone builds the
        /// object and it ignores the data.
        /// </summary>
        public class Activator : IObjectActivator
        {
            public bool CanFillProperties { get { return false; } }

            public virtual object CreateObject(IDeserializationData data)
            {
                return new Plane();
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }
        #endregion
    }
}
