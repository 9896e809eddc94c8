using System;

namespace LorsaRa.Common
{
    /// <summary>
    /// Interface for a special definition of a Metadata
    /// </summary>
    public interface IMetadataKey<TKey, TValue>
    {
        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>The key.</value>
        TKey Key { get; }

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>The default value.</value>
        TValue DefaultValue { get; }

        /// <summary>
        /// <para>Gets or sets the value of the <see cref="IMetadataKey&lt;TKey,TValue&gt;"/> member, <code>this[metadata]</code>.</para>
        /// <para>This mehtod uses the <paramref name="metadata"/> and the <see cref="IMetadataKey&lt;TKey,TValue&gt;.Key"/> of this instance.</para>
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <returns>TValue.</returns>
        /// <exception cref="ArgumentException">Invalid Key Type</exception>
        TValue this[MetadataCollection metadata] { get; set; }

        /// <summary>
        /// <para>Gets the value of the <see cref="IMetadataKey&lt;TKey,TValue&gt;"/> for <paramref name="owner"/> member, <code>GetValue(metadata,owner)</code>.</para>
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="owner">The owner.</param>
        /// <returns>TValue.</returns>
        TValue GetValue(MetadataCollection metadata, Object owner = null, TKey context = default(TKey));

        /// <summary>
        /// <para>Gets the value for Owner by Type of the <see cref="IMetadataKey&lt;TKey,TValue&gt;"/> for <paramref name="ownerType"/> member, <code>GetValueForType(metadata,ownerType)</code>.</para>
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="ownerType">Type of the owner.</param>
        /// <param name="context">The context.</param>
        /// <returns>TValue.</returns>
        TValue GetValueForType(MetadataCollection metadata, Type ownerType, string context = null);

        /// <summary>
        /// <para>Sets the value of the <see cref="IMetadataKey&lt;TKey,TValue&gt;"/> for <paramref name="ownerType"/> member, <code>SetValue(metadata,value,ownerType)</code>.</para>
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="value">The value.</param>
        /// <param name="ownerType">Type of the owner.</param>
        void SetValue(MetadataCollection metadata, TValue value, Type ownerType = null, TKey context = default(TKey));

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="value">The value.</param>
        /// <param name="ownerType">Type of the owner.</param>
        /// <param name="context">The context.</param>
        void SetValue(MetadataCollection metadata, IValue<TValue> value, Type ownerType = null, TKey context = default(TKey));
    }
}
