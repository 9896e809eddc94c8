/*
 * Tests DoubleAnimation by animating from 2 to 20 over duration 100, checking its state before any
 * step, after cumulative steps, and after a reset to new values.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using LorsaRa.Modelling.Scene.Animations;


namespace LorsaRa.Modelling.Tests
{
    [TestClass]
    public class DoubleAnimationTests
    {
        [TestMethod]
        public void DoubleAnimationInitialization()
        {
            DoubleAnimation animation = new DoubleAnimation(2, 20, 100);

            Assert.AreEqual(2.0, animation.OriginalValue);
            Assert.AreEqual(20.0, animation.TargetValue);
            Assert.AreEqual(100.0, animation.Duration);

            // Before the first step, the current value is expected to be 0, not the original 2.
            Assert.AreEqual(0.0, animation.StepValue);
            Assert.AreEqual(0.0, animation.CurrentValue);
            Assert.AreEqual(0.0, animation.EllapsedTime);
            Assert.AreEqual(false, animation.IsDone);
        }

        [TestMethod]
        public void Step()
        {
            DoubleAnimation animation = new DoubleAnimation(2, 20, 100);

            animation.Step(1);
            Assert.AreEqual(1, animation.EllapsedTime);
            // The step value is (20 - 2) / 100 = 0.18, so 2 + 0.18 gives 2.18.
            Assert.AreEqual(0.18, animation.StepValue, 1E-12);
            Assert.AreEqual(2.18, animation.CurrentValue, 1E-12);

            animation.Step(9);
            // Elapsed time accumulates to 10, so 2 + 0.18 * 10 = 3.8.
            Assert.AreEqual(3.8, animation.CurrentValue, 1E-12);

            // Elapsed time 101 passes duration 100, so the value should land exactly on the
            // target.
            animation.Step(91);
            Assert.AreEqual(20.0, animation.CurrentValue);
            Assert.IsTrue(animation.IsDone);
        }

        [TestMethod]
        public void Reset()
        {
            DoubleAnimation animation = new DoubleAnimation(2, 20, 100);
            animation.Step(1.0);
            Assert.AreEqual(0.18, animation.StepValue, 1E-12);
            Assert.AreEqual(2.18, animation.CurrentValue, 1E-12);
            Assert.AreEqual(1.0, animation.EllapsedTime); // 1 between 0 and 100

            animation.Reset(3, 10);
            Assert.AreEqual(0.0, animation.EllapsedTime);
            // Reset clears elapsed time, but the step value stays 0.18 until the next step.
            Assert.AreEqual(0.18, animation.StepValue, 1E-12);

            animation.Step(2);
            // (10 - 3) / 100 = 0.07 and 3 + 0.07 * 2 = 3.14, so Reset keeps duration 100.
            Assert.AreEqual(0.07, animation.StepValue, 1E-12);
            Assert.AreEqual(2.0, animation.EllapsedTime);
            Assert.AreEqual(3.14, animation.CurrentValue, 1E-12);
        }
    }
}
