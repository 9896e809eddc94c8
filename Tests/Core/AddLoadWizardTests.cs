using LorsaRa.Common;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Core
{
    /// <summary>
    /// The load output dialog (Add output load in the scheme) closes with the answer SchemeViewModel tests
    /// (== true) before it creates the output node: Add accepts, Cancel does not.
    /// </summary>
    [TestClass]
    public class AddLoadWizardTests
    {
        [TestMethod]
        public void AddClosesWithTrueAndCancelWithFalse()
        {
            var add = new CalreLor.Core.AddLoadWizard.ViewModel();
            using (new NavigateBackRequestedAssert(add, true))
                add.ExecuteCommand("Add");

            var cancel = new CalreLor.Core.AddLoadWizard.ViewModel();
            using (new NavigateBackRequestedAssert(cancel, false))
                cancel.ExecuteCommand("Cancel");
        }
    }
}
