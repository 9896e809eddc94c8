using LorsaRa.Common;

namespace LorsaRa.Math.LinearAlgebra
{
  /// <summary>
  /// Represents an identity metric.
  /// </summary>
  public class IdentityMetric<T> : IMetric<T>
  {
    /// <summary>
    /// True if the metric is an identity metric, false otherwise.
    /// </summary>
    public bool IsIdentity { get { return true; } }
    /// <summary>
    /// True if the metric is an orthogonal metric, false otherwise.
    /// Identity metric is always orthogonal.
    /// </summary>
    public bool IsOrthogonal { get { return true; } }

    /// <summary>
    /// Returns 1.
    /// </summary>
    public T this[int i] { get { return one; } }
    /// <summary>
    /// Returns 1 if the indices are the same and 0 otherwise.
    /// </summary>
    public T this[int i, int j] { get { return (i == j) ? one : default(T); } }
    /// <summary>
    /// 1 converted to T once per closed generic type. The off-diagonal entries use default(T).
    /// </summary>
    static T one = TypeHelper.ConvertTo<T>(1);
  }//IMetric

  /// <summary>
  /// Represents a double-valued identity metric.
  /// </summary>
  public sealed class IdentityMetric : IdentityMetric<double>
  {
    /// <summary>
    /// This instance. 
    /// </summary>
    public static readonly IdentityMetric Instance = new IdentityMetric();
  }//Metric
}//namespace
