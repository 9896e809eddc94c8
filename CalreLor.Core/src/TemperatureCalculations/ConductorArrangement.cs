/*
 * Ways a conductor can be laid, from open air to a cable ladder.
 */
namespace CalreLor.Core.TemperatureCalculations
{
    public enum ConductorArrangement
    {
        InTheAir,
        OnTheWall,
        UnderTheWoodCeiling,
        OnPerforatedBridge,
        OnTheCableLadder,
    }
}
