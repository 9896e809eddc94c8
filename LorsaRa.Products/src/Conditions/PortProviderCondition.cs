/*
 * Turns a condition on a collection of connection ports into a condition on a product by passing
 * it the product's Ports(). The wrapped condition also supplies this condition's name.
 */
using System.Collections.Generic;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.Connections;


namespace LorsaRa.Products.Conditions
{
    /// <summary>
    /// Condition for providers that check their ports.
    /// </summary>
    public class PortProviderCondition : ConditionWithCondition<Product, IEnumerable<IConnectionPort>>
    {    
        public PortProviderCondition(ICondition<IEnumerable<IConnectionPort>> condition) : base(condition, condition.Name)
        { }

        public override bool IsSatisfied(Product item)
        {
            return Condition.IsSatisfied(item.Ports());
        }
    }
}
