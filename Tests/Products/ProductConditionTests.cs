using System.Collections.Generic;
using LorsaRa.Products;
using LorsaRa.Products.Conditions;
using LorsaRa.Products.Specifications;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Products
{
    [TestClass]
    public class ProductConditionTests
    {
        private class DeviceSpecification : Specification
        {
            public override string Name => "Device";
            protected override IEnumerable<IProductAppearanceFactory> AppearanceFactories => null;
        }

        private class BreakerSpecification : DeviceSpecification { }

        private class CabinetSpecification : Specification
        {
            public override string Name => "Cabinet";
            protected override IEnumerable<IProductAppearanceFactory> AppearanceFactories => null;
        }

        private static Product With(Specification specification) => new Product { Specification = specification };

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
            Assert.IsFalse(devices.IsSatisfied(new Product()));

            // A banned type wins over a requested one.
            var noBreakers = new ProductSpecificationCondition(typeof(DeviceSpecification), new[] { typeof(BreakerSpecification) });
            Assert.IsTrue(noBreakers.IsSatisfied(device));
            Assert.IsFalse(noBreakers.IsSatisfied(breaker));
            Assert.IsFalse(noBreakers.IsAlwaysSatisfied());
        }
    }
}
