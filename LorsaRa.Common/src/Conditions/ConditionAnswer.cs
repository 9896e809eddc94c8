using System;

namespace LorsaRa.Common.Conditions
{
    /// <summary>
    /// Simple container for a condition and its corresponding answer.
    /// </summary>
    /// <typeparam name="T">Type of data for which the condition can be checked.</typeparam>
    public class ConditionAnswer<T>
      : IConditionAnswer<T>
    {
        /// <summary>
        /// Both fields are set once in the constructor and never change.
        /// </summary>
        private ICondition<T> _condition;
        private IAnswer       _answer;

        /// <summary>
        /// Initializes an instance of <see cref="ConditionAnswer{T}"/>
        /// </summary>
        /// <param name="condition">Condition.</param>
        /// <param name="answer">Corresponding answer.</param>
        public ConditionAnswer(ICondition<T> condition,
                               IAnswer answer)
        {
            // Both arguments are checked before either is stored, so a failed construction leaves
            // no partly built pair.
            ValidationHelper.ValidateNonNullArgument(condition,
                                                     "condition");
            ValidationHelper.ValidateNonNullArgument(answer,
                                                     "answer");
            _condition = condition;
            _answer    = answer;
        }

        /// <summary>
        /// Condition.
        /// </summary>
        public ICondition<T> Condition
        {
            get { return _condition; }
        }

        /// <summary>
        /// Corresponding answer.
        /// </summary>
        public IAnswer Answer
        {
            get { return _answer; }
        }
    }
}
