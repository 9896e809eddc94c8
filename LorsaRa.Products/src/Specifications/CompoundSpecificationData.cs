/*
 * Abstract data object for a compound specification. It holds a link back to the
 * CompoundSpecificationWithPorts it belongs to and exposes ProductContent, the products that the
 * specification places in its owner's content. The link is serialized by reference and restored by
 * Activator. A clone starts unlinked until it is handed to a specification's SetData, which sets
 * Specification to that specification.
 */
using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Data;
using LorsaRa.Math;
using System;
using System.Collections.Generic;

namespace LorsaRa.Products.Specifications
{
    public abstract class CompoundSpecificationData : Data
    {
        private CompoundSpecificationWithPorts _specification;
        public CompoundSpecificationWithPorts Specification
        {
            get { return _specification; }
            set { _specification = value; }
        }

        public abstract IEnumerable<Product> ProductContent { get; }

        public abstract class Activator : LorsaRa.Products.Specifications.Data.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);

                CompoundSpecificationData compoundSpecificationData = item as CompoundSpecificationData;
                // Cast directly, so a stored value of another type throws instead of becoming
                // null.
                compoundSpecificationData.Specification = (CompoundSpecificationWithPorts)data.GetPropertyValue("Specification");
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddReferenceType(_specification, "Specification");
        }

        protected override object DoClone(object context)
        {
            var result = base.DoClone(context) as CompoundSpecificationData;
            // The clone is not linked to the source's specification.
            // CompoundSpecificationWithPorts.SetData sets the link when the clone is assigned to a
            // specification.
            result._specification = null;
            return result;
        }
    }
}
