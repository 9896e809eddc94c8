namespace LorsaRa.Math
{
    using System;

    /// <summary>
    /// Defines the angle helper values.
    /// </summary>
    public static class AngleHelper
    {
        /// <summary>
        /// Pi
        /// </summary>
        public const double PI = Math.PI;

        /// <summary>
        /// Pi of two
        /// </summary>
        public const double PITwo = Math.PI * 2;

        /// <summary>
        /// Pi of half
        /// </summary>
        public const double PIHalf = Math.PI * 0.5;

        /// <summary>
        /// Pi of three halves
        /// </summary>
        public const double PIThreeHalves = (3 * Math.PI) / 2;

        /// <summary>
        /// pi of one third
        /// </summary>
        public const double PIThird = Math.PI / 3;

        /// <summary>
        /// Pi of two thirds
        /// </summary>
        public const double PIThwoThirds = 2 * Math.PI / 3;

        /// <summary>
        /// Pi of on quarter
        /// </summary>
        public const double PIQuarter = Math.PI / 4;

        /// <summary>
        /// Pi of three quarters
        /// </summary>
        public const double PIThreeQuarters = (3 * Math.PI) / 4;

        /// <summary>
        /// Pi squared
        /// </summary>
        public const double PISquared = Math.PI * Math.PI;

        /// <summary>
        /// Pi divided by 180
        /// </summary>
        public const double PI180th = Math.PI / 180;

        /// <summary>
        /// Pi
        /// </summary>
		public const float PI_F = (float)Math.PI;

        /// <summary>
        /// Pi of two
        /// </summary>
		public const float PITwo_F = (float)Math.PI * 2;

        /// <summary>
        /// Pi of half
        /// </summary>
		public const float PIHalf_F = (float)Math.PI * 0.5f;

        /// <summary>
        /// Pi of three halves
        /// </summary>
		public const float PIThreeHalves_F = (float)(3f * Math.PI) / 2;

        /// <summary>
        /// pi of one third
        /// </summary>
		public const float PIThird_F = (float)Math.PI / 3;

        /// <summary>
        /// Pi of two thirds
        /// </summary>
		public const float PIThwoThirds_F = 2 * (float)Math.PI / 3;

        /// <summary>
        /// Pi of on quarter
        /// </summary>
		public const float PIQuarter_F = (float)Math.PI / 4;

        /// <summary>
        /// Pi of three quarters
        /// </summary>
		public const float PIThreeQuarters_F = (float)(3f * Math.PI) / 4;

        /// <summary>
        /// Pi squared
        /// </summary>
		public const float PISquared_F = (float)Math.PI * (float)Math.PI;

        /// <summary>
        /// Pi divided by 180
        /// </summary>
		public const float PI180th_F = (float)Math.PI / 180f;

        /// <summary>
        /// Calculates the sinus by a previus calculated cos value.
        /// </summary>
        /// <param name="cos">The cos value.</param>
        /// <param name="positive">Indicates if the sin value is positive or negative.</param>
        /// <returns>The calculated sinus value.</returns>
        public static double SinFromCos(double cos, bool positive)
        {
            // If |cos| exceeds 1, even by rounding error such as 1.0000000000000002, the argument
            // is negative and Sqrt returns NaN; input is not clamped. For cos = 0.6 the magnitude
            // is 0.8.
            var sin = Math.Sqrt(1 - (cos * cos));
            // With cos = ±1 and positive false, this returns negative zero.
            return positive ? sin : -sin;
        }

        /// <summary>
        /// Calculates the sinus by a previus calculated cos value.
        /// </summary>
        /// <param name="cos">The cos value.</param>
        /// <returns>The calculated sinus value.</returns>
        public static double SinFromCos(double cos)
        {
            // The result is always the non-negative root, in [0, 1] for |cos| <= 1 and NaN
            // otherwise, so callers needing the sign for angles in (PI, 2PI) must use the other
            // overload.
            return Math.Sqrt(1 - (cos * cos));
        }

        /// <summary>
        /// Normalizes an angle as radians.
        /// </summary>
        /// <param name="angle">The angle to normalize as radians.</param>
        /// <returns>The normalized angle as radians.</returns>
        public static double Normalize(double angle)
        {
            // IEEERemainder rounds the quotient to the nearest integer, not toward zero, so its
            // result lies in [-PI, PI] rather than in (-2PI, 2PI). Adding PITwo to a negative
            // result therefore maps the whole input onto [0, 2PI). For example, -PIHalf stays
            // -PIHalf here and becomes 3PI/2 below. NaN and infinite input give NaN, which fails
            // the check below and is returned unchanged.
            angle = Math.IEEERemainder(angle, PITwo);
            if (angle < 0)
            {
                angle += PITwo;
            }

            return angle;
        }

        /// <summary>
        /// Normalizes an angle as radians with a max value of Pi.
        /// </summary>
        /// <param name="angle">The angle to normalize as radians.</param>
        /// <returns>The normalized angle as radians.</returns>
        public static double NormalizeToPi(double angle)
        {
            // The remainder lies in [-PI/2, PI/2], so the shift below yields [0, PI). Angles that
            // differ by PI map to the same value, e.g. 3PI/2 and PI/2 both return PI/2.
            angle = Math.IEEERemainder(angle, PI);
            if (angle < 0)
            {
                angle += PI;
            }

            return angle;
        }

        /// <summary>
        /// Normalizes an angle as radians with a max value of half Pi.
        /// </summary>
        /// <param name="angle">The angle to normalize as radians.</param>
        /// <returns>The normalized angle as radians.</returns>
        public static double NormalizeToPiHalf(double angle)
        {
            // The remainder lies in [-PI/4, PI/4], so the shift below yields [0, PI/2). For
            // example, -PIQuarter becomes PIQuarter.
            angle = Math.IEEERemainder(angle, PIHalf);
            if (angle < 0)
            {
                angle += PIHalf;
            }

            return angle;
        }

        /// <summary>
        /// Converts a angle from radians as degree.
        /// </summary>
        /// <param name="angle">The angle as radians to convert.</param>
        /// <returns>The angle as degree.</returns>
        public static double RadianToDegree(this double angle) => angle / PI180th;

        /// <summary>
        /// Converts a angle from degree as radians.
        /// </summary>
        /// <param name="angle">The angle as degree to convert.</param>
        /// <returns>The angle as radians.</returns>
        public static double DegreeToRadian(this double angle) => angle * PI180th;
    }
}
