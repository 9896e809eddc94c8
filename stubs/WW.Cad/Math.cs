// Stand-in for WW.Math and WW.Drawing: plain value types holding what they are given.
using System.Collections.Generic;

namespace WW.Drawing
{
    public struct ArgbColor
    {
        public ArgbColor(byte r, byte g, byte b) { A = 255; R = r; G = g; B = b; }
        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
    }
}

namespace WW.Math
{
    public struct Point2D
    {
        public double X, Y;
        public Point2D(double x, double y) { X = x; Y = y; }
    }

    public struct Point3D
    {
        public double X, Y, Z;
        public Point3D(double x, double y, double z) { X = x; Y = y; Z = z; }
    }

    public struct Vector3D
    {
        public double X, Y, Z;
        public Vector3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double GetLength() => System.Math.Sqrt(X * X + Y * Y + Z * Z);
        public void Normalize() { var l = GetLength(); if (l != 0) { X /= l; Y /= l; Z /= l; } }
    }

    public struct Vector4D
    {
        public double X, Y, Z, W;
        public Vector4D(double x, double y, double z, double w) { X = x; Y = y; Z = z; W = w; }
        public static explicit operator Point3D(Vector4D v) => v.W == 0 || v.W == 1 ? new Point3D(v.X, v.Y, v.Z) : new Point3D(v.X / v.W, v.Y / v.W, v.Z / v.W);
    }

    /// <summary>Row-major 4x4 matrix acting on column vectors.</summary>
    public class Matrix4D
    {
        public double M00 = 1, M01, M02, M03, M10, M11 = 1, M12, M13, M20, M21, M22 = 1, M23, M30, M31, M32, M33 = 1;
        public Matrix4D() { }
        public Matrix4D(double m00, double m01, double m02, double m03, double m10, double m11, double m12, double m13,
            double m20, double m21, double m22, double m23, double m30, double m31, double m32, double m33)
        {
            M00 = m00; M01 = m01; M02 = m02; M03 = m03; M10 = m10; M11 = m11; M12 = m12; M13 = m13;
            M20 = m20; M21 = m21; M22 = m22; M23 = m23; M30 = m30; M31 = m31; M32 = m32; M33 = m33;
        }
        public static Matrix4D Identity => new Matrix4D();
        public Point3D Transform(Point3D p) => (Point3D)new Vector4D(M00 * p.X + M01 * p.Y + M02 * p.Z + M03, M10 * p.X + M11 * p.Y + M12 * p.Z + M13,
            M20 * p.X + M21 * p.Y + M22 * p.Z + M23, M30 * p.X + M31 * p.Y + M32 * p.Z + M33);
        public Vector3D Transform(Vector3D v) => new Vector3D(M00 * v.X + M01 * v.Y + M02 * v.Z, M10 * v.X + M11 * v.Y + M12 * v.Z, M20 * v.X + M21 * v.Y + M22 * v.Z);
    }
}

namespace WW.Math.Geometry
{
    public class Polyline4D : List<WW.Math.Vector4D>
    {
        public Polyline4D() { }
        public Polyline4D(IEnumerable<WW.Math.Vector4D> points) : base(points) { }
        public bool Closed { get; set; }
    }

    public interface IShape4D
    {
        IList<Polyline4D> ToPolylines4D(double shapeFlattenEpsilon);
    }

    public static class BSplineD
    {
        /// <summary>Clamped knot vector: degree+1 equal values at each end, uniform in between (or periodic when closed).</summary>
        public static double[] CreateDefaultKnotValues(int degree, int controlPointCount, bool closed)
        {
            int n = controlPointCount + degree + 1;
            var k = new double[n];
            for (int i = 0; i < n; i++)
                k[i] = closed ? i : System.Math.Min(System.Math.Max(i - degree, 0), controlPointCount - degree);
            return k;
        }
    }
}
