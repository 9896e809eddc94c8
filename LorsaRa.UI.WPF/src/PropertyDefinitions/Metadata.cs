/*
 * Holds static, string-identified metadata keys, each typed by the WPF value it carries: flags, a
 * value converter, column widths, and functions that map DataTemplateInput to DataTemplate.
 */
namespace LorsaRa.UI.WPF.PropertyDefinitions
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using LorsaRa.Common;

    public static class Metadata
    {
        /// <summary>
        /// Each key's string comes from nameof, so renaming a field also changes the string that
        /// identifies its key.
        /// </summary>
        public static readonly IMetadataKey<string, bool> DirectViewerTemplateToDataGridColumn = new StringMetadataKey<bool>(nameof(DirectViewerTemplateToDataGridColumn), true);
        public static readonly IMetadataKey<string, bool> ShowEditorDirectly = new StringMetadataKey<bool>(nameof(ShowEditorDirectly), false);
        public static readonly IMetadataKey<string, bool> UseTextColumn = new StringMetadataKey<bool>(nameof(UseTextColumn), false);
        public static readonly IMetadataKey<string, IValueConverter> ToTextConverter = new StringMetadataKey<IValueConverter>(nameof(ToTextConverter));
        public static readonly IMetadataKey<string, DataGridLength> PropertyTableColumnWidth = new StringMetadataKey<DataGridLength>(nameof(PropertyTableColumnWidth));
        /// <summary>
        /// Unlike the width key above it, this key is given a second argument: a GridLength of one
        /// star.
        /// </summary>
        public static readonly IMetadataKey<string, GridLength> RowGroupColumnWidth = new StringMetadataKey<GridLength>(nameof(RowGroupColumnWidth), new GridLength(1, GridUnitType.Star));
        /// <summary>
        /// The cast gives the null argument the Func type that this key carries, which a bare null
        /// literal would lack.
        /// </summary>
        public static readonly IMetadataKey<string, System.Func<DataTemplateInput, DataTemplate>> ViewerTemplateAllocator = new StringMetadataKey<System.Func<DataTemplateInput, DataTemplate>>(nameof(ViewerTemplateAllocator), (System.Func<DataTemplateInput, DataTemplate>)null);
        public static readonly IMetadataKey<string, System.Func<DataTemplateInput, DataTemplate>> EditorTemplateAllocator = new StringMetadataKey<System.Func<DataTemplateInput, DataTemplate>>(nameof(EditorTemplateAllocator), (System.Func<DataTemplateInput, DataTemplate>)null);
    }
}
