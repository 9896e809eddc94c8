using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Contexts;

namespace LorsaRa.Common.Qualities
{
    /// <summary>
    /// Extension methods for Qualities.
    /// </summary>
    public static class Helper
    {
        #region Text Id's

        #region Text_AtmosphericPressure

        /// <summary>
        /// Text "AtmosphericPressure".
        /// </summary>
        public const string Text_AtmosphericPressure = "AtmosphericPressure";

        #endregion

        #region Text_DynamicPressure

        /// <summary>
        /// Text "DynamicPressure".
        /// </summary>
        public const string Text_DynamicPressure = "DynamicPressure";

        #endregion

        #region Text_EffectiveArea

        /// <summary>
        /// Text "EffectiveArea".
        /// </summary>
        public const string Text_EffectiveArea = "EffectiveArea";

        #endregion

        #region Text_RelativeHumidity

        /// <summary>
        /// Text "RelativeHumidity".
        /// </summary>
        public const string Text_RelativeHumidity = "RelativeHumidity";

        #endregion

        #region Text_Speed

        /// <summary>
        /// Text "Speed".
        /// </summary>
        public const string Text_Speed = "Speed";

        #endregion

        #region Text_StaticPressure

        /// <summary>
        /// Text "StaticPressure".
        /// </summary>
        public const string Text_StaticPressure = "StaticPressure";

        #endregion

        #region Text_Temperature

        /// <summary>
        /// Text "Temperature".
        /// </summary>
        public const string Text_Temperature = "Temperature";

        #endregion

        #region Text_TotalPressure

        /// <summary>
        /// Text "TotalPressure".
        /// </summary>
        public const string Text_TotalPressure = "TotalPressure";

        #endregion

        #region Text_VolumeFlow

        /// <summary>
        /// Text "VolumeFlow".
        /// </summary>
        public const string Text_VolumeFlow = "VolumeFlow";

        #endregion

        #endregion

        #region Public Methods and Properties

        #region IQuality extensions

        /// <summary>
        /// Determines wheter this quality can be converted to the target quality.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="target">Target.</param>
        /// <returns>True, if the conversion is supported.</returns>
        public static bool CanConvertTo<T>(this IQuality source, IQuality target)
        {
            // A reference-equal pair needs no provider lookup and always counts as convertible.
            if (source == target)
                return true;
            return ConverterProvider<T>.Instance.CanConvert(source, target);
        }

        /// <summary>
        /// Converts a value of a qualitiy to another one.
        /// </summary>
        /// <param name="value">Quality value.</param>
        /// <param name="source">Souce.</param>
        /// <param name="target">Target.</param>
        /// <returns>Converted value</returns>
        public static T Convert<T>(this T value, IQuality source, IQuality target)
        {
            // A reference-equal pair returns the value unchanged without a lookup; equal but
            // distinct instances still go through the provider.
            if (source == target)
                return value;
            return ConverterProvider<T>.Instance.Convert(value, source, target);
        }

        #endregion

        #region Context/Quality methods

        /// <summary>
        /// Creates a quality.
        /// </summary>
        /// <param name="context">Context passed as base context of the quality.</param>
        /// <param name="baseContext">Context passed as context of the quality.</param>
        /// <param name="containment">Containment.</param>
        /// <param name="defaultValue">Optional; Default value.</param>
        /// <returns>Quality.</returns>
        public static Quality<T> Quality<T>(this IContextWithShortcut<Guid> context, IContextWithShortcut<Guid> baseContext, IContainment<T> containment, T defaultValue = default(T))
        {
            // The arguments are crossed on purpose: context becomes the base context and
            // baseContext becomes the context, as the parameter docs state.
            return new Quality<T>(baseContext, context, defaultValue, containment);
        }

        /// <summary>
        /// Returns the containment of the quality as interval.
        /// </summary>
        /// <param name="quality">The quality.</param>
        /// <returns>The interval of the quality.</returns>
        public static IInterval<T> Interval<T>(this Quality<T> quality)
        {
            // Any containment that is not an IInterval<T>, including null, throws here.
            var interval = quality.Containment as IInterval<T>;
            if (interval == null)
                throw new ArgumentException("Must be IInterval<T>.", "quality.Containment");
            return interval;
        }

