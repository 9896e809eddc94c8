namespace LorsaRa.Common.Conditions
{
    /// <summary>
    /// Answer that uses an answer.
    /// </summary>
    public class AnswerWithAnswer
      : Answer
    {
        /// <summary>
        /// The wrapped answer is required and kept as given, alongside this answer's own weight.
        /// </summary>
        private IAnswer _answer;

        /// <summary>
        /// Constructs an instance of <see cref="AnswerWithAnswer"/>.
        /// </summary>
        /// <param name="weight">Weight.</param>
        /// <param name="answer">Answer to use.</param>
        public AnswerWithAnswer(double weight,
                                IAnswer answer)
          : base(weight)
        {
            // Rejects null before storing, so Answer never returns null.
            ValidationHelper.ValidateNonNullArgument(answer,
                                                     "answer");
            _answer = answer;
        }

        /// <summary>
        /// Answer to use.
        /// </summary>
        public IAnswer Answer
        {
            get { return _answer; }
        }
    }
}
