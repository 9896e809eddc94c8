using System.Collections.Generic;
using LorsaRa.Common.Factories;
using LorsaRa.Data;

namespace LorsaRa.Products.Specifications
{
    /// <summary>
    /// An appearance factory that can also locate its own appearance among a product's appearances.
    /// </summary>
    public interface IProductAppearanceFactory : IFactory<IAppearance>
    {
        /// <summary>
        /// Find product appearance index from list of appearances in products
        /// </summary>
        /// <param name="appearances">Appearances</param>
        /// <returns>Index of own appearance or -1</returns>
        int Find(IList<IAppearance> appearances);
    }
}
