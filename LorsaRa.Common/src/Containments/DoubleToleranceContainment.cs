/*
 * Checks a signed deviation against separate tolerances: positive values are accepted up to
 * UpperTolerance and negative ones down to minus LowerTolerance.
 */
namespace LorsaRa.Common.Containments
{
  public class DoubleToleranceContainment : ToleranceContainment<double>
  {
    public DoubleToleranceContainment(double lowerTolerance, double upperTolerance)
      : base(lowerTolerance, upperTolerance)
    {

    }
    public DoubleToleranceContainment(double tolerance)
      : base(tolerance)
    {

    }

    public override bool Contains(double item)
    {
      // With a lower tolerance of 0.5, -0.4 passes and -0.6 fails, while zero and NaN fall through
      // to true.
      if (item > 0) { return item <= this.UpperTolerance; }
      else if (item < 0) { return item >= -this.LowerTolerance; }
      return true;
    }
  }
}
