using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Products.Conditions;

namespace LorsaRa.Products.Conditions
{
    /// <summary>
    /// Condition for catalogs or products contained in the catalogs - only products that are not already in
    /// any container are allowed
    /// </summary>
    public class ProductCatalogCondition : ConditionGroupBase<Product>
    {
        /// <summary>
        /// Always the first child. Combined with And, a product that already sits in a container
        /// never passes, whatever Condition says.
        /// </summary>
        private ProductContainerCondition _productContainerCondition = new ProductContainerCondition();
        private ICondition<Product> _condition = null;

        protected override IEnumerable<ICondition<Product>> ChildrenInternal
        {
            get
            {
                yield return _productContainerCondition;
                // Null means that only the container check applies.
                if (_condition != null)
                {
                    yield return _condition;
                }
            }
        }

        protected override LogicalMultaryOperators GetOperation()
        {
            return LogicalMultaryOperators.And;
        }

        public ICondition<Product> Condition { get => _condition; set => _condition = value; }
    }
}
