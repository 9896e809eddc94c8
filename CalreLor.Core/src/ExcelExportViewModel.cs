using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Products;
using System.Collections.Generic;
using System.Linq;

namespace CalreLor.Core
{
    /// <summary>
    /// Represents the view-model of the excel export dialog.
    /// </summary>
    public class ExcelExportViewModel : WindowViewModelBase<object>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ExcelExportViewModel(IEnumerable<Product> exportedProducts)
        {
            // An empty product list throws, so the dialog always has at least one type, unknown
            // included.
            ValidationHelper.ValidateNonNullOrEmptyArgument(exportedProducts, nameof(exportedProducts));

            WindowTitle = ResourceValue<string>.GetValue("Export");
            AllProductTypes = GetProductTypes(exportedProducts);
            // All types start selected, so Export is enabled until the user clears them all.
            ExportedProductTypes = new NotifyChangeList<ProductType>(AllProductTypes.ToList(), false);
        }

        /// <summary>
        /// Gets the exported product types.
        /// </summary>
        public NotifyChangeList<ProductType> ExportedProductTypes { get; }

        /// <summary>
        /// Gets all product types.
        /// </summary>
        public ProductType[] AllProductTypes { get; }

        /// <summary>
        /// Filters the exportable products from the specified list of products.
        /// </summary>
        /// <param name="products">The list of products</param>
        /// <param name="productTypes">The list of product types</param>
        /// <returns>Returns the filtered products. The returned list may be empty.</returns>
        public static List<Product> FilterProducts(IEnumerable<Product> products, IEnumerable<ProductType> productTypes)
        {
            var filteredProducts = new List<Product>();
            // Null or empty input on either side gives an empty list and no error.
            if (products.IsNullOrEmpty() || productTypes.IsNullOrEmpty())
                return filteredProducts;

            foreach (var product in products)
            {
                var productType = product.Value<ProductType>(Helper.ProductTypeProperty);
                if (productType == null)
                {
                    // Products with no type pass only when the "-1" entry, added by
                    // GetProductTypes for untyped products, is selected.
                    if (productTypes.Any(p => p.Id == "-1"))
                    {
                        filteredProducts.Add(product);
                    }
                    continue;
                }

                if (productTypes.Any(p => p.Equals(productType)))
                {
                    filteredProducts.Add(product);
                }
            }

            return filteredProducts;
        }

        /// <summary>
        /// Gets the list of product types.
        /// </summary>
        /// <param name="products">The list of products to get the product types</param>
        /// <returns>Returns the list of product types. The returned list may be empty.</returns>
        public static ProductType[] GetProductTypes(IEnumerable<Product> products)
        {
            var productTypes = new List<ProductType>();
            bool productTypeUnknown = false;
            if (products != null)
            {
                foreach (var p in products)
                {
                    var productType = p.Value<ProductType>(Helper.ProductTypeProperty);
                    if (productType == null)
                    {
                        productTypeUnknown = true;
                        continue;
                    }

                    productTypes.AddNotContained(productType);
                }
            }

            // Sorted by Id before the "-1" entry is appended, so the unknown type always comes
            // last.
            productTypes.Sort((a, b) => a.Id.CompareTo(b.Id));
            if (productTypeUnknown)
            {
                // Only one unknown entry is added, however many products have no type.
                productTypes.Add(new ProductType("-1"));
            }
            return productTypes.ToArray();
        }

        #region Overrides

        /// <summary>
        /// Initializes the commands.
        /// </summary>
        protected override void InitCommands()
        {
            Commands.AddCancelCommand(OnCancel);
            Commands.Add(OnExport, OnCanExport, "Export", ResourceValue<string>.GetValue("Export"));
        }
        #endregion

        #region Command Methods

        private void OnCancel()
        {
            NavigateBack(false);
        }

        private void OnExport()
        {
            NavigateBack(true);
        }

        private bool OnCanExport()
        {
            // With nothing selected the export would hold no products, so Export stays disabled.
            return ExportedProductTypes.Count > 0;
        }
        #endregion

    }
}