        #endregion

        #region Double extensions

        /// <summary>
        /// Create a multi-culture context for that value.
        /// </summary>
        /// <param name="value">
        /// The value for that the context should be created.
        /// </param>
        /// <param name="name">
        /// The multicultural name to be used. Can be set to null. 
        /// Then the value is formatted depending on the current culture.
        /// </param>
        /// <param name="shortcut">
        /// The multicultural shortcut to be used. Can be set to null. 
        /// Then the value is formatted depending on the current culture.
        /// </param>
        /// <returns>MultiCultureValueContext for that value.</returns>
        public static MultiCultureValueContext<Double> Context(this double value, IMultiCulture<string> name = null, IMultiCulture<string> shortcut = null)
        {
            // A formatter is created only when at least one text is missing, and that single
            // formatter fills every gap.
            if (name == null || shortcut == null)
            {
                var formatter = new ValueFormatter(null, value);
                name = name ?? formatter;
                shortcut = shortcut ?? formatter;
            }
            // The id comes from the value itself, so equal values produce equal context ids.
            return new MultiCultureValueContext<double>(
                value,
                value.ToGuid(), 
                name, 
                shortcut);
        }

        #endregion

        #region Quality/Double methods

        /// <summary>
        /// Creates a power interval.
        /// </summary>
        /// <param name="quality">The base quality.</param>
        /// <param name="value">Power value.</param>
        /// <param name="context">Optional; Context.</param>
        /// <param name="baseContext">Optional; Base context.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <param name="containment">Containment.</param>
        /// <returns>Power interval.</returns>
        public static Power<T> Power<T>(this IQuality<T> quality, IValueContext<T> value, IContainment<T> containment, IContextWithShortcut<Guid> context = null, IContextWithShortcut<Guid> baseContext = null, T defaultValue = default(T))
        {
            return new Power<T>(quality, value, defaultValue, containment, context, baseContext);
        }

        /// <summary>
        /// Create a power quality.
        /// </summary>
        /// <param name="quality">The base quality.</param>
        /// <param name="value">The power value.</param>
        /// <param name="context">Optional; Context.</param>
        /// <param name="baseContext">Optional; Base context.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="containment">The optional(!) containment, which can be created by it.</param>
        /// <returns></returns>
        public static Quality<double> Power(this Quality<double> quality, int value, IContextWithShortcut<Guid> context = null, IContextWithShortcut<Guid> baseContext = null, double defaultValue = 0, IContainment<double> containment = null)
        {
            // A power of 1 returns the same quality instead of creating a Power object.
            if (value == 1)
                return quality;
            // The interval is only required when no containment is given; in that case a
            // non-interval containment throws.
            containment = containment ?? Containments.Helper.Power(quality.Interval(), value);
            // The integer exponent is wrapped as a value context, whose id comes from the
            // exponent.
            return quality.Power(((double)value).Context(), containment, context, baseContext, defaultValue);
        }

        /// <summary>
        /// Creates a difference quality for two values.
        /// </summary>
        /// <param name="quality">Base quality.</param>
        /// <param name="containment">Containment.</param>
        /// <param name="context">Optional; Context.</param>
        /// <param name="baseContext">Optional; Base context.</param>
        /// <param name="defaultValue">Optional; Default value.</param>
        /// <returns>Difference quality.</returns>
		public static Difference<T> Difference<T>(this IQuality<T> quality, IContainment<T> containment, IContextWithShortcut<Guid> context = null, IContextWithShortcut<Guid> baseContext = null, T defaultValue = default(T))
        {
            return new Difference<T>(quality, defaultValue, containment, context, baseContext);
        }

