/*
 * A 2D point geometry that stores no coordinates. Every query starts from the origin and applies
 * the optional transformation, so CreateIntersectable and GrowBoundingBox both work from that same
 * transformed origin. CreateIntersectable freezes the result into a PointIntersectable, which
 * answers line queries through the shared LineContains helper and point queries by squared
 * distance. The nested Activator rebuilds a point from a bare instance, and
 * CreateNonTransformed3DEquivalent lifts it to a 3D point.
 */
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;
using LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
    /// <summary>
    /// Point geometry sitting at the local origin; its position in the world comes only from the
    /// transformation passed in.
    /// </summary>
    public class Point : LorsaRa.Math.LinearAlgebra.Geometry.Point<Vector2>, I3DExpandable
    {
        #region Construction

        public Point() : base() { }
        #endregion

        #region Properties

        public override int Dimension { get { return 2; } }
        #endregion

        #region LorsaRa.Math.LinearAlgebra.Geometry.I3DExpandable Members

        public LorsaRa.Math.LinearAlgebra.Geometry.D3.IGeometry CreateNonTransformed3DEquivalent()
        {
            // Nothing is copied across, since this point holds no coordinates of its own.
            return new LorsaRa.Math.LinearAlgebra.Geometry.D3.Point();
        }

        #endregion

        #region IIntersectableSource<Vector2> Members

        public override IIntersectable<Vector2> CreateIntersectable(ITransformation<Vector2, double> transformation)
        {
            // The point's position is the image of the origin, so with no transformation it stays
            // at zero.
            Vector2 position = Vector2.Zero;
            if (transformation != null)
                transformation.TransformPoint(ref position);
            return new PointIntersectable(position);
        }
        #endregion

        #region IHaveBoundingRegion Members

        public override void GrowBoundingBox(ref Vector2 minCorner, ref Vector2 maxCorner, ITransformation<Vector2, double> transformation)
        {
            Vector2 translation = Vector2.Zero;
            if (transformation != null)
                transformation.TransformPoint(ref translation);
            // Only the transformed origin is added, so an empty box grows to a single point.
            Helper.Grow(translation, ref minCorner, ref maxCorner);
        }
        #endregion

        #region Activator

        /// <summary>
        /// Nothing is stored, so deserialization only needs a new instance.
        /// </summary>
        public class Activator : Geometry<Vector2>.Activator
        {
            /// <summary>
            /// False signals that no properties need filling after CreateObject; FillProperties
            /// throws if it is called anyway.
            /// </summary>
            public override bool CanFillProperties { get { return false; } }

            public override object CreateObject(IDeserializationData data)
            {
                return new Point();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }
        #endregion

        #region PointIntersectable

        public class PointIntersectable : IIntersectable<Vector2>, ILineIntersectable<Vector2>, IPointIntersectable<Vector2>
        {
            #region Construction

            public PointIntersectable(Vector2 position)
            {
                _position = position;
            }
            #endregion

            #region ILineIntersectable<Vector2> Members

            /// <summary>
            /// Adds at most one entry, the stored position itself, when LineContains accepts it for
            /// the given line type and tolerance. The buffer is appended to and is not cleared
            /// first.
            /// </summary>
            public void IntersectionPoints(List<PointIntersection<Vector2>> buffer, Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
            {
                if (LorsaRa.Math.LinearAlgebra.Geometry.Helper.LineContains(_position, lineStart, lineDirection, lineType, tolerance))
                    buffer.Add(new PointIntersection<Vector2>(_position));
            }

            /// <summary>
            /// Runs the same test as IntersectionPoints but only reports the result, without
            /// creating a PointIntersection.
            /// </summary>
            public bool Intersects(Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
            {
                return LorsaRa.Math.LinearAlgebra.Geometry.Helper.LineContains(_position, lineStart, lineDirection, lineType, tolerance);
            }
            #endregion

            #region IPointIntersectable<Vector2> Members

            public bool Intersects(Vector2 point, double tolerance)
            {
                // Strict comparison against the squared tolerance avoids a square root; with a
                // tolerance of zero nothing ever hits.
                return _position.DistanceSquared(point) < (tolerance * tolerance);
            }

            /// <summary>
            /// A point has no solid, surface or curve, so all three containment queries return
            /// false; only the two Intersects methods can report a hit.
            /// </summary>
            public bool SolidContains(Vector2 point, double tolerance)
            {
                return false;
            }

            public bool SurfaceContains(Vector2 point, double tolerance)
            {
                return false;
            }
            #endregion

            #region IPointIntersectable Members

            public bool CurveContains(Vector2 point, double tolerance)
            {
                return false;
            }
            #endregion

            /// <summary>
            /// Set only in the constructor, so the intersectable keeps the position computed when
            /// it was created, even if the transformation changes later.
            /// </summary>
            Vector2 _position;
        }
        #endregion
    }
}
