using System.Collections.Concurrent;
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

        /// <summary>
        /// A completed handler that starts the next computation finds the computation free, and that run completes too.
        /// </summary>
        [TestMethod]
        public void CompletedHandlerStartsNextComputation()
        {
            var computation = new Computation(TaskScheduler.Default, TaskScheduler.Default, p => new ComputationResult(true, p));
            var results = new ConcurrentQueue<object>();
            computation.ComputationCompleted += (sender, e) =>
            {
                results.Enqueue(e.Result);
                if (results.Count == 1)
                    computation.ComputeAsync("second");
            };

            computation.ComputeAsync("first");

            Assert.IsTrue(SpinWait.SpinUntil(() => results.Count == 2, 5000));
            CollectionAssert.AreEqual(new object[] { "first", "second" }, results.ToArray());
        }
    }
}
