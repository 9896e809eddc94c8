/*
 * Describes an unbounded 3D plane as the points p with Normal·p + D = 0, so the signed value
 * Normal·p + D is positive on the side the normal points to. Property setters go through SetValue.
 * The SetupFrom overloads can instead write the fields directly and then call
 * InvalidateCachedValues. Static helpers take a raw (normal, d) pair, so other shapes such as
 * oriented bounding boxes can classify points, intersect lines with axis-aligned or general
 * planes, and transform plane equations without building a Plane. Transforming maps a point on the
 * plane and the normal separately and rebuilds D from them; CreateIntersectable does the same on
 * copies and wraps the result in PlaneIntersectable.
 */
namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using LorsaRa.Common.Collections;
    using LorsaRa.Common.XML;
    using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
    using LorsaRa.Math.Properties;
    using D2;

    public class Plane : LorsaRa.Math.LinearAlgebra.Geometry.Geometry<Vector3>, IPlanarGeometry, IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>, I2DCollapsible
    {
        /// <summary>
        /// _normal and _d are the coefficients of Normal·p + D = 0; nothing here normalises the
        /// normal, and the helpers that treat the value as a distance hold only for unit length.
        /// </summary>
        private Vector3 _normal;
        private double _d;

        public Vector3 Normal
        {
            get
            {
                return this._normal;
            }
            set
            {
                // Writes go through SetValue with a flag saying whether the value changed;
                // constructors, SetupFrom without notify, and DoTransform write the field directly
                // instead.
                this.SetValue<Vector3>("Normal", value != this._normal, value, ref this._normal, false);
            }
        }

        public double D
        {
            get
            {
                return this._d;
            }
            set
            {
                this.SetValue<double>("D", value != this._d, value, ref this._d, false);
            }
        }

        public Geometry.IGeometry<Vector2> CreateNonTransformed2DEquivalent()
        {
            // Returns a default 2D plane that carries no data from this one.
            return new D2.Plane();
        }

        Vector3 IPlanarGeometry.PlaneNormal
        {
            get
            {
                return this.Normal;
            }
        }

        double IPlanarGeometry.PlaneD
        {
            get
            {
                return this.D;
            }
        }

        public Plane()
        {
        }

        public Plane(Vector3 normal, double d)
        {
            this._normal = normal;
            this._d = d;
        }

        public Plane(Vector3 point, Vector3 normal)
        {
            this._normal = normal;
            // D is chosen so the given point satisfies the equation: normal (0,0,1) through
            // (4,5,2) gives D = -2.
            this._d = -normal.DotProduct(point);
        }

        public Plane(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            // The normal's direction follows the order of the points, as the cross product of
            // point2-point1 and point3-point1.
            this._normal = NormalFromPoints(point1, point2, point3);
            this._d = -this.Normal.DotProduct(ref point1);
        }

        public Plane(Vector3 point1, Vector3 v1, Vector3 v2, bool fromVector)
        {
            // The normal comes from the two in-plane vectors and D from point1.
            this._normal = NormalFromVectors(v1, v2);
            this._d = -this.Normal.DotProduct(ref point1);
        }

        public static Vector3 NormalFromPoints(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            // Example: points (0,0,0), (1,0,0), (0,1,0) give (1,0,0) x (0,1,0) = (0,0,1); swapping
            // point2 and point3 flips it to (0,0,-1).
            Vector3 vector1 = point2 - point1;
            Vector3 vector2 = point3 - point1;
            Vector3 v = vector1.CrossProduct(vector2);
            v.Normalize();
            return v;
        }

        public static Vector3 NormalFromVectors(Vector3 v1, Vector3 v2)
        {
            return v1.CrossProduct(v2).Normalized;
        }

        public void GetPlaneVectors(out Vector3 vector1, out Vector3 vector2)
        {
            // vector2 is a cross product with the normal, so it is perpendicular to both Normal
            // and vector1; Mesh uses the pair as the two directions across the plane.
            vector1 = this.Normal.Perpendicular;
            vector2 = vector1.CrossProduct(this.Normal);
        }

        public override int Dimension
        {
            get
            {
                return 3;
            }
        }

        public override string Name
        {
            get
            {
                return Resources.Plane;
            }
        }

        public override bool IsTransformable
        {
            get
            {
                return true;
            }
        }

        public bool IsValidSurface
        {
            get
            {
                // A zero normal describes no plane, and Mesh skips such planes.
                return !this._normal.IsZero;
            }
        }

        public bool HasBorder
        {
            get
            {
                return false;
            }
        }

        public IEnumerable<ICurve<Vector3>> Border
        {
            get
            {
                // An unbounded plane has no border, matching HasBorder being false; callers get
                // null rather than an empty sequence.
                return null;
            }
        }

        public Vector3 ClosestPointTo(Vector3 point)
        {
            // num is the signed value of the equation at point; subtracting num along the normal
            // gives the foot of the perpendicular when Normal has unit length. Example: normal
            // (0,0,1), D -2 and point (1,1,5) give num 3 and the result (1,1,2).
            double num = this.Normal.DotProduct(point) + this.D;
            return point - this.Normal * num;
        }

        public bool Contains(ILine<Vector3> line, double angleTolerance, double distanceTolerance)
        {
            // num1 is the dot product of the normal and the direction, so angleTolerance bounds
            // that product, which is zero for a line parallel to the plane. num2 is the equation's
            // value at the line start, so the line must also start on the plane within
            // distanceTolerance.
            double num1 = this.Normal.DotProduct(line.Direction);
            double num2 = -(this.Normal.DotProduct(line.Start) + this.D);
            return Math.Abs(num1) <= angleTolerance && Math.Abs(num2) <= distanceTolerance;
        }

        public void Flip()
        {
            // v is the plane's point nearest the origin for a unit normal; recomputing D against
            // the negated normal keeps the same plane with its sides swapped. Example: normal
            // (0,0,1) and D -2 give v (0,0,2), normal (0,0,-1) and D 2.
            Vector3 v = this.Normal * -this.D;
            // Normal must be negated before D is recomputed, since the new D reads it.
            this.Normal = -this.Normal;
            this.D = -this.Normal.DotProduct(ref v);
        }

        public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
        {
            if (!this.IsValidSurface)
                return;

            Vector3 vector1, vector2;
            
            GetPlaneVectors(out vector1, out vector2);

            // The plane is drawn as a finite square 100 units on a side, centred at Normal * -D
            // and spanned by the two plane vectors.
            const double width = 50.0;

            Vector3 normalPoint = this.Normal * -this.D;
            mesh.Points.Add(normalPoint + vector1 * width + vector2 * width);
            mesh.Points.Add(normalPoint + vector1 * width - vector2 * width);
            mesh.Points.Add(normalPoint - vector1 * width - vector2 * width);
            mesh.Points.Add(normalPoint - vector1 * width + vector2 * width);
            // The four points are joined as one quad in the order they were added.
            mesh.Add(new int[] { 0, 1, 2, 3 });
            ChannelSetDeclaration<Vector3> listChannelSetDeclaration;
            // Polyline meshes take their channel list from the curve requirements, and other
            // meshes from the surface ones.
            if (mesh is PolylineMesh)
                listChannelSetDeclaration = parameters.RequiredCurveChannels;
            else
                listChannelSetDeclaration = parameters.RequiredSurfaceChannels;
            if (listChannelSetDeclaration.Contains("TextureCoordinates"))
            {
                Channel<string, Vector2> channel = mesh.PointsChannel<Vector2>("TextureCoordinates");
                // Texture coordinates follow the point order, from (1,1) for the +vector1 +vector2
                // corner round to (0,1) for the -vector1 +vector2 corner.
                channel.Data.Add(new Vector2(1.0, 1.0));
                channel.Data.Add(new Vector2(1.0, 0.0));
                channel.Data.Add(new Vector2(0.0, 0.0));
                channel.Data.Add(new Vector2(0.0, 1.0));
            }
            if (listChannelSetDeclaration.Contains("Normals"))
            {
                Channel<string, Vector3> channel = mesh.PointsChannel<Vector3>("Normals");
                Vector3 vector3 = this.Normal;
                for (int index = 0; index < 4; ++index)
                    channel.Data.Add(vector3);
            }
            // One polygon-normal entry, a pair of zero vectors, is added for the single quad.
            if (listChannelSetDeclaration.Contains("PolygonNormals"))
                mesh.ChildrenChannel<Tuple<Vector3, Vector3>>("PolygonNormals").Data.Add(new Tuple<Vector3, Vector3>(Vector3.Zero, Vector3.Zero)); 
        }

        public PlaneIntersection Intersection(Vector3 normal, double d, double tolerance)
        {
            // Classification against another plane is delegated to this plane's bounding box,
            // which must be a D3 BoundingBox.
            var bb = (BoundingBox as BoundingBox);
            return bb.Intersection(normal, d, tolerance);
        }

        public PlaneIntersection Intersection(Vector3 point, double tolerance)
        {
            // The sign of the signed value decides the result: within tolerance of zero is
            // Intersects, positive is FrontSide (the side the normal points to), and negative is
            // BackSide.
            var x = this.PointDistance(point);
            if (Math.Abs(x) <= tolerance)
            {
                return PlaneIntersection.Intersects;
            }
            else if (x > 0)
            {
                return PlaneIntersection.FrontSide;
            }
            else
            {
                return PlaneIntersection.BackSide;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Plane12Intersection(double offsetZ, Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, ref Vector3 isec)
        {
            // A line nearly parallel to the plane z = offsetZ, with a z-direction smaller than
            // 1e-12, reports no hit, even when it lies in the plane.
            if (Math.Abs(lineDirection.X3) < 1e-12)
            {
                return false;
            }
            // time is the line parameter where z reaches offsetZ; Ray keeps time >= 0, Segment
            // keeps 0..1, and other line types accept any time. Example: start (0,0,0), direction
            // (2,4,10) and offsetZ 5 give time 0.5 and hit (1,2,5).
            var time = (offsetZ - lineStart.X3) / lineDirection.X3;
            switch(lineType)
            {
            case LineTypes.Ray:
                if (time < 0)
                {
                    return false;
                }
                break;
            case LineTypes.Segment:
                if (time < 0 || time > 1)
                {
                    return false;
                }
                break;
            }
            isec.X1 = lineStart.X1 + lineDirection.X1 * time;
            isec.X2 = lineStart.X2 + lineDirection.X2 * time;
            // The fixed coordinate is set exactly rather than computed, so the hit lies on the
            // plane without rounding error; isec is written only when the method returns true.
            isec.X3 = offsetZ;
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Plane23Intersection(double offsetX, Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, ref Vector3 isec)
        {
            // Same scheme as Plane12Intersection, for the plane x = offsetX.
            if (Math.Abs(lineDirection.X1) < 1e-12)
            {
                return false;
            }
            var time = (offsetX - lineStart.X1) / lineDirection.X1;
            switch (lineType)
            {
            case LineTypes.Ray:
                if (time < 0)
                {
                    return false;
                }
                break;
            case LineTypes.Segment:
                if (time < 0 || time > 1)
                {
                    return false;
                }
                break;
            }
            isec.X1 = offsetX;
            isec.X2 = lineStart.X2 + lineDirection.X2 * time;
            isec.X3 = lineStart.X3 + lineDirection.X3 * time;
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Plane31Intersection(double offsetY, Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, ref Vector3 isec)
        {
            // Same scheme, for the plane y = offsetY.
            if (Math.Abs(lineDirection.X2) < 1e-12)
            {
                return false;
            }
            var time = (offsetY - lineStart.X2) / lineDirection.X2;
            switch (lineType)
            {
            case LineTypes.Ray:
                if (time < 0)
                {
                    return false;
                }
                break;
            case LineTypes.Segment:
                if (time < 0 || time > 1)
                {
                    return false;
                }
                break;
            }
            isec.X1 = lineStart.X1 + lineDirection.X1 * time;
            isec.X2 = offsetY;
            isec.X3 = lineStart.X3 + lineDirection.X3 * time;
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double PointDistance(Vector3 normal, double d, Vector3 point)
        {
            // Signed value of the equation, equal to the distance only for a unit normal; for
            // normal (0,0,2) and d -4, the point (0,0,3) gives 2 while the true distance is 1.
            return normal.DotProduct(point) + d;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static PlaneIntersection Intersection(Vector3 normal, double d, Vector3 point, double tolerance)
        {
            var x = PointDistance(normal, d, point);
            if (Math.Abs(x) <= tolerance)
            {
                return PlaneIntersection.Intersects;
            }
            else if (x > 0)
            {
                return PlaneIntersection.FrontSide;
            }
            else
            {
                return PlaneIntersection.BackSide;
            }
        }

        public static void Transform(ITransformation<Vector3, double> transformation, ref Vector3 normal, ref double d)
        {
            // v is taken from the original normal before that normal is transformed, and it lies
            // on the plane when the normal has unit length. Both are mapped, and d is rebuilt so
            // the mapped point satisfies the new equation.
            Vector3 v = normal * -d;
            transformation.TransformVector(ref normal);
            transformation.TransformPoint(ref v);
            d = -normal.DotProduct(ref v);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double DistanceFromOrigin(Vector3 point, Vector3 normal)
        {
            // The value is the D coefficient of a plane with this normal through point, which
            // SetupFrom stores as D; it is the plane's signed offset from the origin only for a
            // unit normal.
            return -normal.DotProduct(point);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 ClosestPointTo(Vector3 normal, double d, Vector3 point)
        {
            var dist = normal.DotProduct(point) + d;
            return point - normal * dist;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IntersectionPoint(Vector3 normal, double d, Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance, ref Vector3 isec)
        {
            var denom = normal.DotProduct(ref lineDirection);
            // A direction nearly parallel to the plane, with a dot product under 1e-10, reports no
            // hit.
            if (Math.Abs(denom) < 1e-10)
            {
                return false;
            }
            var numer = -(normal.DotProduct(ref lineStart) + d);
            // x is the line parameter of the hit, solving Normal·(lineStart + x·lineDirection) + d
            // = 0.
            var x = numer / denom;

            switch (lineType)
            {
            case LineTypes.Ray:
                // tolerance is a distance, so dividing it by the direction's length turns it into
                // parameter units; this lets a ray that starts just behind the plane still hit.
                if (x < 0 && x + tolerance / lineDirection.Norm < 0)
                {
                    return false;
                }
                break;
            case LineTypes.Segment:
                var norm = lineDirection.Norm;
                // Segment ends get the same slack and x is not clamped, so the hit can lie
                // slightly outside the segment. Example: start (0,0,0), direction (0,0,2), plane z
                // = 2.1 and tolerance 0.2 give x 1.05 and slack 0.1, so the hit (0,0,2.1) is
                // accepted.
                if (x + tolerance / norm < 0 || x - tolerance / norm > 1)
                {
                    return false;
                }
                break;
            }
            isec = lineStart + lineDirection * x;
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 XYValueIntersection(Vector3 normal, double d, double xValue, double yValue)
        {
            // Solves the plane equation for z at the given x and y; if normal.X3 is zero, the
            // double division yields an infinite or NaN coordinate.
            var z = -(d + normal.X1 * xValue + normal.X2 * yValue) / normal.X3;
            return new Vector3(xValue, yValue, z);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 YZValueIntersection(Vector3 normal, double d, double yValue, double zValue)
        {
            // Same approach for x, dividing by normal.X1.
            var x = -(d + normal.X2 * yValue + normal.X3 * zValue) / normal.X1;
            return new Vector3(x, yValue, zValue);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 XZValueIntersection(Vector3 normal, double d, double xValue, double zValue)
        {
            // Same approach for y, dividing by normal.X2.
            var y = -(d + normal.X1 * xValue + normal.X3 * zValue) / normal.X2;
            return new Vector3(xValue, y, zValue);
        }

        public static Vector3 ProjectPointOnPlane(Vector3 normal, double d, Vector3 point)
        {
            Vector3 projection;
            // Moves the point against the normal by its signed value, the same result as
            // ClosestPointTo.
            var dist = normal.DotProduct(point) + d;
            dist *= -1;
            projection = normal * dist;
            return point + projection;
        }

        public static Vector3 ProjectVectorOnPlane(Vector3 planeNormal, Vector3 vector)
        {
            // Removes the vector's component along the normal; with unit normal (0,0,1), the
            // vector (1,2,3) becomes (1,2,0).
            return vector - vector.DotProduct(planeNormal) * planeNormal;
        }

        public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3, double> transformation)
        {
            // Works on copies, so the plane itself stays unchanged; the point is mapped before the
            // normal here, which is fine because v already comes from the original normal.
            Vector3 normal = _normal;
            double d = _d;
            if (transformation != null)
            {
                Vector3 v = normal * -d;
                transformation.TransformPoint(ref v);
                transformation.TransformVector(ref normal);
                d = -normal.DotProduct(ref v);
            }
            return new PlaneIntersectable(normal, d);
        }

        public double PointDistance(Vector3 point)
        {
            return Normal.DotProduct(point) + D;
        }

        public override bool Equals(Geometry.IGeometry other, LorsaRa.Math.Geometry.Tolerances tolerances)
        {
            if (!(other is Plane))
                return false;
            Plane plane = (Plane) other;
            // Planes match when their D values are within the distance tolerance and their normals
            // are identical or within the angle tolerance; any geometry that is not a Plane is
            // unequal.
            return Math.Abs(plane._d - _d) <= tolerances.DistanceTolerance && (plane._normal == _normal || Math.Abs(LinearAlgebra.Helper.Angle(plane._normal, _normal)) <= tolerances.AngleTolerance);
        }

        public Vector3 ProjectPointOnPlane(Vector3 point)
        {
            return Plane.ProjectPointOnPlane(this.Normal, this.D, point);
        }

        public override void Serialize(ISerializationData data)
        {
            // These names are the ones Activator.CreateObject reads back.
            data.AddValueType<Vector3>(this._normal, "Normal");
            data.AddValueType<double>(this._d, "D");
        }

        public void SetupFrom(Vector3 point1, Vector3 point2, Vector3 point3, bool notify)
        {
            if (notify)
            {
                this.Normal = NormalFromPoints(point1, point2, point3);
                // Normal is assigned first because D is computed from this.Normal.
                this.D = DistanceFromOrigin(point1, this.Normal);
            }
            else
            {
                // Direct field writes skip SetValue, so InvalidateCachedValues is called
                // explicitly afterwards.
                this._normal = NormalFromPoints(point1, point2, point3);
                this._d = DistanceFromOrigin(point1, this.Normal);
                this.InvalidateCachedValues();
            }
        }

        public void SetupFrom(Vector3 point, Vector3 normal, bool notify)
        {
            if (notify)
            {
                this.Normal = normal;
                this.D = DistanceFromOrigin(point, this.Normal);
            }
            else
            {
                this._normal = normal;
                this._d = DistanceFromOrigin(point, this.Normal);
                this.InvalidateCachedValues();
            }
        }

        public override void AddSnapData(SnapData<Vector3> snapData)
        {
        }

        public override void GrowBoundingBox(ref Vector3 minCorner, ref Vector3 maxCorner, ITransformation<Vector3, double> transformation)
        {
            // An unbounded plane sets the box to the full Vector3 range, replacing the incoming
            // corners and ignoring transformation.
            minCorner = Vector3.MinValue;
            maxCorner = Vector3.MaxValue;
        }

        public override void FillGeometryHashCode(GeometryValueHash hash)
        {
            // Hash bytes come from the raw normal and then D.
            hash.ValueHashCodes.AddRange(_normal.GetBytes());
            hash.ValueHashCodes.AddRange(BitConverter.GetBytes(_d));
        }

        protected override void DoTransform(ITransformation<Vector3, double> transformation)
        {
            // Transforms the fields in place, bypassing the property setters.
            Transform(transformation, ref _normal, ref _d);
        }

        public new class Activator : LorsaRa.Math.LinearAlgebra.Geometry.Geometry<Vector3>.Activator
        {
            public override bool CanFillProperties
            {
                get
                {
                    // CreateObject builds the plane whole from the stored Normal and D values.
                    return false;
                }
            }

            public override object CreateObject(IDeserializationData data)
            {
                var normal = (Vector3)data.GetPropertyValue("Normal");
                var d = (double)data.GetPropertyValue("D");
                return new D3.Plane(normal, d);
            }
        }

        /// <summary>
        /// Hit-testing view of a plane equation that is fixed at creation and produced by
        /// CreateIntersectable.
        /// </summary>
        public class PlaneIntersectable : IIntersectable<Vector3>
        {
            private Vector3 _planeNormal;
            private double _d;

            public PlaneIntersectable(Vector3 planeNormal, double d)
            {
                this._planeNormal = planeNormal;
                this._d = d;
            }

            public void IntersectionPoints(List<PointIntersection<Vector3>> buffer, Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
            {
                Vector3 intersection = Vector3.Zero;

                if (Plane.IntersectionPoint(_planeNormal, _d, lineStart, lineDirection, lineType, tolerance, ref intersection))
                {
                    // The reported normal is always the plane normal, whichever side the line
                    // comes from.
                    buffer.Add(new PointIntersection<Vector3>(intersection, _planeNormal));
                }
            }

            public bool Intersects(Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
            {
                Vector3 intersection = Vector3.Zero;
                
                return Plane.IntersectionPoint(_planeNormal, _d, lineStart, lineDirection, lineType, tolerance, ref intersection);
            }

            public bool Intersects(Vector3 point, double tolerance)
            {
                return Plane.Intersection(_planeNormal, _d, point, tolerance) == PlaneIntersection.Intersects;
            }

            public bool SolidContains(Vector3 point, double tolerance)
            {
                // A plane has no interior, so solid and curve containment are false, and surface
                // containment is the point-on-plane test.
                return false;
            }

            public bool SurfaceContains(Vector3 point, double tolerance)
            {
                return this.Intersects(point, tolerance);
            }

            public bool CurveContains(Vector3 point, double tolerance)
            {
                return false;
            }
        }
    }
}
