using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Math.Functions.Interpolations
{
    /// <summary>
    /// Defines a <see cref="SplineSetInterpolation"/> collection that is used to compute values by using
    /// the <see cref="Axis"/> objects in its own.
    /// </summary>
    public class SplineSetsWithAxes : XYRangeBase
    {
        /// <summary>
        /// The property definition of the <see cref="AllowOutOfRange"/> property.
        /// </summary>
        public static readonly IProperty AllowOutOfRangeProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<PlacedSplineSetsWithAxes>("AllowOutOfRange", false, false, new ResourceValue<string>("AllowOutOfRange"), null);

        /// <summary>
        /// Each key is looked up in the spline sets first, then in the X-axes, then in the Y-axes,
        /// so a key that is present in more than one of these dictionaries always resolves to the
        /// first of them. Callers that use the same key object in two dictionaries will never reach
        /// the later entries.
        /// </summary>
        private Dictionary<object, SplineSetInterpolation> _splineSets;
        private Dictionary<object, Axis> _XAxes;
        private Dictionary<object, Axis> _YAxes;

        private bool _allowOutOfRange;

        /// <summary>
        /// Creates a new instance of the <see cref="SplineSetsWithAxes"/> class.
        /// </summary>
        public SplineSetsWithAxes()
        {
            // The three dictionaries are created once here and only ever replaced in DoClone. The
            // public getters hand out these same instances, so callers add to and remove from them
            // directly.
            _splineSets = new Dictionary<object, SplineSetInterpolation>();
            _XAxes = new Dictionary<object, Axis>();
            _YAxes = new Dictionary<object, Axis>();

            // The property definition declares a default of false, but a new instance starts with
            // true, which matches the documented default of the property.
            _allowOutOfRange = true;
        }

        /// <summary>
        /// Gets the <see cref="SplineSetInterpolation"/>'s collection of this collection.
        /// </summary>
        public Dictionary<object, SplineSetInterpolation> SplineSets { get { return _splineSets; } }

        /// <summary>
        /// Gets the default X-<see cref="Axis"/> for this collection.
        /// </summary>
        public Axis DefaultXAxis
        {
            // A fresh Axis is built from a clone of XRange on every read. Changes made to the
            // returned axis or its range never reach XRange, and two reads never return the same
            // instance.
            get { return new Axis(null, XRange.Clone() as IInterval<double>); }
        }

        /// <summary>
        /// Gets the default Y-<see cref="Axis"/> for this collection.
        /// </summary>
        public Axis DefaultYAxis
        {
            get { return new Axis(null, YRange.Clone() as IInterval<double>); }
        }

        /// <summary>
        /// Gets the X-<see cref="Axis"/>'s collection of this collection.
        /// </summary>
        public Dictionary<object, Axis> XAxes { get { return _XAxes; } }

        /// <summary>
        /// Gets the Y<see cref="Axis"/>'s collection of this collection.
        /// </summary>
        public Dictionary<object, Axis> YAxes { get { return _YAxes; } }

        /// <summary>
        /// Gets a key for the default X-<see cref="Axis"/>.
        /// </summary>
        public static readonly object DefaultXAxisKey = new object();

        /// <summary>
        /// Gets a key for the default Y-<see cref="Axis"/>.
        /// </summary>
        public static readonly object DefaultYAxisKey = new object();

        /// <summary>
        /// <para>Gets or sets whether result values of calculations that are out of the range are allowed or not.</para>
        /// <para>Its default value is true.</para>
        /// </summary>
        public bool AllowOutOfRange
        {
            get { return _allowOutOfRange; }
            set
            {
                // The early return keeps the change notification from firing when the value is set
                // to what it already holds.
                if (_allowOutOfRange == value)
                    return;

                _allowOutOfRange = value;

                OnPropertyChanged("AllowOutOfRange", null, null);
            }
        }

        /// <summary>
        /// <para>Gets a set of properties that included in the <see cref="IObject.DataContext"/>.</para>
        /// <para><see cref="IDataContextProcessor.Properties"/> is automatically inherited from this property.</para>
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return base.AvailableProperties.Concat(AllowOutOfRangeProperty); }
        }

        /// <summary>
        /// Creates and returns a single variable function, the value of which can be calculated by using only the X value.
        /// </summary>
        /// <param name="xAxis">The X-<see cref="Axis"/> that is used to transform the given X value of the created function.</param>
        /// <param name="yAxis">The Y-<see cref="Axis"/> that is used to transform the calculated Y value of the created function.</param>
        /// <param name="splineSet">The <see cref="SplineSetInterpolation"/> that is used to calculate Y value of the created function.</param>
        /// <param name="splineValue">The value that is the used to evaluate the <see cref="SplineSetInterpolation"/>.</param>
        /// <param name="xTransform">The transformation function from X value in the page to X value in the created function.</param>
        /// <param name="xInverseTransform">The transformation function from X value in the created function to X value in the page.</param>
        /// <param name="yTransform">The transformation from Y value in the created function to Y value in the page.</param>
        /// <remarks><paramref name="xTransform"/> and <paramref name="xInverseTransform"/> must be both null or non-null.</remarks>
        /// <remarks>There is no transformation from Y value in the page to Y value in the created function.</remarks>
        /// <remarks>If any transformation is null, it will be handled as identical function.</remarks>
        /// <returns>The created function.</returns>
        public static DelegateFunction1<double, double> Function(Axis xAxis, Axis yAxis, SplineSetInterpolation splineSet,
                                                                 double splineValue, 
                                                                 Func<double, double> xTransform = null, Func<double, double> xInverseTransform = null, 
                                                                 Func<double, double> yTransform = null)
        {
            SplineInterpolation spline = splineSet.Evaluate(splineValue).Spline;

            return Function(xAxis, yAxis, spline, xTransform, xInverseTransform, yTransform);
        }

        /// <summary>
        /// Creates and returns a single variable function, the value of which can be calculated by using only the X value.
        /// </summary>
        /// <param name="xAxis">The X-<see cref="Axis"/> that is used to transform the given X value of the created function.</param>
        /// <param name="yAxis">The Y-<see cref="Axis"/> that is used to transform the calculated Y value of the created function.</param>
        /// <param name="function">The function that is used to calculate Y value of the created function.</param>
        /// <param name="xTransform">The transformation function from X value in the page to X value in the created function.</param>
        /// <param name="xInverseTransform">The transformation function from X value in the created function to X value in the page.</param>
        /// <param name="yTransform">The transformation from Y value in the created function to Y value in the page.</param>
        /// <remarks><paramref name="xTransform"/> and <paramref name="xInverseTransform"/> must be both null or non-null.</remarks>
        /// <remarks>There is no transformation from Y value in the page to Y value in the created function.</remarks>
        /// <remarks>If any transformation is null, it will be handled as identical function.</remarks>
        /// <returns>The created function.</returns>
        public static DelegateFunction1<double, double> Function(Axis xAxis, Axis yAxis, IFunction1<double, double> function,
                                                                 Func<double, double> xTransform = null, Func<double, double> xInverseTransform = null,
                                                                 Func<double, double> yTransform = null)
        {
            // A forward X transform without its inverse would leave the domain lambda unable to
            // map the axis range back into page values, so that pairing is rejected up front. An
            // inverse given without a forward transform is accepted.
            if (xTransform != null)
                ValidationHelper.ValidateNonNullArgument(xInverseTransform, "xInverseTransform");

            // Order of a call: the page X goes through the optional xTransform, then the X-axis
            // maps it into the curve's system, the curve is evaluated, the Y-axis maps the result
            // back, and the optional yTransform runs last.
            return new DelegateFunction1<double, double>(x => {

                if (xTransform != null)
                    x = xTransform(x);

                x = xAxis.GetValue(x);

                double y = function.Evaluate(x);

                y = yAxis.GetInverseValue(y);

                if (yTransform != null)
                    y = yTransform(y);

                return y;

            }, () => {

                // The domain is the X-axis range mapped back through the inverse transform, so it
                // is expressed in page values. Without an inverse it is the axis range itself.
                IInterval<double> result = xAxis.Range;

                if (xInverseTransform != null)
                    result = DoubleInterval.Transform(result, xInverseTransform);
                
                return result;

            });
        }

        /// <summary>
        /// Creates and returns a single variable linear function.
        /// </summary>
        /// <param name="xAxis">The X-<see cref="Axis"/> that is used to transform the given X value of the created function.</param>
        /// <param name="yAxis">The Y-<see cref="Axis"/> that is used to transform the calculated Y value of the created function.</param>
        /// <param name="xTransform">The transformation function from X value in the page to X value in the created function.</param>
        /// <param name="xInverseTransform">The transformation function from X value in the created function to X value in the page.</param>
        /// <param name="yTransform">The transformation from Y value in the created function to Y value in the page.</param>
        /// <remarks><paramref name="xTransform"/> and <paramref name="xInverseTransform"/> must be both null or non-null.</remarks>
        /// <remarks>There is no transformation from Y value in the page to Y value in the created function.</remarks>
        /// <remarks>If any transformation is null, it will be handled as identical function.</remarks>
        /// <returns>The created function.</returns>
        public static DelegateFunction1<double, double> Function(Axis xAxis, Axis yAxis, 
                                                                 Func<double, double> xTransform = null, Func<double, double> xInverseTransform = null,
                                                                 Func<double, double> yTransform = null)
        {
            if (xTransform != null)
                ValidationHelper.ValidateNonNullArgument(xInverseTransform, "xInverseTransform");

            return new DelegateFunction1<double, double>(x => {

                if (xTransform != null)
                    x = xTransform(x);

                x = xAxis.GetValue(x);

                // No curve sits between the axes here, so the mapped X value is fed straight into
                // the Y-axis inverse. The result is linear only as far as both axes are linear.
                double y = yAxis.GetInverseValue(x);

                if (yTransform != null)
                    y = yTransform(y);

                return y;

            }, () => {

                IInterval<double> result = xAxis.Range;

                if (xInverseTransform != null)
                    result = DoubleInterval.Transform(result, xInverseTransform);

                return result;

            });
        }

        /// <summary>
        /// Gets the dictionary of the specified key.
        /// </summary>
        /// <param name="key">The key of the item in one of the dictionaries in this collection.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="key"/> is null.</exception>
        /// <returns>The dictionary of the specified key, or null if <paramref name="key"/> is not found in any dictionary.</returns>
        public IDictionary GetDictionary(object key)
        {
            IDictionary dictionary = null;

            // When a key is in more than one dictionary, the spline sets win over the X-axes, and
            // the X-axes win over the Y-axes. The default axis keys are in none of them, so this
            // returns null for them.
            if (SplineSets.ContainsKey(key))
                dictionary = SplineSets;
            else if (XAxes.ContainsKey(key))
                dictionary = XAxes;
            else if (YAxes.ContainsKey(key))
                dictionary = YAxes;

            return dictionary;
        }
        
        /// <summary>
        /// Determines whether the specified dictionary is part of <see cref="XAxes"/> or <see cref="YAxes"/>.
        /// </summary>
        /// <param name="dictionary">The <see cref="IDictionary"/> to determine.</param>
        /// <returns>True if <paramref name="dictionary"/> is part of <see cref="XAxes"/> or <see cref="YAxes"/>; otherwise false.</returns>
        public bool IsAxes(IDictionary dictionary)
        {
            // The comparison is by reference, so a copy of XAxes or YAxes is not recognised. A
            // null dictionary returns false.
            return ReferenceEquals(dictionary, XAxes) || ReferenceEquals(dictionary, YAxes);
        }
        
        /// <summary>
        /// Determines whether the specified key is accociated with an <see cref="Axis"/> object.
        /// </summary>
        /// <param name="key">The key to determine.</param>
        /// <returns>True if the value accociated with <paramref name="key"/> is an <see cref="Axis"/> object; otherwise false.</returns>
        public bool IsAxis(object key)
        {
            // The default keys are checked first because GetDictionary never finds them.
            return IsDefaultAxis(key) || IsAxes(GetDictionary(key));
        }

        /// <summary>
        /// Determines whether the specified key is <see cref="DefaultXAxisKey"/>.
        /// </summary>
        /// <param name="key">The key to determine.</param>
        /// <returns>True if <paramref name="key"/> is <see cref="DefaultXAxisKey"/>; otherwise false.</returns>
        public bool IsDefaultXAxis(object key)
        {
            return key == DefaultXAxisKey;
        }

        /// <summary>
        /// Determines whether the specified key is <see cref="DefaultYAxisKey"/>.
        /// </summary>
        /// <param name="key">The key to determine.</param>
        /// <returns>True if <paramref name="key"/> is <see cref="DefaultYAxisKey"/>; otherwise false.</returns>
        public bool IsDefaultYAxis(object key)
        {
            return key == DefaultYAxisKey;
        }

        /// <summary>
        /// Determines whether the specified key is either <see cref="DefaultXAxisKey"/> or  <see cref="DefaultYAxisKey"/>
        /// </summary>
        /// <param name="key">The key to determine.</param>
        /// <returns>True if <paramref name="key"/> is either <see cref="DefaultXAxisKey"/> or  <see cref="DefaultYAxisKey"/>; otherwise false.</returns>
        public bool IsDefaultAxis(object key)
        {
            return IsDefaultXAxis(key) || IsDefaultYAxis(key);
        }

        /// <summary>
        /// Gets the <see cref="Axis"/> accociated with the specified key.
        /// </summary>
        /// <param name="key">The key of the item in one of the dictionaries in this collection.</param>
        /// <param name="xAxis">True if The search has been done in X-axes; false if the search has been done in Y-axes; or null if the search has not been done in any of the dictionaries.</param>
        /// <returns>The axis accociated with the <paramref name="key"/> if it is found in <see cref="XAxes"/> or <see cref="YAxes"/>; otherwise null.</returns>
        public Axis GetAxis(object key, out bool? xAxis)
        {
            xAxis = null;

            Axis axis = null;

            // The default keys take priority over every dictionary lookup. The axis returned for
            // them is a fresh instance built from the current range.
            if (IsDefaultXAxis(key))
            {
                xAxis = true;
                axis = DefaultXAxis;
            }
            else if (IsDefaultYAxis(key))
            {
                xAxis = false;
                axis = DefaultYAxis;
            }
            else
            {
                IDictionary dictionary = GetDictionary(key);

                if (IsAxes(dictionary))
                {
                    // The dictionary can only be XAxes or YAxes at this point, so a false result
                    // means YAxes. A key that is not an axis leaves both the out value and the
                    // result null.
                    xAxis = object.ReferenceEquals(dictionary, XAxes);
                    axis = dictionary[key] as Axis;
                }
            }
            
            return axis;
        }

        /// <summary>
        /// Gets the value accociated with the specified key from one of the dictionaries in this collection.
        /// </summary>
        /// <param name="key">The key to search.</param>
        /// <param name="dictionary">Searched dictionary.</param>
        /// <param name="throwExceptions">True if exceptions will be thrown; false if exceptions will not be thrown.</param>
        /// <exception cref="ArgumentNullException"><paramref name="key"/> is null.</exception>
        /// <exception cref="ArgumentException">The value found is an invalid value. Only if <paramref name="throwExceptions"/> is true.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="key"/> is not found in any dictionaries. Only if <paramref name="throwExceptions"/> is true.</exception>
        /// <returns>The value accociated with the <paramref name="key"/> if it is found in one of the dictionaries; otherwise null.</returns>
        public object GetValue(object key, out IDictionary dictionary, bool throwExceptions)
        {
            object result = null;
            dictionary = null;

            // For the default keys the out dictionary stays null. Intersect relies on this when it
            // compares two dictionaries.
            if (IsDefaultXAxis(key))
            {
                result = DefaultXAxis;
            }
            else if (IsDefaultYAxis(key))
            {
                result = DefaultYAxis;
            }
            else
            {
                dictionary = GetDictionary(key);

                if (dictionary == null)
                {
                    if (throwExceptions)
                        ThrowKeyNotFound(key);
                }
                else
                {
                    // A null value stored under a key that exists is returned as null unless
                    // throwExceptions is set, in which case it is rejected.
                    result = dictionary[key];

                    if (throwExceptions)
                        ValidateValue(key, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the value accociated with the specified key from one of the dictionaries in this collection.
        /// </summary>
        /// <param name="key">The key to search.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="key"/> is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="key"/> is not found in any dictionary.</exception>
        /// <exception cref="System.ArgumentException">The value found is an invalid value.</exception>
        /// <returns>The value accociated with the <paramref name="key"/> if it is found in one of the dictionaries.</returns>
        public object GetValue(object key)
        {
            IDictionary dictionary;
            return GetValue(key, out dictionary, true);
        }

        /// <summary>
        /// Sets the value accociated with the specified key in the associated dictionary.
        /// </summary>
        /// <param name="key">The key of the value to set.</param>
        /// <param name="value">The value of the element to set.</param>
        /// <remarks>Both <paramref name="key"/> and <paramref name="value"/> can be null.</remarks>
        /// <exception cref="System.ArgumentNullException"><paramref name="key"/> is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="key"/> is not found in any dictionary.</exception>
        public void SetValue(object key, object value)
        {
            // Only existing keys can be set, because the target dictionary is found by where the
            // key already lives. A new key cannot be added this way, and an unknown key throws.
            EnsureKeyDictionary(key)[key] = value;
        }
        
        /// <summary>
        /// Transforms the given <paramref name="point"/> by using the spesified axes.
        /// </summary>
        /// <param name="xAxisKey">The key of the X-<see cref="Axis"/> that is used in transformation.</param>
        /// <param name="yAxisKey">The key of the Y-<see cref="Axis"/> that is used in transformation.</param>
        /// <param name="point">The point to transform.</param>
        /// <param name="fromAxes">
        /// <para>True if the transformation will be from axes to their object's value. For example if the axes were created for a chart,
        /// the resulted point will be in the chart's value system.</para>
        /// <para>False if the transformation will be to axes from their object's value. For example if the axes were created for a chart,
        /// <paramref name="point"/> must be in the chart's value system.</para>
        /// </param>
        /// <exception cref="ArgumentNullException">Any argument is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="xAxisKey"/> or <paramref name="yAxisKey"/> is not found in one of the dictionaries.</exception>
        /// <exception cref="ArgumentException">The value found is an invalid value.</exception>
        /// <returns>The transformed <paramref name="point"/>.</returns>
        public Vector2 Transform(object xAxisKey, object yAxisKey, Vector2 point, bool fromAxes)
        {
            return Transform(xAxisKey, yAxisKey, point.X1, point.X2, fromAxes);
        }

        /// <summary>
        /// Transforms the given point by using the spesified axes.
        /// </summary>
        /// <param name="xAxisKey">The key of the X-<see cref="Axis"/> that is used in transformation.</param>
        /// <param name="yAxisKey">The key of the Y-<see cref="Axis"/> that is used in transformation.</param>
        /// <param name="x">The X value of the point to transform.</param>
        /// <param name="y">The Y value of the point to transform.</param>
        /// <param name="fromAxes">
        /// <para>True if the transformation will be from axes to their object's value. For example if the axes were created for a chart,
        /// the resulted point will be in the chart's value system.</para>
        /// <para>False if the transformation will be to axes from their object's value. For example if the axes were created for a chart,
        /// the given point must be in the chart's value system.</para>
        /// </param>
        /// <exception cref="ArgumentNullException">Any argument is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="xAxisKey"/> or <paramref name="yAxisKey"/> is not found in one of the dictionaries.</exception>
        /// <exception cref="ArgumentException">The value found is an invalid value.</exception>
        /// <returns>The transformed point.</returns>
        public Vector2 Transform(object xAxisKey, object yAxisKey, double x, double y, bool fromAxes)
        {
            // A key that is not a default key must be in XAxes; the indexer throws
            // KeyNotFoundException otherwise. A stored null axis is then rejected by
            // ValidateValue.
            Axis xAxis = IsDefaultXAxis(xAxisKey) ? DefaultXAxis : this.XAxes[xAxisKey];
            ValidateValue(xAxisKey, xAxis);

            Axis yAxis = IsDefaultYAxis(yAxisKey) ? DefaultYAxis : this.YAxes[yAxisKey];
            ValidateValue(yAxisKey, yAxis);

            // With fromAxes true, GetValue maps axis values into the object's value system. With
            // false, GetInverseValue maps them back onto the axes.
            if (fromAxes)
                return new Vector2(xAxis.GetValue(x), yAxis.GetValue(y));
            else
                return new Vector2(xAxis.GetInverseValue(x), yAxis.GetInverseValue(y));
        }

        /// <summary>
        /// Calculates the point of intersection of the given operands in one of the axes.
        /// </summary>
        /// <param name="key1">The key of the first operand.</param>
        /// <param name="value1">The value of the first operand. If <paramref name="key1"/> is an <see cref="Axis"/>, this must be in axis's value system.</param> 
        /// <param name="key2">The key of the second operand.</param>
        /// <param name="value2">The value of the second operand. If <paramref name="key2"/> is an <see cref="Axis"/>, this must be in axis's value system.</param> 
        /// <exception cref="ArgumentNullException">Any argument is null.</exception>
        /// <exception cref="ArgumentException">
        /// <para>The value accociated with <paramref name="key1"/> or <paramref name="key2"/> is not found in one of the dictionaries in this collection.</para>
        /// <para>-or-</para>
        /// <para>Both the given objects are instances of <see cref="Axis"/>.</para>
        /// <para>-or-</para>
        /// <para>The value found is an invalid value.</para>
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="key1"/> or <paramref name="key2"/> is not found in any dictionaries.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value1"/> or <paramref name="value2"/> is out of the associated axis's range.</exception>
        /// <returns>
        /// <para>The point of intersection of the given operands; or null if the given objects do not intersect.</para>
        /// <para>-or-</para>
        /// <para>The both given objects are <see cref="SplineSetInterpolation"/> objects and must have same dimension.</para>
        /// <para>-or-</para>
        /// <para>One of the given objects is <see cref="SplineSetInterpolation"/> and the other is <see cref="Axis"/>. The resulted <see cref="XY"/> has one
        /// unknown component that the type is the value system of the <see cref="SplineSetInterpolation"/>.</para>
        /// </returns>
        public IList<Vector2> Intersect(object key1, double value1, object key2, double value2)
        {
            // This is a reference comparison, so two distinct but equal boxed keys are not caught
            // here.
            if (key1 == key2)
                throw new ArgumentException("Both key1 and key2 cannot be same.");

            IDictionary dictionary1;
            // Key lookup and validation run before the try block, so failures there still reach
            // the caller. Every later failure is swallowed by the empty catch and yields null.
            object source1 = GetValue(key1, out dictionary1, true);

            IDictionary dictionary2;
            object source2 = GetValue(key2, out dictionary2, true);

            Vector2 point;
            IList<Vector2> result = null;
            try
            {
                if (source1 is Axis && source2 is Axis)
                {
                    // Two axes are allowed only as one X and one Y. The default keys have a null
                    // dictionary, so a default axis paired with any other axis passes this check.
                    if (dictionary1 != null && dictionary1 == dictionary2)
                        throw new ArgumentException($"Both key1 and key2 cannot be from {(object.ReferenceEquals(dictionary1, this.XAxes) ? "X" : "Y")}Axes.");

                    // The call is ordered so the X-axis key is always passed first. Example: Y-key
                    // with 5 and X-key with 2 becomes Transform(X-key, Y-key, 2, 5).
                    if (IsDefaultXAxis(key1) || object.ReferenceEquals(dictionary1, this.XAxes))
                        point = Transform(key1, key2, value1, value2, true);
                    else
                        point = Transform(key2, key1, value2, value1, true);

                    // When out-of-range results are not allowed, a point outside XRange or YRange
                    // gives a null result rather than an empty list.
                    if (AllowOutOfRange || IsInRange(point))
                        result = new Vector2[] { point };
                }
                else if (source1 is Axis || source2 is Axis)
                {
                    object key;
                    double value, unknownValue;
                    SplineSetInterpolation splineSet;
                    // The value that goes with the spline set is not on an axis. It selects which
                    // curve in the family is used.
                    if (source1 is Axis)
                    {
                        key = key1;
                        splineSet =  source2 as SplineSetInterpolation;
                        value = value1;
                        unknownValue = value2;
                    }
                    else
                    {
                        key = key2;
                        splineSet = source1 as SplineSetInterpolation;
                        value = value2;
                        unknownValue = value1;
                    }

                    bool? xAxis;
                    double x = GetAxis(key, out xAxis).GetValue(value);

                    // The curve is fixed first by evaluating the family at its own value. The axis
                    // line is then intersected with that single curve.
                    SplineInterpolation spline = splineSet.Evaluate(unknownValue).Spline;

                    // For an X-axis line the curve is evaluated once at that X, giving exactly one
                    // point.
                    if (xAxis.Value)
                    {
                        point = new Vector2(x, spline.Evaluate(x));

                        if (AllowOutOfRange || IsInRange(point))
                            result = new Vector2[] { point };
                    }
                    else
                    {
                        // For a Y-axis line the curve is solved for that Y, which can give several
                        // X values. Each solution becomes its own point at height x.
                        IList<double> splineResult = spline.Solve(x, null);

                        if (splineResult != null)
                        {
                            result = new List<Vector2>(splineResult.Count);
                            foreach (double unknown in splineResult)
                            {
                                point = new Vector2(unknown, x);
                                if (AllowOutOfRange || IsInRange(point))
                                    result.Add(point);
                            }
                            // An empty list after filtering is turned into null, so callers only
                            // need to test for null and never for an empty list.
                            if (result.Count == 0)
                                result = null;
                        }
                    }
                }
                else
                {
                    SplineInterpolation spline1 = (source1 as SplineSetInterpolation).Evaluate(value1).Spline;
                    SplineInterpolation spline2 = (source2 as SplineSetInterpolation).Evaluate(value2).Spline;
                    // Points lie on spline1 and take their Y from it. This assumes both curves
                    // share the same X system.
                    IList<double> splineResult = spline1.Intersect(spline2, null);
                    if (splineResult != null)
                    {
                        result = new List<Vector2>(splineResult.Count);
                        foreach (double unknown in splineResult)
                        {
                            point = new Vector2(unknown, spline1.Evaluate(unknown));
                            if (AllowOutOfRange || IsInRange(point))
                                result.Add(point);
                        }
                        if (result.Count == 0)
                            result = null;
                    }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Calculates the value of the specified key in this collection.
        /// </summary>
        /// <param name="resultKey">The key of the result value.</param>
        /// <param name="key1">The key of the first operand.</param>
        /// <param name="value1">The value of the first operand. If <paramref name="key1"/> is an <see cref="Axis"/>, this must be in axis's value system.</param> 
        /// <param name="key2">The key of the second operand.</param>
        /// <param name="value2">The value of the second operand. If <paramref name="key2"/> is an <see cref="Axis"/>, this must be in axis's value system.</param>
        /// <exception cref="ArgumentNullException">Any argument is null.</exception>
        /// <exception cref="ArgumentException">
        /// <para> The value accociated with <paramref name="resultKey"/> or <paramref name="key1"/> or <paramref name="key2"/> is not found in one of the dictionaries in this collection.</para>
        /// <para>-or-</para>
        /// <para>Both the given operands are instances of <see cref="Axis"/>.</para>
        /// <para>-or-</para>
        /// <para>The value found is an invalid value.</para>
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="resultKey"/> or <paramref name="key1"/> or <paramref name="key2"/> is not found in any dictionaries.</exception>
        /// <returns>
        /// <para>The result that evaulated by using the operands in their associated object's value system; or null if the given objects do not intersect and <see cref="AllowOutOfRange"/> is true.</para>
        /// <para>-or-</para>
        /// <para>The both operands are <see cref="SplineSetInterpolation"/> objects and must have same dimension.</para>
        /// <para>-or-</para>
        /// <para>One of the operands is <see cref="SplineSetInterpolation"/> and the other is <see cref="Axis"/>.</para>
        /// </returns>
        /// <summary>
        /// Evaluate with a spline set of one curve as the second operand; the curve is taken at its
        /// own value.
        /// </summary>
        public IList<double> Evaluate(object resultKey, object key1, double value1, object key2)
        {
            return Evaluate(resultKey, key1, value1, key2, SplineSets[key2].Items[0].Value);
        }

        public IList<double> Evaluate(object resultKey, object key1, double value1, object key2, double value2)
        {
            // This runs only for its side effect of throwing on an unknown result key before any
            // intersection is computed.
            if (!IsDefaultAxis(resultKey))
                EnsureKeyDictionary(resultKey);

            IList<Vector2> points = Intersect(key1, value1, key2, value2);

            if (points == null)
                return null;

            bool? xAxis;
            Axis axis = GetAxis(resultKey, out xAxis);

            SplineSetInterpolation splineSet = null;

            // A result key that is not an axis must name a spline set. The result is then the
            // family's parameter at each point, not a coordinate.
            if (!xAxis.HasValue)
                splineSet = SplineSets[resultKey];

            Vector2 point;
            double value;
            List<double> result = new List<double>(points.Count);
            // The points are walked in reverse and failures are skipped one by one, so a bad point
            // drops only its own value. Order does not matter here because the list is sorted at
            // the end.
            for(int i=points.Count -1; i>=0; --i)
            {
                try
                {
                    point = points[i];

                    if(xAxis.HasValue)
                        value = axis.GetInverseValue(xAxis.Value ? point.X1 : point.X2);
                    else
                        value = splineSet.Evaluate(point).Value;

                    result.Add(value);
                }
                catch { }
            }

            // Results are returned in ascending order. If every point failed, the result is null
            // rather than an empty list.
            if (result.Count > 0)
                result.Sort();
            else
                result = null;

            return result;
        }

        /// <summary>
        /// <para>Calculates the resulted value by using the specified values.</para>
        /// <para>1. Results from first and second points are calculated separately (e.g. 'B' and 'C').</para>
        /// <para>2. These results (e.g. 'B' and 'C') are both limits of the resulted interval.</para>
        /// </summary>
        /// <param name="resultKey">The key of the result value (e.g. 'A').</param>
        /// <param name="valueKey">The key that is independent of <paramref name="intervalKey"/> (e.g. 'X').</param>
        /// <param name="value">The value of <paramref name="valueKey"/>.</param>
        /// <param name="intervalKey">The key that is independent of <paramref name="valueKey"/> (e.g. 'Y').</param>
        /// <param name="interval">The interval of <paramref name="intervalKey"/>. Its each end values are independent of each other.</param>
        /// <exception cref="ArgumentNullException">Any argument is null.</exception>
        /// <exception cref="ArgumentException">
        /// <para> The value accociated with <paramref name="resultKey"/> or <paramref name="valueKey"/> or <paramref name="intervalKey"/> is not found in one of the dictionaries in this collection.</para>
        /// <para>-or-</para>
        /// <para>Both <paramref name="valueKey"/> and <paramref name="intervalKey"/> are instances of <see cref="Axis"/> in the same axis collection.</para>
        /// <para>-or-</para>
        /// <para>The value found is an invalid value.</para>
        /// </exception>
        /// <exception cref="NotSupportedException">An end value of <paramref name="interval"/> gives more than one result.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="resultKey"/> or <paramref name="valueKey"/> or <paramref name="intervalKey"/> is not found in any dictionaries.</exception>
        /// <returns>
        /// <para>The result that evaulated by using the operands in their associated object's value system; or null if any end value of <paramref name="interval"/> gives no result.</para>
        /// </returns>
        public IInterval<double> Evaluate(object resultKey, object valueKey, double value, object intervalKey, IInterval<double> interval)
        {
            if (interval == null)
                throw new ArgumentNullException(nameof(interval));

            // Each end of the interval is evaluated on its own with valueKey held at value.
            // Example: interval [2, 4] gives one result at 2 and one at 4, and these become the
            // new ends.
            IList<double> resultFrom = Evaluate(resultKey, valueKey, value, intervalKey, interval.FromValue);

            if (resultFrom == null)
                return null;

            IList<double> resultTo = Evaluate(resultKey, valueKey, value, intervalKey, interval.ToValue);

            if (resultTo == null)
                return null;

            // A single result at each end is required. When both ends give several results, the
            // From end is reported.
            if(resultFrom.Count == 1 && resultTo.Count == 1)
            {
                double from = resultFrom[0], to = resultTo[0];
                bool includingFrom = interval.IncludingFrom, includingTo = interval.IncludingTo;
                // If the mapping reverses the order, for example from 7 down to 3, the inclusion
                // flags are swapped so each stays with its original endpoint. The interval is
                // still built from-to with allowEqual set.
                if (from > to)
                {
                    includingFrom = interval.IncludingTo;
                    includingTo = interval.IncludingFrom;
                }

                return new Interval<double>(resultFrom[0], includingFrom, resultTo[0], includingTo);
            }
            else if(resultFrom.Count > 1)
            {
                throw new NotSupportedException("Evaluate for Interval.FromValue gives more than one value.");
            }
            else
            {
                throw new NotSupportedException("Evaluate for Interval.ToValue gives more than one value.");
            }
        }

        /// <summary>
        /// <para>Generates a segment of <see cref="SplineSetInterpolation"/> by using 
        /// the given <paramref name="resultKey"/> and values in the point of intersection.</para>
        /// <para>1. Results from first and second points are calculated separately (e.g. 'B' and 'C').</para>
        /// <para>2. These results (e.g. 'B' and 'C') are both limits of the resulted interval.</para>
        /// </summary>
        /// <param name="resultKey">The key of <see cref="SplineSetInterpolation"/> object in <see cref="SplineSets"/>.</param>
        /// <param name="key1">The key of the first operand.</param>
        /// <param name="value1">The value of the first operand. If <paramref name="key1"/> is an <see cref="Axis"/>, this must be in axis's value system.</param> 
        /// <param name="key2">The key of the second operand.</param>
        /// <param name="value2">The value of the second operand. If <paramref name="key2"/> is an <see cref="Axis"/>, this must be in axis's value system.</param>
        /// <exception cref="ArgumentNullException"><paramref name="resultKey"/> is null.</exception>
        /// <exception cref="ArgumentException">
        /// <para> The value accociated with <paramref name="resultKey"/> or <paramref name="key1"/> or <paramref name="key2"/> is not found in one of the dictionaries in this collection.</para>
        /// <para>-or-</para>
        /// <para>Both the given operands are instances of <see cref="Axis"/>.</para>
        /// <para>-or-</para>
        /// <para>The value found is an invalid value.</para>
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="resultKey"/> or <paramref name="key1"/> or <paramref name="key2"/> is not found in any dictionaries.</exception>
        /// <remarks>All results will be placed in returned interval list. If no point found, returned list is null. If the point of intersection is found only one point, only one interval
        /// will be placed in returned collection. If there are more than one point, the the first interval will be between the first and second point, second interval will be 
        /// between second and third point and so on.</remarks>
        /// <returns>
        /// <para>All results are in points of intersections; or null if the given objects do not intersect and <see cref="AllowOutOfRange"/> is true.</para>
        /// <para>-or-</para>
        /// <para>The both operands are <see cref="SplineSetInterpolation"/> objects and must have same dimension.</para>
        /// <para>-or-</para>
        /// <para>One of the operands is <see cref="SplineSetInterpolation"/> and the other is <see cref="Axis"/>.</para>
        /// </returns>
        public IList<IInterval<double>> BracketPointBySplineSetItemValues(object resultKey, object key1, double value1, object key2, double value2)
        {
            // The indexer throws KeyNotFoundException for an unknown key before ValidateValue
            // runs. ValidateValue only catches a null set stored under an existing key.
            SplineSetInterpolation splineSet = SplineSets[resultKey];
            ValidateValue(resultKey, splineSet);

            IList<Vector2> points = Intersect(key1, value1, key2, value2);

            if (points == null)
                return null;

            Vector2 point;
            List<IInterval<double>> result = new List<IInterval<double>>(points.Count);
            // The points are walked in reverse, so the intervals come out in the reverse of the
            // intersection order, and a point that throws is skipped.
            for (int i = points.Count - 1; i >= 0; --i)
            {
                try
                {
                    point = points[i];

                    result.Add(splineSet.BracketPointByItemValues(point));
                }
                catch { }
            }

            if (result.Count == 0)
                result = null;

            return result;
        }
        
        /// <summary>
        /// Creates and returns a single variable function, the value of which can be calculated by using only the X value.
        /// </summary>
        /// <param name="xAxisKey">The key of the <see cref="Axis"/> that is used to transform the given X value of the created function.</param>
        /// <param name="yAxisKey">The key of the <see cref="Axis"/> that is used to transform the calculated Y value of the created function.</param>
        /// <param name="splineSetKey">The key of the <see cref="SplineSetInterpolation"/> that is used to calculate Y value of the created function.</param>
        /// <param name="splineValue">The value that is the used to evaluate the <see cref="SplineSetInterpolation"/>.</param>
        /// <param name="xTransform">The transformation function from X value in the page to X value in the created function.</param>
        /// <param name="xInverseTransform">The transformation function from X value in the created function to X value in the page.</param>
        /// <param name="yTransform">The transformation from Y value in the created function to Y value in the page.</param>
        /// <remarks><paramref name="xTransform"/> and <paramref name="xInverseTransform"/> must be both null or non-null.</remarks>
        /// <remarks>There is no transformation from Y value in the page to Y value in the created function.</remarks>
        /// <remarks>If any transformation is null, it will be handled as identical function.</remarks>
        /// <exception cref="ArgumentNullException">Any argument is null.</exception>
        /// <exception cref="ArgumentException">
        /// <para>The value accociated with <paramref name="xAxisKey"/>, <paramref name="yAxisKey"/> or <paramref name="splineSetKey"/> is not an expected type of object.</para>
        /// <para>-or-</para>
        /// <para>The value found is an invalid value.</para>
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="xAxisKey"/>, <paramref name="yAxisKey"/> or <paramref name="splineSetKey"/> is not found in the associated dictionary.</exception>
        /// <returns>The created function.</returns>
        public DelegateFunction1<double, double> Function(object xAxisKey, object yAxisKey, 
                                                           object splineSetKey, double splineValue,
                                                           Func<double, double> xTransform = null, Func<double, double> xInverseTransform = null, 
                                                           Func<double, double> yTransform = null)
        {
            // Only named axes are accepted here. The default axis keys are in no dictionary, so
            // they throw.
            Axis xAxis = XAxes[xAxisKey];
            Axis yAxis = this.YAxes[yAxisKey];
            SplineSetInterpolation splineSet = SplineSets[splineSetKey];

            return Function(xAxis, yAxis, splineSet, splineValue, xTransform, xInverseTransform, yTransform);
        }

        /// <summary>
        /// Creates and returns a single variable linear function.
        /// </summary>
        /// <param name="xAxisKey">The key of the <see cref="Axis"/> that is used to transform the given X value of the created function.</param>
        /// <param name="yAxisKey">The key of the <see cref="Axis"/> that is used to transform the calculated Y value of the created function.</param>
        /// <param name="xAxes">True if <paramref name="xAxisKey"/> and <paramref name="yAxisKey"/> are the keys in X-axes; or false if the keys are in Y-axes.</param>
        /// <param name="xTransform">The transformation function from X value in the page to X value in the created function.</param>
        /// <param name="xInverseTransform">The transformation function from X value in the created function to X value in the page.</param>
        /// <param name="yTransform">The transformation from Y value in the created function to Y value in the page.</param>
        /// <remarks><paramref name="xTransform"/> and <paramref name="xInverseTransform"/> must be both null or non-null.</remarks>
        /// <remarks>There is no transformation from Y value in the page to Y value in the created function.</remarks>
        /// <remarks>If any transformation is null, it will be handled as identical function.</remarks>
        /// <exception cref="ArgumentNullException">Any argument is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="xAxisKey"/> or <paramref name="yAxisKey"/> is not found in the desired axis dictionary.</exception>
        /// <exception cref="ArgumentException">The value found is an invalid value.</exception>
        /// <returns>The created function.</returns>
        public DelegateFunction1<double, double> Function(object xAxisKey, object yAxisKey, bool xAxes,
                                                          Func<double, double> xTransform = null, Func<double, double> xInverseTransform = null, 
                                                          Func<double, double> yTransform = null)
        {
            // Both keys are taken from one and the same dictionary, chosen by xAxes. This maps one
            // X scale to another, or one Y scale to another.
            Dictionary<object, Axis> axes = xAxes ? this.XAxes : this.YAxes;

            Axis xAxis = axes[xAxisKey];
            Axis yAxis = axes[yAxisKey];

            return Function(xAxis, yAxis, xTransform, xInverseTransform, yTransform);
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
            // The property names written here must match the names read back in
            // Activator.FillProperties.
            data.AddValueType(_allowOutOfRange, "AllowOutOfRange");
            data.AddDictionary(_splineSets, "SplineSets");
            data.AddDictionary(_XAxes, "XAxes");
            data.AddDictionary(_YAxes, "YAxes");
        }

        #region Protected & Private Methods

        /// <summary>
        /// Gets the dictionary of the specified key.
        /// </summary>
        /// <param name="key">The key of the value of one of the dictionaries in this collection.</param>
        /// <exception cref="ArgumentNullException"><paramref name="key"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="key"/> is not found in any dictionary.</exception>
        /// <returns>The dictionary of the specified key.</returns>
        protected IDictionary EnsureKeyDictionary(object key)
        {
            IDictionary dictionary = GetDictionary(key);

            if (dictionary == null)
                ThrowKeyNotFound(key);

            return dictionary;
        }

        /// <summary>
        /// Validates the given value.
        /// </summary>
        /// <param name="key">The key of the value of one of the dictionaries in this collection.</param>
        /// <param name="value">The value of the element to validate.</param>
        /// <exception cref="System.ArgumentException">The value is an invalid value.</exception>
        protected void ValidateValue(object key, object value)
        {
            if (value == null)
                throw new ArgumentException($"The value associated with key \"{key}\" is null.", nameof(key));
        }

        /// <inheritdoc />
        protected override object DoClone(object context)
        {
            SplineSetsWithAxes clone = base.DoClone(context) as SplineSetsWithAxes;

            // The dictionaries are cloned so the clone does not share them with this instance. How
            // deep that copy goes depends on the Clone extension.
            clone._splineSets = this.SplineSets.Clone();
            clone._XAxes = this.XAxes.Clone();
            clone._YAxes = this.YAxes.Clone();

            return clone;
        }

        #endregion
        #region Private Methods

        private static void ThrowKeyNotFound(object key)
        {
            throw new ArgumentOutOfRangeException(nameof(key), key, $"The key \"{key}\" is not in any dictionary.");
        }

        #endregion
        #region Nested Classes

        /// <remarks><inheritdoc /></remarks>
        public new class Activator : XYRangeBase.Activator
        {
            /// <inheritdoc />
            public override object CreateObject(IDeserializationData data)
            {
                return new SplineSetsWithAxes();
            }
            /// <inheritdoc />
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                SplineSetsWithAxes obj = item as SplineSetsWithAxes;

                // The value is set through the property, so a change raises a notification during
                // loading. A missing entry makes the unboxing cast throw.
                obj.AllowOutOfRange = (bool)data.GetPropertyValue(nameof(AllowOutOfRange));

                IDictionary<object, SplineSetInterpolation> dictionary = data.GetPropertyValue(nameof(SplineSets)) as IDictionary<object, SplineSetInterpolation>;
                // Loaded entries are added onto the dictionaries the constructor already created,
                // not put in their place.
                if (dictionary != null)
                    obj.SplineSets.Add(dictionary);

                IDictionary<object, Axis> axes = data.GetPropertyValue(nameof(XAxes)) as IDictionary<object, Axis>;
                if (axes != null)
                    obj.XAxes.Add(axes);

                axes = data.GetPropertyValue(nameof(YAxes)) as IDictionary<object, Axis>;
                if (axes != null)
                    obj.YAxes.Add(axes);
            }
        }

        #endregion
    }
}
