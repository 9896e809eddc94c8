using System;
using System.Diagnostics.Contracts;

namespace LorsaRa.Data.QueryBuilder
{
    /// <summary>
    /// Interface for SQL values formatter.
    /// </summary>
    public interface ISQLValueFormatter
    {
        /// <summary>
        /// Gets the format provider.
        /// </summary>
        IFormatProvider FormatProvider { get; }

        /// <summary>
        /// Function is used to format the value and convert to SQL string.
        /// </summary>
        /// <param name="value">The value to be formatted.</param>
        /// <param name="processTimePartOfDateTime">Indicate if time part of DateTime should be processed.(not recommended to change).</param>
        /// <returns>The value converted to string and formated according to the provider.</returns>
        string ToString(object value, bool processTimePartOfDateTime);
    }
}
