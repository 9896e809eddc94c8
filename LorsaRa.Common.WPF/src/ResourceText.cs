using System.Resources;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.WPF
{
    /// <summary>
    /// Provides access to resource string (WPF).
    /// </summary>
    public class ResourceText : System.Windows.Data.Binding
    {
        #region TypeConstructors

        /// <summary>
        /// The binding points at itself and reads Value once, so the text is looked up when the
        /// binding is first applied and is not refreshed later.
        /// </summary>
        public ResourceText()
        {
            this.Source = this;
            this.Path = new System.Windows.PropertyPath(nameof(Value));
            this.Mode = System.Windows.Data.BindingMode.OneTime;
        }

        #endregion
        #region Public

        /// <summary>
        /// Gets or sets <see cref="ResourceManager"/> and its key.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the localized string.
        /// </summary>
        public string Value
        {
            // Name must be set before the binding reads Value, since the lookup uses it as the
            // resource key.
            get { return ResourceValue<string>.GetValue(this.Name); }
        }

        #endregion
    }
}
