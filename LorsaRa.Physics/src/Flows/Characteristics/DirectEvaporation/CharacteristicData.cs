/*
 * Direct evaporation results: air temperature gradient and immediate power.
 */
namespace LorsaRa.Physics.Flows.Characteristics.DirectEvaporation
{
	public struct CharacteristicData : ICharacteristicData
    {
		public double TemperatureGradient { get; set; }
		public double ImmediatePower { get; set; }
	}
}
