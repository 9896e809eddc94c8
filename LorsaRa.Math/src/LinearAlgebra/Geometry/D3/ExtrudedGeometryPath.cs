/*
 * Models a solid made by sweeping an extrudable base along a 3D curve, with a flag for whether
 * that sweep is closed. The base and transformation handling come from ExtrudedGeometry. The path
 * and the closed flag join the base in value hashing, in equality and in the validity check.
 * Replacing the path through its setter clears cached values before the new curve is stored.
 */
using LorsaRa.Common;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
	public class ExtrudedGeometryPath : ExtrudedGeometry {

		private ICurve<Vector3> _extrusionPath;
		private bool _closed;

		public ExtrudedGeometryPath(IExtrudable bottom, ICurve<Vector3> extrusionPath, bool closed=false)
			: base(bottom) {

			// The path is checked for null here and again in the setter, so FillGeometryHashCode,
			// DoEquals and IsSolidValid use _extrusionPath without any further check.
			ValidationHelper.ValidateNonNullArgument(extrusionPath, "extrusionPath");

			_extrusionPath = extrusionPath;
			_closed = closed;
		}



		public ICurve<Vector3> ExtrusionPath {
			get {
				return _extrusionPath;
			}
			protected set {
				ValidationHelper.ValidateNonNullArgument(value, "ExtrusionPath");

				// Both operands are interface-typed, so this compares references: assigning the
				// same curve instance changes nothing and keeps the cached values.
				if (value == _extrusionPath)
					return;

				// Caches are cleared before the assignment, so nothing derived from the old path
				// survives the change.
				InvalidateCachedValues();
				_extrusionPath = value;
			}
		}



		public override bool HasArea {
			get { return Area > 0; }
		}

		public override double Area {
			get {
				throw new System.NotImplementedException();
			}
		}
		public override PlaneIntersection Intersection(Vector3 normal, double d, double tolerance) {
			throw new System.NotImplementedException();
		}
		public override void AddSnapData(SnapData<Vector3> snapData) {
		}
		public override void GrowBoundingBox(ref Vector3 minCorner, ref Vector3 maxCorner, ITransformation<Vector3, double> transformation) {
		}
		public override void FillGeometryHashCode(GeometryValueHash hash) {
			base.FillGeometryHashCode(hash);

			_extrusionPath.FillGeometryHashCode(hash);
			// The closed flag's bytes follow the path's hash input, so two geometries that differ
			// only in closedness feed different values into the hash.
			hash.ValueHashCodes.AddRange(System.BitConverter.GetBytes(_closed));
		}
		public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3, double> transformation) {
			throw new System.NotImplementedException();
		}

		protected override bool IsSolidValid {
			// The solid counts as valid only when both the base surface and the sweep curve are
			// valid on their own.
			get { return Base.IsValidSurface && ExtrusionPath.IsValidCurve; }
		}
		protected override System.Collections.Generic.List<ISurface<Vector3>> CreateBorder() {
			throw new System.NotImplementedException();
		}
		protected override bool DoEquals(IGeometryWithTransformation<Vector3> other, LorsaRa.Math.Geometry.Tolerances tolerances) {
			ExtrudedGeometryPath eg = other as ExtrudedGeometryPath;
			if (eg == null || !base.DoEquals(other, tolerances))
				return false;

			// The type check and the base equality have already passed; the geometries must also
			// agree on closedness and on an equal path.
			return _closed == eg._closed && _extrusionPath.Equals(eg._extrusionPath);
		}
		protected override bool SolidContains(Vector3 point, double tolerance) {
			throw new System.NotImplementedException();
		}
	}
}