        /// <summary>
        /// Create a difference quality.
        /// </summary>
        /// <param name="quality">The base quality.</param>
        /// <param name="context">Optional; Context.</param>
        /// <param name="baseContext">Optional; Base context.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>Difference quality.</returns>
        public static Difference<double> Difference(this Quality<double> quality, IContextWithShortcut<Guid> context = null, IContextWithShortcut<Guid> baseContext = null, double defaultValue = 0d)
        {
            // The difference range is symmetric around zero with half-width equal to the interval
            // length; for example, 10..30 gives −20..20.
            var interval = quality.Interval();
            var ht = interval.Length();
            // The bound inclusion flags are kept from the original interval.
            interval = new DoubleInterval(-ht, interval.IncludingFrom, ht, interval.IncludingTo);
			return quality.Difference(interval, context, baseContext, defaultValue);
        }

        #endregion

        #region Quality/Double[] methods

        /// <summary>
        /// Creates a multiplication quality.
        /// </summary>
        /// <param name="qualities">Collection of qualities to multiply.</param>
        /// <param name="containment">Containment.</param>
        /// <param name="context">Optional; Context.</param>
        /// <param name="baseContext">Optional; Base context.</param>
        /// <param name="defaultValue">Optional; Default value.</param>
        /// <returns>Multiplication quality.</returns>
		public static Multiplication<T> Multiply<T>(this IEnumerable<IQuality<T>> qualities, IContainment<T> containment, IContextWithShortcut<Guid> context = null, IContextWithShortcut<Guid> baseContext = null, T defaultValue = default(T))
        {
            return new Multiplication<T>(qualities, defaultValue, containment, context, baseContext);
        }

        /// <summary>
        /// Create a multiplication quality.
        /// </summary>
        /// <param name="qualities">The collection of qualities to multiply.</param>
        /// <param name="context">Optional; Context.</param>
        /// <param name="baseContext">Optional; Base context.</param>
        /// <param name="defaultValue">Optional; Default value.</param>
        /// <param name="containment">The optional(!) containment, which can be created by it.</param>
        /// <returns>Multiplication quality.</returns>
        public static Multiplication<double> Multiply(this IEnumerable<Quality<double>> qualities, IContextWithShortcut<Guid> context = null, IContextWithShortcut<Guid> baseContext = null, double defaultValue = 0, IContainment<double> containment = null)
        {
            // Every quality must have an interval containment when none is supplied, otherwise
            // Interval throws.
            if (containment == null)
                containment = qualities.Select(i => i.Interval()).Multiply();
			return qualities.Multiply(containment, context, baseContext, defaultValue);
        }

        #endregion

        #region Quality/Quality methods

        /// <summary>
        /// Creates a multiplication quality.
        /// </summary>
        /// <param name="quality1">First quality to multiply.</param>
        /// <param name="quality2">Second value to multiply.</param>
        /// <param name="containment">Containment.</param>
        /// <param name="context">Optional; Context.</param>
        /// <param name="baseContext">Optional; Base context.</param>
        /// <param name="defaultValue">Optional; Default value.</param>
        /// <returns>Multiplication quality.</returns>
		public static Multiplication<T> Multiply<T>(this IQuality<T> quality1, IQuality<T> quality2, IContainment<T> containment, IContextWithShortcut<Guid> context = null, IContextWithShortcut<Guid> baseContext = null, T defaultValue = default(T))
        {
            // The two qualities keep their order, and that order sets the order of the name and
            // shortcut.
            return (new[] { quality1, quality2 }).Multiply(containment, context, baseContext, defaultValue);
        }

        /// <summary>
        /// Create a multiplication quality.
        /// </summary>
        /// <param name="quality1">First base quality.</param>
        /// <param name="quality2">Second base quality.</param>
        /// <param name="context">Optional; Context.</param>
        /// <param name="baseContext">Optional; Base context.</param>
        /// <param name="defaultValue">Optional; Default value.</param>
        /// <param name="containment">The optional(!) containment, which can be created by it.</param>
        /// <returns>Multiplication quality.</returns>
        public static Multiplication<double> Multiply(this Quality<double> quality1, Quality<double> quality2
            , IContextWithShortcut<Guid> context = null, IContextWithShortcut<Guid> baseContext = null
            , double defaultValue = 0, IContainment<double> containment = null)
        {
            return (new[] { quality1, quality2 }).Multiply(context, baseContext, defaultValue, containment);
        }

