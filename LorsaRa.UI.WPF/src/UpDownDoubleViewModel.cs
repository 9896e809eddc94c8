/*
 * Double-valued up/down view model: hands double addition, subtraction and parsing to the generic
 * base, and looks up a step size per quality context in the base's shared map.
 */
using LorsaRa.Common;
using LorsaRa.Common.Qualities;

namespace LorsaRa.UI.WPF
{
    public class UpDownDoubleViewModel : UpDownViewModel<double>
    {
        public UpDownDoubleViewModel()
            : base("0")
        {
        }

        public UpDownDoubleViewModel(double model)
            : base(model, model.ToString())
        {
        }

        public static double GetStepChange(IQuality<double> quality)
        {
            double stepChange = 0;
            // Yields 0 when the quality is null or its context id has no entry, since TryGetValue
            // writes default on a miss.
            if (!TypeHelper.IsNull(quality))
                QualityContextIdToStep.TryGetValue(quality.Context.Id, out stepChange);

            return stepChange;
        }

        protected override double AddValues(double first, double second)
        {
            return first + second;
        }

        protected override double SubtractValues(double first, double second)
        {
            return first - second;
        }

        protected override bool TryParse(string textValue, out double value)
        {
            // Parses with the current culture, the same culture used when the base formats the
            // model.
            return double.TryParse(textValue, out value);
        }
    }
}
