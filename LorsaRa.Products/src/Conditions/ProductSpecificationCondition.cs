/*
 * Filters products by the runtime type of their Specification. Banned types are checked first, and
 * any match rejects the product. Then, if requested types are set, the specification must be an
 * instance of at least one of them. With neither list set every product passes, which
 * IsAlwaysSatisfied reports. Serialize throws NotSupportedException.
 */
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.XML;

namespace LorsaRa.Products.Conditions
{
    /// <summary>
    /// Condition that is satisfied if product has specification and specification is of wanted
    /// type and is not of banned types
    /// </summary>
    public class ProductSpecificationCondition : Condition<Product> 
    {
        private IList<System.Type> _requestedTypes;
        private IList<System.Type> _bannedTypes;
        #region Construction and destruction
        public ProductSpecificationCondition(System.Type requestedType, IList<System.Type> bannedTypes)
        {
            // A null requested type leaves _requestedTypes null, so only the banned list filters.
            if (requestedType != null)
            {
                _requestedTypes = new System.Type[] { requestedType };
            }
            _bannedTypes = bannedTypes;
        }

        public ProductSpecificationCondition(System.Type requestedType)
        {
            _requestedTypes = new System.Type[] { requestedType };
        }

        public ProductSpecificationCondition(IList<System.Type> requestedTypes)
        {
            _requestedTypes = requestedTypes;
        }
        #endregion

        public IList<System.Type> RequestedTypes
        {
            get { return _requestedTypes; }
        }

        public IList<System.Type> BannedTypes
        {
            get { return _bannedTypes; }
        }

        public override bool IsSatisfied(Product item)
        {
            // A null specification is an instance of no type, so it clears every banned check and
            // fails any requested check.
            Specifications.ISpecification specification = item.Specification;           

            if (BannedTypes != null)
            {
                for (int i = 0; i < _bannedTypes.Count; i++)
                {
                    if (_bannedTypes[i].IsInstanceOfType(specification))
                    {
                        return false;
                    }
                }
            }

            if (RequestedTypes != null)
            {
                for (int i = 0; i < _requestedTypes.Count; i++)
                {
                    if (_requestedTypes[i].IsInstanceOfType(specification))
                    {
                        return true;
                    }
                }
                // A set requested list with no match rejects; for example, requested {A} against a
                // specification of unrelated type B gives false.
                return false;
            }

            return true;
        }

        public override void Serialize(ISerializationData data)
        {
            // Is not serializable
            throw new System.NotSupportedException();
        }

        public override bool IsAlwaysSatisfied()
        {
            return _requestedTypes.IsNullOrEmpty() && _bannedTypes.IsNullOrEmpty();
        }
    }
}
