/*
 * Models a cylinder as an ellipse base extruded along a vector, adding size views on top of the
 * general extrusion. Base size and half size are not stored here; they are read from and written
 * to the Ellipse base. HalfSize combines the ellipse half extents with half the height.
 * Notifications follow this sharing: HalfSize is re-raised when the height changes or the base
 * reports a size change, so listeners of the cylinder see one property.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;


using static LorsaRa.Math.LinearAlgebra.Geometry.D3.Helper;
using static LorsaRa.Math.LinearAlgebra.MatrixD3;
using static LorsaRa.Math.LinearAlgebra.Geometry.Helper;
using static LorsaRa.Math.LinearAlgebra.Helper;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    public class Cylinder : ExtrudedGeometryVector, IGeometryWithHalfSize3
    {
        public class Activator : ExtrudedGeometryVector.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                var bottom = (IExtrudable)data.GetPropertyValue("Base");
                var extrusionVector = (Vector3)data.GetPropertyValue("ExtrusionVector");
                var bidirectional = (bool)data.GetPropertyValue("Bidirectional");
                return new Cylinder(bottom, extrusionVector, bidirectional);
            }
        }

        /// <summary>
        /// Starts with zero base size and zero height.
        /// </summary>
        public Cylinder(bool bidirectional = true) : this(Size2.Zero, 0, bidirectional)
        {
        }

        /// <summary>
        /// The ellipse is placed with XYToXZ.Inverse, and the extrusion vector is the base plane
        /// normal scaled by height; height 5 gives five times that normal.
        /// </summary>
        public Cylinder(Size2 baseSize, double height, bool bidirectional = true) : 
            base(new Ellipse(baseSize, transformation: XYToXZ.Inverse), height, bidirectional)
        {
            ExtrusionVector = Base.PlaneNormal * height;
        }

        public Cylinder(double diameter, double height, bool bidirectional = true) : 
            base(new Ellipse(diameter, transformation: XYToXZ.Inverse), height, bidirectional)
        {
            ExtrusionVector = Base.PlaneNormal * height;
        }

        /// <summary>
        /// Used by the Activator, so a deserialized base and extrusion vector are taken as stored.
        /// The size properties then require that base to be an Ellipse, or their casts throw.
        /// </summary>
        protected Cylinder(IExtrudable bottom, Vector3 extrusionVector, bool bidirectional = true) : 
            base(bottom, extrusionVector, bidirectional)
        {
        }

        /// <summary>
        /// BaseSize is the full ellipse size, and the setter halves it into the ellipse, so 4 by 2
        /// stores half size 2 by 1.
        /// </summary>
        public Size2 BaseSize
        {
            get => ((Ellipse)Base).HalfSize * 2;
            set => SetValue(nameof(BaseSize), BaseSize != value, value, BaseSize, 
                set: v => ((Ellipse)Base).HalfSize = v / 2);
        }

        public Size2 HalfBaseSize 
        {
            get => ((Ellipse)Base).HalfSize;
            set => SetValue(nameof(HalfBaseSize), HalfBaseSize != value, value, HalfBaseSize, 
                set: v => ((Ellipse)Base).HalfSize = v);
        }

        public override string Name => ResourceValue<string>.GetValue("Cylinder");

        /// <summary>
        /// Rebuilt on every read, with no cache. The box treats local Y as the extrusion axis, and
        /// the ellipse half extents give X and Z. Bidirectional cylinders are centered on zero,
        /// while one-directional ones are shifted up by half the height, so height 4 spans y 0..4.
        /// </summary>
        public Vector3[] TransformedCorners
        {
            get
            {
                var size = new Vector3(HalfBaseSize.Width, Height / 2, HalfBaseSize.Height);
                Vector3[] corners;
                if (Bidirectional)
                    corners = D3.BoundingBox.CreateCorners(Vector3.Zero, size);
                else
                    corners = D3.BoundingBox.CreateCorners(new Vector3(0, size.X2, 0), size);

                Transformation?.TransformPoints(corners);
                return corners;
            }
        }

        /// <summary>
        /// Width and Depth map to the ellipse half extents and Height to half the cylinder height.
        /// Setting (1, 2, 3) stores base half size (1, 3) and height 4 through two separate
        /// setters, each of which notifies.
        /// </summary>
        public Size3 HalfSize 
        {
            get
            {
                var size = HalfBaseSize;
                return new Size3(size.Width, Height / 2, size.Height);
            }
            set
            {
                HalfBaseSize = new Size2(value.Width, value.Depth);
                Height = value.Height * 2;
            }
        }

        public override void GrowBoundingBox(ref Vector3 minCorner, ref Vector3 maxCorner, ITransformation<Vector3, double> transformation)
        {
            Helper.Grow(TransformedCorners, ref minCorner, ref maxCorner, transformation);
        }

        /// <summary>
        /// Adds the base half size after the base data.
        /// </summary>
        public override void FillGeometryHashCode(GeometryValueHash hash)
        {
            base.FillGeometryHashCode(hash);

            HalfBaseSize.AddBytes(hash.ValueHashCodes);
        }

        /// <summary>
        /// HalfSize depends on Height, so a height change also raises HalfSize. Vector3.Zero is
        /// passed as the old value, not the previous size.
        /// </summary>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == nameof(Height))
                OnPropertyChanged(new LorsaRa.Common.Events.PropertyChangedEventArgs(nameof(HalfSize), HalfSize, Vector3.Zero));
        }

        /// <summary>
        /// Base size edits reshape the mesh, in addition to whatever the base class reports.
        /// </summary>
        protected override bool DidMeshChanged(string propertyName) =>
            propertyName == nameof(HalfBaseSize) || propertyName == nameof(BaseSize) || base.DidMeshChanged(propertyName);

        /// <summary>
        /// The ellipse base reports its own HalfSize change as a sub change. It is forwarded as the
        /// cylinder's HalfSize so listeners need not watch the base.
        /// </summary>
        protected override void OnSubChanged(object sender, System.EventArgs e, object data)
        {
            base.OnSubChanged(sender, e, data);

            if (sender == Base && e.SinglePropertyName() == nameof(HalfSize))
                OnPropertyChanged(new LorsaRa.Common.Events.PropertyChangedEventArgs(nameof(HalfSize), HalfSize, Vector3.Zero));
        }
    }
}
