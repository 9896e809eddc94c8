/*
 * Maps a value onto a point of a curve in two steps. The value function first turns the value into
 * a curve parameter, and the curve is then evaluated at that parameter. Both members are validated
 * in their setters, so the constructor rejects bad input in the same way.
 */
using LorsaRa.Common;
using LorsaRa.Common.Containments;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Math.Functions.Interpolations
{
    /// <summary>
    /// Represents a view of a part of a spline set from the start to the end of this part.
    /// </summary>
    public class SplineSetBlade : System.ICloneable, ISerializable
    {
        public SplineSetBlade(Curve intersplineCurve, IFunction1<double, double> valueFunction)
        {
            // Assigning through the properties, rather than the fields, makes the constructor
            // apply the same null and parameter-count checks.
            IntersplineCurve = intersplineCurve;
            ValueFunction = valueFunction;
        }

        #region IntersplineCurve

        public Curve IntersplineCurve
        {
            get { return _intersplineCurve; }
            set
            {
                if (value == null)
                    throw new System.ArgumentNullException("IntersplineCurve");
                _intersplineCurve = value;
            }
        }
        private Curve _intersplineCurve;

        #endregion

        #region ValueFunction

        public IFunction1<double, double> ValueFunction
        {
            get { return _valueFunction; }
            set
            {
                if (value == null)
                    throw new System.ArgumentNullException("ValueFunction");
                // The function is rejected unless its valid parameter count includes one, since
                // GetPoint evaluates it with a single value.
                if (!value.ValidParameterCount.Contains(1))
                    throw new System.ArgumentException("Function must support one parameter.", "ValueFunction");
                _valueFunction = value;
            }
        }
        private IFunction1<double, double> _valueFunction;

        #endregion

        public Vector2 GetPoint(double value)
        {
            double t = ValueFunction.Evaluate(value);

            // The result of ValueFunction is used directly as the curve parameter; no clamping to
            // a range is done here.
            return IntersplineCurve.Evaluate(t);
        }

        #region ICloneable

        public virtual object Clone()
        {
            SplineSetBlade result = MemberwiseClone() as SplineSetBlade;

            // The curve gets its own copy. For the function, CloneOrThis is used, which may give
            // back the same instance.
            result._intersplineCurve = _intersplineCurve.Clone() as Curve;
            result._valueFunction = _valueFunction.CloneOrThis();

            return result;
        }

        #endregion

        #region ISerializable

        public void Serialize(ISerializationData data)
        {
            data.AddReferenceType(_intersplineCurve, "IntersplineCurve");
            // The function is written with SerializationType.Unknown, while the curve is written
            // as a reference type.
            data.Add(_valueFunction, "ValueFunction", SerializationType.Unknown);
        }

        #endregion
    }
}
