/*
 * Integer up/down view model: the generic base does stepping and formatting, while this type
 * supplies int addition, subtraction and parsing; the parameterless form starts with the text "0".
 */
namespace LorsaRa.UI.WPF
{
    public class UpDownIntViewModel : UpDownViewModel<int>
    {
        public UpDownIntViewModel()
            : base("0")
        {
        }

        public UpDownIntViewModel(int model)
            : base(model, model.ToString())
        {
        }

        protected override int AddValues(int first, int second)
        {
            return first + second;
        }

        protected override int SubtractValues(int first, int second)
        {
            return first - second;
        }

        protected override bool TryParse(string textValue, out int value)
        {
            // Fractional or out-of-range text fails, so the base leaves the model unchanged.
            return int.TryParse(textValue, out value);
        }
    }
}
