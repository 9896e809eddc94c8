/*
 * Wraps a list in a WPF collection view that shows only products with at least one group accepted
 * by Helper.IsImportedProductsUserGroup.
 */
using LorsaRa.Data;
using LorsaRa.Products;
using System.Linq;
using System.Windows.Data;

namespace CalreLor.Core.WPF
{
   public class ImportedProductsView : ListCollectionView
   {
      public ImportedProductsView(System.Collections.IList source)
         : base(source)
      {
         Filter = (i) =>
         {
            var p = i as Product;
            Group[] groups = p.Groups;
            // A product with no group array is hidden, and an empty array hides it too, because
            // Any then returns false.
            if (groups == null)
               return false;

            return groups.Any(g => Helper.IsImportedProductsUserGroup(g));
         };
      }
   }
}
