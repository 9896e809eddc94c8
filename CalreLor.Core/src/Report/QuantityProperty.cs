/*
 * "Quantity" column for ItemQuantity<Product, double> rows. The quantity is returned only when the
 * product's IsComponentProperty is false, so component rows and rows of other types get null and
 * false.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Products;


namespace CalreLor.Core.Report
{
    public class QuantityProperty : SimleReadonlyProperty<double, ItemQuantity<Product, double>>
    {
        public QuantityProperty()
            : base("Quantity")
        {
            LorsaRa.Common.Metadata.Name[Metadata] = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Quantity");
        }

        public static readonly QuantityProperty Instance = new QuantityProperty();

        protected override bool GetValue(object owner, out object value, bool throwExceptionIfNotFound)
        {
            var itemQuantity = owner as ItemQuantity<Product, double>;
            // A product flagged as a component yields no value here even though the row carries a
            // quantity.
            if (itemQuantity != null && !itemQuantity.Item.Value<bool>(Helper.IsComponentProperty))
            {
                value = itemQuantity.Quantity;
                return true;
            }
            else
            {
                value = null;
                return false;
            }
        }
    }
}
