/*
 * A row of the computation result table that stands for one or more products listed together. It
 * is built from a single product, copying that product's catalog number, maximum ambient
 * temperature and name, and callers can add more products through the Products list. The static
 * constructor registers the Quantity and PowerlossSum properties, borrows their display metadata
 * from existing product properties, and builds the shared column list with its read-only flags and
 * widths. Quantity is the product count, and PowerlossSum scales the first product's loss by that
 * count.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Products;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace CalreLor.Core.TemperatureCalculations
{
    /// <summary>
    /// Data of a summary item in the computation result table.
    /// </summary>
    public class SummaryItem : LorsaRa.Data.ItemWithNameDescription
    {
        // Properties:

        public static IProperty QuantityProperty;
        public static IProperty PowerlossSumProperty;

        // Members:
        private List<Product> _products;
        // Constructors:
        public SummaryItem(Product product)
        {
            ValidationHelper.ValidateNonNullArgument(product, "firstProduct");

            // The list starts with the given product, so the `_products[0]` reads in PowerlossSum
            // find an element as long as callers do not empty Products.
            _products = new List<Product>();
            _products.Add(product);
            SetValueFast(Helper.CatalogNumberProperty, product[Helper.CatalogNumberProperty]);
            SetValueFast(Helper.MaxAmbientTemperatureProperty, product[Helper.MaxAmbientTemperatureProperty]);
            Name = product.Name;
        }
        // Static constructor:
        static SummaryItem()
        {
            QuantityProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SummaryItem>("Quantity", true);
            // Copying the metadata makes Quantity display and format like the generic item
            // quantity property.
            ItemQuantity<Product, double>.QuantityProperty.Metadata.CopyTo(QuantityProperty.Metadata);

            PowerlossSumProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SummaryItem>("PowerlossSum", true);
            Helper.PowerLossProperty.Metadata.CopyTo(PowerlossSumProperty.Metadata);
            // One decimal place, so a sum of 12.345 shows as 12.3.
            Metadata.NumberFormat[PowerlossSumProperty.Metadata] = "F1";

            // The order of the Adds sets the column order, and the index-based lines below depend
            // on it: 0 is Name, 1 is Quantity, 2 is maximum ambient temperature, 3 is
            // PowerlossSum.
            ObservableCollectionEx<IProperty> itemsProperties = new ObservableCollectionEx<IProperty>();
            itemsProperties.Add(NameProperty);
            itemsProperties.Add(QuantityProperty);
            itemsProperties.Add(Helper.MaxAmbientTemperatureProperty.Property);
            itemsProperties.Add(PowerlossSumProperty);
            Metadata.IsReadOnly[itemsProperties[0].Metadata] = true;
            Metadata.IsReadOnly[itemsProperties[1].Metadata] = true;
            // The Name column gets a fixed width of 300, and the other three size to their
            // content.
            LorsaRa.UI.WPF.PropertyDefinitions.Metadata.PropertyTableColumnWidth[itemsProperties[0].Metadata] = new DataGridLength(300);
            LorsaRa.UI.WPF.PropertyDefinitions.Metadata.PropertyTableColumnWidth[itemsProperties[1].Metadata] = DataGridLength.Auto;
            LorsaRa.UI.WPF.PropertyDefinitions.Metadata.PropertyTableColumnWidth[itemsProperties[2].Metadata] = DataGridLength.Auto;
            LorsaRa.UI.WPF.PropertyDefinitions.Metadata.PropertyTableColumnWidth[itemsProperties[3].Metadata] = DataGridLength.Auto;
            ItemsProperties = itemsProperties;
        }

        // Properties:
        public static ObservableCollectionEx<IProperty> ItemsProperties { get; private set; }
        public List<Product> Products
        {
            get { return _products; }
        }
        public double Quantity
        {
            get { return _products.Count; }
        }

        public double PowerlossSum
        {
            get
            {
                // Only the first product's value is used, and the reduced loss wins when that
                // product has one. For example, a reduced loss of 2.5 with 4 products gives 10.0.
                if (_products[0].Contains(Helper.ReducedPowerLossProperty))
                    return _products[0].Value<double>(Helper.ReducedPowerLossProperty) * Quantity;
                else
                    return _products[0].Value<double>(Helper.PowerLossProperty) * Quantity;
            }
        }

        public string Position { get; set; }
    }
}
