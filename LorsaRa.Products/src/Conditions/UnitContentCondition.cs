/*
 * Accepts a product when at least one entry of its Content holds a product whose Specification is
 * of SpecificationType or a derived type. A null SpecificationType or an empty Content rejects
 * every product. IsAlwaysSatisfied returns false. The type is serialized by reference and read
 * back by the Activator.
 */
using System.Linq;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.XML;

namespace LorsaRa.Products.Conditions
{

    /// <summary>
    /// Condition to check that the unit contains a specification  defined by type. 
    /// If product has no Contents or no Specification
    /// the condition is not satisfied
    /// </summary>
    public class UnitContentCondition : Condition<Product>
    {
        private System.Type _specificationType;

        #region Construction and destruction
        public UnitContentCondition(System.Type specificationType)
        {
            _specificationType = specificationType;
        }
        #endregion

        public System.Type SpecificationType
        {
            get { return _specificationType; }
        }

        public override bool IsSatisfied(Product item)
        {
            return item.Content.Any((i)=>
            {
                Product product = i.Item;

                // IsAssignableFrom on the runtime type lets subclasses match: a SpecificationType
                // of base S accepts a specification of derived type D.
                return product.Specification != null && SpecificationType != null &&
                    SpecificationType.IsAssignableFrom(product.Specification.GetType());
            });
        }


        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddReferenceType(SpecificationType, nameof(SpecificationType));
        }

        public override bool IsAlwaysSatisfied()
        {
            return false;
        }

        public new class Activator : Condition<Product>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                var specificationType = data.GetPropertyValue(nameof(UnitContentCondition.SpecificationType));
                return new UnitContentCondition((System.Type)specificationType);
            }
        }
    }
}
