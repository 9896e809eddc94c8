/*
 * Typed metadata keys for report tables. Each is read through GetValue with a property's metadata,
 * an owner item or null, and a context string, as ItemsStackedPropertiesTable does for column
 * widths and value templates.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;


namespace LorsaRa.UI.WPF.Reports
{
    public static class Metadata
    {
        public static readonly LorsaRa.Common.IMetadataKey<string, Style> PropertiesTableCellStyle =
            new LorsaRa.Common.StringMetadataKey<Style>("PropertiesTableCellStyle");


        public static readonly LorsaRa.Common.IMetadataKey<string, Style> PropertiesTableHeaderCellStyle =
            new LorsaRa.Common.StringMetadataKey<Style>("PropertiesTableHeaderCellStyle");

        public static readonly LorsaRa.Common.IMetadataKey<string, GridLength> PropertiesTableColumnWidth =
            new LorsaRa.Common.StringMetadataKey<GridLength>("PropertiesTableColumnWidth");

        public static readonly LorsaRa.Common.IMetadataKey<string, DataTemplate> ReportTemplate =
            new LorsaRa.Common.StringMetadataKey<DataTemplate>("ReportTemplate");
        /// <summary>
        /// Looked up per item and handed to SetupCellWithContent together with the cell's value.
        /// </summary>
        public static readonly LorsaRa.Common.IMetadataKey<string, Func<object, Paragraph>> ParagraphAllocator =
          new LorsaRa.Common.StringMetadataKey<Func<object, Paragraph>>("ParagraphAllocator");
    }
}
