/*
 * A quaternion stored as a scalar part and a 3D bivector part, used to represent and compose
 * rotations. Like Pseudoscalar3, it is a mutable struct whose operators work on by-value copies
 * through the in-place methods. A rotation is built from an axis and an angle in radians using
 * half-angle encoding. The Vector3 operator applies it to a vector, and it can be converted to and
 * from three Euler angles. Angle and Axis recover the rotation from the stored parts.
 */
using LorsaRa.Math.LinearAlgebra;
using System;

namespace LorsaRa.Math.GeometricAlgebra
{
    public struct Quaternion : IEquatable<Quaternion>, IFormattable
    {
        public static readonly Quaternion Identity = new Quaternion(1, Bivector3.Zero);
        public static readonly Quaternion I1 = new Quaternion(0, Bivector3.I1);
        public static readonly Quaternion I2 = new Quaternion(0, Bivector3.I2);
        public static readonly Quaternion I3 = new Quaternion(0, Bivector3.I3);
        public static readonly Quaternion One = new Quaternion(1, Bivector3.One);
        public static readonly Quaternion Zero = new Quaternion(0, Bivector3.Zero);
        private double _s;
        private Bivector3 _b;

        public Quaternion(double s, Bivector3 b)
        {
            _s = s;
            _b = b;
        }

        public Quaternion(Vector3 axisOfRotation, double angle)
        {
            // The half angle is needed because a rotation applies the quaternion on both sides of
            // the vector, which doubles the angle. For example, axis E3 and angle π give s =
            // cos(π/2) = 0 and an axis scaled by sin(π/2) = 1.
            angle = angle * 0.5; // we use half angle
            _s = System.Math.Cos(angle);
            axisOfRotation.Normalize();
            axisOfRotation.Product(System.Math.Sin(angle));
            _b = new Bivector3(axisOfRotation);
        }

        #region Properties

        public double S
        {
            get { return _s; }
            set { _s = value; }
        }

        public double B1
        {
            get { return _b.X1; }
            set { _b.X1 = value; }
        }

        public double B2
        {
            get { return _b.X2; }
            set { _b.X2 = value; }
        }

        public double B3
        {
            get { return _b.X3; }
            set { _b.X3 = value; }
        }

        public Bivector3 B
        {
            get { return _b; }
            set { _b = value; }
        }

        public bool IsZero => _s == 0 && _b.IsZero;
        public double NormSquared => _s * _s + _b.NormSquared;
        public double Norm => System.Math.Sqrt(NormSquared);
        public Vector3 Axis
        {
            get
            {
                // Normalizing removes the sin(angle/2) factor that the constructor applied to the
                // axis.
                Vector3 result = _b.V;
                result.Normalize();
                return result;
            }
        }

        public double Angle
        {
            get
            {
                double imagReal = _b.Norm;
                double real = _s;
                // atan2(|b|, s) gives half the rotation angle in [0, π], so the result lies in [0,
                // 2π]. For the rotation by π about E3 above, atan2(1, 0) · 2 = π.
                return (System.Math.Atan2(imagReal, real) * 2);
            }
        }

        /// <summary>
        /// Equality is exact, so a quaternion that is only numerically close to (1, 0) is not
        /// reported as the identity.
        /// </summary>
        public bool IsIdentity => Equals(Identity);

        #endregion

        #region Operators

        public static Quaternion operator +(Quaternion q1, Quaternion q2)
        {
            q1.Plus(q2);
            return q1;
        }

        public static Quaternion operator -(Quaternion q1, Quaternion q2)
        {
            q1.Minus(q2);
            return q1;
        }

        public static Quaternion operator *(Quaternion q1, Quaternion q2)
        {
            q1.Product(q2);
            return q1;
        }

        public static Quaternion operator *(Quaternion q, double value)
        {
            q.Product(value);
            return q;
        }

        public static Quaternion operator *(double value, Quaternion q)
        {
            q.Product(value);
            return q;
        }

        public static Quaternion operator /(Quaternion q, double value)
        {
            q.DivideBy(value);
            return q;
        }

        public static Quaternion operator /(double value, Quaternion q)
        {
            q.Invert();
            // Skipping the scaling when value is 1 makes 1 / q exactly the result of Invert.
            if (value != 1)
                q.Product(value);
            return q;
        }

        public static Quaternion operator /(Quaternion q1, Quaternion q2)
        {
            // This is right division, q1 · q2⁻¹. It differs from q2⁻¹ · q1 because quaternion
            // products do not commute.
            q1.DivideBy(q2);
            return q1;
        }

        public static Quaternion operator -(Quaternion q)
        {
            q.Negate();
            return q;
        }

        public static Quaternion operator ~(Quaternion q)
        {
            q.Reverse();
            return q;
        }

        public static bool operator ==(Quaternion q1, Quaternion q2)
        {
            return q1.Equals(q2);
        }

        public static bool operator !=(Quaternion q1, Quaternion q2)
        {
            return !q1.Equals(q2);
        }

