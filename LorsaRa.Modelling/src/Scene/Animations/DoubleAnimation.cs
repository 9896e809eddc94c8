/*
 * Animates a double linearly over Duration milliseconds. Example: 10 to 30 over 200 ms gives a
 * step of 0.1 per ms, so after 50 ms CurrentValue is 15.
 */
namespace LorsaRa.Modelling.Scene.Animations
{
    public class DoubleAnimation : ValueAnimation<double>
    {
        public DoubleAnimation(double originalValue, double targetValue, double duration)
            : base(originalValue, targetValue, duration)
        { }

        protected override void ComputeCurrentValue()
        {
            CurrentValue = OriginalValue + (StepValue * EllapsedTime);
        }

        protected override double ComputeStep()
        {
            return (TargetValue - OriginalValue) / Duration;
        }
    }
}
