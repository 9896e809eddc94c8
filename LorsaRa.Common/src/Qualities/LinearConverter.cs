using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Qualities
{
    /// <summary>
    /// Converter to convert using multiplier and shift values.
    /// </summary>
    public abstract class LinearConverter<T>
        : DirectConverter<T>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public LinearConverter(IQuality source, IQuality target, T multiplier, T shift = default(T))
            : base(source, target, true)
        {
            // The base constructor has already registered the converter, before Multiplier and
            // Shift are set.
            Multiplier = multiplier;
            Shift = shift;
        }

        /// <summary>
        /// The multiplier for linear conversion.
        /// </summary>
        public T Multiplier
        {
            get { return _multiplier; }
            private set
            {
                // A zero multiplier is rejected so that the inverse division stays defined.
                if (EqualityComparer<T>.Default.Equals(value, default(T)))
                    throw new ArgumentException(ValidationHelper.Format(value, default(T), ComparisonOperators.NotEqual), "Multiplier");
                _multiplier = value;
            }

        }

        /// <summary>
        /// Shift.
        /// </summary>
        public T Shift
        {
            get { return _shift; }
            private set { _shift = value; }
        }

        /// <summary>
        /// Indciates whether mutli direction conversion is supported.
        /// </summary>
        public override bool Bidirectional
        {
            // A linear map with a non-zero multiplier is always invertible.
            get { return true; }
        }

        T _multiplier;
        T _shift;
    }
}
