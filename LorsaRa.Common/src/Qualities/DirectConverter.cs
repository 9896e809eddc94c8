using System;

namespace LorsaRa.Common.Qualities
{
    /// <summary>
    /// Converter that supports direct conversion and, if Bidirectional, inverse conversion also.
    /// Register it in a ConverterProvider.
    /// </summary>
    public abstract class DirectConverter<T>
        : Converter<T>
        , IDirectConverter<T>
    {
        #region Construction / Destruction

        /// <summary>
        /// Constructor.
        /// </summary>
        public DirectConverter(IQuality source, IQuality target, bool register)
        {
            // Source and Target are set before Register runs, because Register passes both to the
            // provider and the setters reject null.
            Source = source;
            Target = target;
            if (register)
				Register();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The source quality.
        /// </summary>
        public IQuality Source
        {
            get { return _source; }
            private set
            {
                ValidationHelper.ValidateNonNullArgument(value, "Source");
                _source = value;
            }

        }

        /// <summary>
        /// The target quality.
        /// </summary>
        public IQuality Target
        {
            get { return _target; }
            private set
            {
                ValidationHelper.ValidateNonNullArgument(value, "Target");
                _target = value;
            }
        }

        /// <summary>
        /// Indciates whether mutli direction conversion is supported.
        /// </summary>
        public abstract bool Bidirectional { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Converts a value from/to a physical quality.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="direct">
        /// True: from source quality to target quality.
        /// False: from target quality to source quality.
        /// </param>
        /// <returns>Converted value.</returns>
        public T Convert(T value, bool direct)
        {
            // The inverse is refused for one-way converters, so DoConvert is only ever asked for
            // the inverse when Bidirectional is true.
            if (!direct && !Bidirectional)
                throw new ArgumentException(string.Format("Only direct conversion is supported by {0}.", this), "direct");
            return DoConvert(value, direct);
        }

        /// <summary>
        /// Returns a formatted text representing source and target quality and the conversion direction.
        /// </summary>
        /// <returns>Formatted text representing source and target quality and the conversion direction.</returns>
        public override string ToString()
        {
            // With Bidirectional the arrow reads "<->", otherwise "->"; a null format argument
            // formats as an empty string.
            return string.Format("{0} {1}-> {2}", Source, Bidirectional ? "<" : null, Target);
        }

        #endregion

        #region Protected Methods and Properties

        /// <summary>
        /// Converts a value from/to a physical quality.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="direct">
        /// True: from source quality to target quality.
        /// False: from target quality to source quality.
        /// </param>
        /// <returns>Converted value.</returns>
        protected abstract T DoConvert(T value, bool direct);

		/// <summary>
		/// Registers the converter in ConverterProvider.
		/// </summary>
		protected void Register()
		{
			// This registers under Source and Target as given; the reverse pair is not registered
			// separately.
			ConverterProvider<T>.Instance.Register(Source, Target, this);
		}

        /// <summary>
        /// Determines whether this converter can convert a quality (multi) quality to another one.
        /// It must support direct- and inverse conversion.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="target">Target.</param>
        /// <returns>True, if the conversion is supported.</returns>
        protected override bool DoCanConvert(IQuality source, IQuality target)
        {
            // A pair matches directly, or swapped only when the converter is bidirectional.
            return source.Equals(Source) && target.Equals(Target)
                || Bidirectional && target.Equals(Source) && source.Equals(Target);
        }

        /// <summary>
        /// Converts a value of a quality (multi) quality to another one. 
        /// It must support direct- and inverse conversion.
        /// </summary>
        /// <param name="value">Quality value.</param>
        /// <param name="source">Source.</param>
        /// <param name="target">Target.</param>
        /// <returns>Converted value</returns>
        protected override T DoConvert(T value, IQuality source, IQuality target)
        {
            // Any source other than Source is taken as the inverse, which relies on DoCanConvert
            // having matched the pair first.
            bool direct = source.Equals(Source);
            return Convert(value, direct);
        }

        #endregion

        #region Private Fields

        private IQuality _source;
        private IQuality _target;

        #endregion
    }
}
