/*
 * Describes a double-valued color component with a hard range and a recommended range. It checks
 * values against the hard range, clamps them on request, and maps a value linearly onto the range
 * of another component. The shorter constructors chain down to the full one, defaulting to a 0 to
 * 1 range with three recommended decimals.
 */
namespace LorsaRa.Common.Colors
{
  public class DoubleColorComponent
    : ColorComponent<double>
  {
    public DoubleColorComponent(string name, string description, double minValue, double maxValue,
      double recommendedMinValue, double recommendedMaxValue, byte recommendedDecimals)
      : base(name, description, minValue, maxValue, recommendedMinValue, recommendedMaxValue, recommendedDecimals)
    {
      // Runs after the base constructor and requires minValue <= maxValue, with the recommended
      // bounds inside the hard range.
      ValidationHelper.ValidateArgument(minValue, maxValue, ComparisonOperators.LessEqual, "minValue");
      ValidationHelper.ValidateArgument(recommendedMinValue, minValue, ComparisonOperators.GreaterEqual, "recommendedMinValue");
      ValidationHelper.ValidateArgument(recommendedMaxValue, maxValue, ComparisonOperators.LessEqual, "recommendedMaxValue");
    }

    public DoubleColorComponent(string name, string description, double minValue, double maxValue, byte recommendedDecimals)
      : this(name, description, minValue, maxValue, minValue, maxValue, recommendedDecimals)
    {
    }

    public DoubleColorComponent(string name, string description, byte recommendedDecimals)
      : this(name, description, 0.0, 1.0, recommendedDecimals)
    {
    }

    public DoubleColorComponent(string name, string description)
      : this(name, description, 0.0, 1.0, 3)
    {
    }

    public byte Convert(double value, ByteColorComponent colorComponent)
    {
      this.ValidateValue(value);
      ValidationHelper.ValidateNonNullArgument(colorComponent, "colorComponent");

      // Maps by relative position in the range: 0.5 in 0 to 1 onto a 0 to 255 byte component gives
      // 127.5, which the inner cast truncates to 127 before the target MinValue is added.
      return (byte)((byte)(((value - this.MinValue) / (this.MaxValue - this.MinValue)) * (colorComponent.MaxValue - colorComponent.MinValue)) + colorComponent.MinValue);
    }

    public double Convert(double value, DoubleColorComponent colorComponent)
    {
      this.ValidateValue(value);
      ValidationHelper.ValidateNonNullArgument(colorComponent, "colorComponent");

      // Same mapping without truncation; for example 0.25 in 0 to 1 onto 0 to 100 gives 25.
      return ((value - this.MinValue) / (this.MaxValue - this.MinValue)) * (colorComponent.MaxValue - colorComponent.MinValue) + colorComponent.MinValue;
    }

    public override void ValidateValue(double value)
    {
      // Both bounds are inclusive, and the component's Name labels the failing argument.
      ValidationHelper.ValidateArgument(value, this.MinValue, ComparisonOperators.GreaterEqual, this.Name);
      ValidationHelper.ValidateArgument(value, this.MaxValue, ComparisonOperators.LessEqual, this.Name);
    }

    protected override void FixValue(ref double value, bool fixUnderflow, bool fixOverflow)
    {
      // Each side is clamped only when its flag is set, so a value past an unflagged bound is left
      // as is.
      if (fixUnderflow && value < this.MinValue) value = this.MinValue;
      if (fixOverflow && value > this.MaxValue) value = this.MaxValue;
    }
  }
}
