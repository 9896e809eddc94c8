namespace LorsaRa.Modelling.Tests.Scene.Factories
{
    using LorsaRa.Modelling.Scene.Factories;

    using Microsoft.VisualStudio.TestTools.UnitTesting;

    /// <summary>
    /// Tests for <see cref="FactoryMode"/> class.
    /// </summary>
    [TestClass]
    public class FactoryModeTests
    {
        /// <summary>
        /// Tests for factory mode initialization.
        /// </summary>
        [TestMethod]
        public void FactoryModeInitialization()
        {
            var factoryMode = new FactoryMode("Id", "Name", "Description");

            Assert.AreEqual("Id", factoryMode.Id);
            Assert.AreEqual("Name", factoryMode.Name);
            Assert.AreEqual("Description", factoryMode.Description);
        }

        /// <summary>
        /// Tests for factory mode initialization without Id.
        /// </summary>
        [TestMethod]
        [ExpectedException(typeof(System.ArgumentNullException))]
        public void FactoryModeWithoutIdInitialization()
        {
            var factoryMode = new FactoryMode(null, "Name", "Description");
        }

        /// <summary>
        /// Tests factory mode initialization with empty Id.
        /// </summary>
        [TestMethod]
        [ExpectedException(typeof(System.ArgumentNullException))]
        public void FactoryModeWithEmptyIdInitialization()
        {
            // An empty identifier is expected to raise ArgumentNullException, the same type as
            // null, not ArgumentException; changing the constructor to throw a different exception
            // type fails this test.
            var factoryMode = new FactoryMode(string.Empty, "Name", "Description");
        }

        /// <summary>
        /// Factory mode equals tests.
        /// </summary>
        [TestMethod]
        public void FactoryModeEquals()
        {
            Assert.AreEqual(new FactoryMode("Id", "Name", "Description"), new FactoryMode("Id", "Name", "Description"));
            // Only the identifier differs here, so equality must depend on it; name and
            // description are identical in both instances.
            Assert.AreNotEqual(new FactoryMode("Id", "Name", "Description"), new FactoryMode("Id2", "Name", "Description"));
        }

        /// <summary>
        /// Factory mode hash code tests.
        /// </summary>
        [TestMethod]
        public void FactoryModeHashCode()
        {
            // Two separately constructed instances must share a hash code, so GetHashCode cannot
            // fall back to reference identity.
            Assert.AreEqual(new FactoryMode("Id", "Name", "Description").GetHashCode(), new FactoryMode("Id", "Name", "Description").GetHashCode());
            // Differing hash codes for different identifiers are not guaranteed in general, so
            // this assertion relies on these two identifiers not colliding.
            Assert.AreNotEqual(new FactoryMode("Id", "Name", "Description").GetHashCode(), new FactoryMode("Id2", "Name", "Description").GetHashCode());
        }
    }
}
