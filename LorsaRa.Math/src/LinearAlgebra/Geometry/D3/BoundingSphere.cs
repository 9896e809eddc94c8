/*
 * Describes a 3D sphere by its center Position and Diameter and supplies the 3D parts of the
 * generic sphere: deserialization through Activator, axis-aligned and oriented boxes, plane
 * classification, line intersection points, and a transformation that moves the center and
 * enlarges the diameter. The static constructor builds the sealed shared instances Infinite and
 * Empty once. FromPoints wraps a point set.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math.Geometry;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
	public class BoundingSphere : Geometry.BoundingSphere<Vector3>, IBoundingRegion
	{
		public class Activator : Geometry.BoundingSphere<Vector3>.Activator
		{
			public override object CreateObject(IDeserializationData data)
			{
				Vector3 pos = (Vector3) data.GetPropertyValue("Position");
				double diameter = (double) data.GetPropertyValue("Diameter");
				return new BoundingSphere(pos, diameter);
			}
		}

		/// <summary>
		/// Centered at the origin with double.MaxValue as diameter. Transform does nothing, so a
		/// transformation can neither move it nor scale its diameter up to infinity.
		/// </summary>
		private class InfiniteSphere : BoundingSphere
		{
			public InfiniteSphere() : base(Vector3.Zero, double.MaxValue)
			{
				Seal();
			}

			public override void Transform(ITransformation<Vector3, double> transformation)
			{ }
		}

		public static readonly BoundingSphere Infinite;
		public static readonly BoundingSphere Empty;

		static BoundingSphere()
		{
			Infinite = new InfiniteSphere();
			Empty = new BoundingSphere(Vector3.Zero, 0);
			Empty.Seal();
		}

		public BoundingSphere(Vector3 position, double diameter) : base(position, diameter)
		{
		}

		public IBoundingRegion BoundingRegion => this;

		public override IBoundingBox<Vector3> BoundingBox => new BoundingBox(Position, new Vector3(Diameter / 2));

		public override int Dimension
		{
			get { return 3; }
		}

		public override void Transform(ITransformation<Vector3, double> transformation)
		{
			Position = transformation.TransformPoint(Position);
			// Scales by a bound on the largest stretch of the linear part: the largest row sum of
			// the absolute Gram matrix of the transformed basis vectors bounds the largest squared
			// singular value, and is exact for rotations and axis scalings.
			Vector3 e1 = transformation.TransformVector(Vector3.E1);
			Vector3 e2 = transformation.TransformVector(Vector3.E2);
			Vector3 e3 = transformation.TransformVector(Vector3.E3);
			double g12 = System.Math.Abs(e1.DotProduct(e2)), g13 = System.Math.Abs(e1.DotProduct(e3)), g23 = System.Math.Abs(e2.DotProduct(e3));
			// Scaling every axis by 2 gives squared lengths of 4 with zero dot products, so the
			// diameter doubles. The shear e1 = (1,0,0), e2 = (1,1,0), e3 = (0,0,1) gives row sums
			// 2, 3 and 1, so the diameter grows by sqrt 3.
			Diameter *= System.Math.Sqrt(System.Math.Max(e1.NormSquared + g12 + g13, System.Math.Max(e2.NormSquared + g12 + g23, e3.NormSquared + g13 + g23)));
		}

		public PlaneIntersection Intersection(Vector3 normal, double d, double tolerance)
		{
			// Only the signed distance of the center is compared with Diameter, and its sign picks
			// the side; a distance within Diameter gives Intersects.
			double dist = Plane.PointDistance(normal, d, Position);
			if (System.Math.Abs(dist) > Diameter)
			{
				return dist > 0 ? PlaneIntersection.FrontSide : PlaneIntersection.BackSide;
			}
			return PlaneIntersection.Intersects;
		}

		public override OrientedBoundingBox<Vector3> CreateOrientedBoundingBox(ITransformation<Vector3, double> transformation)
		{
			return new OrientedBoundingBox(Position, new Vector3(Diameter / 2));
		}

		public override void IntersectionPoints(List<PointIntersection<Vector3>> buffer, Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
		{
			// Solves the line–ellipsoid equation with all three semi-axes equal to the radius, for
			// t in lineStart + t * lineDirection. A negative discriminant D adds nothing.
			double a = Diameter / 2;
			double b = a;
			double c = a;

			double a2 = a * a;
			double b2 = b * b;
			double c2 = c * c;

			double dx = lineDirection.X1;
			double dy = lineDirection.X2;
			double dz = lineDirection.X3;

			double lx = lineStart.X1 - Position.X1;
			double ly = lineStart.X2 - Position.X2;
			double lz = lineStart.X3 - Position.X3;

			double dx2 = dx * dx;
			double dy2 = dy * dy;
			double dz2 = dz * dz;

			double lx2 = lx * lx;
			double ly2 = ly * ly;
			double lz2 = lz * lz;

			double a2dy2 = a2 * dy2;
			double b2dx2 = b2 * dx2;
			double a2b2 = a2 * b2;
			double dxlx = dx * lx;
			double dyly = dy * ly;
			double dzlz = dz * lz;

			double D = (-a2dy2 - b2dx2) * lz2 + (a2 * dyly + b2 * dxlx) * 2 * dzlz + (-a2 * dz2 - c2 * dx2) * ly2 + (-b2 * dz2 - c2 * dy2) * lx2 + a2b2 * dz2 + c2 * (2 * dxlx * dyly + a2 * dy2 + b2 * dx2);

			if (D >= 0)
			{
				double bD = System.Math.Sqrt(D);
				double e11 = a * b * c * bD;

				// The roots are (-e2 ± e11) / de. For diameter 2 at the origin, start (-2,0,0) and
				// direction (1,0,0): D = 1, e11 = 1, e2 = -2 and de = 1, so t = 1 and t = 3,
				// giving (-1,0,0) and (1,0,0).
				double e2 = a2b2 * dzlz + c2 * (a2 * dyly + b2 * dxlx);
				double de = a2b2 * dz2 + c2 * (a2dy2 + b2dx2);

				// For a sphere de is the fourth power of the radius times the squared direction
				// length, so a zero direction or a zero radius adds no points.
				if (de != 0)
				{
					double divisor = 1 / de;
					double[] coefs;
					// A tangent line yields one point instead of the same point twice.
					if (e11 != 0)
					{
						coefs = new double[2];
						coefs[0] = (-e11 - e2) * divisor;
						coefs[1] = (e11 - e2) * divisor;
					}
					else
					{
						coefs = new double[1];
						coefs[0] = (e11 - e2) * divisor;
					}

					foreach (double c1 in coefs)
					{
						// Rays keep t >= 0 and segments keep 0 <= t <= 1.
						if (lineType == LineTypes.Ray && c1 < 0)
						{
							continue;
						}
						if (lineType == LineTypes.Segment && (c1 < 0 || c1 > 1))
						{
							continue;
						}
						Vector3 p = lineStart + (c1 * lineDirection);
						// This is the normalized gradient of the ellipsoid equation, which here
						// points from the center through p.
						Vector3 normal = new Vector3((p.X1 - Position.X1) / a2, (p.X2 - Position.X2) / b2, (p.X3 - Position.X3) / c2).Normalized;
						buffer.Add(new PointIntersection<Vector3>(p, normal));
					}
				}
			}
		}

		public static BoundingSphere FromPoints(IList<Vector3> points)
		{
			// A null or empty list returns null. Otherwise the diameter is twice what
			// Helper.ComputeRadius gives around the geometric center.
			if (points.IsNullOrEmpty())
			{
				return null;
			}
			Vector3 geometricCenter = LinearAlgebra.Helper.GeometricCenter(points);
			double diameter = LinearAlgebra.Helper.ComputeRadius(points, geometricCenter) * 2;
			return new BoundingSphere(geometricCenter, diameter);
		}
	}
}
