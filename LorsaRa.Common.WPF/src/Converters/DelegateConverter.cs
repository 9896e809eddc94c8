using System;
using System.Windows.Data;

namespace LorsaRa.Common.WPF.Converters
{
    /// <summary>
    /// Implements <see cref="IValueConverter"/> by using a delegate calls.
    /// </summary>
    public class DelegateConverter : IValueConverter
    {
        #region Private

        /// <summary>
        /// <see cref="DelegateConverter.ConvertMethod"/>.
        /// </summary>
        private Func<object?, Type, object?, System.Globalization.CultureInfo, object?> _convertMethod;

        /// <summary>
        /// <see cref="DelegateConverter.ConvertBackMethod"/>.
        /// </summary>
        private Func<object?, Type, object?, System.Globalization.CultureInfo, object?>? _convertBackMethod;
        
        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="DelegateConverter"/>.
        /// </summary>
        /// <param name="convertMethod"><see cref="DelegateConverter.ConvertMethod"/>.</param>
        /// <param name="convertBackMethod"><see cref="DelegateConverter.ConvertBackMethod"/>.</param>
        public DelegateConverter(
            Func<object?, Type, object?, System.Globalization.CultureInfo, object?> convertMethod,
            Func<object?, Type, object?, System.Globalization.CultureInfo, object?>? convertBackMethod = null)
        {
            // Throws for null, including a null passed by the shorter overloads.
            ValidationHelper.ValidateNonNullArgument(convertMethod, nameof(convertMethod));

            _convertMethod = convertMethod;
            _convertBackMethod = convertBackMethod;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DelegateConverter"/>.
        /// </summary>
        /// <param name="convertMethod"><see cref="DelegateConverter.ConvertMethod"/>.</param>
        /// <param name="convertBackMethod"><see cref="DelegateConverter.ConvertBackMethod"/>.</param>
        public DelegateConverter(
            Func<object?, object?, object?>? convertMethod,
            Func<object?, object?, object?>? convertBackMethod = null):
            this(convertMethod.IsNull() ? null : (v, t, p, c) => convertMethod(v, p),
                convertBackMethod.IsNull() ? null : (v, t, p, c) => convertBackMethod(v, p))
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DelegateConverter"/>.
        /// </summary>
        /// <param name="convertMethod"><see cref="DelegateConverter.ConvertMethod"/>.</param>
        /// <param name="convertBackMethod"><see cref="DelegateConverter.ConvertBackMethod"/>.</param>
        public DelegateConverter(
            Func<object?, object?>? convertMethod,
            Func<object?, object?>? convertBackMethod = null) :
            this(convertMethod.IsNull() ? null : (v, t, p, c) => convertMethod(v),
                convertBackMethod.IsNull() ? null : (v, t, p, c) => convertBackMethod(v))
        {
        }

        #endregion
        #region Public

        /// <summary>
        /// The specified method will be called for each <see cref="IValueConverter.Convert"/> call.
        /// </summary>
        public Func<object?, Type, object?, System.Globalization.CultureInfo, object?> ConvertMethod
        {
            get
            {
                return _convertMethod;
            }
        }

        /// <summary>
        /// The specified method will be called for each <see cref="IValueConverter.ConvertBack"/> call.
        /// </summary>
        public Func<object?, Type, object?, System.Globalization.CultureInfo, object?>? ConvertBackMethod
        {
            get
            {
                return _convertBackMethod;
            }
        }

        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Delegate
            return this.ConvertMethod(value, targetType, parameter, culture);
        }

        /// <summary>
        /// With no back method the value passes back unchanged.
        /// </summary>
        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Delegate
            return (this.ConvertBackMethod == null) ?
                value :
                this.ConvertBackMethod(value, targetType, parameter, culture);
        }

        #endregion
    }
}
