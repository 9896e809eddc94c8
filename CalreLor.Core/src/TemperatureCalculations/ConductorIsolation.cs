/*
 * Conductor insulation types: PVC, or XLPE_EPR.
 */
namespace CalreLor.Core.TemperatureCalculations
{
    public enum ConductorIsolation
    {
        PVC,
        XLPE_EPR
    }

}
