using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Specifications;
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Products.Specifications
{
    /// <summary>
    /// Represents specification for products. Specification is an object that holds information 
    /// that can *change* how product behaves 
    /// (more than its physics properties or more that its contents or ports).<br />
    /// Specification objects can hold additional dynamic properties (instance of <see cref="Common.Collections.IHaveDynamicProperties"/> inherited from ISpecification
    /// interface)<br />
    /// Only single specification can have owner, owner property can only be written once.<br />
    /// Examples of specification: Dosing, Packaging specification.
    /// </summary>

    public interface ISpecification : ISpecification<Product>
    {
        /// <summary>
        /// Untyped data, whose type and meaning are left to each implementation.
        /// </summary>
        object Data { get; }

        /// <summary>
        /// The product that owns this specification.
        /// </summary>
        Product Owner { get; set; }

        /// <summary>
        /// Returns list of IProperty objects that can be used as unit settings - properties that are show
        /// in the product dialogs under the appearance tab, but always under the specification category
        /// </summary>
        IEnumerable<IProperty> SettingsProperties { get;  }

        /// <summary>
        /// Temporarily suppress specification set - this is called when the value must be changed but the reactors
        /// should not be called - this is used when containers are notified to remove packed products
        /// </summary>
        /// <param name="setWhenDisposed">If true, the value is set even if specification could not be changed,
        /// if value is false - the specification is not changed when the returned value is disposed</param>
        /// <returns>Disposable token - call of Dispose resumes the functionality</returns>
        System.IDisposable SuppressSpecificationSet(bool setWhenDisposed);
    }
}
