/*
 * Estimates the heat given off by a fully loaded conductor. A base current is looked up by
 * insulation, material, conductor count, placement and cross section. That current is scaled by an
 * ambient-temperature factor and a circuit-grouping factor to get the maximum current, and that
 * current squared times a temperature-corrected resistance gives the loss. All tables are built
 * once by the static constructor, which must assign the cross-section list before the current
 * tables because those tables are laid out against it. Cross sections are passed in square metres
 * and temperatures in Kelvin; lookups that miss throw, except the ambient factor, which
 * interpolates and clamps at both ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;

namespace CalreLor.Core.TemperatureCalculations
{
    /// <summary>
    /// Holds no per-call state: the methods shown only read the tables filled by the static
    /// constructor, so results depend only on the arguments.
    /// </summary>
    public static class ConductorCalculation
    {
        /// <summary>
        /// Every standard size in square metres, ascending from 0.5 mm² to 300 mm². The copper
        /// current tables start at its fourth entry and the aluminium tables at its fifth, so
        /// reordering or inserting sizes shifts every I30 mapping.
        /// </summary>
        public static double[] CableCrossSections;
        /// <summary>
        /// Nested by isolation, then material, then conductor count (only 2 or 3), then placement.
        /// Each leaf is an array of (cross section, current) pairs in ascending cross-section
        /// order, searched linearly by I30.
        /// </summary>
        private static Dictionary<ConductorIsolation, Dictionary<ConductorMaterial, Dictionary<int, Dictionary<ConductorPlacement, I30Value[]>>>> _i30;
        /// <summary>
        /// One table per isolation of (ambient temperature in K, factor) pairs. The entries must
        /// stay in ascending temperature order, because K1 interpolates between neighbours.
        /// </summary>
        private static Dictionary<ConductorIsolation, K1Value[]> _k1;
        /// <summary>
        /// Per arrangement, maps a number of circuits to a grouping factor. Only the counts 1–9,
        /// 12, 16 and 20 have entries, and K2 looks them up exactly.
        /// </summary>
        private static Dictionary<ConductorArrangement, Dictionary<int, double>> _k2;

        /// <summary>
        /// Runs once before the class is first used, so every public method sees filled tables. If
        /// any initialiser throws, the type becomes unusable and each later access rethrows a
        /// TypeInitializationException.
        /// </summary>
        static ConductorCalculation()
        {
            // Must be assigned before InitI30 runs, because CreateValuesCu and CreateValuesAl read
            // these entries to label each current value with its cross section.
            CableCrossSections = new[] { 0.5E-06, 0.75E-06, 1E-06, 1.5E-06, 2.5E-06, 4E-06, 6E-06, 10E-06, 16E-06, 25E-06, 35E-06, 50E-06, 70E-06, 95E-06, 120E-06, 150E-06, 185E-06, 240E-06, 300E-06 };
            InitI30();
            InitK1();
            InitK2();
        }

        /// <summary>
        /// Powerloss in W, conductorTemperature in Kelvin.
        /// </summary>
        public static double PowerLossAtIMax(ConductorIsolation isolation, ConductorPlacement placement, ConductorMaterial material, ConductorArrangement arrangement, int conductorCount, double conductorCrossSection, double ambientTemperature, int numberOfCircuits)
        {
            // The cross section must be one of the CableCrossSections values, because R20 and I30
            // both match it exactly. Any other value throws ArgumentException.
            // R20 holds copper's resistances; aluminium's are larger by the ratio of the resistivities
            // at 20 °C, 0.0282 to 0.017241 Ω·mm²/m.
            var r20 = R20(conductorCrossSection) * (material == ConductorMaterial.Aluminium ? 0.0282 / 0.017241 : 1.0);
            // Aluminium tables begin at 2.5 mm², so an aluminium cross section of 1.5 mm² or
            // smaller passes R20 but then throws ArgumentException here. A conductor count other
            // than 2 or 3 throws KeyNotFoundException from the dictionary.
            var i30 = I30(isolation, placement, material, conductorCount, conductorCrossSection);
            // Example: PVC at 300.65 K lies between the 298.15 K and 303.15 K entries, giving 1.06
            // + (1.00 − 1.06) × 0.5 = 1.03.
            var k1 = K1(isolation, ambientTemperature);
            // Needs an exact circuit count from the table; for example, 10 circuits throws
            // KeyNotFoundException rather than using the 9 or 12 value.
            var k2 = K2(arrangement, numberOfCircuits);
            var iMax = IMax(i30, k1, k2);
            //<- temperature coefficient of resistivity
            var alpha = 0.004;
            //<- maximum outside temperature interval of conductors
            var conductorTemperature = 343.15;
            // With 343.15 K the correction factor is 1 + 0.004 × (70 − 20) = 1.2. Example: copper,
            // PVC, A1, 2 conductors, 2.5 mm², 303.15 K, InTheAir with 1 circuit gives IMax = 19.5
            // × 1.00 × 1.00 = 19.5 A. The loss is then 19.5² × 0.00741 × 1.2 ≈ 3.38. Because R20
            // is per metre, the loss is per metre of conductor.
            return PowerLossAtIMax(iMax, r20, alpha, conductorTemperature);
        }

        /// <summary>
        /// Joule loss I²R, with R corrected linearly from its 20 °C value. Subtracting 273.15 turns
        /// the Kelvin temperature into Celsius, and subtracting 20 leaves the rise above the
        /// reference. A temperature below 293.15 K gives a factor under 1.
        /// </summary>
        public static double PowerLossAtIMax(double iMax, double r20, double alpha, double conductorTemperature)
        {
            return Math.Pow(iMax, 2) * r20 * (1 + alpha * (conductorTemperature - 273.15 - 20.0));
        }

        /// <summary>
        /// Derates the base current by multiplying in both factors. Example: 19.5 A × 1.03 × 0.80 =
        /// 16.068 A. No clamping is applied, so factors above 1 (cold ambient) raise the current.
        /// </summary>
        public static double IMax(double i30, double k1, double k2)
        {
            return (i30 * k1 * k2);
        }

        /// <summary>
        /// Ohm / m
        /// </summary>
        public static double R20(double conductorCrossSection)
        {
            //<- [m2] => [mm2]
            conductorCrossSection *= 1E+06;

            //<- conductorCrossSection is in [mm2],[Ohm / m]
            if (conductorCrossSection.Equal(0.5)) return 0.036;
            if (conductorCrossSection.Equal(0.75)) return 0.0245;
            if (conductorCrossSection.Equal(1.0)) return 0.0181;
            if (conductorCrossSection.Equal(1.5)) return 0.0121;
            if (conductorCrossSection.Equal(2.5)) return 0.00741;
            if (conductorCrossSection.Equal(4.0)) return 0.00461;
            if (conductorCrossSection.Equal(6.0)) return 0.00308;
            if (conductorCrossSection.Equal(10.0)) return 0.00183;
            if (conductorCrossSection.Equal(16.0)) return 0.00115;
            if (conductorCrossSection.Equal(25.0)) return 0.000727;
            if (conductorCrossSection.Equal(35.0)) return 0.000524;
            if (conductorCrossSection.Equal(50.0)) return 0.000387;
            if (conductorCrossSection.Equal(70.0)) return 0.000268;
            if (conductorCrossSection.Equal(95.0)) return 0.000193;
            if (conductorCrossSection.Equal(120.0)) return 0.000153;
            if (conductorCrossSection.Equal(150.0)) return 0.000124;
            if (conductorCrossSection.Equal(185.0)) return 9.91E-05;
            if (conductorCrossSection.Equal(240.0)) return 7.54E-05;
            if (conductorCrossSection.Equal(300.0)) return 0.0000601;
            throw new ArgumentException($"Invalid value of cable cross section: {conductorCrossSection}.");
        }

        /// <summary>
        /// Ampere
        /// </summary>
        public static double I30(ConductorIsolation isolation, ConductorPlacement placement, ConductorMaterial material, int conductorCount, double conductorCrossSection)
        {
            // Each indexer step throws KeyNotFoundException when its key has no table, for example
            // a conductor count of 4 or a placement that was never filled in InitI30.
            var values = _i30[isolation][material][conductorCount][placement];
            // Linear scan over at most 16 entries; the first entry whose cross section matches
            // wins.
            foreach (var value in values)
            {
                if (value.CrossSection.Equal(conductorCrossSection))
                    return value.Value;
            }
            // Reached when the size is missing for this material, for example copper below 1.5 mm²
            // or aluminium below 2.5 mm².
            throw new ArgumentException($"Invalid arguments combination. isolation:{isolation}, placement:{placement}, material:{material}, wireCount:{conductorCount},wireCrossSection:{conductorCrossSection}.");
        }

        /// <summary>
        /// Piecewise-linear interpolation over the ascending table. Temperatures at or below the
        /// first entry return the first factor, and temperatures above the last entry return the
        /// last factor. Example: PVC at 340 K returns 0.50, and XLPE_EPR at 340 K interpolates
        /// between 0.71 and 0.65.
        /// </summary>
        public static double K1(ConductorIsolation isolation, double ambientTemperature)
        {
            var values = _k1[isolation];
            for (var i = 0; i < values.Length; i++)
            {
                var nextValue = values[i];
                // Finds the first entry at or above the ambient temperature. An exact hit gives d
                // = 1 and so returns that entry's own value. For example, 298.15 K returns 1.06
                // for PVC.
                if (nextValue.AmbientTemperature >= ambientTemperature)
                {
                    // The ambient temperature is at or below the coldest entry, so there is no
                    // lower neighbour to interpolate from and the first factor is used unchanged.
                    if (i == 0) return nextValue.Value;
                    var prevValue = values[i - 1];
                    var y = nextValue.Value - prevValue.Value;
                    var x = nextValue.AmbientTemperature - prevValue.AmbientTemperature; //<- difference
                    // Fraction of the way from the lower entry to the upper one, between 0 and 1.
                    // Example: (300.65 − 298.15) / 5 = 0.5.
                    var d = (ambientTemperature - prevValue.AmbientTemperature) / x; //<- delta
                    return prevValue.Value + y * d;
                }
            }
            // The ambient temperature exceeds every entry: 333.15 K for PVC, 353.15 K for
            // XLPE_EPR.
            return values.Last().Value;
        }

        public static double K2(ConductorArrangement arrangement, int numberOfCircuits)
        {
            // No interpolation: both keys must exist. An arrangement whose inner dictionary was
            // left empty by InitK2 throws for every circuit count.
            return _k2[arrangement][numberOfCircuits];
        }

        /// <summary>
        /// The offsets match CreateValuesCu (skip 3, starting at 1.5 mm²) and CreateValuesAl (skip
        /// 4, starting at 2.5 mm²), so each offered size has an I30 entry. Any material other than
        /// Copper gets the aluminium list. ToArray returns a new array, so callers cannot alter the
        /// shared field through it.
        /// </summary>
        public static double[] GetCableCrossSections(ConductorMaterial material)
        {
            if (material == ConductorMaterial.Copper) return CableCrossSections.Skip(3).ToArray();
            return CableCrossSections.Skip(4).ToArray();
        }

        private static void InitI30()
        {
            _i30 = new Dictionary<ConductorIsolation, Dictionary<ConductorMaterial, Dictionary<int, Dictionary<ConductorPlacement, I30Value[]>>>>();
            // Creates the empty skeleton for every isolation and material and for conductor counts
            // 2 and 3 only. This lets the assignments below index straight into the placement
            // level; only the placements assigned below get tables.
            foreach (ConductorIsolation isol in Enum.GetValues(typeof(ConductorIsolation)))
            {
                _i30.Add(isol, new Dictionary<ConductorMaterial, Dictionary<int, Dictionary<ConductorPlacement, I30Value[]>>>());
                foreach (ConductorMaterial material in Enum.GetValues(typeof(ConductorMaterial)))
                {
                    _i30[isol].Add(material, new Dictionary<int, Dictionary<ConductorPlacement, I30Value[]>>());
                    foreach (int wireCount in new[] { 2, 3 })
                    {
                        _i30[isol][material].Add(wireCount, new Dictionary<ConductorPlacement, I30Value[]>());
                    }
                }
            }

            #region PVC Cu 2  

            //<- PVC line 1

            double[] data1 = { 14.5, 19.5, 26, 34, 46, 61, 80, 99, 119, 151, 182, 210, 240, 273, 321, 367 };
            // Copper mapping: data1[0] = 14.5 A belongs to 1.5 mm², data1[1] = 19.5 A to 2.5 mm²,
            // and data1[15] = 367 A to 300 mm². Each copper array therefore needs 16 values.
            var values = CreateValuesCu(data1);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Copper][2][ConductorPlacement.A1] = values;

            //<- PVC line 2

            double[] data2 = { 14.0, 18.5, 25, 32, 43, 57, 75, 92, 110, 139, 167, 192, 219, 248, 291, 334 };
            values = CreateValuesCu(data2);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Copper][2][ConductorPlacement.A2] = values;

            //<- PVC line 3

            double[] data3 = { 17.5, 24, 32, 41, 57, 76, 101, 125, 151, 192, 232, 269, 300, 341, 400, 458 };
            values = CreateValuesCu(data3);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Copper][2][ConductorPlacement.B1] = values;

            //<- PVC line 4

            double[] data4 = { 16.5, 23, 30, 38, 52, 69, 90, 111, 133, 168, 201, 232, 258, 294, 344, 394 };
            values = CreateValuesCu(data4);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Copper][2][ConductorPlacement.B2] = values;

            //<- PVC line 5

            double[] data5 = { 19.5, 27, 36, 46, 63, 85, 112, 138, 168, 213, 258, 299, 344, 392, 461, 530 };
            values = CreateValuesCu(data5);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Copper][2][ConductorPlacement.C] = values;

            //<- PVC line 6

            double[] data6 = { 22, 29, 37, 46, 60, 78, 99, 119, 140, 173, 204, 231, 261, 292, 336, 379 };
            values = CreateValuesCu(data6);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Copper][2][ConductorPlacement.D1] = values;

            //<- PVC line 7

            double[] data7 = { 22, 28, 38, 48, 64, 83, 110, 132, 156, 192, 230, 261, 293, 331, 382, 427 };
            values = CreateValuesCu(data7);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Copper][2][ConductorPlacement.D2] = values;

            #endregion

            #region PVC Alu 2

            //<- PVC line 1                        

            double[] data1Al = { 15, 20, 26, 36, 48, 63, 77, 93, 118, 142, 164, 189, 215, 252, 289 };
            // Aluminium mapping starts one size later: data1Al[0] = 15 A belongs to 2.5 mm² and
            // data1Al[14] = 289 A to 300 mm², so each aluminium array needs 15 values.
            values = CreateValuesAl(data1Al);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Aluminium][2][ConductorPlacement.A1] = values;

            //<- PVC line 2

            double[] data2Al = { 14.5, 19.5, 25, 33, 44, 58, 71, 86, 108, 130, 150, 172, 195, 229, 263 };
            values = CreateValuesAl(data2Al);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Aluminium][2][ConductorPlacement.A2] = values;

            //<- PVC line 3

            double[] data3Al = { 18.5, 25, 32, 44, 60, 79, 97, 118, 150, 181, 210, 234, 266, 312, 358 };
            values = CreateValuesAl(data3Al);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Aluminium][2][ConductorPlacement.B1] = values;

            //<- PVC line 4

            double[] data4Al = { 17.5, 24, 30, 41, 54, 71, 86, 104, 131, 157, 181, 201, 230, 269, 308 };
            values = CreateValuesAl(data4Al);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Aluminium][2][ConductorPlacement.B2] = values;

            //<- PVC line 5

            double[] data5Al = { 21, 28, 36, 49, 66, 83, 103, 125, 160, 195, 226, 261, 298, 352, 406 };
            values = CreateValuesAl(data5Al);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Aluminium][2][ConductorPlacement.C] = values;

            //<- PVC line 6

            double[] data6Al = { 22, 29, 36, 47, 61, 77, 93, 109, 135, 159, 180, 204, 228, 262, 296 };
            values = CreateValuesAl(data6Al);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Aluminium][2][ConductorPlacement.D1] = values;

            //<- PVC line 7 (didn't fill out quite well, leaving zeros in place of unknown values)

            double[] data7Al = { 0, 0, 0, 0, 63, 82, 98, 117, 145, 173, 200, 224, 255, 298, 336 };
            values = CreateValuesAl(data7Al);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Aluminium][2][ConductorPlacement.D2] = values;

            #endregion

            #region XLPE/EPR Cu 2  

            //<- XLPE/EPR line 1

            double[] xldata1 = { 19, 26, 35, 45, 61, 81, 106, 131, 158, 200, 241, 278, 318, 362, 424, 486 };
            // Same layout as the PVC copper block, now stored under XLPE_EPR. These currents are
            // higher than the PVC ones for the same size and placement.
            values = CreateValuesCu(xldata1);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Copper][2][ConductorPlacement.A1] = values;

            //<- XLPE/EPR line 2

            double[] xldata2 = { 18.5, 25, 33, 42, 57, 76, 99, 121, 145, 183, 220, 253, 290, 329, 386, 442 };
            values = CreateValuesCu(xldata2);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Copper][2][ConductorPlacement.A2] = values;

            //<- XLPE/EPR line 3

            double[] xldata3 = { 23, 31, 42, 54, 75, 100, 133, 164, 198, 253, 306, 354, 393, 449, 528, 603 };
            values = CreateValuesCu(xldata3);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Copper][2][ConductorPlacement.B1] = values;

            //<- XLPE/EPR line 4

            double[] xldata4 = { 22, 30, 40, 51, 69, 91, 119, 146, 175, 221, 265, 305, 334, 384, 459, 532 };
            values = CreateValuesCu(xldata4);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Copper][2][ConductorPlacement.B2] = values;

            //<- XLPE/EPR line 5

            double[] xldata5 = { 24, 33, 45, 58, 80, 107, 138, 171, 209, 269, 328, 382, 441, 506, 599, 693 };
            values = CreateValuesCu(xldata5);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Copper][2][ConductorPlacement.C] = values;

            //<- XLPE/EPR line 6

            double[] xldata6 = { 25, 33, 43, 53, 71, 91, 116, 139, 164, 203, 239, 271, 306, 343, 395, 446 };
            values = CreateValuesCu(xldata6);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Copper][2][ConductorPlacement.D1] = values;

            //<- XLPE/EPR line 7

            double[] xldata7 = { 27, 35, 46, 58, 77, 100, 129, 155, 183, 225, 270, 306, 343, 387, 448, 502 };
            values = CreateValuesCu(xldata7);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Copper][2][ConductorPlacement.D2] = values;

            #endregion

            #region XLPE/EPR Alu 2

            //<- XLPE/EPR line 1

            double[] xldata1Al = { 20, 27, 35, 48, 64, 84, 103, 125, 158, 191, 220, 253, 288, 338, 387 };
            values = CreateValuesAl(xldata1Al);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Aluminium][2][ConductorPlacement.A1] = values;

            //<- XLPE/EPR line 2

            double[] xldata2Al = { 19.5, 26, 33, 45, 60, 78, 96, 115, 145, 175, 201, 230, 262, 307, 352 };
            values = CreateValuesAl(xldata2Al);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Aluminium][2][ConductorPlacement.A2] = values;

            //<- XLPE/EPR line 3

            double[] xldata3Al = { 25, 33, 43, 59, 79, 105, 130, 157, 200, 242, 281, 307, 351, 412, 471 };
            values = CreateValuesAl(xldata3Al);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Aluminium][2][ConductorPlacement.B1] = values;

            //<- XLPE/EPR line 4

            double[] xldata4Al = { 23, 31, 40, 54, 72, 94, 115, 138, 175, 210, 242, 261, 300, 358, 415 };
            values = CreateValuesAl(xldata4Al);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Aluminium][2][ConductorPlacement.B2] = values;

            //<- XLPE/EPR line 5

            double[] xldata5Al = { 26, 35, 45, 62, 84, 101, 126, 154, 198, 241, 280, 324, 371, 439, 508 };
            values = CreateValuesAl(xldata5Al);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Aluminium][2][ConductorPlacement.C] = values;

            //<- XLPE/EPR line 6

            double[] xldata6Al = { 26, 33, 42, 55, 71, 90, 108, 128, 158, 186, 211, 238, 267, 307, 346 };
            values = CreateValuesAl(xldata6Al);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Aluminium][2][ConductorPlacement.D1] = values;

            //<- XLPE/EPR line 7 (didn't fill out quite well, leaving zeros in place of unknown values)

            double[] xldata7Al = { 0, 0, 0, 0, 76, 98, 117, 139, 170, 204, 233, 261, 296, 343, 386 };
            values = CreateValuesAl(xldata7Al);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Aluminium][2][ConductorPlacement.D2] = values;

            #endregion

            #region PVC Cu 3

            //<- PVC line 1

            double[] data11 = { 13.5, 18, 24, 31, 42, 56, 73, 89, 108, 136, 164, 188, 216, 245, 286, 328 };
            // From here the tables go under conductor count 3. They use the same placements and
            // cross-section layout as the count 2 tables above.
            values = CreateValuesCu(data11);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Copper][3][ConductorPlacement.A1] = values;

            //<- PVC line 2

            double[] data12 = { 13.0, 17.5, 23, 29, 39, 52, 68, 83, 99, 125, 150, 172, 196, 223, 261, 298 };
            values = CreateValuesCu(data12);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Copper][3][ConductorPlacement.A2] = values;

            //<- PVC line 3

            double[] data13 = { 15.5, 21, 28, 36, 50, 68, 89, 110, 134, 171, 207, 239, 262, 296, 346, 394 };
            values = CreateValuesCu(data13);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Copper][3][ConductorPlacement.B1] = values;

            //<- PVC line 4

            double[] data14 = { 15, 20, 27, 34, 46, 62, 80, 99, 118, 149, 179, 206, 225, 255, 297, 339 };
            values = CreateValuesCu(data14);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Copper][3][ConductorPlacement.B2] = values;

            //<- PVC line 5

            double[] data15 = { 17.5, 24, 32, 41, 57, 76, 96, 119, 144, 184, 223, 259, 299, 341, 403, 464 };
            values = CreateValuesCu(data15);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Copper][3][ConductorPlacement.C] = values;

            //<- PVC line 6

            double[] data16 = { 18, 24, 30, 38, 50, 64, 82, 98, 116, 143, 169, 192, 217, 243, 280, 316 };
            values = CreateValuesCu(data16);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Copper][3][ConductorPlacement.D1] = values;

            //<- PVC line 7

            double[] data17 = { 19, 24, 33, 41, 54, 70, 92, 110, 130, 162, 193, 220, 246, 278, 320, 359 };
            values = CreateValuesCu(data17);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Copper][3][ConductorPlacement.D2] = values;

            #endregion

            #region PVC Alu 3

            //<- PVC line 1              

            double[] data11Al = { 14, 18.5, 24, 32, 43, 57, 70, 84, 107, 129, 149, 170, 194, 227, 261 };
            // Aluminium with three conductors, again mapped from 2.5 mm² upward by CreateValuesAl.
            values = CreateValuesAl(data11Al);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Aluminium][3][ConductorPlacement.A1] = values;

            //<- PVC line 2

            double[] data12Al = { 13.5, 17.5, 23, 31, 41, 53, 65, 78, 98, 118, 135, 155, 176, 207, 237 };
            values = CreateValuesAl(data12Al);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Aluminium][3][ConductorPlacement.A2] = values;

            //<- PVC line 3

            double[] data13Al = { 16.5, 22, 28, 39, 53, 70, 86, 104, 133, 161, 186, 204, 230, 269, 306 };
            values = CreateValuesAl(data13Al);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Aluminium][3][ConductorPlacement.B1] = values;

            //<- PVC line 4

            double[] data14Al = { 15.5, 21, 27, 36, 48, 62, 77, 92, 116, 139, 160, 176, 199, 232, 265 };
            values = CreateValuesAl(data14Al);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Aluminium][3][ConductorPlacement.B2] = values;

            //<- PVC line 5

            double[] data15Al = { 18.5, 25, 32, 44, 59, 73, 90, 110, 140, 170, 197, 227, 259, 305, 351 };
            values = CreateValuesAl(data15Al);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Aluminium][3][ConductorPlacement.C] = values;

            //<- PVC line 6

            double[] data16Al = { 18.5, 24, 30, 39, 50, 64, 77, 91, 112, 132, 150, 169, 190, 218, 247 };
            values = CreateValuesAl(data16Al);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Aluminium][3][ConductorPlacement.D1] = values;

            //<- PVC line 7 (didn't fill out quite well, leaving zeros in place of unknown values)

            double[] data17Al = { 0, 0, 0, 0, 53, 69, 83, 99, 122, 148, 169, 189, 214, 250, 282 };
            values = CreateValuesAl(data17Al);
            _i30[ConductorIsolation.PVC][ConductorMaterial.Aluminium][3][ConductorPlacement.D2] = values;

            #endregion

            #region XLPE/EPR Cu 3

            //<- XLPE/EPR line 1

            double[] xldata11 = { 17, 23, 31, 40, 54, 73, 95, 117, 141, 179, 216, 249, 285, 324, 380, 435 };
            // XLPE_EPR copper with three conductors, 16 values from 1.5 mm² to 300 mm².
            values = CreateValuesCu(xldata11);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Copper][3][ConductorPlacement.A1] = values;

            //<- XLPE/EPR line 2

            double[] xldata12 = { 16.5, 22, 30, 38, 51, 68, 89, 109, 130, 164, 197, 227, 259, 295, 346, 396 };
            values = CreateValuesCu(xldata12);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Copper][3][ConductorPlacement.A2] = values;

            //<- XLPE/EPR line 3

            double[] xldata13 = { 20, 28, 37, 48, 66, 88, 117, 144, 175, 222, 269, 312, 342, 384, 450, 514 };
            values = CreateValuesCu(xldata13);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Copper][3][ConductorPlacement.B1] = values;

            //<- XLPE/EPR line 4

            double[] xldata14 = { 19.5, 26, 35, 44, 60, 80, 105, 128, 154, 194, 233, 268, 300, 340, 398, 455 };
            values = CreateValuesCu(xldata14);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Copper][3][ConductorPlacement.B2] = values;

            //<- XLPE/EPR line 5

            double[] xldata15 = { 22, 30, 40, 52, 71, 96, 119, 147, 179, 229, 278, 322, 371, 424, 500, 576 };
            values = CreateValuesCu(xldata15);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Copper][3][ConductorPlacement.C] = values;

            //<- XLPE/EPR line 6

            double[] xldata16 = { 21, 28, 36, 44, 58, 75, 96, 115, 135, 167, 197, 223, 251, 281, 324, 365 };
            values = CreateValuesCu(xldata16);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Copper][3][ConductorPlacement.D1] = values;

            //<- XLPE/EPR line 7

            double[] xldata17 = { 23, 30, 39, 49, 65, 84, 107, 129, 153, 188, 226, 257, 287, 324, 375, 419 };
            values = CreateValuesCu(xldata17);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Copper][3][ConductorPlacement.D2] = values;

            #endregion

            #region XLPE/EPR Alu 3

            //<- XLPE/EPR line 1

            double[] xldata11Al = { 19, 25, 32, 44, 58, 76, 94, 113, 142, 171, 197, 226, 256, 300, 344 };
            // XLPE_EPR aluminium with three conductors, 15 values from 2.5 mm² to 300 mm².
            values = CreateValuesAl(xldata11Al);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Aluminium][3][ConductorPlacement.A1] = values;

            //<- XLPE/EPR line 2

            double[] xldata12Al = { 18, 24, 31, 41, 55, 71, 87, 104, 131, 157, 180, 206, 233, 273, 313 };
            values = CreateValuesAl(xldata12Al);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Aluminium][3][ConductorPlacement.A2] = values;

            //<- XLPE/EPR line 3

            double[] xldata13Al = { 22, 29, 38, 52, 71, 93, 116, 140, 179, 217, 251, 267, 300, 351, 402 };
            values = CreateValuesAl(xldata13Al);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Aluminium][3][ConductorPlacement.B1] = values;

            //<- XLPE/EPR line 4

            double[] xldata14Al = { 21, 28, 35, 48, 64, 84, 103, 124, 156, 188, 216, 240, 272, 318, 364 };
            values = CreateValuesAl(xldata14Al);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Aluminium][3][ConductorPlacement.B2] = values;

            //<- XLPE/EPR line 5

            double[] xldata15Al = { 24, 32, 41, 57, 76, 90, 112, 136, 174, 211, 245, 283, 323, 382, 440 };
            values = CreateValuesAl(xldata15Al);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Aluminium][3][ConductorPlacement.C] = values;

            //<- XLPE/EPR line 6

            double[] xldata16Al = { 22, 28, 35, 46, 59, 75, 90, 106, 130, 154, 174, 197, 220, 253, 286 };
            values = CreateValuesAl(xldata16Al);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Aluminium][3][ConductorPlacement.D1] = values;

            //<- XLPE/EPR line 7 (didn't fill out quite well, leaving zeros in place of unknown values)

            double[] xldata17Al = { 0, 0, 0, 0, 64, 82, 98, 117, 144, 172, 197, 220, 250, 290, 326 };
            values = CreateValuesAl(xldata17Al);
            _i30[ConductorIsolation.XLPE_EPR][ConductorMaterial.Aluminium][3][ConductorPlacement.D2] = values;

            #endregion
        }

        private static void InitK1()
        {
            // Both tables are keyed by temperature in Kelvin in 5 K steps. Each passes 1.00 at
            // 303.15 K, so that ambient leaves the base current unchanged. The PVC table stops at
            // 333.15 K and the XLPE_EPR table continues to 353.15 K.
            _k1 = new Dictionary<ConductorIsolation, K1Value[]>();
            _k1[ConductorIsolation.PVC] = new[]
            {
                new K1Value(283.15,1.22),
                new K1Value(288.15,1.17),
                new K1Value(293.15,1.12),
                new K1Value(298.15,1.06),
                new K1Value(303.15,1.00),
                new K1Value(308.15,0.94),
                new K1Value(313.15,0.87),
                new K1Value(318.15,0.79),
                new K1Value(323.15,0.71),
                new K1Value(328.15,0.61),
                new K1Value(333.15,0.50),
            };

            _k1[ConductorIsolation.XLPE_EPR] = new[]
            {
                new K1Value(283.15,1.15),
                new K1Value(288.15,1.12),
                new K1Value(293.15,1.08),
                new K1Value(298.15,1.04),
                new K1Value(303.15,1.00),
                new K1Value(308.15,0.96),
                new K1Value(313.15,0.91),
                new K1Value(318.15,0.87),
                new K1Value(323.15,0.82),
                new K1Value(328.15,0.76),
                new K1Value(333.15,0.71),
                new K1Value(338.15,0.65),
                new K1Value(343.15,0.58),
                new K1Value(348.15,0.50),
                new K1Value(353.15,0.41),
            };
        }

        private static void InitK2()
        {
            _k2 = new Dictionary<ConductorArrangement, Dictionary<int, double>>();
            // Every arrangement gets an empty dictionary first, so the indexer assignments below
            // can add keys without checking. An arrangement that is not assigned below stays
            // empty.
            foreach (ConductorArrangement arr in Enum.GetValues(typeof(ConductorArrangement)))
            {
                _k2.Add(arr, new Dictionary<int, double>());
            }

            // A single circuit keeps the full current (1.00) for every arrangement except
            // UnderTheWoodCeiling (0.95). Factors fall as circuits are added and level off for the
            // larger counts.
            _k2[ConductorArrangement.InTheAir][1] = 1.00;
            _k2[ConductorArrangement.InTheAir][2] = 0.80;
            _k2[ConductorArrangement.InTheAir][3] = 0.70;
            _k2[ConductorArrangement.InTheAir][4] = 0.65;
            _k2[ConductorArrangement.InTheAir][5] = 0.60;
            _k2[ConductorArrangement.InTheAir][6] = 0.57;
            _k2[ConductorArrangement.InTheAir][7] = 0.54;
            _k2[ConductorArrangement.InTheAir][8] = 0.52;
            _k2[ConductorArrangement.InTheAir][9] = 0.50;
            _k2[ConductorArrangement.InTheAir][12] = 0.45;
            _k2[ConductorArrangement.InTheAir][16] = 0.41;
            _k2[ConductorArrangement.InTheAir][20] = 0.38;

            _k2[ConductorArrangement.OnTheWall][1] = 1.00;
            _k2[ConductorArrangement.OnTheWall][2] = 0.85;
            _k2[ConductorArrangement.OnTheWall][3] = 0.79;
            _k2[ConductorArrangement.OnTheWall][4] = 0.75;
            _k2[ConductorArrangement.OnTheWall][5] = 0.73;
            _k2[ConductorArrangement.OnTheWall][6] = 0.72;
            _k2[ConductorArrangement.OnTheWall][7] = 0.72;
            _k2[ConductorArrangement.OnTheWall][8] = 0.71;
            _k2[ConductorArrangement.OnTheWall][9] = 0.70;
            _k2[ConductorArrangement.OnTheWall][12] = 0.70;
            _k2[ConductorArrangement.OnTheWall][16] = 0.70;
            _k2[ConductorArrangement.OnTheWall][20] = 0.70;

            _k2[ConductorArrangement.UnderTheWoodCeiling][1] = 0.95;
            _k2[ConductorArrangement.UnderTheWoodCeiling][2] = 0.81;
            _k2[ConductorArrangement.UnderTheWoodCeiling][3] = 0.72;
            _k2[ConductorArrangement.UnderTheWoodCeiling][4] = 0.68;
            _k2[ConductorArrangement.UnderTheWoodCeiling][5] = 0.66;
            _k2[ConductorArrangement.UnderTheWoodCeiling][6] = 0.64;
            _k2[ConductorArrangement.UnderTheWoodCeiling][7] = 0.63;
            _k2[ConductorArrangement.UnderTheWoodCeiling][8] = 0.62;
            _k2[ConductorArrangement.UnderTheWoodCeiling][9] = 0.61;
            _k2[ConductorArrangement.UnderTheWoodCeiling][12] = 0.61;
            _k2[ConductorArrangement.UnderTheWoodCeiling][16] = 0.61;
            _k2[ConductorArrangement.UnderTheWoodCeiling][20] = 0.61;

            _k2[ConductorArrangement.OnPerforatedBridge][1] = 1.00;
            _k2[ConductorArrangement.OnPerforatedBridge][2] = 0.88;
            _k2[ConductorArrangement.OnPerforatedBridge][3] = 0.82;
            _k2[ConductorArrangement.OnPerforatedBridge][4] = 0.77;
            _k2[ConductorArrangement.OnPerforatedBridge][5] = 0.75;
            _k2[ConductorArrangement.OnPerforatedBridge][6] = 0.73;
            _k2[ConductorArrangement.OnPerforatedBridge][7] = 0.73;
            _k2[ConductorArrangement.OnPerforatedBridge][8] = 0.72;
            _k2[ConductorArrangement.OnPerforatedBridge][9] = 0.72;
            _k2[ConductorArrangement.OnPerforatedBridge][12] = 0.72;
            _k2[ConductorArrangement.OnPerforatedBridge][16] = 0.72;
            _k2[ConductorArrangement.OnPerforatedBridge][20] = 0.72;

            _k2[ConductorArrangement.OnPerforatedBridge][1] = 1.00;
            _k2[ConductorArrangement.OnPerforatedBridge][2] = 0.88;
            _k2[ConductorArrangement.OnPerforatedBridge][3] = 0.82;
            _k2[ConductorArrangement.OnPerforatedBridge][4] = 0.77;
            _k2[ConductorArrangement.OnPerforatedBridge][5] = 0.75;
            _k2[ConductorArrangement.OnPerforatedBridge][6] = 0.73;
            _k2[ConductorArrangement.OnPerforatedBridge][7] = 0.73;
            _k2[ConductorArrangement.OnPerforatedBridge][8] = 0.72;
            _k2[ConductorArrangement.OnPerforatedBridge][9] = 0.72;
            _k2[ConductorArrangement.OnPerforatedBridge][12] = 0.72;
            _k2[ConductorArrangement.OnPerforatedBridge][16] = 0.72;
            _k2[ConductorArrangement.OnPerforatedBridge][20] = 0.72;

            // Assigning through the indexer adds a new key or replaces an existing one, so setting
            // the same key twice leaves the last value.
            _k2[ConductorArrangement.OnTheCableLadder][1] = 1.00;
            _k2[ConductorArrangement.OnTheCableLadder][2] = 0.87;
            _k2[ConductorArrangement.OnTheCableLadder][3] = 0.82;
            _k2[ConductorArrangement.OnTheCableLadder][4] = 0.80;
            _k2[ConductorArrangement.OnTheCableLadder][5] = 0.80;
            _k2[ConductorArrangement.OnTheCableLadder][6] = 0.79;
            _k2[ConductorArrangement.OnTheCableLadder][7] = 0.79;
            _k2[ConductorArrangement.OnTheCableLadder][8] = 0.78;
            _k2[ConductorArrangement.OnTheCableLadder][9] = 0.78;
            _k2[ConductorArrangement.OnTheCableLadder][12] = 0.78;
            _k2[ConductorArrangement.OnTheCableLadder][16] = 0.78;
            _k2[ConductorArrangement.OnTheCableLadder][20] = 0.78;
        }

        /// <summary>
        /// Pairs each input value with the cross section three positions further along
        /// CableCrossSections, producing one entry per size from 1.5 mm² up. A shorter input array
        /// throws IndexOutOfRangeException, and extra values are ignored.
        /// </summary>
        private static I30Value[] CreateValuesCu(double[] values)
        {
            // 19 sizes − 3 = 16 entries.
            var list = new I30Value[CableCrossSections.Length - 3];
            var valIdx = 0;
            for (var i = 0; i < list.Length; i++)
            {
                list[i] = new I30Value(CableCrossSections[i + 3], values[valIdx++]);
            }
            return list;
        }

        /// <summary>
        /// Like CreateValuesCu but offset by four positions, starting at 2.5 mm², so 19 − 4 = 15
        /// entries are read from the input.
        /// </summary>
        private static I30Value[] CreateValuesAl(double[] values)
        {
            var list = new I30Value[CableCrossSections.Length - 4];
            var valIdx = 0;
            for (var i = 0; i < list.Length; i++)
            {
                list[i] = new I30Value(CableCrossSections[i + 4], values[valIdx++]);
            }
            return list;
        }

        /// <summary>
        /// One row of a base-current table: cross section in square metres, as in
        /// CableCrossSections, and current in amperes. The setters are private, so entries cannot
        /// change after construction.
        /// </summary>
        struct I30Value
        {
            public I30Value(double crossSection, double value)
            {
                CrossSection = crossSection;
                Value = value;
            }

            public double CrossSection { get; private set; }
            public double Value { get; private set; }
        }

        /// <summary>
        /// One row of an ambient-factor table: temperature in Kelvin and the multiplier applied to
        /// the base current. K1 reads these as ordered neighbour pairs.
        /// </summary>
        struct K1Value
        {
            public K1Value(double ambientTemperature, double value)
            {
                AmbientTemperature = ambientTemperature;
                Value = value;
            }

            public double AmbientTemperature { get; private set; }
            public double Value { get; private set; }
        }
    }
}
