/*
 * Float counterpart of the double component: it carries a hard range and a recommended range,
 * validates values against the hard bounds, clamps them when asked, and rescales a value onto
 * another component's range. Constructors without explicit bounds default to 0 to 1, and those
 * without a decimal count default to three.
 */
namespace LorsaRa.Common.Colors
{
  public class FloatColorComponent
    : ColorComponent<float>
  {
    public FloatColorComponent(string name, string description, float minValue, float maxValue,
      float recommendedMinValue, float recommendedMaxValue, byte recommendedDecimals)
      : base(name, description, minValue, maxValue, recommendedMinValue, recommendedMaxValue, recommendedDecimals)
    {
      // The base constructor has already run; these checks require minValue <= maxValue and a
      // recommended range that lies within it.
      ValidationHelper.ValidateArgument(minValue, maxValue, ComparisonOperators.LessEqual, "minValue");
      ValidationHelper.ValidateArgument(recommendedMinValue, minValue, ComparisonOperators.GreaterEqual, "recommendedMinValue");
      ValidationHelper.ValidateArgument(recommendedMaxValue, maxValue, ComparisonOperators.LessEqual, "recommendedMaxValue");
    }

    public FloatColorComponent(string name, string description, float minValue, float maxValue, byte recommendedDecimals)
      : this(name, description, minValue, maxValue, minValue, maxValue, recommendedDecimals)
    {

    }

    public FloatColorComponent(string name, string description, byte recommendedDecimals)
      : this(name, description, 0, 1, recommendedDecimals)
    {

    }

    public FloatColorComponent(string name, string description)
      : this(name, description, 0, 1, 3)
    {

    }

    public byte Convert(float value, ByteColorComponent colorComponent)
    {
      this.ValidateValue(value);
      ValidationHelper.ValidateNonNullArgument(colorComponent, "colorComponent");

      // The value's relative position in this range is multiplied by the target span: 0.75 in 0 to
      // 1 onto 0 to 255 gives 191.25, which is truncated to 191 before the target MinValue is
      // added.
      return (byte)((byte)(((value - this.MinValue) / (this.MaxValue - this.MinValue)) * (colorComponent.MaxValue - colorComponent.MinValue)) + colorComponent.MinValue);
    }

    public float Convert(float value, FloatColorComponent colorComponent)
    {
      this.ValidateValue(value);
      ValidationHelper.ValidateNonNullArgument(colorComponent, "colorComponent");

      // Computed in float, so the mapped value has float precision.
      return ((value - this.MinValue) / (this.MaxValue - this.MinValue)) * (colorComponent.MaxValue - colorComponent.MinValue) + colorComponent.MinValue;
    }

    #region IColorComponent<float> Members

    public override void ValidateValue(float value)
    {
      // Both bounds are inclusive, and the component's Name labels the failing argument.
      ValidationHelper.ValidateArgument(value, this.MinValue, ComparisonOperators.GreaterEqual, this.Name);
      ValidationHelper.ValidateArgument(value, this.MaxValue, ComparisonOperators.LessEqual, this.Name);
    }

    protected override void FixValue(ref float value, bool fixUnderflow, bool fixOverflow)
    {
      // Only the flagged sides are clamped.
      if (fixUnderflow && value < this.MinValue) value = this.MinValue;
      if (fixOverflow && value > this.MaxValue) value = this.MaxValue;
    }

    #endregion
  }
}
