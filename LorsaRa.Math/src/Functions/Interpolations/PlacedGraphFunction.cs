#region using

using LorsaRa.Common;

#endregion

namespace LorsaRa.Math.Functions.Interpolations
{
  /// <summary>
  /// Describes a function placed between two axes: the parameter is mapped by the
  /// x axis function, evaluated by <see cref="Function"/> and mapped back through the
  /// inverse of the y axis function.
  /// </summary>
  public class PlacedGraphFunction : Function1<double, double>
  {
    private Axis _xAxis;

    private Axis _yAxis;
    
    private IFunction1<double, double> _function;

    public PlacedGraphFunction(Axis xAxis, Axis yAxis, IFunction1<double, double> function)
    {
      ValidationHelper.ValidateNonNullArgument(xAxis, "xAxis");
      ValidationHelper.ValidateNonNullArgument(yAxis, "yAxis");
      ValidationHelper.ValidateNonNullArgument(function, "function");

      _xAxis = xAxis;
      _yAxis = yAxis;
      _function = function;
    }

    public Axis XAxis
    {
      get { return _xAxis; }
    }

    public Axis YAxis
    {
      get { return _yAxis; }
    }

    public IFunction1<double, double> Function
    {
      get { return _function; }
    }

    /// <inheritdoc />
    protected override double DoEvaluate(double parameter)
    {
      // Maps the parameter through the x axis, applies the function, then maps the result back
      // through the inverse of the y axis.
      double x = XAxis.Function.Evaluate(parameter);
      double y = Function.Evaluate(x);
      // YAxis.Function must be invertible, otherwise this cast throws InvalidCastException.
      return ((IInvertibleFunction1<double, double>)YAxis.Function).Invert().Evaluate(y);
    }
  }
}
