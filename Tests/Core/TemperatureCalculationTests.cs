using CalreLor.Core.TemperatureCalculations;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Core
{
    [TestClass]
    public class TemperatureCalculationTests
    {
        /// <summary>
        /// A 16 mm² aluminium PVC cable, A1, 2 conductors, one circuit in the air at 30 °C carries i30 = 48 A; at 70 °C
        /// its loss is 48² × R20 × 1.2 with aluminium's R20 of IEC 60228, 1.91 Ω/km (copper's is 1.15 Ω/km).
        /// </summary>
        [TestMethod]
        public void AluminiumPowerLossTakesAluminiumsResistance()
        {
            var loss = ConductorCalculation.PowerLossAtIMax(ConductorIsolation.PVC, ConductorPlacement.A1, ConductorMaterial.Aluminium,
                ConductorArrangement.InTheAir, 2, 16E-06, 303.15, 1);

            Assert.AreEqual(48 * 48 * 0.00191 * 1.2, loss, 0.11);
        }
    }
}
