using System;
using System.Globalization;
using System.Windows.Data;

namespace LorsaRa.Common.WPF.Converters
{
    /// <summary>
    /// Represents a convertor, that converts culture objects to text objects.
    /// </summary>
    public class CultureToNameConverter : IValueConverter
    {
        #region Static

        /// <summary>
        /// Instance that uses <see cref="CultureInfo.DisplayName"/>.
        /// </summary>
        public static readonly CultureToNameConverter DisplayNameInstance = new CultureToNameConverter(false);

        /// <summary>
        /// Instance that uses <see cref="CultureInfo.EnglishName"/> and <see cref="CultureInfo.NativeName"/>.
        /// </summary>
        public static readonly CultureToNameConverter EnglishAndNativeNameInstance = new CultureToNameConverter(true);

        #endregion
        #region Private

        /// <summary>
        /// Set only by the constructor, which is private, so only the two shared instances exist.
        /// </summary>
        private bool _includeEnglishName;

        #endregion
        #region Constructors

        /// <summary>
        /// Cannot instantiate, use <see cref="CultureToNameConverter.DisplayNameInstance"/> or
        /// <see cref="CultureToNameConverter.EnglishAndNativeNameInstance"/> instead.
        /// </summary>
        private CultureToNameConverter(bool includeEnglishName)
        {
            _includeEnglishName = includeEnglishName;
        }

        #endregion
        #region Public

        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Convert
            var c = value as CultureInfo;
            if (c == null)
            {
                // Non-culture values pass through unchanged.
                return value;
            }

            // Go up
            while (c.Parent != null && 
                (!c.IsNeutralCulture && c.LCID != CultureInfo.InvariantCulture.LCID))
            {
                // Walks up to the neutral culture, so "de-AT" is shown as German; the invariant
                // culture stops the walk.
                c = c.Parent;
            }

            // Process
            if (_includeEnglishName)
            {
                // English and native names together, e.g. "Deutsch (German)".
                return string.Format("{0} ({1})", c.NativeName, c.EnglishName);
            }
            else
            {
                return c.DisplayName;
            }
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
