using System;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;
using LorsaRa.Math.Functions;

namespace LorsaRa.Math
{
    /// <summary>
    /// A graph axis: the <see cref="Range"/> of axis values and the function that maps an axis value to
    /// its plotted value. A null function plots values as they are.
    /// </summary>
    public class Axis : NotifyPropertyChange, ISerializable
    {
        public Axis(IFunction1<double, double> axisFunction, IInterval<double> range)
        {
            _function = axisFunction;
            _range = range;
        }

        private IFunction1<double, double> _function;
        private IInterval<double> _range;

        /// <summary>
        /// Changes of the function or the range, and changes inside them, are raised as
        /// PropertyChanged.
        /// </summary>
        public IFunction1<double, double> Function
        {
            get { return _function; }
            set { SetValue(nameof(Function), value, ref _function); }
        }

        public IInterval<double> Range
        {
            get { return _range; }
            set { SetValue(nameof(Range), value, ref _range); }
        }

        public bool FunctionIsInvertible { get { return Function == null || Function is IInvertibleFunction1<double, double>; } }

        /// <summary>
        /// <see cref="Range"/> mapped through the function.
        /// </summary>
        public IInterval<double> InverseRange
        {
            get { return new DoubleInterval(GetValue(Range.FromValue), Range.IncludingFrom, GetValue(Range.ToValue), Range.IncludingTo); }
            set { Range = new DoubleInterval(GetInverseValue(value.FromValue), value.IncludingFrom, GetInverseValue(value.ToValue), value.IncludingTo); }
        }

        public double GetValue(double value)
        {
            return Function == null ? value : Function.Evaluate(value);
        }

        public double GetInverseValue(double value)
        {
            return Function == null ? value : ((IInvertibleFunction1<double, double>)Function).Invert().Evaluate(value);
        }

        public void Serialize(ISerializationData data)
        {
            data.Add(_function, nameof(Function));
            data.Add(_range, nameof(Range));
        }

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties
            {
                get { return false; }
            }

            public object CreateObject(IDeserializationData data)
            {
                // Both values come in through the constructor, so FillProperties is not supported.
                return new Axis((IFunction1<double, double>)data.GetPropertyValue(nameof(Function)), (IInterval<double>)data.GetPropertyValue(nameof(Range)));
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }
    }
}
