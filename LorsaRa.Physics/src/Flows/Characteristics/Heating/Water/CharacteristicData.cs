/*
 * Holds the results of one water heating evaluation: the air temperature change and the water-side
 * temperature gradient, volume flow, pressure gradient and immediate power.
 */
namespace LorsaRa.Physics.Flows.Characteristics.Heating.Water
{
    public struct CharacteristicData : ICharacteristicData
    {
        public double TemperatureGradient { get; set; }
        public double WaterTempeartureGradient { get ; set ; }
        public double WaterVolumeFlow { get ; set ; }
        public double ImmediatePower { get; set; }
        public double WaterPressureGradient { get; set; }
    }
}
