using System;
using System.Collections.Generic;
using LorsaRa.Math.Functions.Interpolations;
using Vector2 = LorsaRa.Math.LinearAlgebra.Vector2;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Contexts;
using LorsaRa.Physics.Flows;
using LorsaRa.Physics.Noises;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using AirDensity = LorsaRa.Physics.Flows.Characteristics.AirDensity;
using ElectricHeating = LorsaRa.Physics.Flows.Characteristics.Heating.Electric;
using FlowConnections = LorsaRa.Physics.Flows.Connections;
using Helper = LorsaRa.Physics.Flows.Helper;

namespace CalreLor.Tests.Physics
{
    [TestClass]
    public class PhysicsTests
    {
        [TestMethod]
        public void AirDensityFromTable()
        {
            var characteristic = AirDensity.Provider.Instance.GetCharacteristic();
            // 10 °C lies halfway between 40 °C and -20 °C, so at 101400 Pa the density is the
            // middle of 1.128..1.395 kg/m³.
            Assert.AreEqual(1.2615, characteristic.AirDensity(283.15, 101400), 1e-9);
            // 101325 Pa is nearest the 101400 Pa row; at 40 °C and above it gives the row's low end.
            Assert.AreEqual(1.128, characteristic.AirDensity(323.15, 101325), 1e-9);
        }

        [TestMethod]
        public void DensityOfDryAir()
        {
            // 0.001316 / 293.15 K · 2.65 · 101325 Pa = 1.20539 kg/m³, within 0.2 % of p / (R·T)
            // with R = 287.05 J/(kg·K).
            double density = Helper.DensityOfMoistAir(293.15, 101325, 0);
            Assert.AreEqual(1.20539, density, 1e-5);
            Assert.AreEqual(101325 / (287.05 * 293.15), density, 0.0025);
        }

        [TestMethod]
        public void MoistAirIsLighterThanDryAir()
        {
            // At 20 °C the saturation pressure is about 2338 Pa, so 50 % humidity takes
            // 0.001316 / 293.15 K · 1169 Pa = 0.00525 kg/m³ off the dry density of 1.20539 kg/m³.
            double density = Helper.DensityOfMoistAir(293.15, 101325, 50);
            Assert.IsTrue(density < Helper.DensityOfMoistAir(293.15, 101325, 0));
            Assert.AreEqual(1.20014, density, 1e-5);
        }

        [TestMethod]
        public void SolveWithTheAirInletDependentOnTheLastOutletConnection()
        {
            // The outlet path's only (so last) connection has the air-inlet connection as a
            // dependent, so nothing follows it: the solve runs without a tail.
            var owner = new object();
            var outlet = new Connection(owner, null, new ConnectionPort(owner, Guid.NewGuid(), null), new ConnectionPort(owner, Guid.NewGuid(), null));
            var inlet = new Connection(owner, null, new ConnectionPort(owner, Guid.NewGuid(), null), new ConnectionPort(owner, Guid.NewGuid(), null));
            FlowConnections.Helper.SetFlowConnectionTagFast(outlet, Helper.AirOutletFlowConditionTag);
            FlowConnections.Helper.SetFlowConnectionTagFast(inlet, Helper.AirInletFlowConditionTag);
            outlet.AddDependent(inlet);
            var paths = new List<ConnectionPath> { new ConnectionPath(outlet.Input, outlet.Output, new IConnection[] { outlet }) };

            Assert.IsTrue(FlowConnections.FlowConnectionReactor.Solve(paths, null, string.Empty));
        }

        [TestMethod]
        public void OneFlowConnectionDataAnnouncesTheChangedSide()
        {
            var owner = new object();
            var data = new FlowConnections.OneFlowConnectionData(new ConnectionPort(owner, Guid.NewGuid(), null), new ConnectionPort(owner, Guid.NewGuid(), null), DefaultContext<string>.Instance);
            var names = new List<string>();
            data.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            // A new flow on the input port announces Input (and Difference), not Output; and the
            // other way round.
            data.Input = new Flow();
            CollectionAssert.Contains(names, "Input");
            CollectionAssert.DoesNotContain(names, "Output");
            names.Clear();
            data.Output = new Flow();
            CollectionAssert.Contains(names, "Output");
            CollectionAssert.DoesNotContain(names, "Input");
        }

        [TestMethod]
        public void DWeightedNoiseBackToUnweighted()
        {
            // D-weighting is -11 dB at 63 Hz and 0 dB at 1 kHz, so removing it adds 11 dB and 0 dB.
            var noise = new Noise(WeightFilter.D);
            noise.AcousticData[63] = 50;
            noise.AcousticData[1000] = 50;

            var unweighted = noise.NonFilteredAcousticData;
            Assert.AreEqual(61, unweighted[0].AcousticPower);
            Assert.AreEqual(50, unweighted[1].AcousticPower);
        }

        [TestMethod]
        public void TwoNoisesAddEnergetically()
        {
            // Two 50 dB sources give 50 + 10·log10(2) = 53.01 dB, not 100 dB; two silent bands stay 0.
            var noise = new Noise(WeightFilter.None);
            noise.AcousticData[63] = 0;
            noise.AcousticData[1000] = 50;
            var other = new Noise(WeightFilter.None);
            other.AcousticData[63] = 0;
            other.AcousticData[1000] = 50;

            noise.Append(other);
            Assert.AreEqual(53.0103, noise.AcousticData[1000], 1e-4);
            Assert.AreEqual(0, noise.AcousticData[63]);
        }

        [TestMethod]
        public void ElectricHeatingTemperatureRise()
        {
            var heater = new ElectricHeating.FormulaCharacteristic { Power = 2000 };
            var flow = new Flow();
            flow.SetVolumeFlow(0.5);
            flow.SetTemperature(293.15);
            flow.SetValue(Helper.AirDensityProperty, 1.2);
            flow.SetValue(Helper.ThermalCapacityProperty, 1000.0);

            // ΔT = state · P / (V̇ · ρ · c) = 2000 W / (0.5 m³/s · 1.2 kg/m³ · 1000 J/(kg·K)) = 3.333 K.
            Assert.AreEqual(10.0 / 3.0, heater.FlowToTemperatureGradient(1.0, flow), 1e-9);
            Assert.AreEqual(5.0 / 3.0, heater.FlowToTemperatureGradient(0.5, flow), 1e-9);

            // A cap of 22 °C leaves a rise of 2 K.
            heater.MaximalOutputTemperature = 295.15;
            Assert.AreEqual(2.0, heater.FlowToTemperatureGradient(1.0, flow), 1e-9);
        }

        [TestMethod]
        public void ElectricHeatingReadOffItsGraph()
        {
            // Axes 0..1000 m³/h and 0..20 K; the full-power curve falls linearly from 20 K at no
            // flow to 5 K at 1000 m³/h, so 500 m³/h gives 12.5 K.
            var heater = new ElectricHeating.GraphCharacteristic();
            heater.Page = heater.CreatePage(1000, 20);
            heater.VolumeFlowToTemperatureGradients.Items.Add(new SplineSetItem(new LinearSplineInterpolation(new Vector2(0, 1), new Vector2(1, 0.25)), 1.0));
            var flow = new Flow();
            flow.SetVolumeFlow(500 / 3600.0);

            Assert.AreEqual(12.5, heater.FlowToTemperatureGradient(1.0, flow), 1e-9);
            Assert.AreEqual(0.0, heater.FlowToTemperatureGradient(0.0, flow), 1e-9);
        }
    }
}
