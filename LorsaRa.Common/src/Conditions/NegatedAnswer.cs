namespace LorsaRa.Common.Conditions
{
    /// <summary>
    /// Answer that is a negation of another one.
    /// </summary>
    public class NegatedAnswer
      : AnswerWithAnswer
    {
        /// <summary>
        /// Constructs an instance of <see cref="NegatedAnswer"/>.
        /// </summary>
        /// <param name="answer">Answer.</param>
        public NegatedAnswer(IAnswer answer)
          : base(1.0 - answer.Weight,
                 answer)
        { }
    }
}
