/*
 * Redeclares both tolerances with setters, hiding the read-only base properties.
 */
namespace LorsaRa.Common
{
    public interface IToleranceWritable<T> : ITolerance<T>
    {
        new T LowerTolerance { get; set; }
        new T UpperTolerance { get; set; }
    }
}
