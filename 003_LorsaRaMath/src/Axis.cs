using LorsaRa.Common.Containments;
using LorsaRa.Math.Functions;

namespace LorsaRa.Math
{
    /// <summary>
    /// A graph axis: the <see cref="Range"/> of axis values and the function that maps an axis value to
    /// its plotted value. A null function plots values as they are.
    /// </summary>
    public class Axis
    {
        public Axis(IFunction1<double, double> axisFunction, IInterval<double> range)
        {
            Function = axisFunction;
            Range = range;
        }

        public IFunction1<double, double> Function { get; }

        public IInterval<double> Range { get; set; }

        public bool FunctionIsInvertible { get { return Function == null || Function is IInvertibleFunction1<double, double>; } }

        /// <summary>
        /// <see cref="Range"/> mapped through the function.
        /// </summary>
        public IInterval<double> InverseRange
        {
            get { return new DoubleInterval(GetValue(Range.FromValue), Range.IncludingFrom, GetValue(Range.ToValue), Range.IncludingTo); }
        }

        public double GetValue(double value)
        {
            return Function == null ? value : Function.Evaluate(value);
        }

        public double GetInverseValue(double value)
        {
            return Function == null ? value : ((IInvertibleFunction1<double, double>)Function).Invert().Evaluate(value);
        }
    }
}
