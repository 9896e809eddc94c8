/*
 * Evaluates a product against the base contextual condition while the product's specification
 * temporarily carries this condition's contexts. The contexts are swapped in before the base check
 * and put back afterwards.
 */
using System.Collections.Generic;
using LorsaRa.Common.Factories;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Conditions;

namespace LorsaRa.Products.Conditions
{
    public class ContextualCondition : Common.Conditions.ContextualCondition<Product, string>
    {
        #region Construction

        public ContextualCondition(IFactory<ICondition<Product>> conditionFactory, IEnumerable<IContext<string>> contexts = null) : base(conditionFactory, contexts) { }

        #endregion

        #region Methods

        public override bool IsSatisfied(Product item)
        {
            // temporarily set the context of the produkt to the context of this condition
            var itemWithContext = item.Specification as IHaveContextsWritable<string>;
            // A specification without writable string contexts can't be evaluated in this
            // condition's contexts, so the product fails.
            if (itemWithContext == null)
                return false;

            // Kept so the specification reads as it did before once the base check has answered.
            var oldContexts = itemWithContext.Contexts;
            itemWithContext.Contexts = Contexts;
            var answer = base.IsSatisfied(item);
            itemWithContext.Contexts = oldContexts;
            return answer;
        }

        #endregion
    }
}