        /// <summary>
        /// Create a multiplication quality.
        /// </summary>
        /// <param name="quality1">First base quality.</param>
        /// <param name="quality2">Second base quality.</param>
        /// <param name="context">Optional; Context.</param>
        /// <param name="baseContext">Optional; Base context.</param>
        /// <param name="defaultValue">Optional; Default value.</param>
        /// <param name="containment">The optional(!) containment, which can be created by it.</param>
        /// <returns>Multiplication quality.</returns>
        public static Multiplication<double> Divide(this Quality<double> quality1, Quality<double> quality2
            , IContextWithShortcut<Guid> context = null, IContextWithShortcut<Guid> baseContext = null
            , double defaultValue = 0, IContainment<double> containment = null)
        {
            // Division is multiplication by the inverse, so a / b becomes a ∙ b^-1.
            return quality1.Multiply(quality2.Invert(), context, baseContext, defaultValue, containment);
        }

        /// <summary>
        /// Create an inverted quality, which is the quality to the power of -1 with an inverted containment.
        /// </summary>
        /// <param name="quality">The base quality to be inverted.</param>
        /// <param name="context">Optional; Context.</param>
        /// <param name="baseContext">Optional; Base context.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="containment">The optional(!) inverted containment. It can be created by it.</param>
        /// <returns>Inverted quality.</returns>
        public static Quality<double> Invert(this Quality<double> quality
            , IContextWithShortcut<Guid> context = null, IContextWithShortcut<Guid> baseContext = null
            , double defaultValue = 0, IContainment<double> containment = null)
        {
            // A Power is inverted by negating its exponent, for example x^2 becomes x^-2, rather
            // than wrapping it as (x^2)^-1.
            if (quality is Power<double>)
            {
                var powerQ = quality as Power<double>;
                // The existing interval is inverted when no containment is given.
                if (containment == null)
                    containment = Containments.Helper.Power(quality.Interval(), -1);
                return new Power<double>(powerQ.Quality, (-1 * powerQ.Value.Value).Context(),
                    defaultValue, containment, context, baseContext);
            }
            // This goes through Power(-1), which derives an inverted interval when no containment
            // is given.
            return quality.Power(-1, context, baseContext, defaultValue, containment);
        }

        #endregion

        #region Quality/Quality[] methods

        /// <summary>
        /// Creates a multiplication quality and multiply the quality with the values.
        /// </summary>
        /// <param name="quality">Base quality.</param>
        /// <param name="values">Collection of values.</param>
        /// <returns>Collection of multiplied qualities.</returns>
        public static IEnumerable<Quality<double>> Multiply(this Quality<double> quality, IEnumerable<IValueContext<double>> values)
        {
            // ToArray makes the result eager, so every multiplied quality is created now and not
            // on each enumeration.
            return (from v in values select quality.Multiply(v)).ToArray();
        }

        #endregion

        #region Quality/Value methods

        /// <summary>
        /// Creates a multiplication quality and multiply the quality with the value.
        /// </summary>
        /// <param name="quality">Base quality.</param>
        /// <param name="value">The value.</param>
        /// <param name="containment">Optional; Containment.</param>
        /// <param name="baseContext">Optional; Base context.</param>
        /// <param name="defaultValue">Optional; Default value.</param>
        /// <returns>Multiplied quality.</returns>
        public static Quality<double> Multiply(this Quality<double> quality, IValueContext<double> value
            , IContainment<double> containment = null, IContextWithShortcut<Guid> baseContext = null
            , double defaultValue = 0)
        {
            // A factor of 1 returns the same quality; any other value, including 0, builds a
            // Multiplier.
            if (value.Value == 1)
                return quality;
            // When no containment is given, the interval bounds are scaled by the factor; for
            // example, 0..10 times 3 gives 0..30.
            return Modify(quality, value, c => new Multiplier<double>(quality, value, defaultValue, c, baseContext)
                , containment, v => value.Value * v);
        }

        #endregion

        #region Miscellaneous

