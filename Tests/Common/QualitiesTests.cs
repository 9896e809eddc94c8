using LorsaRa.Common.Qualities;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Common
{
    /// <summary>
    /// The shortcuts of qualities as the property tables show them (LorsaRa.Common.Qualities.Helper).
    /// </summary>
    [TestClass]
    public class QualitiesTests
    {
        /// <summary>
        /// A product dot only after a negative exponent leaves the caret form; the division is made at the dot just before it.
        /// </summary>
        [TestMethod]
        public void ShortcutDividesAtDotBeforeNegativeExponent()
        {
            Assert.AreEqual("s^-1m", Helper.FormatQualityShortcut("s^-1 ∙ m"));
            Assert.AreEqual("kgm/s²", Helper.FormatQualityShortcut("kg ∙ m ∙ s^-2"));
        }
    }
}
