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
    }
}
