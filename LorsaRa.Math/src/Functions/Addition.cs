using LorsaRa.Common.Containments;
using LorsaRa.Math;

namespace LorsaRa.Math.Functions
{
    /// <summary>
    /// Abstract addition function.
    /// </summary>
    public abstract class Addition<T> : Function<T, T>
    {
        #region Static
        /// <summary>
        /// Selects AdditionDouble for double; types with no matching class fail on first use of
        /// Addition&lt;T&gt;.
        /// </summary>
        private static Addition<T> _instance = FunctionInstanceFactory<Addition<T>>.Create();
        /// <summary>
        /// Two or more operands; one operand is rejected.
        /// </summary>
        private static Interval<int> _interval = new Interval<int>(2, true, int.MaxValue, true, false);

        /// <summary>
        /// Gets or protected sets Addition instance.
        /// </summary>
        public static Addition<T> Instance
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
        /// Returns sum computed by <see cref="LorsaRa.Math.Functions.Addition{T}.Evaluate"/> method.
        /// </summary>
        /// <param name="parameters">List of parameters.</param>
        /// <returns>Sum.</returns>
        public static T Get(params T[] parameters)
        {
            // Evaluate goes through the base Function, which presumably checks the count against
            // ValidParameterCount before DoEvaluate.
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
