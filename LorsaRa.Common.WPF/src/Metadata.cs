using System.Windows;

namespace LorsaRa.Common.WPF
{
    /// <summary>
    /// Commonly used metadata keys.
    /// </summary>
    public static class Metadata
    {
        #region Public

        /// <summary>
        /// Specifies <see cref="DataTemplate"/> for a viewer.
        /// </summary>
        public static readonly IMetadataKey<string, DataTemplate> ViewerTemplate = new StringMetadataKey<DataTemplate>(nameof(Metadata.ViewerTemplate));

        /// <summary>
        /// Specifies <see cref="DataTemplate"/> for an editor.
        /// </summary>
        public static readonly IMetadataKey<string, DataTemplate> EditorTemplate = new StringMetadataKey<DataTemplate>(nameof(Metadata.EditorTemplate));

        /// <summary>
        /// Specifies <see cref="DataTemplate"/> for an assigning editor.
        /// </summary>
        public static readonly IMetadataKey<string, DataTemplate> AssigningEditorTemplate = new StringMetadataKey<DataTemplate>(nameof(Metadata.AssigningEditorTemplate));

        /// <summary>
        /// Specifies <see cref="System.Windows.Input.InputGestureCollection"/>.
        /// </summary>
        public static readonly IMetadataKey<string, System.Windows.Input.InputGestureCollection> InputGestures = new StringMetadataKey<System.Windows.Input.InputGestureCollection>(nameof(Metadata.InputGestures));

        /// <summary>
        /// Specifies <see cref="DataTemplate"/> for suggestions.
        /// </summary>
        public static readonly IMetadataKey<string, DataTemplate> SuggestionsTemplate = new StringMetadataKey<DataTemplate>(nameof(Metadata.SuggestionsTemplate));

        /// <summary>
        /// Specifies <see cref="System.Windows.Controls.ValidationRule"/>.
        /// </summary>
        public static readonly IMetadataKey<string, System.Windows.Controls.ValidationRule> ValidationRule = new StringMetadataKey<System.Windows.Controls.ValidationRule>(nameof(Metadata.ValidationRule));

        /// <summary>
        /// Specifies <see cref="ResourceDictionary"/>.
        /// </summary>
        public static readonly IMetadataKey<string, ResourceDictionary> Resources = new StringMetadataKey<ResourceDictionary>(nameof(Metadata.Resources));

        /// <summary>
        /// Specifies <see cref="System.Windows.Data.BindingBase"/>.
        /// </summary>
        public static readonly IMetadataKey<string, System.Windows.Data.BindingBase> ValueBinding = new StringMetadataKey<System.Windows.Data.BindingBase>(nameof(Metadata.ValueBinding));

        /// <summary>
        /// Specifies <see cref="System.Windows.Data.IValueConverter"/>.
        /// </summary>
        public static readonly IMetadataKey<string, System.Windows.Data.IValueConverter> ValueConverter = new StringMetadataKey<System.Windows.Data.IValueConverter>(nameof(Metadata.ValueConverter));

        /// <summary>
        /// Specifies the delay, in milliseconds, of a value binding.
        /// </summary>
        public static readonly IMetadataKey<string, int> BindingDelay = new StringMetadataKey<int>(nameof(Metadata.BindingDelay));

        #endregion
    }
}
