namespace LorsaRa.Common
{
    /// <summary>
    /// Represents the method that compares two values in the supplied System.Collections.Generic.IEqualityComparer<T/>.
    /// </summary>
    /// <param name="x">The x object to compare.</param>
    /// <param name="y">The y object to compare.</param>
    /// <returns>true if the specified objects are equal; otherwise, false.</returns>
    public delegate bool EqualityComparison<T>(T x, T y);
}
