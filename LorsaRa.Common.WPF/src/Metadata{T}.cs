using System.Windows;

namespace LorsaRa.Common.WPF
{
    /// <summary>
    /// Commonly used metadata keys.
    /// </summary>
    public static class Metadata<T>
    {
        #region Public

        /// <summary>
        /// Specifies <see cref="DataTemplate"/> for condition.
        /// </summary>
        public static readonly IMetadataKey<string, DataTemplate> Condition = new StringMetadataKey<DataTemplate>(LorsaRa.Common.Metadata<T>.TypedName("ConditionEditorTemplate"));

        #endregion
    }
}
