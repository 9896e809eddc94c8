/*
 * Defines a value key that groups netDxf drawing attributes (visibility, thickness, linetype
 * scale, colour, linetype and layer), so that entities drawn alike compare equal, plus an
 * exception type for DXF input that cannot be handled. The hash is computed once in the
 * constructor and cached, while Equals compares field by field. Colours match on RGB only, and
 * linetypes and layers match on name only.
 */
using LorsaRa.Common;
using LorsaRa.Modelling.IO.WWCAD;
using LorsaRa.Math;
using System;
using netDxf.Entities;
using netDxf.Tables;

namespace LorsaRa.Modelling.IO
{
    internal struct NetDxfMaterialKey : IEquatable<NetDxfMaterialKey>
    {
        public NetDxfMaterialKey(bool isVisible, double thickness, double lineTypeScale, netDxf.AciColor color, netDxf.Tables.Linetype lineType, netDxf.Tables.Layer layer)
        {
            IsVisible = isVisible;
            Thickness = thickness;
            Color = color;
            Linetype = lineType;
            Layer = layer;
            LineTypeScale = lineTypeScale;
            // Hashing starts from thickness and XORs in each component that is present.
            // LineTypeScale is left out of the hash but still checked by Equals, so equal keys
            // still hash alike.
            _hashCode = Thickness.GetHashCode();
            if (Color != null)
            {
                // Only the RGB components go into the hash, mirroring Equals, so two colours with
                // the same RGB hash the same.
                _hashCode ^= Color.R.GetHashCode() ^ Color.G.GetHashCode() ^ Color.B.GetHashCode();
            }
            if (Linetype != null)
            {
                _hashCode ^= Linetype.Name.GetHashCode();
            }
            // A layer with a null name adds nothing here, and Equals treats two null names as
            // equal through string.Equals.
            if (Layer != null && Layer.Name != null)
            {
                _hashCode ^= Layer.Name.GetHashCode();
            }
            _hashCode ^= IsVisible.GetHashCode();
        }

        public bool IsVisible { get; private set; }

        public double Thickness { get; private set; }

        public double LineTypeScale { get; private set; }

        public netDxf.AciColor Color { get; private set; }

        public netDxf.Tables.Linetype Linetype { get; private set; }

        public netDxf.Tables.Layer Layer { get; private set; }

        #region override

        public override int GetHashCode()
        {
            return _hashCode;
        }

        public override bool Equals(object obj)
        {
            return this.Equals((NetDxfMaterialKey)obj);
        }

        public bool Equals(NetDxfMaterialKey other)
        {
            // The cheap value fields are checked first, before any reference-type component is
            // examined.
            if (IsVisible != other.IsVisible)
            {
                return false;
            }

            if (Thickness != other.Thickness)
            {
                return false;
            }

            if (LineTypeScale != other.LineTypeScale)
            {
                return false;
            }

            // Two nulls count as a match and a single null as a mismatch; the same pattern repeats
            // for linetype and layer.
            if (Color != null && other.Color != null)
            {
                if (Color.R != other.Color.R || Color.G != other.Color.G || Color.B != other.Color.B)
                {
                    return false;
                }
            }
            else if (Color != null || other.Color != null)
            {
                return false;
            }

            if (Linetype != null && other.Linetype != null)
            {
                if (!string.Equals(Linetype.Name, other.Linetype.Name))
                {
                    return false;
                }
            }
            else if (Linetype != null || other.Linetype != null)
            {
                return false;
            }

            if (Layer != null && other.Layer != null)
            {
                if (!string.Equals(Layer.Name, other.Layer.Name))
                {
                    return false;
                }
            }
            else if (Layer != null || other.Layer != null)
            {
                return false;
            }

            return true;
        }
        #endregion override

        #region Fields

        /// <summary>
        /// Assigned only in the constructor, and the shown properties are also only assigned there,
        /// so the cached value stays in step with the fields.
        /// </summary>
        private int _hashCode;
        #endregion Fields
    }

    public class UnsuportedDXFFileException : System.Exception
    {
        public UnsuportedDXFFileException(string message) : base(message) { }
    }
}
