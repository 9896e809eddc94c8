using System;
using System.Globalization;
using System.Linq;
using CalreLor.Core.Report.LabelPrint;
using CalreLor.Core.Report.LabelPrint.JScript;
using LorsaRa.Math.LinearAlgebra;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Core
{
    [TestClass]
    public class LabelPrintScriptTests
    {
        [TestMethod]
        public void ScriptFillsTheAreasOfEachLabelAndPrintsItWhenFull()
        {
            // A 20 x 8 mm label with a 2 mm gap, split into two 10 mm areas; settings as LabelPrintViewModel.Print gives them.
            var settings = TwoAreaLabelSettings();

            var lines = JScriptBuilder.CreateScript(settings, null, "Q1", "TOO-LONG-TEXT", "Q2", "Q3")
                .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            // Header: unit, job, heat, label length 8 with pitch 10, tear-off.
            CollectionAssert.AreEqual(new[] { "m m", "J", "H 150,0,T,R0,B0", "S 0,0,8,10,99", "O T" }, lines.Take(5).ToArray());

            // The first label places its texts centred in each area; a text wider than its area is skipped.
            var first = lines[5].Split(';', ',');
            Assert.AreEqual("T:area0", first[0]);
            Assert.AreEqual((10 - 3 / 1.618 * 2) / 2, double.Parse(first[1], CultureInfo.InvariantCulture), 1e-9);
            Assert.AreEqual(2.5, double.Parse(first[2], CultureInfo.InvariantCulture));
            Assert.AreEqual(" Q1", first[6]);
            StringAssert.StartsWith(lines[6], "T:area1; " + (10 + (10 - 3 / 1.618 * 2) / 2).ToString(CultureInfo.InvariantCulture));
            StringAssert.EndsWith(lines[6], "; Q2");

            // The full label is printed; the next reuses the named areas, and the last one's empty area is blanked.
            CollectionAssert.AreEqual(new[] { "A 1", "R area0;Q3", "R area1;", "A 1" }, lines.Skip(7).ToArray());
        }

        [TestMethod]
        public void AFirstLabelLeftPartlyEmptyIsPrintedWithoutReplacingAreasItNeverDefined()
        {
            // The same two-area label with one text: area1 gets no text command, so no replace command may name it.
            var settings = TwoAreaLabelSettings();

            var lines = JScriptBuilder.CreateScript(settings, null, "Q1")
                .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            StringAssert.StartsWith(lines[5], "T:area0; ");
            CollectionAssert.AreEqual(new[] { "A 1" }, lines.Skip(6).ToArray());
        }

        private static Settings TwoAreaLabelSettings()
        {
            var material = new Material(new Size2(20, 8)) { Gap = 2 };
            material.AddArea(10, 8, 0, 0);
            material.AddArea(10, 8, 10, 0);
            return new Settings
            {
                Heat = new Heat { Speed = 150 },
                PrintOptions = new PrintOptions { TearOffMode = true },
                Material = material,
                Measurement = Measurement.Milimeters,
                TextHeight = 3
            };
        }
    }
}