        /// <summary>
        /// Create a linear converter.
        /// </summary>
        /// <param name="multiplier">The multiplier. If NaN then cinversion is not possible.</param>
        /// <param name="source">Source.</param>
        /// <param name="target">Target.</param>
        /// <returns>Linear converter.</returns>
        public static DoubleLinearConverter MultiplierConverter(this Double multiplier, IQuality source, IQuality target)
        {
            // NaN means the conversion is not possible, so callers get null and must handle it.
            if (double.IsNaN(multiplier))
                return null;
            return new DoubleLinearConverter(source, target, multiplier, 0);
        }

        /// <summary>
        /// Create a presentable formatted quality shortcut.
        /// </summary>
        /// <param name="shortcut">Shortcut to format.</param>
        /// <returns>Formatted quality shortcut.</returns>
        public static string FormatQualityShortcut(string shortcut)
        {
            // A null shortcut gives null; an empty one passes through and comes back empty.
            if (shortcut == null)
                return null;
            // Only the powers 2, 3 and 4 become superscripts; other powers keep the caret form.
            var s = shortcut.Replace("^2", @"²");
            s = s.Replace("^3", @"³");
            s = s.Replace("^4", @"⁴");
            // Spaces are removed first, so the " ∙ " separators become "∙", which SimplifyShortcut
            // looks for.
            s = s.Replace(" ", string.Empty);
            // Only the last parenthesised group is simplified; a "(" at index 0 is skipped, and a
            // missing ")" after it makes Substring throw.
            var index = s.LastIndexOf("(");
            if (index > 0)
            {
                var index2 = s.IndexOf(")", index);
                var substr = s.Substring(index + 1, index2 - index - 1);
                substr = SimplifyShortcut(substr);
                s = s.Remove(index + 1, index2 - index - 1);
                s = s.Insert(index + 1, substr);
            }
            s = SimplifyShortcut(s);
            // Any remaining product dots are dropped, so "N∙m" shows as "Nm".
            s = s.Replace("∙", string.Empty);
            return s;
        }

        static string SimplifyShortcut(string shortcut)
        {
            // Only the first "^-1", or if there is none the first "^-2", is turned into a division
            // at the last "∙" before it; for example, "m∙s^-1" becomes "m/s".
            var exponentIndex = shortcut.IndexOf("^-1");
            if (exponentIndex > 0)
            {
                var dotIndex = shortcut.LastIndexOf(@"∙", exponentIndex);
                // With no "∙" before the exponent, the shortcut stays as it is.
                if (dotIndex >= 0)
                {
                    string denominator = shortcut.Substring(dotIndex + 1, exponentIndex - dotIndex - 1);
                    // Everything after the exponent is dropped.
                    shortcut = shortcut.Substring(0, dotIndex) + "/" + denominator;
                }
            }
            else
            {
                exponentIndex = shortcut.IndexOf("^-2");
                if (exponentIndex > 0)
                {
                    var dotIndex = shortcut.LastIndexOf(@"∙", exponentIndex);
                    if (dotIndex >= 0)
                    {
                        string denominator = shortcut.Substring(dotIndex + 1, exponentIndex - dotIndex - 1);
                        // "m∙s^-2" becomes "m/s²".
                        shortcut = shortcut.Substring(0, dotIndex) + "/" + denominator + @"²";
                    }
                }
            }
            return shortcut;
        }

        static Quality<T> Modify<T>(Quality<T> quality, IValueContext<T> value
            ,  Func<IContainment<T>, Quality<T>> createModifier
            , IContainment<T> containment = null
            , Func<T, T> modify = null
            )
        {
            // Bounds are transformed only for a containment built here from the source interval,
            // never for one the caller supplied.
            bool transform = false;
            if (containment == null)
            {
                containment = new Containments.Interval<T>(quality.Interval());
                transform = true;
            }
            var m = createModifier(containment);
            if (transform)
                Containments.Interval<T>.Transform(m.Containment as Containments.Interval<T>, v => modify(v));
            return m;
        }

        public static MultiCultureValueContext<double> ContextWithShortcut(this double value, string name)
        {
            // These are resource keys formed as name plus "_Name" and name plus "_Shortcut".
            return value.Context(new ResourceValue<string>(name + "_Name"), new ResourceValue<string>(name + "_Shortcut"));
        }

