/*
 * Declares two-way conversion between interval limit values and plain values, given which limit it
 * is, whether it is included and a culture.
 */
using System.Globalization;

namespace LorsaRa.Common.Containments
{
    public interface IIntervalValueConverter<TValue, TPlainValue>
    {
        bool AreEquals(TPlainValue x, TPlainValue y);

        TValue Convert(TPlainValue plainValue, bool isFromValue, bool including, CultureInfo culture);

        TPlainValue ConvertBack(TValue value, bool isFromValue, bool including, CultureInfo culture);
    }
}
