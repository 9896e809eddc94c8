using LorsaRa.Common;
using LorsaRa.Products.Specifications;

namespace LorsaRa.Products.Regulators
{
    /// <summary>
    /// Extended version of the product specification that holds information about the regulator product of regulated products.
    /// </summary>
    public interface ISpecificationWithRegulator : Specifications.ISpecification
    {
        /// <summary>
        /// Gets or sets Regulator product - only regulated products can have regulator - for regulator this 
        /// property must be null
        /// </summary>
        Product Regulator { get; set; }

        /// <summary>
        /// Determine if specification can be regulator for the unit - it is test of unit specification
        /// that needs to be valid regulator - it is a part of the test Specifications.IsValidRegulator
        /// (test of regulator specification and test of regulated specification)
        /// </summary>
        /// <param name="specification">Unit specification that this one is checked against</param>
        bool IsValidRegulator(ISpecificationBase specification);
    }

    /// <summary>
    /// Base specification that is used by regulators and regulated specifications. This interface defines only 
    /// a reference to regulated unit
    /// </summary>
    public interface ISpecificationBase : Specifications.ISpecification
    {
        /// <summary>
        /// All specification that is regulator (is not of IsRegulatable type) has link to unit that it regulates - that
        /// is the reason why we need to have this link in base specification
        /// </summary>
        Product RegulatedProduct { get; set; }
    }

    /// <summary>
    /// Specification for regulators - regulators have no regulator - they can only have intervals of state and colors connected to the intervals,
    /// all regulators can hold the same state set for more units
    /// </summary>
    public interface ISpecification : ISpecificationBase
    {
        /// <summary>
        /// Get and set the state - state is held inside the unit (not as a property of the specification) so that 
        /// different units that use same regulator can have different values
        /// </summary>
        /// <param name="context">Context</param>
        /// <returns>Value of the state</returns>

        double GetState(string context);
        
        /// <summary>
        /// Get and set the state - state is held inside the unit (not as a property of the specification) so that 
        /// different units that use same regulator can have different values
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="state">Value of the state</param>
        void SetState(string context, double state);
    }
}
