using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Containments;

namespace LorsaRa.Math.Functions
{
    /// <summary>
    /// Average values - sum parameters divide by number of parameters.
    /// </summary>
    public class Average<T> : Function<T, T>
    {
        #region Static
        /// <summary>
        /// Created directly because Average is concrete; it builds on Addition and Division instead
        /// of a type-specific class.
        /// </summary>
        private static Average<T> _instance = new Average<T>();
        private static Interval<int> _interval = new Interval<int>(2, true, int.MaxValue, true, false);

        /// <summary>
        /// Gets or protected sets Average instance.
        /// </summary>
        public static Average<T> Instance
        {
            get
            {
                return _instance;
            }

            protected set
            {
                _instance = value;
            }
        }

        /// <summary>
        /// Returns average value of parameters.
        /// </summary>
        /// <param name="parameters">List of parameters.</param>
        /// <returns>Average.</returns>
        public static T Get(params T[] parameters)
        {
            return Instance.Evaluate(parameters);
        }
        #endregion

        #region Public properties
        public override IInterval<int> ValidParameterCount
        {
            get
            {
                return _interval;
            }
        }
        #endregion

        protected override T DoEvaluate(params T[] parameters)
        {
            // Sum divided by count converted to T; e.g. 2, 4, 9 gives 15 / 3 = 5.
            return Division<T>.Get(new[] { Addition<T>.Get(parameters), TypeHelper.ConvertTo<T>(parameters.Length) });
        }
    }
}
