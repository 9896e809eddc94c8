/*
 * Accepts only products whose Container is null. IsAlwaysSatisfied returns false, so callers
 * cannot skip the test. Instance offers a shared copy.
 */
using LorsaRa.Common.Conditions;

namespace LorsaRa.Products.Conditions
{
    public class ProductContainerCondition : Condition<Product>
    {
        public override bool IsSatisfied(Product item)
        {
            return item.Container == null;
        }

        public override bool IsAlwaysSatisfied()
        {
            return false;
        }

        public static readonly ProductContainerCondition Instance = new ProductContainerCondition();
    }
}