        public static MultiCultureValueContext<double> Context(this double value, string name)
        {
            // A null shortcut makes Context format the value itself as the shortcut.
            return value.Context(new ResourceValue<string>(name + "_Name"), null);
        }

        public static MultiCultureContext<T> Context<T>(this T id, string name)
        {
            return new MultiCultureContext<T>(id, new ResourceValue<string>(name + "_Name"));
        }

        public static MultiCultureContextWithShortcut<T> ContextWithShortcut<T>(this T id, string name)
        {
            return new MultiCultureContextWithShortcut<T>(id
                , new ResourceValue<string>(name + "_Name")
                , new ResourceValue<string>(name + "_Shortcut"));
        }

        public static MultiCultureContextWithShortcut<T> ContextWithShortcutBradazaCommon<T>(this T id, string name)
        {
            return new MultiCultureContextWithShortcut<T>(id
                , new ResourceValue<string>(name + "_Name")
                , new ResourceValue<string>(name + "_Shortcut"));
        }

        /// <summary>
        /// Ampere is yielded twice, so consumers see a duplicate.
        /// </summary>
        public static IEnumerable<Quality> BaseSIQualities
        {
            get
            {
                yield return SI.Base.Ampere;
                yield return SI.Base.Meter;
                yield return SI.Base.Gram;
                yield return SI.Base.Kilogram;
                yield return SI.Base.Second;
                yield return SI.Base.Ampere;
                yield return SI.Base.Kelvin;
                yield return SI.Base.Mole;
                yield return SI.Base.Candela;
            }
        }

        public static IEnumerable<Quality> DerivedSIQualities
        {
            get
            {
                yield return SI.Derived.Hertz;
                yield return SI.Derived.Radian;
                yield return SI.Derived.Steradian;
                yield return SI.Derived.Pascal;
                yield return SI.Derived.Joule;
                yield return SI.Derived.Watt;
                yield return SI.Derived.Coulomb;
                yield return SI.Derived.Volt;
                yield return SI.Derived.Bell;
                yield return SI.Derived.Farad;
                yield return SI.Derived.Ohm;
                yield return SI.Derived.Siemens;
                yield return SI.Derived.Weber;
                yield return SI.Derived.Tesla;
                yield return SI.Derived.Henry;
                yield return SI.Derived.Celsius;
                yield return SI.Derived.Lumen;
                yield return SI.Derived.Lux;
                yield return SI.Derived.Becquerel;
                yield return SI.Derived.Gray;
                yield return SI.Derived.Sievert;
                yield return SI.Derived.Katal;
                yield return SI.Derived.DeciBell;
                yield return SI.Derived.SquareMeter;
                yield return SI.Derived.CubicMeter;
                yield return SI.Derived.MeterPerSecond;
                yield return SI.Derived.MeterPerSecondSquared;
                yield return SI.Derived.KilogramPerCubicMeter;
                yield return SI.Derived.CubicMeterPerSecond;
                yield return SI.Derived.CelsiusDifference;
                yield return SI.Derived.KelvinDifference;
                yield return SI.Derived.PascalDifference;
                yield return SI.Derived.RelativeHumidity;
                yield return SI.Derived.Effectivity;
                yield return SI.Derived.RevolutionsPerSecond;
            }
        }

        public static Quality GetBaseSIQuality(string shortcut)
        {
            // This is an exact match, ignoring case, that returns the first hit in list order.
            return BaseSIQualities.FirstOrDefault(q =>
                q != null && q.Shortcut != null
                && string.Equals(q.Shortcut, shortcut, StringComparison.OrdinalIgnoreCase));
        }

        public static Quality GetDerivedSIQuality(string shortcut)
        {
            return DerivedSIQualities.FirstOrDefault(q =>
                q != null && q.Shortcut != null
                && string.Equals(q.Shortcut, shortcut, StringComparison.OrdinalIgnoreCase));
        }

        public static Quality GetSIQuality(string shortcut)
        {
            // Base units are searched before derived ones.
            return GetBaseSIQuality(shortcut) ?? GetDerivedSIQuality(shortcut);
        }

        #endregion

        #endregion
    }
}
