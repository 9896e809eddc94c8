/*
 * Wraps a double weight as a condition answer. The implicit conversions map true and false to the
 * shared One and Zero instances, and a double of exactly 0 or 1 reuses them too. ToString shows
 * whether the weight is positive, followed by the weight.
 */
using System;

namespace LorsaRa.Common.Conditions
{
    /// <summary>
    /// Класс для возвращения ответа от условия.
    /// </summary>
    /// <remarks>Содержит 2 неявных конвертора: из Boolean - 0/1 и из Double - вес ответа.</remarks>
    public class Answer : IAnswer
    {
        public static readonly Answer Zero = new Answer(0);
        public static readonly Answer One = new Answer(1);

        private double _weight;

        public Answer(double weight)
        {
            _weight = weight;
        }

        public double Weight { get { return _weight; } }

        public static implicit operator Answer(double weight)
        {
            // The comparison is exact: 0.5 creates a new instance, while -0.0 equals 0 and returns
            // Zero.
            if (weight == 0)
                return Zero;
            else if (weight == 1)
                return One;
            else
                return new Answer(weight);
        }
        public static implicit operator Answer(Boolean isSatisfied)
        {
            return isSatisfied ? One : Zero;
        }

        #region Object Members

        public override string ToString()
        {
            // A weight of 0.5 prints "True: 0.5", and -1 prints "False: -1".
            return string.Format("{0}: {1}", Weight > 0, Weight);
        }

        #endregion
    }
}
