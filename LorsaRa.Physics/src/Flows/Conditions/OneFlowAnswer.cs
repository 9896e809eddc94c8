/*
 * Holds an answer that keeps the base weight plus a difference and an output value, all fixed when
 * it is built.
 */
namespace LorsaRa.Physics.Flows.Conditions
{
    using LorsaRa.Common.Conditions;

    public class OneFlowAnswer : Answer
    {
        private double _difference;
        private double _output;

        /// <summary>
        /// The weight goes to Answer; the two doubles are stored as given and exposed through
        /// getters only.
        /// </summary>
        public OneFlowAnswer(double weight, double difference, double output)
            : base(weight)
        {
            _difference = difference;
			_output = output;
        }

        public double Difference 
        {
            get
            {
                return _difference;
            }
        }

        public double Output
        {
            get
            {
                return _output;
            }
        }
    }
}
