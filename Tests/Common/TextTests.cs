using System.Globalization;
using System.Threading;
using LorsaRa.Common;
using LorsaRa.Common.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Common
{
    /// <summary>
    /// Text variables, find and replace, and the culture container of LorsaRa.Common.
    /// </summary>
    [TestClass]
    public class TextTests
    {
        /// <summary>
        /// In a provider chain every provider is asked every name: a prefixed provider answers only names
        /// with its prefix, and null for the others (a short one, and one as long as the prefix and more).
        /// </summary>
        [TestMethod]
        public void PrefixedProviderAnswersOnlyPrefixedNames()
        {
            var constants = ConstantVariableValueProvider.Instance.Variables;
            constants["TextTestsHome"] = "home";
            try
            {
                var provider = new PrefixedVariableValueProvider("env:", ConstantVariableValueProvider.Instance);
                Assert.AreEqual("home", provider.GetValue("env:TextTestsHome"));
                Assert.IsNull(provider.GetValue("ab"));
                Assert.IsNull(provider.GetValue("abcdTextTestsHome"));
            }
            finally
            {
                constants.Remove("TextTestsHome");
            }
        }

        /// <summary>
        /// A pattern that matches the empty text at the end of the text is replaced there, as Regex.Replace does.
        /// </summary>
        [TestMethod]
        public void ReplaceAtTextEnd()
        {
            Assert.AreEqual("abc!", "abc".Replace("$", FindTextTypes.RegularExpression, "!"));
        }

        /// <summary>
        /// A container made from the current culture gives the culture current when it is read, as its LCID does.
        /// </summary>
        [TestMethod]
        public void CultureContainerFollowsCurrentCulture()
        {
            var thread = Thread.CurrentThread;
            var culture = thread.CurrentCulture;
            try
            {
                thread.CurrentCulture = new CultureInfo("en-US");
                var container = new CultureInfoContainer(CultureInfo.CurrentCulture);
                thread.CurrentCulture = new CultureInfo("de-DE");
                Assert.AreEqual("de-DE", container.Value.Name);
                Assert.AreEqual(container.LCID, container.Value.LCID);
            }
            finally
            {
                thread.CurrentCulture = culture;
            }
        }
    }
}
