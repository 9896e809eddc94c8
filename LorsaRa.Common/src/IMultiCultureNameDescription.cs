using LorsaRa.Common.Collections;

namespace LorsaRa.Common
{
    /// <summary>
    /// <para>Represents the multi language support interface for Name and Description.</para>
    /// <para>All Names and Descriptions will safe in <see cref="CultureInfo"/>.</para>
    /// </summary>
    /// <seealso cref="LorsaRa.Common.INameDescription" />
    public interface IMultiCultureNameDescription : INameDescription
    {
        /// <summary>
        /// Gets the localized names.
        /// </summary>
        /// <value>The localized names.</value>
        IMultiCulture<string> Name{ get; }

        /// <summary>
        /// Gets the localized descriptions.
        /// </summary>
        /// <value>The localized descriptions.</value>
        IMultiCulture<string> Description{ get; }
    }
}
