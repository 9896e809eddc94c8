using System;
using System.Globalization;
using System.Text;
using System.Windows.Controls;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Qualities;

namespace LorsaRa.Common.WPF
{
    /// <summary>
    /// Implements <see cref="ValidationRule"/> for a range.
    /// </summary>
    public class RangeValidationRule<T> : ContainmentValidationRule<T>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="RangeValidationRule{T}"/>.
        /// </summary>
        /// <param name="fromValue"></param>
        /// <param name="toValue"></param>
        /// <param name="includingFrom"></param>
        /// <param name="includingTo"></param>
        /// <param name="quality"></param>
        /// <param name="displayQuality"></param>
        public RangeValidationRule(
            T fromValue, T toValue, bool includingFrom = false, bool includingTo = false,
            IQuality? quality = null, IQuality? displayQuality = null) : base(new Interval<T>(fromValue, includingFrom, toValue, includingTo), quality, displayQuality)
        {
        }

        #endregion
        #region Public

        /// <summary>
        /// Range.
        /// </summary>
        public Interval<T>? Range => Containment as Interval<T>;

        /// <summary>
        /// Value to compare with.
        /// </summary>
        public T FromValue
        {
            // Range is null only if the base containment is not an Interval; the constructor
            // always passes one.
            get => Range.FromValue;
            set => Range.FromValue = value;
        }

        /// <summary>
        /// Value to compare with.
        /// </summary>
        public T ToValue
        {
            get => Range.ToValue;
            set => Range.ToValue = value;
        }

        /// <summary>
        /// Indicates, that <see cref="FromValue"/> should be compared including.
        /// </summary>
        public bool IncludeFrom
        {
            get => Range.IncludingFrom;
            set => Range.IncludingFrom = value;
        }

        /// <summary>
        /// Indicates, that <see cref="ToValue"/> should be compared including.
        /// </summary>
        public bool IncludeTo
        {
            get => Range.IncludingTo;
            set => Range.IncludingTo = value;
        }

        /// <summary>
        /// <see cref="System.Windows.Data.IValueConverter"/>.
        /// </summary>
        public System.Windows.Data.IValueConverter? ValueConverter{ get; set; }

        /// <summary>
        /// An optional converter turns the bound input, e.g. text, into T before the range check.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Convert
            if (!ValueConverter.IsNull())
            {
                // The converter runs with a null parameter; its result, not the raw value, is what
                // the range sees.
                value = ValueConverter.Convert(value, typeof(T), null, cultureInfo);
            }

            // Validate
            return base.Validate(value, cultureInfo);
        }

        #endregion
    }
}
