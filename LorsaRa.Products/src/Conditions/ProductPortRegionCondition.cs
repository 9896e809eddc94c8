/*
 * Accepts a product when at least one of its connection ports faces the chosen way (input or not)
 * and has a region compatible with a configured region within a distance tolerance. Region, Input
 * and Tolerance are set through SetValue callbacks, and changing Tolerance drops the cached
 * tolerance set so the next check rebuilds it. GetSatisfyingPorts does the filtering, and
 * IsSatisfied only asks whether its result is non-empty. The nested Answer pairs a weight with an
 * array of ports.
 */
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.XML;
using LorsaRa.Math.Geometry;
using LorsaRa.Products.Properties;
using LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Products.Conditions
{
    public class ProductPortRegionCondition : Condition<Product>
    {
        #region Fields

        private bool _input;
        private IRegion _region;
        private double _tolerance;
        /// <summary>
        /// Lazily built from _tolerance by the Tolerances property; null means it must be rebuilt
        /// on next use.
        /// </summary>
        private Tolerances<double>? _tolerances;

        #endregion

        public ProductPortRegionCondition(IRegion portRegion, bool input, double tolerance = 0)
        {
            this.Region = portRegion;
            this.Input = input;
            this.Tolerance = tolerance;
        }

        #region Serilaization

        public class Activator : Condition<Product>.Activator
        {
            #region Methods

            public override object CreateObject(IDeserializationData data)
            {
                // The stored values come back as objects and are cast directly, so Region, Input
                // and Tolerance must all be present in the data.
                return new ProductPortRegionCondition((IRegion)data.GetPropertyValue("Region"),
                                                      (bool)data.GetPropertyValue("Input"),
                                                      (double)data.GetPropertyValue("Tolerance"));
            }

            #endregion
        }

        #endregion

        #region Properties

        public IRegion Region
        {
            get
            {
                return _region;
            }
            set
            {
                // A null region is rejected before any change is recorded.
                ValidationHelper.ValidateNonNullArgument(value, "Region");
                SetValue("Region", value != _region, value, _region, _ =>
                {
                    _region = value;
                }, true);
            }
        }

        public bool Input
        {
            get
            {
                return _input;
            }
            set
            {
                SetValue("Input", value != _input, value, _input, _ =>
                {
                    _input = value;
                }, true);
            }
        }

        public double Tolerance
        {
            get
            {
                return _tolerance;
            }
            set
            {
                SetValue("Tolerance", value != _tolerance, value, _tolerance, _ =>
                {
                    _tolerance = value;
                    // Invalidates the cached tolerances so the new distance is used on the next
                    // check.
                    _tolerances = null;
                }, true);
            }
        }

        #endregion

        /// <summary>
        /// IsSatisfied
        /// the answer is 1 or 0. True is returned if there is a matching port, false otherwise
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override bool IsSatisfied(Product item)
        {
            IEnumerable<IConnectionPort> valid = GetSatisfyingPorts(item);
            // Covers both a product with no ports (null from GetSatisfyingPorts) and one with no
            // matching port.
            if(valid.IsNullOrEmpty())
                return false;
            return true;
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(Region, "Region", SerializationType.Unknown);
            data.AddValueType(Input, "Input");
            data.AddValueType(Tolerance, "Tolerance");
        }

        public IEnumerable<IConnectionPort> GetSatisfyingPorts(Product product)
        {
            var ports = product.Ports();
            // Returns null rather than an empty sequence, so callers must handle both.
            if (ports.IsNullOrEmpty())
                return null;
            // Each port's region is read from the reactor's region property, and a value that
            // isn't an IRegion becomes null before the compatibility check. The result is lazy, so
            // the filter runs only when enumerated.
            if (Input)
                return ports.Where(p => product.IsInput(p) && Math.Connections.RegionConnectionReactor.AreCompatible(Region, p.DP.GetValue(Math.Connections.RegionConnectionReactor.RegionProperty) as IRegion, true, Tolerances.DistanceTolerance));
            return ports.Where(p => !product.IsInput(p) && Math.Connections.RegionConnectionReactor.AreCompatible(Region, p.DP.GetValue(Math.Connections.RegionConnectionReactor.RegionProperty) as IRegion, true, Tolerances.DistanceTolerance));
        }

        public override bool IsAlwaysSatisfied()
        {
            // Never assumed true, since the answer depends on each product's ports.
            return false;
        }

        protected Tolerances<double> Tolerances
        {
            get
            {
                // Example: a Tolerance of 0.5 gives a set whose DistanceTolerance is 0.5, reused
                // until Tolerance changes.
                if (_tolerances == null)
                    _tolerances = new Tolerances<double>()
                    {
                        DistanceTolerance = Tolerance
                    };
                return _tolerances.Value;
            }
        }

        /// <summary>
        /// Answer carrying, besides its weight, the ports that were found valid.
        /// </summary>
        public class Answer : Common.Conditions.Answer
        {
            public Answer(double weight, IConnectionPort[] ports) : base(weight)
            {
                _validPorts = ports;
            }

            #region Fields

            private IConnectionPort[] _validPorts;

            #endregion

            #region Properties

            public IConnectionPort[] ValidPorts
            {
                get
                {
                    return _validPorts;
                }
            }

            #endregion
        }
    }
}
