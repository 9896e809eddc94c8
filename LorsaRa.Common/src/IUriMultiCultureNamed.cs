using LorsaRa.Common.Collections;

namespace LorsaRa.Common
{
    /// <summary>
    /// Represents an object with a unique identifier and multi-culture names with descriptions.
    /// </summary>
    public interface IUriMultiCultureNamed
    {
        /// <summary>
        /// Unique identifier (NOT EDITABLE)
        /// </summary>
        /// <value>The Uri.</value>
        IUri Uri { get; }

        /// <summary>
        /// An with language definitions multi named object with description
        /// </summary>
        /// <value>The localised names.</value>
        IMultiCulture<INameDescription> NameWithDescription { get; }
    }
}
