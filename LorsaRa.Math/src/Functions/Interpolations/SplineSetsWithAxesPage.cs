using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Math.Functions.Interpolations
{
    /// <summary>
    /// Defines a <see cref="SplineSetsWithAxes"/> object that represents a chart design.
    /// </summary>
    public class SplineSetsWithAxesPage : XYRangeBase
    {
        /// <summary>
        /// Gets the key of the item that <see cref="SingleItem"/> is accessed.
        /// </summary>
        public static readonly object SingleItemKey = string.Empty;

        /// <summary>
        /// The property definition of the <see cref="BackgroundUri"/> property.
        /// </summary>
        public static readonly IProperty BackgroundUriProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SplineSetsWithAxesPage>("BackgroundUri", false, false, new ResourceValue<string>("Background"), null);

        /// <summary>
        /// The property definition of the <see cref="BackgroundOpacity"/> property.
        /// </summary>
        public static readonly IProperty BackgroundOpacityProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SplineSetsWithAxesPage>("BackgroundOpacity", true, false, new ResourceValue<string>("ColorComponent_A"), null);

        /// <summary>
        /// The property definition of the <see cref="Items"/> property.
        /// </summary>
        public static readonly IProperty ItemsProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SplineSetsWithAxesPage>("Items", true, false, (MetadataCollection)null);

        /// <summary>
        /// The property definition of the <see cref="SingleItem"/> property.
        /// </summary>
        public static readonly IProperty SingleItemProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SplineSetsWithAxesPage>("SingleItem", true, false, (MetadataCollection)null);

        /// <summary>
        /// Keys are arbitrary objects. SingleItemKey is reserved for the SingleItem property, and
        /// values can be null; the range getters skip null items.
        /// </summary>
        private Dictionary<object, PlacedSplineSetsWithAxes> _items;

        private IUri _backgroundUri;
        /// <summary>
        /// The field initializer sets the documented default of 0.3, which lies in the valid closed
        /// range [0, 1].
        /// </summary>
        private double _backgroundOpacity = 0.3;

        static readonly DoubleInterval s_validBackgroundOpacity = new DoubleInterval(0, true, 1, true);

        static SplineSetsWithAxesPage()
        {
            // The item collection itself cannot be replaced, but its values can be changed.
            // SingleItem is left fully editable.
            LorsaRa.Common.Metadata.IsReadOnly[ItemsProperty.Metadata] = false;
            LorsaRa.Common.Metadata.IsReadOnlyValue[ItemsProperty.Metadata] = false;
            LorsaRa.Common.Metadata.IsReadOnlyValueAccess[ItemsProperty.Metadata] = true;

            LorsaRa.Common.Metadata.IsReadOnly[SingleItemProperty.Metadata] = false;
            LorsaRa.Common.Metadata.IsReadOnlyValue[SingleItemProperty.Metadata] = false;
            LorsaRa.Common.Metadata.IsReadOnlyValueAccess[SingleItemProperty.Metadata] = false;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="SplineSetsWithAxesPage"/> class.
        /// </summary>
        public SplineSetsWithAxesPage()
        {
            _items = new Dictionary<object, PlacedSplineSetsWithAxes>();
        }

        /// <summary>
        /// Creates a new instance of the <see cref="SplineSetsWithAxesPage"/> class
        /// with <paramref name="singleItem"/>.
        /// </summary>
        public SplineSetsWithAxesPage(PlacedSplineSetsWithAxes singleItem) : this() { SingleItem = singleItem; }

        /// <summary>
        /// Gets the items in this page.
        /// </summary>
        public Dictionary<object, PlacedSplineSetsWithAxes> Items { get { return _items; } }

        /// <summary>
        /// Gets or sets the <see cref="PlacedSplineSetsWithAxes"/> item with <see cref="SingleItemKey"/>.
        /// </summary>
        public PlacedSplineSetsWithAxes SingleItem
        {
            // Reading throws KeyNotFoundException until something has been stored under
            // SingleItemKey. Writing adds the entry or replaces it.
            get { return Items[SingleItemKey]; }
            set { Items[SingleItemKey] = value; }
        }

        /// <summary>
        /// Gets the calculated X-<see cref="IInterval{double}"/> that can be suitable for the items in this collection.
        /// </summary>
        public IInterval<double> XAutoRange
        {
            get
            {
                Interval<double> result = null;

                Interval<double> temp;
                foreach (KeyValuePair<object, PlacedSplineSetsWithAxes> keyValue in Items)
                {
                    if (keyValue.Value == null)
                        continue;

                    // Each item covers [Origin.X1, Origin.X1 + Width], and the ranges are joined
                    // into one. Example: items at 0 with width 10 and at 15 with width 5 give [0,
                    // 20].
                    temp = new Interval<double>(keyValue.Value.Origin.X1, true, keyValue.Value.Origin.X1 + keyValue.Value.Size.Width, true);
                    if (result == null)
                        result = temp;
                    else
                        result.Include(temp, false);
                }

                // This is null when there are no items or every item is null.
                return result;
            }
        }

        /// <summary>
        /// Gets the calculated Y-<see cref="IInterval{double}"/> that can be suitable for the items in this collection.
        /// </summary>
        public IInterval<double> YAutoRange
        {
            get
            {
                Interval<double> result = null;

                Interval<double> temp;
                foreach (KeyValuePair<object, PlacedSplineSetsWithAxes> keyValue in Items)
                {
                    if (keyValue.Value == null)
                        continue;

                    // The vertical span uses Origin.X2 with Height, matching the X span's use of
                    // X1 with Width.
                    temp = new Interval<double>(keyValue.Value.Origin.X2, true, keyValue.Value.Origin.X2 + keyValue.Value.Size.Height, true);
                    if (result == null)
                        result = temp;
                    else
                        result.Include(temp, false);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets or sets the URI of the background for this design.
        /// </summary>
        public IUri BackgroundUri
        {
            get { return _backgroundUri; }
            // The change test is by reference, so setting an equal but distinct URI object still
            // counts as a change.
            set { SetValue("BackgroundUri", !ReferenceEquals(value, _backgroundUri), value, ref _backgroundUri, true); }
        }


        /// <summary>
        /// <para>Gets or sets the opacity value of the <see cref="BackgroundUri"/>.</para>
        /// <para>Its default value is 0.3.</para>
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">Value is not between 0 and 1 inclusive.</exception>
        public double BackgroundOpacity
        {
            get { return _backgroundOpacity; }
            set
            {
                // The value is validated before the equality check, so an out-of-range value
                // throws even when no change would happen.
                ValidationHelper.ValidateArgument(value, s_validBackgroundOpacity, nameof(BackgroundOpacity));

                if (_backgroundOpacity != value)
                    SetValue("BackgroundOpacity", value, ref _backgroundOpacity, false);
            }
        }

        /// <summary>
        /// <para>Gets a set of properties that included in the <see cref="IObject.DataContext"/>.</para>
        /// <para><see cref="IDataContextProcessor.Properties"/> is automatically inherited from this property.</para>
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                return base.AvailableProperties.Concat(
                                            BackgroundUriProperty, BackgroundOpacityProperty,
                                            ItemsProperty, SingleItemProperty);
            }
        }

        /// <summary>
        /// Sets <see cref="XYRangeBase.XRange"/> and <see cref="XYRangeBase.YRange"/> suitable to the items.
        /// </summary>
        /// <param name="x">True to set the x values; false otherwise.</param>
        /// <param name="y">True to set the y values; false otherwise.</param>
        public void AutoRange(bool x, bool y)
        {
            if (!x && !y)
                return;

            // Both ranges are computed even when only one is needed. A null range leaves the
            // current range unchanged.
            IInterval<double> xAutoRange = XAutoRange, yAutoRange = YAutoRange;
            if (x && xAutoRange != null)
                XRange = xAutoRange;
            if (y && yAutoRange != null)
                YRange = yAutoRange;
        }

        /// <summary>
        /// Transforms the given <paramref name="point"/> by using one of the items in the <see cref="Items"/>.
        /// </summary>
        /// <param name="point">The point to transform.</param>
        /// <param name="itemKey">The item's key that is used in transformation.</param>
        /// <param name="from">
        /// <para>True if the transformation will be from axes to their object's value. For example if the axes were created for a chart,
        /// the resulted point will be in the chart's value system.</para>
        /// <para>False if the transformation will be to axes from their object's value. For example if the axes were created for a chart,
        /// <paramref name="point"/> must be in the chart's value system.</para>
        /// </param>
        /// <exception cref="KeyNotFoundException"><paramref name="itemKey"/> is not found in the associated item.</exception>
        /// <exception cref="ArgumentException">Axes in the associated item are not complete.</exception>
        /// <returns>The transformed <paramref name="point"/>.</returns>
        public Vector2 Transform(Vector2 point, object itemKey, bool from) { return Items[itemKey].Transform(point, from); }

        /// <summary>
        /// Transforms the given <paramref name="point"/> from one item's value system to another by using only items'
        /// <see cref="PlacedSplineSetsWithAxes.XAxisKey"/> and <see cref="PlacedSplineSetsWithAxes.YAxisKey"/>.
        /// </summary>
        /// <param name="point">The point to transform.</param>
        /// <param name="itemKeyFrom">The first item's key.</param>
        /// <param name="itemKeyTo">The second item's key.</param>
        /// <exception cref="ArgumentNullException"><paramref name="point"/> is null.</exception>
        /// <exception cref="KeyNotFoundException">The items are not found by <paramref name="itemKeyFrom"/> or <paramref name="itemKeyTo"/>.</exception>
        /// <exception cref="ArgumentException"><see cref="PlacedSplineSetsWithAxes.Axes"/> in one of the items is not complete.</exception>
        /// <returns>The transformed <paramref name="point"/>.</returns>
        public Vector2 Transform(Vector2 point, object itemKeyFrom, object itemKeyTo) { return PlacedSplineSetsWithAxes.Transform(point, Items[itemKeyFrom], Items[itemKeyTo]); }

        /// <summary>
        /// Registers or unregisters the given handler to <see cref="PlacedSplineSetsWithAxes.PropertyChanged"/> event for all items.
        /// </summary>
        /// <param name="handler">The handler to register or unregister.</param>
        /// <param name="register">True if the action is Register; false if the action is UnRegister.</param>
        public void RegisterPropertyChangedHandler(PropertyChangedEventHandler handler, bool register)
        {
            foreach (KeyValuePair<object, PlacedSplineSetsWithAxes> kp in Items)
            {
                // Null items are skipped. Handlers are attached only to
                // the items present now, not to items added later.
                if (kp.Value == null)
                    continue;

                if (register)
                    kp.Value.PropertyChanged += handler;
                else
                    kp.Value.PropertyChanged -= handler;
            }
        }

        /// <summary>
        /// Gets the key of the <paramref name="itemValue"/> in <see cref="Items"/>.
        /// </summary>
        /// <param name="itemValue">The <see cref="PlacedSplineSetsWithAxes"/> value</param>
        /// <exception cref="ArgumentOutOfRangeException">No item is found by <paramref name="itemValue"/>.</exception>
        /// <returns>The item's key.</returns>
        public object GetItemKey(PlacedSplineSetsWithAxes itemValue)
        {
            foreach (KeyValuePair<object, PlacedSplineSetsWithAxes> kp in Items)
            {
                // Matching is by reference, and the first match in dictionary order is returned.
                if (object.ReferenceEquals(kp.Value, itemValue))
                    return kp.Key;
            }

            throw new ArgumentOutOfRangeException(nameof(itemValue), itemValue, "No item exists with the item value.");
        }

        /// <summary>
        /// Serializes this instance and one that is belongs to this object.
        /// </summary>
        /// <param name="data">A storage for the serialization objects.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="data"/> is null.</exception>
        /// <exception cref="System.ArgumentException">Critical properties cannot be read.</exception>
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            data.AddDictionary(_items, "Items");
            data.Add(_backgroundUri, "BackgroundUri");
            data.AddValueType(_backgroundOpacity, "BackgroundOpacity");
        }

        #region Protected & Private Methods

        /// <inheritdoc />
        protected override object DoClone(object context)
        {
            SplineSetsWithAxesPage clone = base.DoClone(context) as SplineSetsWithAxesPage;

            // Clone the items dictionary so the copy does not share it with the original.
            clone._items = Items.Clone();

            if(this.BackgroundUri != null)
                clone._backgroundUri = LorsaRa.Common.Helper.CloneOrDefault(this.BackgroundUri);

            return clone;
        }

        #endregion
        #region Nested Classes.

        /// <remarks><inheritdoc /></remarks>
        public new class Activator : XYRangeBase.Activator
        {
            /// <inheritdoc />
            public override object CreateObject(IDeserializationData data)
            {
                return new SplineSetsWithAxesPage();
            }
            /// <inheritdoc />
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                SplineSetsWithAxesPage obj = item as SplineSetsWithAxesPage;

                // Opacity is written to the field directly, which skips range validation and
                // change notification while loading.
                obj._backgroundOpacity = (double)data.GetPropertyValue(nameof(BackgroundOpacity));

                obj._backgroundUri = (IUri)data.GetPropertyValue(nameof(BackgroundUri));
                // The loaded URI is hooked up for sub-change tracking by hand, because the
                // property setter that would do it is not used here.
                obj.RegisterSubChange(true, obj._backgroundUri, "BackgroundUri");

                IDictionary<object, PlacedSplineSetsWithAxes> dictionary = data.GetPropertyValue(nameof(Items)) as IDictionary<object, PlacedSplineSetsWithAxes>;
                if (dictionary != null)
                    obj.Items.Add(dictionary);
            }
        }

        #endregion
    }
}
