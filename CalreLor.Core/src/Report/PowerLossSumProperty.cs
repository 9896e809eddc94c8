/*
 * Read-only column "PowerLossSum", shown in watts, that gives the total power loss of one line
 * item. The total is the row's quantity times the product's PowerLossProperty value. Owners other
 * than ItemQuantity<Product, double> give null and false.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;
using LorsaRa.Products;

namespace CalreLor.Core.Report
{
    public class PowerLossSumProperty : SimleReadonlyProperty<double, ItemQuantity<Product, double>>
    {
        private PowerLossSumProperty() 
            : base("PowerLossSum")
        {
            LorsaRa.Common.Metadata.Quality[Metadata] = LorsaRa.Common.Qualities.SI.Derived.Watt;
            LorsaRa.Common.Metadata.Name[Metadata] = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("PowerLoss");
        }

        public static PowerLossSumProperty Instance = new PowerLossSumProperty();

        protected override bool GetValue(object owner, out object value, bool throwExceptionIfNotFound)
        {
            ItemQuantity<Product, double> itemQuantity = owner as ItemQuantity<Product, double>;
            if (itemQuantity != null)
            {
                double powerLoss = itemQuantity.Item.Value<double>(Helper.PowerLossProperty);
                // For example, a quantity of 3 and a per-unit loss of 12.5 give 37.5 W.
                value = itemQuantity.Quantity * powerLoss;
                return true;
            }
            value = null;
            return false;
        }
    }
}
