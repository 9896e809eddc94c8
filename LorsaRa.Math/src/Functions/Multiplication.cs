using LorsaRa.Common.Containments;

namespace LorsaRa.Math.Functions
{
    /// <summary>
    /// Multiplication of type T.
    /// </summary>
    public abstract class Multiplication<T> : Function<T, T>
    {
        #region Static
        /// <summary>
        /// Resolved by name, e.g. MultiplicationDouble for double.
        /// </summary>
        private static Multiplication<T> _instance = FunctionInstanceFactory<Multiplication<T>>.Create();
        /// <summary>
        /// Two or more factors, no upper bound.
        /// </summary>
        private static IInterval<int> _interval = new Interval<int>(2, true, int.MaxValue, true, false);

        /// <summary>
        /// Gets or protected sets Multiplication instance.
        /// </summary>
        public static Multiplication<T> Instance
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
        /// Returns multiplication of parameters.
        /// </summary>
        /// <param name="parameters">List of parameters.</param>
        /// <returns>Multiplication.</returns>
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
    }
}
