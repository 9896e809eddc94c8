using System.Threading;
using System.Threading.Tasks;
using LorsaRa.Common.Computations;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Common
{
    /// <summary>
    /// A computation runs its function on one scheduler and reports on another (Computation).
    /// </summary>
    [TestClass]
    public class ComputationTests
    {
        [TestMethod]
        public void ComputationWithoutCompletedHandlerIsFreeAgain()
        {
            var computation = new Computation(TaskScheduler.Default, TaskScheduler.Default, p => new ComputationResult(true));

            computation.ComputeAsync(null);

            Assert.IsTrue(SpinWait.SpinUntil(() => !computation.IsBusy, 5000));
        }
    }
}
