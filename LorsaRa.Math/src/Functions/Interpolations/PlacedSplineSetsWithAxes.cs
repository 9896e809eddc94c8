using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Math.Functions.Interpolations
{
    /// <summary>
    /// Represents an arrangement of splines as well as corresponding axes, where the size and position of the splines is relative to the size given by the axes.
    /// </summary>
    public class PlacedSplineSetsWithAxes : SplineSetsWithAxes
    {
        /// <summary>
        /// The origin property definition.
        /// </summary>
        public static readonly IProperty OriginProperty;

        /// <summary>
        /// The size property definition.
        /// </summary>
        public static readonly IProperty SizeProperty;

        static PlacedSplineSetsWithAxes()
        {
            OriginProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<PlacedSplineSetsWithAxes>("Origin", true, false, new ResourceValue<string>("Origin"));
            SizeProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<PlacedSplineSetsWithAxes>("Size", true, false, new ResourceValue<string>("Size"));
        }

        #region Fields

        private Vector2 _origin;
        private Size2 _size;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates and initializes an instance of the <see cref="PlacedSplineSetsWithAxes"/> class.
        /// </summary>
        public PlacedSplineSetsWithAxes()
        {
            // The default size is 1 by 1 because Transform rejects a size with zero area.
            _size = new Size2(1, 1);
        }

        /// <summary>
        /// Creates and initializes an instance of the <see cref="PlacedSplineSetsWithAxes"/> class with the specified origin and size.
        /// </summary>
        /// <param name="origin">The origin.</param>
        /// <param name="size">The size.</param>
        public PlacedSplineSetsWithAxes(Vector2 origin, Size2 size)
        {
            _origin = origin;
            _size = size;
        }

        #endregion

        #region Public members

        #region Origin

        /// <summary>
        /// Gets or sets the location that corresponds with the interval origins.
        /// </summary>
        public Vector2 Origin
        {
            get { return _origin; }
            set
            {
                // Unchanged values raise no change notification.
                if (_origin == value)
                    return;
                _origin = value;
                OnPropertyChanged("Origin");
            }
        }

        #endregion

        #region Size

        /// <summary>
        /// Gets or sets the size that corresponds to the intervals.
        /// </summary>
        public Size2 Size
        {
            get { return _size; }
            set
            {
                if (_size == value)
                    return;
                _size = value;
                OnPropertyChanged("Size");
            }
        }

        #endregion

        /// <summary>
        /// Gets an enumeration of all properties available for the object.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties
        {
            // Adds Origin and Size to the properties exposed by the base sets.
            get { return base.AvailableProperties.Concat(OriginProperty, SizeProperty); }
        }

        /// <summary>
        /// Maps a point from the layout of one set into the layout of another by going through the
        /// shared range coordinates: first into range values of from, then into the layout of to.
        /// </summary>
        public static Vector2 Transform(Vector2 point, PlacedSplineSetsWithAxes from, PlacedSplineSetsWithAxes to)
        {
            if (from == null)
                throw new ArgumentNullException("from");
            if (to == null)
                throw new ArgumentNullException("to");

            point = from.Transform(point, true);
            point = to.Transform(point, false);

            return point;
        }

        public Vector2 Transform(Vector2 point, bool from)
        {
            if (Size.Area == 0.0)
                throw new NotSupportedException("Size is empty.");

            // Each range length is set beside the matching side of Size, so a range of 0..10
            // against a width of 2 gives a scale of 0.2 per unit.
            var xRangeSize = new Size2(XRange.Length(), YRange.Length());
            if (xRangeSize.Area == 0.0)
                throw new NotSupportedException("Range size is empty.");

            var start = new Vector2(XRange.FromValue, YRange.FromValue);
            // A zero or negative range length gives a factor of 0 rather than a division by zero,
            // but the reverse mapping then divides by that 0 and yields infinity or NaN on that
            // axis.
            var xRatio = new Vector2((xRangeSize.Width > 0 ? Size.Width/xRangeSize.Width : 0),
                (xRangeSize.Height > 0 ? Size.Height/xRangeSize.Height : 0));

            if (from)
            {
                // Forward mapping: shift by the range start, scale into layout units, then move to
                // Origin. With range start 10, ratio 0.2 and origin (5,5), an X of 20 maps to 7.
                point -= start;
                point.X1 *= xRatio.X1;
                point.X2 *= xRatio.X2;
                point += Origin;
            }
            else
            {
                // The reverse mapping undoes the forward steps in the opposite order, so the two
                // stay exact inverses while the ratio is non-zero.
                point -= Origin;
                point.X1 /= xRatio.X1;
                point.X2 /= xRatio.X2;
                point += start;
            }

            return point;
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            data.AddValueType(_origin, "Origin");
            data.AddValueType(_size, "Size");
        }

        #endregion

        #region Serialization

        public class Activator : SplineSetsWithAxes.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new PlacedSplineSetsWithAxes();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);

                (item as PlacedSplineSetsWithAxes)._origin = (Vector2) data.GetPropertyValue("Origin");
                (item as PlacedSplineSetsWithAxes)._size = (Size2) data.GetPropertyValue("Size");
            }
        }

        #endregion
    }
}
