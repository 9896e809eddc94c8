/*
 * Ventilation outcomes, ranging from not needed to enclosure too thin.
 */
namespace CalreLor.Core.TemperatureCalculations
{
    public enum VentilationState
    {
        NoVentilationNecessary,
        VentilationInUse,
        CoolingNecessary,
        EnclosureTooThin
    }

}
