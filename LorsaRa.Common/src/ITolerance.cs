/*
 * Read-only lower and upper tolerance values of generic type T.
 */
namespace LorsaRa.Common
{
    public interface ITolerance<T>
    {
        T LowerTolerance { get; }
        T UpperTolerance { get; }
    }
}
