/*
 * Conductor materials: copper, or aluminium.
 */
namespace CalreLor.Core.TemperatureCalculations
{
    public enum ConductorMaterial
    {
        Copper,
        Aluminium
    }

}
