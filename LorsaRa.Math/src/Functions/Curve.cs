/*
 * Maps a real parameter to a 2D point by evaluating one real-valued function for x and another for
 * y. Each setter rejects a function that cannot take a single parameter, then calls the
 * overridable ValidateFunction hook, and only then stores it. A null component acts as the
 * identity, so a curve with both components null traces the line y = x. Serialization writes the
 * two functions under fixed names, and cloning reassigns both components through their setters.
 */
using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using System;

namespace LorsaRa.Math.Functions
{
    public class Curve : Function1<double, Vector2>, ISerializable
    {
        private IFunction1<double, double> _xFunction;
        private IFunction1<double, double> _yFunction;

        public Curve(
            IFunction1<double, double> xFunction,
            IFunction1<double, double> yFunction)
        {
            XFunction = xFunction;
            YFunction = yFunction;
        }

        public IFunction1<double, double> XFunction
        {
            get { return _xFunction; }
            set
            {
                // Null skips the parameter-count check but still reaches ValidateFunction.
                if (value != null)
                {
                    if (!value.ValidParameterCount.Contains(1))
                    {
                        throw new ArgumentException(
                            "Function must support one parameter.",
                            nameof(XFunction));
                    }
                }
                ValidateFunction(value, true);
                _xFunction = value;
            }
        }

        public IFunction1<double, double> YFunction
        {
            get { return _yFunction; }
            set
            {
                if (value != null)
                {
                    if (!value.ValidParameterCount.Contains(1))
                    {
                        throw new ArgumentException(
                            "Function must support one parameter.",
                            nameof(YFunction));
                    }
                }
                ValidateFunction(value, false);
                _yFunction = value;
            }
        }

        public void Serialize(ISerializationData data)
        {
            data.Add(_xFunction, "XFunction");
            data.Add(_yFunction, "YFunction");
        }

        /// <summary>
        /// Empty hook called by both setters, with xFunction telling which component is being set.
        /// It runs before the field is assigned, so an override that throws leaves the old function
        /// in place. The constructor also calls it, before a derived class's constructor body has
        /// run.
        /// </summary>
        protected virtual void ValidateFunction(
            IFunction1<double, double> function,
            bool xFunction)
        { }

        /// <summary>
        /// With XFunction null and YFunction squaring its input, parameter 0.5 gives the point
        /// (0.5, 0.25).
        /// </summary>
        protected override Vector2 DoEvaluate(double parameter)
        {
            return new Vector2(
                XFunction == null ? parameter : XFunction.Evaluate(parameter),
                YFunction == null ? parameter : YFunction.Evaluate(parameter));
        }

        /// <summary>
        /// Going through the setters rather than the fields makes the clone's components pass
        /// ValidateFunction again.
        /// </summary>
        protected override object DoClone(object context)
        {
            Curve result = base.DoClone(context) as Curve;
            result.XFunction = LorsaRa.Common.Helper.CloneOrDefault(XFunction, default(IFunction1<double, double>));
            result.YFunction = LorsaRa.Common.Helper.CloneOrDefault(YFunction, default(IFunction1<double, double>));
            return result;
        }
    }
}