        /// <summary>
        /// Uses v + 2s(u×v) + 2u×(u×v), where u is the vector form of the bivector part. This
        /// equals q v q⁻¹ only when q is a unit quaternion.
        /// </summary>
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 uv, uuv;
            Vector3 qvec = q.B.V;
            uv = qvec.CrossProduct(v);
            uuv = qvec.CrossProduct(uv);
            uv *= (2.0 * q._s);
            uuv *= 2.0;
            return v + uv + uuv;
        }

        #endregion

        public void Plus(Quaternion q)
        {
            _s += q._s;
            _b.Plus(q._b);
        }

        public void Minus(Quaternion q)
        {
            _s -= q._s;
            _b.Minus(q._b);
        }

        public void Product(Quaternion q)
        {
            // The copy keeps the original components, because _s and the bivector components are
            // overwritten one line at a time and later lines still need the old values. For
            // example, with zero scalars and bivector parts (1,0,0) and (0,1,0), the result has
            // bivector part (0,0,1), and swapping the factors gives (0,0,−1).
            Quaternion qref = this;
            _s = qref._s * q._s - (qref._b.X1 * q._b.X1 + qref._b.X2 * q._b.X2 + qref._b.X3 * q._b.X3);
            _b.X1 = qref._s * q._b.X1 + qref._b.X1 * q._s + qref._b.X2 * q._b.X3 - qref._b.X3 * q._b.X2;
            _b.X2 = qref._s * q._b.X2 + qref._b.X2 * q._s + qref._b.X3 * q._b.X1 - qref._b.X1 * q._b.X3;
            _b.X3 = qref._s * q._b.X3 + qref._b.X3 * q._s + qref._b.X1 * q._b.X2 - qref._b.X2 * q._b.X1;
        }

        public void Product(double value)
        {
            _s *= value;
            _b.Product(value);
        }

        public void DivideBy(double value)
        {
            Product(1 / value);
        }

        public void DivideBy(Quaternion q)
        {
            q.Invert();
            Product(q);
        }

        public void Negate()
        {
            Product(-1);
        }

        public void Reverse()
        {
            // Negating only the bivector part gives the conjugate, which for a unit quaternion is
            // already the inverse.
            _b.Negate();
        }

        public void Invert()
        {
            // Dividing the conjugate by the squared norm gives the inverse. For example, with s =
            // 2 and a zero bivector, NormSquared is 4 and the result is 0.5.
            double normSquared = NormSquared;
            this.Reverse();
            if (normSquared != 1)
                Product(1 / normSquared);
        }

        public void Normalize()
        {
            double norm = Norm;
            if (norm != 1)
                Product(1 / norm);
        }

        public bool Equals(Quaternion q)
        {
            // Both parts are compared exactly; the bivector part is compared with Bivector3's ==
            // operator.
            return _s == q._s && _b == q._b;
        }

        public override bool Equals(object o)
        {
            return o is Quaternion && Equals((Quaternion)o);
        }

        public override int GetHashCode()
        {
            return _s.GetHashCode() ^ _b.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} + {1}", _s, _b);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            return string.Format(formatProvider, "{0:" + format + "} + {1:" + format + "}", _s, _b);
        }

        public void ToEulerAngels(out double angleX1, out double angleX2, out double angleX3)
        {
            // 2·test is the value passed to Asin for the X3 angle, so the poles are where it
            // reaches ±1. All angles are in radians.
            double test = (B1 * B2) + (B3 * S);
            // Beyond ±0.4999, 2·test is within 0.0002 of ±1, and the X1 and X2 rotations can no
            // longer be told apart. X3 is then fixed at ±π/2, X1 at 0, and the remaining rotation
            // is carried entirely by X2.
            if (test > 0.4999)
            { // singularity at north pole
                angleX1 = 0;
                angleX2 = 2 * System.Math.Atan2(B1, S);
                angleX3 = System.Math.PI / 2;
                return;
            }
            if (test < -0.4999)
            { // singularity at south pole
                angleX1 = 0;
                angleX2 = -2 * System.Math.Atan2(B1, S);
                angleX3 = -System.Math.PI / 2;
                return;
            }

            double sqx = B1 * B1;
            double sqy = B2 * B2;
            double sqz = B3 * B3;
            angleX1 = System.Math.Atan2(2 * B1 * S - 2 * B2 * B3, 1 - 2 * sqx - 2 * sqz); // roll or x rotation
            angleX2 = System.Math.Atan2(2 * B2 * S - 2 * B1 * B3, 1 - 2 * sqy - 2 * sqz); // pitch or y rotation
            angleX3 = System.Math.Asin(2 * test); // yaw or z rotation
        }

        public static Quaternion FromEulers(double angleX1, double angleX2, double angleX3)
        {
            Quaternion qX1 = new Quaternion(Vector3.E1, angleX1);
            Quaternion qX2 = new Quaternion(Vector3.E2, angleX2);
            Quaternion qX3 = new Quaternion(Vector3.E3, angleX3);
            // Applied to a vector, the factors act from right to left, so X1 is applied first,
            // then X3, then X2.
            return qX2 * qX3 * qX1;
        }
    }
}
