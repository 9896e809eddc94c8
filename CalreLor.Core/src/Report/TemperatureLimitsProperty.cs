/*
 * Read-only "TemperatureLimits" column. For an ItemQuantity<Product, double> row it builds text
 * with the product's minimum and maximum ambient temperatures, each after its localized "Min" or
 * "Max" label. The metadata gives Kelvin as the quality and Celsius as the display quality. Other
 * owners get null and false.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Products;
using LorsaRa.UI.WPF.PropertyDefinitions;

namespace CalreLor.Core.Report
{
    public class TemperatureLimitsProperty : SimleReadonlyProperty<string, ItemQuantity<Product, double>>
    {
        private TemperatureLimitsProperty()
            : base("TemperatureLimits")
        {
            LorsaRa.Common.Metadata.Quality[Metadata] = LorsaRa.Common.Qualities.SI.Base.Kelvin;
            LorsaRa.Common.Metadata.DisplayQuality[Metadata] = LorsaRa.Common.Qualities.SI.Derived.Celsius;
            LorsaRa.Common.Metadata.Name[Metadata] = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("TemperatureLimits");
        }

        public static TemperatureLimitsProperty Instance = new TemperatureLimitsProperty();

        protected override bool GetValue(object owner, out object value, bool throwExceptionIfNotFound)
        {
            if (owner is ItemQuantity<Product, double> productInfo)
            {
                // Both limits are read through the UI property helper from the row's product, not
                // from the ItemQuantity itself.
                var min = LorsaRa.UI.WPF.PropertyDefinitions.Helper.GetPropertyValue(Helper.MinAmbientTemperatureProperty.Property, productInfo.Item, null, false);
                var max = LorsaRa.UI.WPF.PropertyDefinitions.Helper.GetPropertyValue(Helper.MaxAmbientTemperatureProperty.Property, productInfo.Item, null, false);
                // The result is a single string with two spaces between the parts. For example,
                // labels "Min" and "Max" with values rendered as "-5" and "40" give "Min: -5  Max:
                // 40".
                value = $"{LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Min")}: {min}  {LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Max")}: {max}";
                return true;
            }
            value = null;
            return false;
        }
    }
}
