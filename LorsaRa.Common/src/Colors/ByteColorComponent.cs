/*
 * Describes one byte-valued color channel with a hard range and a recommended range, and rescales
 * its values onto double, float or other byte channels. Each Convert checks the value against this
 * channel's bounds, then maps its position within [MinValue, MaxValue] to the same relative
 * position in the target's range.
 */
namespace LorsaRa.Common.Colors
{
	public class ByteColorComponent : ColorComponent<byte>
	{
		/// <summary>
		/// Rejects a range whose minValue exceeds maxValue, and a recommended range that reaches
		/// outside the hard range; the base gets 0 recommended decimals because bytes hold whole
		/// numbers.
		/// </summary>
		public ByteColorComponent(string name, string description, byte minValue, byte maxValue, byte recommendedMinValue, byte recommendedMaxValue)
			: base(name, description, minValue, maxValue, recommendedMinValue, recommendedMaxValue, 0)
		{
			ValidationHelper.ValidateArgument(minValue, maxValue, ComparisonOperators.LessThanOrEqualTo, "minValue");
			ValidationHelper.ValidateArgument(recommendedMinValue, minValue, ComparisonOperators.GreaterThanOrEqualTo, "recommendedMinValue");
			ValidationHelper.ValidateArgument(recommendedMaxValue, maxValue, ComparisonOperators.LessThanOrEqualTo, "recommendedMaxValue");
		}

		public ByteColorComponent(string name, string description, byte minValue, byte maxValue)
			: this(name, description, minValue, maxValue, minValue, maxValue)
		{ }

		public ByteColorComponent(string name, string description)
			: this(name, description, byte.MinValue, byte.MaxValue)
		{ }

		public double Convert(byte value, DoubleColorComponent colorComponent)
		{
			ValidateValue(value);

			ValidationHelper.ValidateNonNullArgument(colorComponent, "colorComponent");

			// The double cast makes the division floating-point rather than integer division.
			// Example: this range 0..255 and a target of 0..1 turn 51 into 51 / 255 = 0.2.
			return ((value - MinValue) / ((double)MaxValue - MinValue)) * (colorComponent.MaxValue - colorComponent.MinValue) + colorComponent.MinValue;
		}

		public float Convert(byte value, FloatColorComponent colorComponent)
		{
			ValidateValue(value);

			ValidationHelper.ValidateNonNullArgument(colorComponent, "colorComponent");

			return ((value - MinValue) / ((float)MaxValue - MinValue)) * (colorComponent.MaxValue - colorComponent.MinValue) + colorComponent.MinValue;
		}

		public byte Convert(byte value, ByteColorComponent colorComponent)
		{
			ValidateValue(value);

			ValidationHelper.ValidateNonNullArgument(colorComponent, "colorComponent");

			// The inner byte cast truncates before the target minimum is added. Example: 0..255
			// onto 0..100 turns 128 into 128 / 255 * 100 = 50.2, truncated to 50.
			return (byte)((byte)(((value - MinValue) / ((double)MaxValue - MinValue)) * (colorComponent.MaxValue - colorComponent.MinValue)) + colorComponent.MinValue);
		}

		public override void ValidateValue(byte value)
		{
			ValidationHelper.ValidateArgument(value, MinValue, ComparisonOperators.GreaterThanOrEqualTo, Name);
			ValidationHelper.ValidateArgument(value, MaxValue, ComparisonOperators.LessThanOrEqualTo, Name);
		}

		/// <summary>
		/// Clamps only the sides whose flag is set, so a value beyond a bound whose flag is off
		/// passes through unchanged.
		/// </summary>
		protected override void FixValue(ref byte value, bool fixUnderflow, bool fixOverflow)
		{
			if (fixUnderflow && (value < MinValue))
			{
				value = MinValue;
			}

			if (fixOverflow && (value > MaxValue))
			{
				value = MaxValue;
			}
		}
	}
}
