using LorsaRa.Common.Containments;

namespace LorsaRa.Math.Functions
{
    /// <summary>
    /// Counts combinations of integer parameters; the concrete type for T is resolved by name at
    /// type initialization.
    /// </summary>
    public abstract class Combination<T> : Function<int, T>
    {
        #region Static
        /// <summary>
        /// Resolved once per T when the type is first used; a missing concrete class makes the type
        /// initializer fail.
        /// </summary>
        private static Combination<T> _instance = FunctionInstanceFactory<Combination<T>>.Create();
        /// <summary>
        /// At least two parameters, no upper bound.
        /// </summary>
        private static Interval<int> _interval = new Interval<int>(2, true, int.MaxValue, true, false);

        /// <summary>
        /// Gets or protected sets Combination instance.
        /// </summary>
        public static Combination<T> Instance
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
        /// Returns number of combinations computed by <see cref="LorsaRa.Math.Functions.Combination{T}.Evaluate"/> method.
        /// </summary>
        /// <param name="parameters">List of parameters.</param>
        /// <returns>Number of combinations.</returns>
        public static T Get(params int[] parameters)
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
