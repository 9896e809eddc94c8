/*
 * Results of the water-cooling characteristic: air and water temperature gradients, water volume
 * flow, immediate power and water pressure gradient.
 */
namespace LorsaRa.Physics.Flows.Characteristics.Cooling.Water
{
	public struct CharacteristicData : ICharacteristicData
	{
		public double TemperatureGradient { get; set; }
		public double WaterTempeartureGradient { get; set; }
		public double WaterVolumeFlow { get; set; }
		public double ImmediatePower { get; set; }
		public double WaterPressureGradient { get; set; }
	}
}
