/*
 * Tests that specification conditions select products by specification type, that the 3D-model and
 * schema-symbol connection reactors turn the second port's owner to match the first port's
 * direction and leave it on the shared position, and that ports set up from one port data each get
 * their own appearance data. Port3D and Port2D give a product an empty group appearance under the
 * matching tag and a single port with orientation data, which is the setup the reactors work on.
 * Reactor3D and Reactor2D exist only to reach the reactors' protected DoWork.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.Connections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling;
using LorsaRa.Products;
using LorsaRa.Products.Conditions;
using LorsaRa.Products.Connections;
using LorsaRa.Products.Specifications;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Products
{
    [TestClass]
    public class ProductConditionTests
    {
        /// <summary>
        /// The smallest concrete specification: a name and no appearance factories.
        /// </summary>
        private class DeviceSpecification : Specification
        {
            public override string Name => "Device";
            protected override IEnumerable<IProductAppearanceFactory> AppearanceFactories => null;
        }

        /// <summary>
        /// A subtype, used to check that a requested type also matches its subtypes.
        /// </summary>
        private class BreakerSpecification : DeviceSpecification { }

        /// <summary>
        /// An unrelated specification that no Device condition may accept.
        /// </summary>
        private class CabinetSpecification : Specification
        {
            public override string Name => "Cabinet";
            protected override IEnumerable<IProductAppearanceFactory> AppearanceFactories => null;
        }

        /// <summary>
        /// Assigning the specification makes the product its owner, as the first test asserts.
        /// </summary>
        private static Product With(Specification specification) => new Product { Specification = specification };

        /// <summary>
        /// Exposes the reactor's DoWork so that a test can align two ports directly.
        /// </summary>
        private class Reactor3D : Model3DConnectionReactor
        {
            public bool Align(IConnectionPort first, IConnectionPort second) => DoWork(first, second);
        }

        /// <summary>
        /// Adds an empty 3D group appearance under the 3D-model tag, stores the port's position and
        /// direction, and passes a one-port list to SetPorts.
        /// </summary>
        private static ConnectionPort Port3D(Product owner, Vector3 position, Vector3 direction)
        {
            owner.Appearances.Add(new SceneNodeAppearance<Vector3>(new LorsaRa.Modelling.Scene.Nodes.D3.GroupNode(), null, LorsaRa.Products.Helper.AppearanceTag_3DModel));
            var port = new ConnectionPort(owner, Guid.NewGuid(), null);
            port.SetAppearance3DModelPortData(new PortOrientation<Vector3>(position, direction, default(Vector3), false));
            owner.SetPorts(new List<IConnectionPort> { port });
            return port;
        }

        /// <summary>
        /// The 2D counterpart of Reactor3D.
        /// </summary>
        private class Reactor2D : SchemaSymbolConnectionReactor
        {
            public bool Align(IConnectionPort first, IConnectionPort second) => DoWork(first, second);
        }

        /// <summary>
        /// Like Port3D, but with a schema-symbol appearance and 2D orientation data.
        /// </summary>
        private static ConnectionPort Port2D(Product owner, Vector2 position, Vector2 direction)
        {
            owner.Appearances.Add(new SceneNodeAppearance<Vector2>(new LorsaRa.Modelling.Scene.Nodes.D2.GroupNode(), null, LorsaRa.Products.Helper.AppearanceTag_SchemaSymbol));
            var port = new ConnectionPort(owner, Guid.NewGuid(), null);
            port.SetAppearanceSchemaSymbolPortData(new PortOrientation<Vector2>(position, direction));
            owner.SetPorts(new List<IConnectionPort> { port });
            return port;
        }

        [TestMethod]
        public void SpecificationConditionSelectsByType()
        {
            var device = With(new DeviceSpecification());
            var breaker = With(new BreakerSpecification());
            var cabinet = With(new CabinetSpecification());
            Assert.AreSame(device, device.Specification.Owner);

            // Requested type matches the type and its subtypes, nothing else, and no specification at all.
            var devices = new ProductSpecificationCondition(typeof(DeviceSpecification));
            Assert.IsTrue(devices.IsSatisfied(device));
            Assert.IsTrue(devices.IsSatisfied(breaker));
            Assert.IsFalse(devices.IsSatisfied(cabinet));
            // A product with no specification is never accepted.
            Assert.IsFalse(devices.IsSatisfied(new Product()));

            // A banned type wins over a requested one.
            var noBreakers = new ProductSpecificationCondition(typeof(DeviceSpecification), new[] { typeof(BreakerSpecification) });
            Assert.IsTrue(noBreakers.IsSatisfied(device));
            Assert.IsFalse(noBreakers.IsSatisfied(breaker));
            // The condition depends on the product, so it is not always satisfied.
            Assert.IsFalse(noBreakers.IsAlwaysSatisfied());
        }

        [TestMethod]
        public void Model3DReactorMovesTurnedModelBackOntoSharedPortPosition()
        {
            // Both ports sit at (1, 0, 0), only the directions differ: turning the second model
            // about the origin moves its port, so it must be moved back onto the first port.
            var first = Port3D(new Product(), new Vector3(1, 0, 0), new Vector3(1, 0, 0));
            // Only the direction differs from the first port: (0, 1, 0) against (1, 0, 0).
            var second = Port3D(new Product(), new Vector3(1, 0, 0), new Vector3(0, 1, 0));

            Assert.IsTrue(new Reactor3D().Align(first, second));

            // Read after alignment, the port data reflects where the turned model now puts the
            // port.
            var data = second.Appearance3DModelPortData();
            Assert.IsTrue(data.Direction.VectorEqual(new Vector3(1, 0, 0), 1e-9));
            // On failure, the position is shown in the message.
            Assert.IsTrue(data.Position.VectorEqual(new Vector3(1, 0, 0), 1e-9), data.Position.ToString());
        }

        [TestMethod]
        public void SchemaSymbolReactorKeepsTurnedSymbolOnSharedPortPosition()
        {
            // The 2D counterpart: ports share (2, 3) and differ only in direction.
            var first = Port2D(new Product(), new Vector2(2, 3), new Vector2(1, 0));
            var second = Port2D(new Product(), new Vector2(2, 3), new Vector2(0, 1));

            // DoWork reports success.
            Assert.IsTrue(new Reactor2D().Align(first, second));

            var data = second.AppearanceSchemaSymbolPortData();
            Assert.IsTrue(data.Direction.VectorEqual(new Vector2(1, 0), 1e-9));
            Assert.IsTrue(data.Position.VectorEqual(new Vector2(2, 3), 1e-9), data.Position.ToString());
        }

        [TestMethod]
        public void SetupPortGivesEveryPortOfTheSameDataItsAppearance()
        {
            // One specification's port data sets up the ports of two products of the same article.
            var data = new PortData();
            data.AditionalPortProperties[LorsaRa.Products.Helper.Appearance3DModelPortDataProperty] =
                new PortOrientation<Vector3>(new Vector3(1, 0, 0), new Vector3(1, 0, 0));
            var first = new ConnectionPort(new Product(), Guid.NewGuid(), null);
            var second = new ConnectionPort(new Product(), Guid.NewGuid(), null);

            first.SetupPort(data);
            second.SetupPort(data);

            Assert.IsNotNull(first.Appearance3DModelPortData());
            Assert.IsNotNull(second.Appearance3DModelPortData());
            // Each port gets its own orientation object rather than sharing one, so later changes
            // to one port's data do not reach the other.
            Assert.AreNotSame(first.Appearance3DModelPortData(), second.Appearance3DModelPortData());
        }
    }
}
